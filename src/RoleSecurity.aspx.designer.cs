public partial class RoleSecurity
{
    protected global::System.Web.UI.WebControls.Label lblMessage;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell td_Page_ToopTip;
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnUpdate;
    protected global::System.Web.UI.WebControls.Button btnReset;
    protected global::System.Web.UI.WebControls.Label lblViewButton;
    protected global::System.Web.UI.WebControls.Label lblPrintButton;
    protected global::System.Web.UI.WebControls.Label lbl_role_id;
    protected global::System.Web.UI.WebControls.TextBox p_rol_role_id;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator rfv_p_rol_role_id;
    protected global::AjaxControlToolkit.ValidatorCalloutExtender vce_p_rol_role_id;
    protected global::System.Web.UI.WebControls.Label lbl_role_name;
    protected global::System.Web.UI.WebControls.TextBox p_rol_role_name;
    protected global::System.Web.UI.WebControls.Label lbl_default_dashboard;
    protected global::System.Web.UI.WebControls.DropDownList p_rol_default_dashboard;
    protected global::System.Web.UI.WebControls.Label lbl_owner_id;
    protected global::System.Web.UI.WebControls.DropDownList p_rol_owner_id_dd;
    protected global::System.Web.UI.WebControls.TextBox txt_p_rol_owner_id;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdownerid;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl tab_quick_links;
    protected global::System.Web.UI.HtmlControls.HtmlTable tb_Menu;
    protected global::System.Web.UI.HtmlControls.HtmlTable tb_object;
    protected global::System.Web.UI.HtmlControls.HtmlTable tb_report;
    protected global::System.Web.UI.HtmlControls.HtmlTable tb_quick_links;
    protected global::System.Web.UI.WebControls.Button btnSave_bottom;
    protected global::System.Web.UI.WebControls.Button btnUpdate_bottom;
    protected global::System.Web.UI.WebControls.Button btnReset_bottom;
    protected global::System.Web.UI.HtmlControls.HtmlTable TABLE1;
    protected global::System.Web.UI.WebControls.HiddenField p_rol_af_row_id;
    protected global::System.Web.UI.WebControls.HiddenField p_rol_created_at;
    protected global::System.Web.UI.WebControls.HiddenField p_rol_created_by;
    protected global::System.Web.UI.WebControls.HiddenField p_rol_owner_id;
}
