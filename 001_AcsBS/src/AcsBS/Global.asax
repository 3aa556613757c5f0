<%@ Application Codebehind="Global.asax.cs" Inherits="AcsBS.MvcApplication" Language="C#" %>
