<%@ Application Inherits="IntercambiaCasa.MvcApplication" Language="C#" %>
