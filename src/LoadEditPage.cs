/*
 * Looks up the user_id of the sy_usr row with the given af_row_id, returning "" when no row
 * matches or when the query fails, after logging the error.
 */
using System;
using System.Data.SqlClient;

/// <summary>Values shown when a record opens for editing.</summary>
public class LoadEditPage
{
    public string GetUserIDFromAfrowid(string strAfRowId)
    {
        try
        {
            SqlCommand cmd = new SqlCommand("select user_id from sy_usr where af_row_id = @af_row_id");
            cmd.Parameters.AddWithValue("@af_row_id", strAfRowId);
            return new HDDatabase().GetColumnValue(cmd);
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : LoadEditPage: GetUserIDFromAfrowid() : " + exc.Message);
            return "";
        }
    }
}
