using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>Runs SQL on the application database named by the "dbcon" connection string.</summary>
public class HDDatabase
{
    public static string ConnectionString
    {
        get { return ConfigurationManager.ConnectionStrings["dbcon"].ConnectionString; }
    }

    public DataSet GetDataset(string strSql)
    {
        return GetDataset(new SqlCommand(strSql));
    }

    // A batch of several selects gives one table each, in order
    public DataSet GetDataset(SqlCommand cmd)
    {
        DataSet dsResult = new DataSet();
        try
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                cmd.Connection = conn;
                new SqlDataAdapter(cmd).Fill(dsResult);
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : HDDatabase: GetDataset() : " + exc.Message + " : " + cmd.CommandText);
            throw;
        }
        return dsResult;
    }

    public DataTable GetDataTable(string strSql)
    {
        return GetDataTable(new SqlCommand(strSql));
    }

    public DataTable GetDataTable(SqlCommand cmd)
    {
        DataSet dsResult = GetDataset(cmd);
        return (dsResult.Tables.Count > 0) ? dsResult.Tables[0] : new DataTable();
    }

    public string GetColumnValue(string strSql)
    {
        return GetColumnValue(new SqlCommand(strSql));
    }

    // First column of the first row, "" when there is none
    public string GetColumnValue(SqlCommand cmd)
    {
        DataTable dtResult = GetDataTable(cmd);
        return (dtResult.Rows.Count > 0 && dtResult.Columns.Count > 0) ? dtResult.Rows[0][0].ToString() : "";
    }

    // Runs a command that the caller built without a connection; blnDispose disposes it afterwards
    public int ExecuteCmdObj(SqlCommand cmd, bool blnDispose)
    {
        try
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                cmd.Connection = conn;
                return cmd.ExecuteNonQuery();
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : HDDatabase: ExecuteCmdObj() : " + exc.Message + " : " + cmd.CommandText);
            throw;
        }
        finally
        {
            if (blnDispose)
            {
                cmd.Dispose();
            }
        }
    }
}
