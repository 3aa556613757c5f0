<%@ Page Language="C#" Inherits="data_AjaxAcs" EnableSessionState="True" EnableViewState="false" %>
