using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

/// <summary>Where-clause fragments that keep the records a user may see; values quoted for text SQL.</summary>
public class SecurityFilter
{
    public const string RootRoleId = "e7029dafbe379f85";

    // "" for the root role, else the rows the user owns
    public string QueryForAFAdmin()
    {
        try
        {
            if (HttpContext.Current.Session["roleid"].ToString() == RootRoleId)
            {
                return "";
            }
            return "owner_id = '" + HttpContext.Current.Session["user_afrowid"].ToString().Replace("'", "''") + "'";
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : SecurityFilter: QueryForAFAdmin() : " + exc.Message);
            return "";
        }
    }

    // "" when the user looks after nobody, else "or" the rows of the users the user looks after
    public string QueryForCustodianFilter()
    {
        try
        {
            SqlCommand cmd = new SqlCommand("select af_row_id from sy_usr where custodian_id = @user_afrowid");
            cmd.Parameters.AddWithValue("@user_afrowid", HttpContext.Current.Session["user_afrowid"].ToString());
            DataTable dtUsers = new HDDatabase().GetDataTable(cmd);
            string strUsers = "";
            foreach (DataRow dr in dtUsers.Rows)
            {
                strUsers += ((strUsers == "") ? "'" : ", '") + dr["af_row_id"].ToString().Replace("'", "''") + "'";
            }
            return (strUsers == "") ? "" : "or owner_id in (" + strUsers + ")";
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : SecurityFilter: QueryForCustodianFilter() : " + exc.Message);
            return "";
        }
    }
}
