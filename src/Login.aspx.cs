// Stand-in for the application's sign-in service: looks the user id up in sy_usr and sets the session values
// that the pages read (userid, user_afrowid, roleid, theme, dbcon). No password logic.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

public partial class Login : System.Web.UI.Page
{
    protected global::System.Web.UI.WebControls.TextBox txtUserId;
    protected global::System.Web.UI.WebControls.Label lblMessage;

    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        SqlCommand cmd = new SqlCommand("select af_row_id, user_id, role_id, theme from sy_usr where user_id = @user_id");
        cmd.Parameters.AddWithValue("@user_id", txtUserId.Text.Trim());
        DataTable dtUser = new HDDatabase().GetDataTable(cmd);
        if (dtUser.Rows.Count == 0)
        {
            lblMessage.Text = "Unknown user.";
            return;
        }
        Session["userid"] = dtUser.Rows[0]["user_id"].ToString();
        Session["user_afrowid"] = dtUser.Rows[0]["af_row_id"].ToString();
        Session["roleid"] = dtUser.Rows[0]["role_id"].ToString();
        Session["theme"] = dtUser.Rows[0]["theme"].ToString();
        Session["dbcon"] = HDDatabase.ConnectionString;
        lblMessage.Text = "Signed in as " + HttpUtility.HtmlEncode(Session["userid"].ToString()) + ".";
    }
}
