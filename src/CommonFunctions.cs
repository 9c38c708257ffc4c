using System.Web;

public class CommonFunctions
{
    // Text made safe to stand inside page markup
    public static string SafeEncode(string strText)
    {
        return HttpUtility.HtmlEncode(strText ?? "");
    }
}
