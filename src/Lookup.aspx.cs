// Search popup that PageCommonFunctions.AddSearchLink opens: lists the users (sy_usr); picking one puts its
// af_row_id into the opener's hidden field (hid) and its user id into the opener's text box (txt), then closes.
using System;
using System.Web;

public partial class Lookup : System.Web.UI.Page
{
    protected global::System.Web.UI.WebControls.Repeater rptUsers;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Convert.ToString(Session["userid"]) == "")
            Response.Redirect(new security().SessionExpiryURL);

        rptUsers.DataSource = new HDDatabase().GetDataTable("select af_row_id, user_id, user_name from sy_usr order by user_id");
        rptUsers.DataBind();
    }

    protected string PickScript(string strAfRowId, string strUserId)
    {
        return HttpUtility.HtmlAttributeEncode("var d = window.opener.document; d.getElementById('" + HttpUtility.JavaScriptStringEncode(Request.QueryString["hid"]) +
            "').value = '" + HttpUtility.JavaScriptStringEncode(strAfRowId) + "'; d.getElementById('" + HttpUtility.JavaScriptStringEncode(Request.QueryString["txt"]) +
            "').value = '" + HttpUtility.JavaScriptStringEncode(strUserId) + "'; window.close(); return false;");
    }
}
