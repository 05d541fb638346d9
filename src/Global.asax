<%@ Application Codebehind="Global.asax.cs" Inherits="Now.Web.MvcApplication" Language="C#" %>
