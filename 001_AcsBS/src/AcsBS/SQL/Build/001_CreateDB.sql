-- Database creation step: TCheckDB.CreateDB rewrites this file with CREATE DATABASE for the configured name; tables follow in 002-005.
SELECT 1 AS [Ready]
GO
