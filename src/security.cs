/*
 * Answers rights questions for the signed-in user's role, taken from the session's roleid, using
 * sy_rol_acc for menus and sy_obj_acc for objects. A page set's object and table come from its
 * first page by page_seq. Each check returns false when its query fails or finds no row, so an
 * error denies access. The class also records menu clicks and supplies the {@...} variables that
 * Master.ReplaceVariables fills in.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

/// <summary>The signed-in user's rights: menus (sy_rol_acc) and objects (sy_obj_acc) of the user's role.</summary>
public class security
{
    /// <summary>
    /// These are the only values allowed for a right; the chosen one is spliced into the SQL text
    /// as a column name.
    /// </summary>
    private static readonly string[] arRights = { "read", "create", "edit", "delete", "change_owner" };

    public string SessionExpiryURL
    {
        get { return ConfigurationManager.AppSettings["SessionExpiryURL"]; }
    }

    private string RoleId
    {
        // A missing roleid reads as "" rather than throwing.
        get { return (HttpContext.Current.Session["roleid"] ?? "").ToString(); }
    }

    public void logMenuClick(string strMenuId)
    {
        try
        {
            SqlCommand cmd = new SqlCommand("insert into sy_mnu_log (af_row_id, menu_id, user_id, clicked_at) values (@af_row_id, @menu_id, @user_id, @clicked_at)");
            // Each click gets a new row key, and the time is stored as UTC text.
            cmd.Parameters.AddWithValue("@af_row_id", new ScreenReader().getHashKey());
            cmd.Parameters.AddWithValue("@menu_id", strMenuId);
            cmd.Parameters.AddWithValue("@user_id", HttpContext.Current.Session["user_afrowid"].ToString());
            cmd.Parameters.AddWithValue("@clicked_at", DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            new HDDatabase().ExecuteCmdObj(cmd, true);
        }
        catch (Exception exc)
        {
            // Failures, including a missing session user, are only logged; the caller sees no
            // error.
            LogWriter.WriteLog("Error : security: logMenuClick() : " + exc.Message);
        }
    }

    public bool checkObjectMenuAccess(string strMenuId)
    {
        try
        {
            SqlCommand cmd = new SqlCommand("select is_accessible from sy_rol_acc where role_id = @role_id and menu_id = @menu_id");
            cmd.Parameters.AddWithValue("@role_id", RoleId);
            cmd.Parameters.AddWithValue("@menu_id", strMenuId);
            // Access needs a row whose is_accessible reads as "True"; with no row, the lookup
            // gives "" and so false.
            return new HDDatabase().GetColumnValue(cmd) == "True";
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : security: checkObjectMenuAccess() : " + exc.Message);
            return false;
        }
    }

    // The record exists in the page set's table and the role may read the page set's object
    public bool checkRecordAccess(string strPK, string strPageSetId)
    {
        try
        {
            DataRow drPage = getFirstPage(strPageSetId);
            // The read right on the object is checked before the record lookup; a page set without
            // pages is denied.
            if (drPage == null || !getObjectRightsForUser(drPage["object_id"].ToString(), "read"))
            {
                return false;
            }
            // Any row with this id in the first page's table grants access.
            SqlCommand cmd = new SqlCommand("select af_row_id from [" + drPage["page_table_name"].ToString() + "] where af_row_id = @af_row_id");
            cmd.Parameters.AddWithValue("@af_row_id", strPK);
            return new HDDatabase().GetColumnValue(cmd) != "";
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : security: checkRecordAccess() : " + exc.Message);
            return false;
        }
    }

    // strRight is one of read, create, edit, delete, change_owner on sy_obj.object_id
    public bool getObjectRightsForUser(string strObjectId, string strRight)
    {
        try
        {
            // A right outside arRights returns false before any SQL is built; e.g. "update" is
            // refused while "edit" is looked up.
            if (Array.IndexOf(arRights, strRight) < 0)
            {
                return false;
            }
            SqlCommand cmd = new SqlCommand("select [" + strRight + "] from sy_obj_acc where role_id = @role_id and object_id = @object_id");
            cmd.Parameters.AddWithValue("@role_id", RoleId);
            cmd.Parameters.AddWithValue("@object_id", strObjectId);
            // The right's column must read "True"; a missing role and object pair gives "" and so
            // false.
            return new HDDatabase().GetColumnValue(cmd) == "True";
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : security: getObjectRightsForUser() : " + exc.Message);
            return false;
        }
    }

    public bool getRightsForMRUObjects(string strPageSetId, string strRight)
    {
        DataRow drPage = getFirstPage(strPageSetId);
        // Returns false when the page set has no pages.
        return drPage != null && getObjectRightsForUser(drPage["object_id"].ToString(), strRight);
    }

    public void getPagesetRights(string strPageSetId, ref bool blnWrite, ref bool blnUpdate, ref bool blnDelete)
    {
        DataRow drPage = getFirstPage(strPageSetId);
        // With no pages, the object id is "", and each right below is still looked up for that id.
        string strObjectId = (drPage == null) ? "" : drPage["object_id"].ToString();
        blnWrite = getObjectRightsForUser(strObjectId, "create");
        blnUpdate = getObjectRightsForUser(strObjectId, "edit");
        blnDelete = getObjectRightsForUser(strObjectId, "delete");
    }

    // The application variables as {@name} keys
    public void loadAppVariables(ref Hashtable htAppVar)
    {
        try
        {
            // A missing userid or user_afrowid throws here, and htAppVar keeps only the keys set
            // before it.
            htAppVar["{@userid}"] = HttpContext.Current.Session["userid"].ToString();
            htAppVar["{@user_afrowid}"] = HttpContext.Current.Session["user_afrowid"].ToString();
            htAppVar["{@roleid}"] = RoleId;
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : security: loadAppVariables() : " + exc.Message);
        }
    }

    private DataRow getFirstPage(string strPageSetId)
    {
        try
        {
            // All of the page set's pages are read, but only the row with the lowest page_seq is
            // used.
            SqlCommand cmd = new SqlCommand("select object_id, page_table_name from sy_pg where page_set_id = @pgs_id order by page_seq");
            cmd.Parameters.AddWithValue("@pgs_id", strPageSetId);
            DataTable dtPage = new HDDatabase().GetDataTable(cmd);
            return (dtPage.Rows.Count > 0) ? dtPage.Rows[0] : null;
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : security: getFirstPage() : " + exc.Message);
            return null;
        }
    }
}
