<%@ Page Language="C#" Inherits="data_AcsDo" EnableSessionState="True" EnableViewState="false" %>
