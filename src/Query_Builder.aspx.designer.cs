public partial class QueryBuilder
{
    protected global::System.Web.UI.WebControls.Label lblMessage;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell td_Page_ToopTip;
    protected global::System.Web.UI.WebControls.Label lblHeader;
    protected global::System.Web.UI.HtmlControls.HtmlTable TABLE1;
    protected global::System.Web.UI.WebControls.TextBox p_sy_report_sql_report_base_id;
    protected global::System.Web.UI.WebControls.TextBox p_sy_report_sql_report_base_name;
    protected global::System.Web.UI.WebControls.TextBox p_sy_report_sql_report_base_desc;
    protected global::System.Web.UI.WebControls.DropDownList p_sy_report_sql_list_object;
    protected global::System.Web.UI.WebControls.DropDownList p_sy_report_sql_primary_object_id;
    protected global::System.Web.UI.WebControls.Label lblColNames;
    protected global::System.Web.UI.WebControls.Panel pnlChbxColumn;
    protected global::System.Web.UI.WebControls.CheckBoxList cblColumns;
    protected global::System.Web.UI.WebControls.Label lblQExpr;
    protected global::System.Web.UI.WebControls.Panel pnl_Sql_Expression;
    protected global::System.Web.UI.WebControls.TextBox txt_sql_builder;
    protected global::System.Web.UI.WebControls.TextBox p_sy_report_sql_report_base_sql;
    protected global::System.Web.UI.WebControls.TextBox p_sy_report_sql_report_base_param;
    protected global::System.Web.UI.WebControls.CheckBox p_sy_report_sql_is_system_query;
    protected global::System.Web.UI.WebControls.DropDownList p_sy_report_sql_owner_id_dd;
    protected global::System.Web.UI.WebControls.TextBox txt_p_sy_report_sql_owner_id;
    protected global::System.Web.UI.HtmlControls.HtmlTableCell tdownerid;
    protected global::System.Web.UI.WebControls.Button btnCheck;
    protected global::System.Web.UI.WebControls.Button btnSave;
    protected global::System.Web.UI.WebControls.Button btnUpdate;
    protected global::System.Web.UI.WebControls.Button btnReset;
    protected global::System.Web.UI.WebControls.HiddenField p_sy_report_sql_af_row_id;
    protected global::System.Web.UI.WebControls.HiddenField p_sy_report_sql_created_at;
    protected global::System.Web.UI.WebControls.HiddenField p_sy_report_sql_created_by;
    protected global::System.Web.UI.WebControls.HiddenField p_sy_report_sql_owner_id;
    protected global::System.Web.UI.WebControls.HiddenField p_sy_report_sql_is_user_query;
}
