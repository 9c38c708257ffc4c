/*
 * Builds the search icon link that sits beside a lookup field. Clicking it opens Lookup.aspx in a
 * popup and passes the client ids of the fields that the popup fills.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

public class PageCommonFunctions
{
    // Adds to the cell the link that opens the lookup lookupId for the field, which fills the hidden field and the text box named
    public void AddSearchLink(ref HtmlTableCell td, string strField, string strHiddenId, string strTextId, string strLookupId)
    {
        try
        {
            // When a control is found in the cell, its rendered ClientID is passed; otherwise the
            // given id is passed unchanged.
            Control ctlHidden = td.FindControl(strHiddenId);
            Control ctlText = td.FindControl(strTextId);
            HtmlAnchor lnkSearch = new HtmlAnchor();
            lnkSearch.ID = "lnk_search_" + strField;
            lnkSearch.HRef = "#";
            lnkSearch.InnerHtml = "<img src=\"Images/lookup.gif\" alt=\"Search\" border=\"0\"></img>";
            // Each query value is URL-encoded, and return false keeps the "#" link from
            // navigating.
            lnkSearch.Attributes.Add("onclick", "window.open('Lookup.aspx?lkp_id=" + HttpUtility.UrlEncode(strLookupId) + "&fld=" + HttpUtility.UrlEncode(strField) +
                "&hid=" + HttpUtility.UrlEncode(ctlHidden == null ? strHiddenId : ctlHidden.ClientID) + "&txt=" + HttpUtility.UrlEncode(ctlText == null ? strTextId : ctlText.ClientID) +
                "','Lookup','width=500,height=400,scrollbars=yes');return false;");
            td.Controls.Add(lnkSearch);
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : PageCommonFunctions: AddSearchLink() : " + exc.Message);
        }
    }
}
