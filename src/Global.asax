<%@ Application Codebehind="Global.asax.cs" Inherits="Vidola_Prototype_2.MvcApplication" Language="C#" %>
