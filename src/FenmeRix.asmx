<%@ WebService Language="C#" CodeBehind="FenmeRix.asmx.cs" Class="FenmeRix.FenmeRix" %>
