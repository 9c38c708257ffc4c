/*
 * Turns a posted form into a DataSet that Master.ProcessOperation can save. For each page in the
 * metadata, it builds a single-row table named by page_id. It reads controls named
 * <page_id>_<control_id> from the content placeholder. Validation problems are collected into
 * errormessage rather than thrown, so callers should check errormessage after CaptureData returns.
 */
using System;
using System.Data;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

/// <summary>Reads a page set's values off the form, one table per page, checked against the page's metadata.</summary>
public class ScreenReader
{
    /// <summary>
    /// Cleared by each CaptureData call; it then holds the space-separated validation messages or
    /// an exception message.
    /// </summary>
    public string errormessage = "";

    // A new random 16-character lower-case hex key
    public string getHashKey()
    {
        // Takes the first 16 of the GUID's 32 hex digits.
        return Guid.NewGuid().ToString("N").Substring(0, 16);
    }

    // One table per page named by its page_id, with one row: af_row_id and each control's value from <page_id>_<control_id>
    public DataSet CaptureData(string strPageSetId, HtmlForm frmObj, DataSet dsPageInfo, bool isSave)
    {
        DataSet dsInput = new DataSet();
        errormessage = "";
        try
        {
            // Controls are looked up under ContentPlaceHolder3 when the form has one, and in the
            // form itself otherwise.
            Control ctlContent = frmObj.FindControl("ContentPlaceHolder3") ?? frmObj;
            foreach (DataRow drPage in dsPageInfo.Tables["Page"].Rows)
            {
                string strPageId = drPage["page_id"].ToString();
                DataRow[] drCtrls = dsPageInfo.Tables["PageCtrl"].Select("page_id = '" + strPageId.Replace("'", "''") + "'");
                DataTable dt = new DataTable(strPageId);
                dt.Columns.Add("af_row_id");
                foreach (DataRow drCtrl in drCtrls)
                {
                    // Columns are typed object so that a check box's bool and a text value can
                    // share the row.
                    dt.Columns.Add(drCtrl["control_id"].ToString(), typeof(object));
                }
                DataRow dr = dt.NewRow();
                string strAfRowId = getValue(ctlContent.FindControl(strPageId + "_af_row_id")).ToString();
                // Only a save mints a key for a page that has no id; otherwise an empty id stays
                // empty.
                dr["af_row_id"] = (strAfRowId == "" && isSave) ? getHashKey() : strAfRowId;
                foreach (DataRow drCtrl in drCtrls)
                {
                    // A control that is missing or of an unhandled type reads as "", so a
                    // mandatory field missing from the form is reported as empty.
                    object objValue = getValue(ctlContent.FindControl(strPageId + "_" + drCtrl["control_id"].ToString()));
                    // The value is stored even when it fails its check.
                    checkValue(drCtrl, objValue.ToString());
                    dr[drCtrl["control_id"].ToString()] = objValue;
                }
                dt.Rows.Add(dr);
                dsInput.Tables.Add(dt);
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : ScreenReader: CaptureData() : " + exc.Message);
            errormessage = exc.Message;
        }
        return dsInput;
    }

    private object getValue(Control ctl)
    {
        if (ctl is TextBox) return ((TextBox)ctl).Text.Trim();
        if (ctl is ListControl) return ((ListControl)ctl).SelectedValue;
        if (ctl is CheckBox) return ((CheckBox)ctl).Checked;
        if (ctl is HiddenField) return ((HiddenField)ctl).Value;
        return "";
    }

    // Names the value the control's metadata refuses: mandatory and empty, or not a number / date for its type
    private void checkValue(DataRow drCtrl, string strValue)
    {
        string strName = drCtrl["control_name"].ToString();
        string strType = drCtrl["control_attrib_type"].ToString().ToUpper();
        string strError = "";
        if (strValue == "")
        {
            // A field counts as mandatory only when the text of is_mandatory is exactly "True".
            strError = (drCtrl["is_mandatory"].ToString() == "True") ? strName + " is mandatory." : "";
        }
        else if (strType == "NU" && !decimal.TryParse(strValue, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal decValue))
        {
            strError = strName + " must be a number.";
        }
        else if ((strType == "DA" || strType == "DT") && !DateTime.TryParse(strValue, out DateTime dtmValue))
        {
            strError = strName + " must be a date.";
        }
        if (strError != "")
        {
            // Messages are joined with single spaces, e.g. "Name is mandatory. Age must be a
            // number."
            errormessage += ((errormessage == "") ? "" : " ") + strError;
        }
    }
}
