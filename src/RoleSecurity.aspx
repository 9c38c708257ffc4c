<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" CodeBehind="RoleSecurity.aspx.cs" Inherits="RoleSecurity" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="cntRole" ContentPlaceHolderID="ContentPlaceHolder3" runat="server">
    <asp:Label ID="lblMessage" runat="server"></asp:Label>
    <table width="100%">
        <tr>
            <td><asp:Label ID="lblHeader" runat="server" Text="Role Details"></asp:Label></td>
        </tr>
        <tr><td id="td_Page_ToopTip" runat="server"></td></tr>
    </table>
    <table id="TABLE1" runat="server" width="100%">
        <tr>
            <td>
                <asp:Label ID="lblViewButton" runat="server"></asp:Label><asp:Label ID="lblPrintButton" runat="server"></asp:Label>
                <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
                <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="btnUpdate_Click" />
                <asp:Button ID="btnReset" runat="server" Text="Reset" CausesValidation="false" OnClick="btnReset_Click" />
                <table>
                    <tr>
                        <td><asp:Label ID="lbl_role_id" runat="server" Text="Role ID"></asp:Label></td>
                        <td>
                            <asp:TextBox ID="p_rol_role_id" runat="server"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfv_p_rol_role_id" runat="server" ControlToValidate="p_rol_role_id" ErrorMessage="Role ID is required." Display="Dynamic"></asp:RequiredFieldValidator>
                            <ajaxToolkit:ValidatorCalloutExtender ID="vce_p_rol_role_id" runat="server" TargetControlID="rfv_p_rol_role_id" />
                        </td>
                    </tr>
                    <tr>
                        <td><asp:Label ID="lbl_role_name" runat="server" Text="Role Name"></asp:Label></td>
                        <td><asp:TextBox ID="p_rol_role_name" runat="server"></asp:TextBox></td>
                    </tr>
                    <tr>
                        <td><asp:Label ID="lbl_default_dashboard" runat="server" Text="Default Dashboard"></asp:Label></td>
                        <td><asp:DropDownList ID="p_rol_default_dashboard" runat="server"></asp:DropDownList></td>
                    </tr>
                    <tr>
                        <td><asp:Label ID="lbl_owner_id" runat="server" Text="Owner"></asp:Label></td>
                        <td id="tdownerid" runat="server">
                            <asp:DropDownList ID="p_rol_owner_id_dd" runat="server" Visible="false"></asp:DropDownList>
                            <asp:TextBox ID="txt_p_rol_owner_id" runat="server"></asp:TextBox>
                        </td>
                    </tr>
                </table>
                <h4>Menu Access</h4>
                <table id="tb_Menu" runat="server" width="100%">
                    <tr class="Grid_Header"><td>Menu</td><td>Access</td></tr>
                </table>
                <h4>Object Access</h4>
                <table id="tb_object" runat="server" width="100%">
                    <tr class="Grid_Header"><td>Object</td><td>Read</td><td>Create</td><td>Edit</td><td>Delete</td><td>Change Owner</td></tr>
                </table>
                <h4>Report Access</h4>
                <table id="tb_report" runat="server" width="100%">
                    <tr class="Grid_Header"><td>Report</td><td>Access</td></tr>
                </table>
                <h4 id="tab_quick_links" runat="server" visible="false">Quick Links</h4>
                <table id="tb_quick_links" runat="server" visible="false" width="100%">
                    <tr class="Grid_Header"><td>Quick Link</td><td>Access</td></tr>
                </table>
                <asp:Button ID="btnSave_bottom" runat="server" Text="Save" OnClick="btnSave_Click" />
                <asp:Button ID="btnUpdate_bottom" runat="server" Text="Update" OnClick="btnUpdate_Click" />
                <asp:Button ID="btnReset_bottom" runat="server" Text="Reset" CausesValidation="false" OnClick="btnReset_Click" />
                <asp:HiddenField ID="p_rol_af_row_id" runat="server" />
                <asp:HiddenField ID="p_rol_created_at" runat="server" />
                <asp:HiddenField ID="p_rol_created_by" runat="server" />
                <asp:HiddenField ID="p_rol_owner_id" runat="server" />
            </td>
        </tr>
    </table>
</asp:Content>
