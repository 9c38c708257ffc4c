/*
 * Writes a page set's captured form data to the database and fills variables into text. The
 * INSERT/UPDATE overload matches each input table to its page by page_id and keeps only the
 * columns that are that page's controls. It then adds audit columns and runs one parameterised
 * statement per row. The other overload deletes one record from every page's table. Both return
 * false on failure and leave the message in ErrorMessage, which each call clears first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

/// <summary>Saves a page set's captured values to the tables its pages name, and fills variables into text.</summary>
public class Master
{
    /// <summary>
    /// Holds the exception message of the last failed ProcessOperation call; it is empty after a
    /// success.
    /// </summary>
    public string ErrorMessage = "";

    // INSERT or UPDATE each row of each table of dsInput into the page_table_name of the page named by the table
    public bool ProcessOperation(DataSet dsPageInfo, DataSet dsInput, string strOperation)
    {
        HDDatabase objDB = new HDDatabase();
        ErrorMessage = "";
        try
        {
            // A missing user_afrowid throws here and is reported as a failure before any row is
            // written.
            string strUser = HttpContext.Current.Session["user_afrowid"].ToString();
            // Every row written by one call shares this UTC timestamp.
            string strNow = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
            foreach (DataTable dt in dsInput.Tables)
            {
                // Quotes are doubled so that a page id containing an apostrophe still filters
                // correctly in DataTable.Select.
                string strPageFilter = "page_id = '" + dt.TableName.Replace("'", "''") + "'";
                DataRow[] drPages = dsPageInfo.Tables["Page"].Select(strPageFilter);
                if (drPages.Length == 0)
                {
                    // An input table whose name matches no page is skipped.
                    continue;
                }
                string strTable = drPages[0]["page_table_name"].ToString();
                List<string> lstColumns = new List<string>();
                foreach (DataRow drCtrl in dsPageInfo.Tables["PageCtrl"].Select(strPageFilter))
                {
                    // Only controls that are also input columns are written; af_row_id is handled
                    // separately below.
                    if (dt.Columns.Contains(drCtrl["control_id"].ToString()))
                    {
                        lstColumns.Add(drCtrl["control_id"].ToString());
                    }
                }
                foreach (DataRow dr in dt.Rows)
                {
                    Dictionary<string, object> dicValues = new Dictionary<string, object>();
                    foreach (string strColumn in lstColumns)
                    {
                        dicValues[strColumn] = dr[strColumn];
                    }
                    // dt must carry an af_row_id column, which CaptureData adds to each table.
                    string strRowId = dr["af_row_id"].ToString();
                    SqlCommand cmd = new SqlCommand();
                    if (strOperation == "INSERT")
                    {
                        if (strRowId == "")
                        {
                            // A row without an id gets a new 16-character key, just as CaptureData
                            // mints one when saving.
                            strRowId = new ScreenReader().getHashKey();
                        }
                        // A non-empty owner supplied by the caller is kept; an absent or empty one
                        // becomes the signed-in user.
                        if (!dicValues.ContainsKey("owner_id") || dicValues["owner_id"].ToString() == "")
                        {
                            dicValues["owner_id"] = strUser;
                        }
                        dicValues["created_at"] = strNow;
                        dicValues["created_by"] = strUser;
                        dicValues["af_row_id"] = strRowId;
                        // Column names and parameter names come from the same keys in the same
                        // order, e.g. keys name and owner_id give insert into [t] ([name],
                        // [owner_id]) values (@name, @owner_id).
                        cmd.CommandText = "insert into [" + strTable + "] ([" + string.Join("], [", dicValues.Keys) + "]) values (@" + string.Join(", @", dicValues.Keys) + ")";
                    }
                    else
                    {
                        dicValues["modified_at"] = strNow;
                        dicValues["modified_by"] = strUser;
                        List<string> lstSet = new List<string>();
                        foreach (string strColumn in dicValues.Keys)
                        {
                            lstSet.Add("[" + strColumn + "] = @" + strColumn);
                        }
                        cmd.CommandText = "update [" + strTable + "] set " + string.Join(", ", lstSet) + " where af_row_id = @af_row_id";
                        // af_row_id is added after the SET list is built, so unless a control is
                        // named af_row_id, it appears only in the WHERE clause.
                        dicValues["af_row_id"] = strRowId;
                    }
                    foreach (KeyValuePair<string, object> kvp in dicValues)
                    {
                        // A parameter is added for every key, including af_row_id, so each @name
                        // in the text has a value.
                        cmd.Parameters.AddWithValue("@" + kvp.Key, kvp.Value);
                    }
                    // Each statement runs on its own connection, so a failure partway leaves the
                    // earlier rows written.
                    objDB.ExecuteCmdObj(cmd, true);
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : Master: ProcessOperation() : " + exc.Message);
            ErrorMessage = exc.Message;
            return false;
        }
        return true;
    }

    // DELETE the record strRowId from each table of the page set
    public bool ProcessOperation(DataSet dsPageSetInfo, string strRowId, string strOperation)
    {
        ErrorMessage = "";
        try
        {
            // One delete runs per page, in the order of the Page table; a failure stops the loop
            // with the earlier deletes already done.
            foreach (DataRow drPage in dsPageSetInfo.Tables["Page"].Rows)
            {
                SqlCommand cmd = new SqlCommand("delete from [" + drPage["page_table_name"].ToString() + "] where af_row_id = @af_row_id");
                cmd.Parameters.AddWithValue("@af_row_id", strRowId);
                new HDDatabase().ExecuteCmdObj(cmd, true);
            }
        }
        catch (Exception exc)
        {
            // strOperation only labels this log line; the delete runs whatever its value.
            LogWriter.WriteLog("Error : Master: ProcessOperation() " + strOperation + " : " + exc.Message);
            ErrorMessage = exc.Message;
            return false;
        }
        return true;
    }

    // The text with each key of htVars ({!name}) and each application variable ({@name}) replaced by its value
    public string ReplaceVariables(string strText, ref Hashtable htVars)
    {
        try
        {
            Hashtable htAppVar = new Hashtable();
            new security().loadAppVariables(ref htAppVar);
            // The caller's variables are replaced first, then the application ones; keys are
            // matched as plain text wherever they occur in the text.
            foreach (Hashtable htTable in new Hashtable[] { htVars, htAppVar })
            {
                foreach (DictionaryEntry de in htTable)
                {
                    strText = strText.Replace(de.Key.ToString(), de.Value.ToString());
                }
            }
        }
        catch (Exception exc)
        {
            // A null value makes ToString throw, and the text is then returned with only the
            // replacements made so far.
            LogWriter.WriteLog("Error : Master: ReplaceVariables() : " + exc.Message);
        }
        return strText;
    }
}
