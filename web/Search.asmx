<%@ WebService Language="C#" Class="BrariVan.Core.Search.SearchWebService, BrariVan.Core.Search" %>
