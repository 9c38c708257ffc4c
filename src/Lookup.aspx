<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Lookup.aspx.cs" Inherits="Lookup" EnableViewState="false" %>
<%-- Search popup that PageCommonFunctions.AddSearchLink opens: picks a user for the opener's owner fields --%>
<!DOCTYPE html>
<html>
<head><title>Search</title></head>
<body>
    <form id="frmLookup" runat="server">
        <table>
            <tr><th>User ID</th><th>User Name</th></tr>
            <asp:Repeater ID="rptUsers" runat="server">
                <ItemTemplate>
                    <tr><td><a href="#" onclick="<%# PickScript(Eval("af_row_id").ToString(), Eval("user_id").ToString()) %>"><%# CommonFunctions.SafeEncode(Eval("user_id").ToString()) %></a></td>
                        <td><%# CommonFunctions.SafeEncode(Eval("user_name").ToString()) %></td></tr>
                </ItemTemplate>
            </asp:Repeater>
        </table>
    </form>
</body>
</html>
