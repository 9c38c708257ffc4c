using System;
using System.Data;
using System.Data.SqlClient;

/// <summary>Reads a page set's metadata: its pages and their controls.</summary>
public class PageInfoLoad
{
    // Table "Page": the page set's pages in order; table "PageCtrl": their controls, page_id being the page's page_id
    public DataSet GetPageSetPageCtrlInfo(string strPageSetId)
    {
        DataSet dsPageInfo = new DataSet();
        try
        {
            SqlCommand cmd = new SqlCommand("select af_row_id, page_id, page_set_id, page_seq, page_table_name, object_id, page_desc from sy_pg where page_set_id = @pgs_id order by page_seq;" +
                "select c.af_row_id, p.page_id, c.control_id, c.control_name, c.control_attrib_type, c.control_bind_id, c.is_mandatory, c.control_seq from sy_pg_ctr c join sy_pg p on c.page_id = p.af_row_id where p.page_set_id = @pgs_id order by p.page_seq, c.control_seq;");
            cmd.Parameters.AddWithValue("@pgs_id", strPageSetId);
            dsPageInfo = new HDDatabase().GetDataset(cmd);
            dsPageInfo.Tables[0].TableName = "Page";
            dsPageInfo.Tables[1].TableName = "PageCtrl";
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : PageInfoLoad: GetPageSetPageCtrlInfo() : " + exc.Message);
        }
        return dsPageInfo;
    }
}
