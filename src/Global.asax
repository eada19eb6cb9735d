<%@ Application Codebehind="Global.asax.cs" Inherits="RiceMillManagement.Global" Language="C#" %>
