using System;
using System.Data.SqlClient;
using System.Web;

/// <summary>The header icon of a page set (sy_pgs.icon_id in sy_ss_icon).</summary>
public class PageIcons
{
    public static string strdefaulticon = "Images/icon_default.gif";

    // img markup of the page set's icon, intSize * 16 pixels square
    public string geticontextfrompageset(string strPageSetId, int intSize)
    {
        SqlCommand cmd = new SqlCommand("select i.icon_url from sy_pgs s join sy_ss_icon i on s.icon_id = i.af_row_id where s.pgs_id = @pgs_id");
        cmd.Parameters.AddWithValue("@pgs_id", strPageSetId);
        string strIcon = new HDDatabase().GetColumnValue(cmd);
        if (strIcon == "")
        {
            strIcon = strdefaulticon;
        }
        return "<img src=\"" + HttpUtility.HtmlAttributeEncode(strIcon) + "\" width=\"" + (intSize * 16) + "\" height=\"" + (intSize * 16) + "\" alt=\"\"></img>";
    }
}
