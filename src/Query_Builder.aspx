<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" CodeBehind="Query_Builder.aspx.cs" Inherits="QueryBuilder" %>
<asp:Content ID="cntQuery" ContentPlaceHolderID="ContentPlaceHolder3" runat="server">
    <asp:Label ID="lblMessage" runat="server"></asp:Label>
    <table width="100%">
        <tr><td><asp:Label ID="lblHeader" runat="server" Text=" Query Designer"></asp:Label></td></tr>
        <tr><td id="td_Page_ToopTip" runat="server"></td></tr>
    </table>
    <table id="TABLE1" runat="server" width="100%">
        <tr>
            <td>
                <table>
                    <tr><td>Base ID</td><td><asp:TextBox ID="p_sy_report_sql_report_base_id" runat="server"></asp:TextBox></td></tr>
                    <tr><td>Name</td><td><asp:TextBox ID="p_sy_report_sql_report_base_name" runat="server"></asp:TextBox></td></tr>
                    <tr><td>Description</td><td><asp:TextBox ID="p_sy_report_sql_report_base_desc" runat="server" TextMode="MultiLine"></asp:TextBox></td></tr>
                    <tr>
                        <td>Object</td>
                        <td>
                            <asp:DropDownList ID="p_sy_report_sql_list_object" runat="server" AutoPostBack="true"></asp:DropDownList>
                            <asp:DropDownList ID="p_sy_report_sql_primary_object_id" runat="server" style="display:none"></asp:DropDownList>
                        </td>
                    </tr>
                </table>
                <asp:Label ID="lblColNames" runat="server" Text="Columns" Visible="false"></asp:Label>
                <asp:Panel ID="pnlChbxColumn" runat="server" Visible="false">
                    <asp:CheckBoxList ID="cblColumns" runat="server" AutoPostBack="true" RepeatDirection="Horizontal"></asp:CheckBoxList>
                </asp:Panel>
                <asp:Label ID="lblQExpr" runat="server" Text="Query Expression" Visible="false"></asp:Label>
                <asp:Panel ID="pnl_Sql_Expression" runat="server" Visible="false"></asp:Panel>
                <table>
                    <tr><td>Built SQL</td><td><asp:TextBox ID="txt_sql_builder" runat="server" TextMode="MultiLine" ReadOnly="true" Columns="80" Rows="3"></asp:TextBox></td></tr>
                    <tr><td>SQL</td><td><asp:TextBox ID="p_sy_report_sql_report_base_sql" runat="server" TextMode="MultiLine" Columns="80" Rows="5"
                        onchange="document.getElementById(this.id.replace('report_base_sql', 'is_user_query')).value = '1';"></asp:TextBox></td></tr>
                    <tr><td>Parameters</td><td><asp:TextBox ID="p_sy_report_sql_report_base_param" runat="server" Columns="80"></asp:TextBox></td></tr>
                    <tr><td>System Query</td><td><asp:CheckBox ID="p_sy_report_sql_is_system_query" runat="server" /></td></tr>
                    <tr>
                        <td>Owner</td>
                        <td id="tdownerid" runat="server">
                            <asp:DropDownList ID="p_sy_report_sql_owner_id_dd" runat="server" Visible="false"></asp:DropDownList>
                            <asp:TextBox ID="txt_p_sy_report_sql_owner_id" runat="server"></asp:TextBox>
                        </td>
                    </tr>
                </table>
                <asp:Button ID="btnCheck" runat="server" Text="Check" OnClick="btnCheck_Click" />
                <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
                <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" />
                <asp:Button ID="btnReset" runat="server" Text="Reset" OnClick="btnReset_Click" />
                <asp:HiddenField ID="p_sy_report_sql_af_row_id" runat="server" />
                <asp:HiddenField ID="p_sy_report_sql_created_at" runat="server" />
                <asp:HiddenField ID="p_sy_report_sql_created_by" runat="server" />
                <asp:HiddenField ID="p_sy_report_sql_owner_id" runat="server" />
                <asp:HiddenField ID="p_sy_report_sql_is_user_query" runat="server" />
            </td>
        </tr>
    </table>
</asp:Content>
