<%@ Page Language="C#" AutoEventWireup="true" Inherits="belriMex._Default" %>
