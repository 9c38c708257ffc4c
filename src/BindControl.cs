using System;
using System.Data.SqlClient;

/// <summary>Bind definitions (sy_bnd): the SQL that fills a list, giving columns Fld (text) and Val (value).</summary>
public class BindControl
{
    public string GetBindSql(string strBindId)
    {
        try
        {
            SqlCommand cmd = new SqlCommand("select bind_sql from sy_bnd where af_row_id = @bind_id");
            cmd.Parameters.AddWithValue("@bind_id", strBindId);
            return new HDDatabase().GetColumnValue(cmd);
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : BindControl: GetBindSql() : " + exc.Message);
            return "";
        }
    }
}
