/*
 * Walks a control tree depth-first and disables each text box, list, check box or button so a page
 * shows read-only.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

public class DynamicDisplayI
{
    // Disables every input control of the page
    public void disableControls(Control ctlParent)
    {
        try
        {
            foreach (Control ctl in ctlParent.Controls)
            {
                if (ctl is TextBox || ctl is ListControl || ctl is CheckBox || ctl is IButtonControl)
                {
                    ((WebControl)ctl).Enabled = false;
                }
                // Every child is visited, not only matched ones, so inputs nested in panels or
                // cells are reached.
                disableControls(ctl);
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : DynamicDisplayI: disableControls() : " + exc.Message);
        }
    }
}
