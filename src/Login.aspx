<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="Login" %>
<%-- Stand-in for the application's sign-in service: takes a user id, no password --%>
<!DOCTYPE html>
<html>
<head><title>Sign in (stand-in)</title></head>
<body>
    <form id="frmLogin" runat="server">
        <p>Sign-in stand-in: enter a user id (admin or clerk), no password.</p>
        User ID: <asp:TextBox ID="txtUserId" runat="server"></asp:TextBox>
        <asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="btnSignIn_Click" />
        <p><asp:Label ID="lblMessage" runat="server"></asp:Label></p>
        <p><a href="RoleSecurity.aspx?pgs_id=ps_role&amp;mn=mn_roles">Role Details</a> |
           <a href="Query_Builder.aspx?pgs_id=ps_report_sql&amp;mn=mn_query">Query Designer</a></p>
    </form>
</body>
</html>
