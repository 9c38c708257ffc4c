using System;
using System.Web;

public class Navigator
{
    // The grid URL of the page set named in the current URL, "" when it names none
    public static string getURL(string strCurrentUrl)
    {
        try
        {
            Uri uriCurrent = new Uri(strCurrentUrl);
            var qsCurrent = HttpUtility.ParseQueryString(uriCurrent.Query);
            if ((qsCurrent["pgs_id"] ?? "") == "")
            {
                return "";
            }
            return "DisplayGrid.aspx?pgs_id=" + HttpUtility.UrlEncode(qsCurrent["pgs_id"]) + "&mn=" + HttpUtility.UrlEncode(qsCurrent["mn"] ?? "");
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : Navigator: getURL() : " + exc.Message);
            return "";
        }
    }
}
