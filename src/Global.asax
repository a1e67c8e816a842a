<%@ Application Codebehind="Global.asax.cs" Inherits="FenmeRix.Global" Language="C#" %>
