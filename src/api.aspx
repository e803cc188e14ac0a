<%@ Page Language="C#" AutoEventWireup="true" Inherits="Api" %>
