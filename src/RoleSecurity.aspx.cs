/*
 * Edits one role record together with its grants: which menu entries, reports and quick links the
 * role can open, and its read, create, edit, delete and change-owner rights for each object.
 * Page_Load checks the session and access, loads page-set metadata into dsePageInfo and rebuilds
 * the checkbox grids from dsChildElement on each load that passes those checks. On a first request
 * it also fills the form and ticks the boxes from stored grants. Save and update write the role
 * through Master, and SaveChildElement then turns changed checkboxes into one batch of UPDATE and
 * INSERT statements bound to @role_id. VMODE=1 makes the form read-only and adds edit, copy and
 * delete buttons.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using System.Data.SqlClient;

public partial class RoleSecurity : System.Web.UI.Page
{
    DataSet dseInputInfo = new DataSet();
    /// <summary>
    /// Page-set metadata from PageInfoLoad, loaded on each Page_Load that passes the access checks.
    /// Code reads it as both "Page" and "page". DataTableCollection falls back to a
    /// case-insensitive name match, so both reach one table as long as no two tables differ only by
    /// case. "PageCtrl" supplies the dashboard binding.
    /// </summary>
    DataSet dsePageInfo = new DataSet();
    /// <summary>
    /// Four result sets from LoadChildElements in query order: menus, objects, reports, quick
    /// links. Every item has a row. The grant columns are DBNull where the role has no grant row,
    /// and rol_af_row_id is the grant row's own key or empty.
    /// </summary>
    DataSet dsChildElement;
    /// <summary>
    /// The master page's Form1, null when the master has none. Every checkbox and button-label
    /// lookup goes through its ContentPlaceHolder3, because FindControl searches one naming
    /// container and the grids sit inside that placeholder.
    /// </summary>
    HtmlForm frmObj;
    /// <summary>
    /// Security helper built at the start of Page_Load. It supplies the session expiry URL, the
    /// menu click logging and the menu and record access checks.
    /// </summary>
    security hdds;
    /// <summary>
    /// The pgs_id query value, set in Page_Load. Screen capture, page-set rights and the print URL
    /// all use it.
    /// </summary>
    string strPageSetId;

    /// <summary>
    /// ASP.NET accepts a Theme change only during PreInit, so it is read from the session here.
    /// Convert.ToString turns a missing session value into an empty string rather than throwing.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        Theme = Convert.ToString(Session["theme"]);
        Title = "MaxBlox";
    }
    /// <summary>
    /// Runs on first requests and postbacks alike. Each access check that fails shows a message,
    /// hides TABLE1 and returns before any metadata, grid or form data is loaded.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        hdds = new security();
        lblMessage.Text = "";
        // Response.Redirect with one argument ends the response. A missing userid therefore never
        // reaches the ToString comparison below, which handles an empty value instead.
        if (Session["userid"] == null)
        {
            Response.Redirect(hdds.SessionExpiryURL);
        }
        if (Session["userid"].ToString() == "")
        {
            Response.Redirect((hdds.SessionExpiryURL));
        }
        // log Menu item click if mn parameter exist
        if (Request.QueryString["mn"] != null)
        {
            // The click is logged before the menu access check, so refused attempts are recorded
            // as well.
            hdds.logMenuClick(Request.QueryString["mn"].ToString());
        }

        //check object access against user
        if (Request.QueryString["mn"] != null)
        {
            // A refused menu stops the load here, and the grids and form data are never built for
            // this request.
            if (!hdds.checkObjectMenuAccess(Request.QueryString["mn"]))
            {
                lblMessage.Text = wrapItAsMessage("<img src=\"Images/info.gif\" alt=\"\"></img>&nbsp;You do not have sufficient access permission.", true);
                TABLE1.Visible = false;// just to give the user the friendly tip that he does not have the rights
                return;
            }
        }
        // The record check runs only when both the record key and the page set are given. A
        // new-record request without PK skips it.
        if (Request.QueryString["PK"] != null && Request.QueryString["pgs_id"] != null)
        {
            if (!hdds.checkRecordAccess(Request.QueryString["PK"].ToString(), Request.QueryString["pgs_id"].ToString()))
            {
                lblMessage.Text = wrapItAsMessage("<img src=\"Images/info.gif\" alt=\"\"></img>&nbsp;You do not have sufficient access permission.", true);
                TABLE1.Visible = false;// just to give the user the friendly tip that he does not have the rights
                return;
            }
        }

        // Later checkbox and button lookups in setData, SaveChildElement, isViewMode and
        // putPrintButtons all go through frmObj, so it is resolved before any of them run.
        if (this.Master.FindControl("Form1") != null)
        {
            frmObj = (HtmlForm)this.Master.FindControl("Form1");
        }

        // pgs_id is required from here on: a missing value makes ToString throw, and nothing in
        // Page_Load catches it.
        strPageSetId = Request.QueryString["pgs_id"].ToString();
        PageInfoLoad objPIL = new PageInfoLoad();
        // Loads the page and control rows that getData, LoadDashboardCombo, the tooltip and the
        // override checks read.
        dsePageInfo = objPIL.GetPageSetPageCtrlInfo(strPageSetId);

        // Called on postbacks too. The checkboxes are dynamic controls and must be recreated with
        // the same IDs on each request. Only then can ASP.NET restore their posted checked state
        // before btnSave_Click or btnUpdate_Click reads them.
        LoadChildElements();
        // First-request setup only; afterwards view state keeps the dropdown items, label texts
        // and checkbox ticks. The order matters. Owner defaults are set first, and
        // checkEditOperation may then overwrite them from the record and set the header text.
        // getpageicons then prefixes an icon to that header text.
        if (!this.Page.IsPostBack)
        {
            // Bind dashboard combo
            LoadDashboardCombo();
            //Check for Change Owner in Obj Access
            loadOwneridDropDown();
            // Enables the owner text box and its search link only when the user holds the
            // change_owner right on the page set.
            CheckForChangeOwner();
            // Check weather the Edit or Save Operation
            checkEditOperation();
            // Get icons from table sy_ss_icon         
            getpageicons();
        }
        // Display Tooltips 
        AddPageToolTip(dsePageInfo.Tables["Page"].Rows[0], ref lblHeader);

        // View mode parameter check
        isViewMode();
    }

    /// <summary>
    /// Builds the menu, object, report and quick-link grids from one four-statement query. Each
    /// item gets a checkbox whose ID is a kind prefix plus the item's af_row_id, and setData and
    /// SaveChildElement rebuild that ID to reach the box. Errors are only logged, so a failure can
    /// leave the grids partly filled.
    /// </summary>
    private void LoadChildElements()
    {
        HDDatabase oHDB = new HDDatabase();
        string strRoleID = "";
        try
        {
            if (Request.QueryString["PK"] != null)
            {
                // Single quotes are doubled so that SQL reads each one as a literal quote
                // character inside the quoted role key.
                strRoleID = Request.QueryString["PK"].ToString().Replace("'", "''");
            }
            // The role filter sits in the LEFT JOIN's ON clause, so every menu, object, report and
            // quick link is kept and a missing grant shows up as DBNull columns. Menus and objects
            // join on menu_id and object_id, reports and quick links on the item's af_row_id, and
            // SaveChildElement inserts with the same keys. The statement order fixes the table
            // order in dsChildElement.
            dsChildElement = oHDB.GetDataset("SELECT a.af_row_id, a.menu_id, a.menu_name, b.is_accessible, b.role_id, b.modified_at, b.af_row_id as rol_af_row_id FROM sy_mnu a LEFT JOIN sy_rol_acc b ON a.menu_id = b.menu_id and b.role_id = '" + strRoleID + "' order by a.menu_name asc;SELECT a.af_row_id, a.object_id, a.object_name, b.role_id, b.[read], b.[create], b.edit, b.[delete], b.change_owner, b.modified_at, b.af_row_id as rol_af_row_id FROM sy_obj a LEFT JOIN sy_obj_acc b ON a.object_id = b.object_id and b.role_id = '" + strRoleID + "' order by a.object_name asc;SELECT a.af_row_id, a.rpt_id, a.rpt_name, b.is_accessible, b.role_id, b.modified_at, b.af_row_id as rol_af_row_id FROM sy_report a LEFT JOIN sy_report_acc b ON a.af_row_id = b.report_id and b.role_id = '" + strRoleID + "' order by a.rpt_name asc;SELECT a.af_row_id, a.link_name, b.is_accessible, b.role_id, b.modified_at, b.af_row_id as rol_af_row_id FROM sy_quick_links a LEFT JOIN sy_quick_link_access b ON a.af_row_id = b.quick_link and b.role_id = '" + strRoleID + "' order by a.link_name asc;");
            // Render menu and object access datatable
            bool blnViewMode = false;

            // VMODE must be exactly "1"; any other value leaves the boxes enabled.
            if (((System.Web.HttpContext.Current.Request.QueryString["VMODE"] != null)) && (System.Web.HttpContext.Current.Request.QueryString["VMODE"] == "1"))
            {
                //view mode
                blnViewMode = true;
            }

            HtmlTableRow tr = null;
            HtmlTableCell td = null;
            // Tables are told apart by their columns rather than their position. Only the object
            // table has a read column, and the other three are recognised by menu_id, rpt_id or
            // link_name.
            foreach (DataTable dt in dsChildElement.Tables)
            {
                if (!dt.Columns.Contains("read"))
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];
                        // x alternates 0 and 1 to stripe the rows. Row i=0 gets Grid_Row0 and i=3
                        // gets Grid_Row1. onMouseOut restores that same class after the hover
                        // class Grid_Scroll_BG.
                        int x = i % 2;
                        tr = new HtmlTableRow();
                        tr.VAlign = "middle";
                        tr.Height = "25px";
                        tr.Attributes.Add("Class", "Grid_Row" + x);
                        tr.Attributes.Add("onMouseOver", "this.className='Grid_Scroll_BG'");
                        tr.Attributes.Add("onMouseOut", ("this.className='Grid_Row" + (x + "'")));
                        td = new HtmlTableCell();
                        td.VAlign = "middle";
                        td.Align = "left";
                        td.Width = "60%";
                        td.Controls.Add(new LiteralControl("&nbsp;"));
                        // Menu, report and quick-link rows share this layout: a 60% name cell
                        // followed by a 40% checkbox cell.
                        if (dt.Columns.Contains("menu_id"))
                        {
                            td.Controls.Add(new LiteralControl(row["menu_name"].ToString()));
                        }
                        else if (dt.Columns.Contains("rpt_id"))
                        {
                            td.Controls.Add(new LiteralControl(row["rpt_name"].ToString()));
                        }
                        else if (dt.Columns.Contains("link_name"))
                        {
                            td.Controls.Add(new LiteralControl(row["link_name"].ToString()));
                        }
                        tr.Cells.Add(td);
                        td = new HtmlTableCell();
                        td.VAlign = "middle";
                        td.Align = "left";
                        td.Width = "40%";
                        CheckBox chk = new CheckBox();
                        // The ID uses only the chk_access_ prefix and af_row_id, for menus,
                        // reports and quick links alike. setData and SaveChildElement search for
                        // exactly this string.
                        chk.ID = ("chk_access_" + row["af_row_id"].ToString());
                        if (blnViewMode)
                        {
                            // In view mode the boxes still show the grants but cannot be changed;
                            // isViewMode also hides the save and update buttons.
                            chk.Enabled = false;
                        }
                        td.Controls.Add(chk);
                        tr.Cells.Add(td);
                        // to insert row in table with ID (tb_Menu/tb_report/tb_quick_lons) we are checking DataTable Column name for Task, Report and Quick Links
                        if (dt.Columns.Contains("menu_id"))
                        {
                            // The row goes to the grid matching its table kind, using the same
                            // column checks as the name cell above.
                            tb_Menu.Rows.Add(tr);
                        }
                        else if (dt.Columns.Contains("rpt_id"))
                        {
                            tb_report.Rows.Add(tr);
                        }
                        else if (dt.Columns.Contains("link_name"))
                        {
                            tb_quick_links.Rows.Add(tr);
                        }
                    }
                }
                else
                {
                    // Render object access datatable
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];
                        int x = i % 2;
                        // Object rows get five checkboxes, one per right, in the order read,
                        // create, edit, delete, change owner.
                        tr = new HtmlTableRow();
                        tr.VAlign = "middle";
                        tr.Height = "25px";
                        tr.Attributes.Add("Class", "Grid_Row" + x);
                        tr.Attributes.Add("onMouseOver", "this.className='Grid_Scroll_BG'");
                        tr.Attributes.Add("onMouseOut", ("this.className='Grid_Row" + (x + "'")));
                        td = new HtmlTableCell();
                        td.VAlign = "middle";
                        td.Align = "left";
                        // Cell widths add up to 100%: 45% for the name, four 10% cells for read,
                        // create, edit and delete, and 15% for change owner.
                        td.Width = "45%";
                        td.Controls.Add(new LiteralControl("&nbsp;"));
                        td.Controls.Add(new LiteralControl(row["object_name"].ToString()));
                        tr.Cells.Add(td);
                        td = new HtmlTableCell();
                        td.VAlign = "middle";
                        td.Align = "left";
                        td.Width = "10%";
                        CheckBox chk1 = new CheckBox();
                        // Each right has its own prefix (chk_read_, chk_create_, chk_edit_,
                        // chk_delete_, chk_change_owner_) followed by the object's af_row_id.
                        // setData and SaveChildElement use that ID to find the box.
                        chk1.ID = ("chk_read_" + row["af_row_id"].ToString());
                        if (blnViewMode)
                        {
                            chk1.Enabled = false;
                        }
                        td.Controls.Add(chk1);
                        tr.Cells.Add(td);
                        td = new HtmlTableCell();
                        td.VAlign = "middle";
                        td.Align = "left";
                        td.Width = "10%";
                        CheckBox chk2 = new CheckBox();
                        chk2.ID = ("chk_create_" + row["af_row_id"].ToString());
                        if (blnViewMode)
                        {
                            chk2.Enabled = false;
                        }
                        td.Controls.Add(chk2);
                        tr.Cells.Add(td);
                        td = new HtmlTableCell();
                        td.VAlign = "middle";
                        td.Align = "left";
                        td.Width = "10%";
                        CheckBox chk3 = new CheckBox();
                        chk3.ID = ("chk_edit_" + row["af_row_id"].ToString());
                        if (blnViewMode)
                        {
                            chk3.Enabled = false;
                        }
                        td.Controls.Add(chk3);
                        tr.Cells.Add(td);
                        td = new HtmlTableCell();
                        td.VAlign = "middle";
                        td.Align = "left";
                        td.Width = "10%";
                        CheckBox chk4 = new CheckBox();
                        chk4.ID = ("chk_delete_" + row["af_row_id"].ToString());
                        if (blnViewMode)
                        {
                            chk4.Enabled = false;
                        }
                        td.Controls.Add(chk4);
                        tr.Cells.Add(td);
                        td = new HtmlTableCell();
                        td.VAlign = "middle";
                        td.Align = "left";
                        td.Width = "15%";
                        CheckBox chk5 = new CheckBox();
                        chk5.ID = ("chk_change_owner_" + row["af_row_id"].ToString());
                        if (blnViewMode)
                        {
                            chk5.Enabled = false;
                        }
                        td.Controls.Add(chk5);
                        tr.Cells.Add(td);
                        // Every object row goes to tb_object.
                        tb_object.Rows.Add(tr);
                    }
                }
            }
            // The quick-link section is made visible only when the logged-in user's role is the
            // root role. For other users the rows are still built but keep the visibility the
            // markup gives them. A missing roleid in the session throws and is logged by the catch
            // below.
            string roleid = HttpContext.Current.Session["roleid"].ToString();
            string root_id = SecurityFilter.RootRoleId;
            if (roleid == root_id)
            {
                 tab_quick_links.Visible = true;
                 tb_quick_links.Visible = true;
            }
            
        }
        catch (Exception exc)
        {
            // Errors are only logged; the page still renders whatever rows were added before the
            // failure.
            LogWriter.WriteLog("Error : RoleSecurity: LoadChildElements() " + exc.Message);
        }

    }

    /// <summary>
    /// Fills the default dashboard list with a blank first item, then the rows of the 'Default
    /// Dashboard' control's bind SQL, shown by Fld and valued by Val. With no such control,
    /// Select(...)[0] throws and the catch leaves the list untouched. With an empty bind ID only
    /// the blank item is added.
    /// </summary>
    private void LoadDashboardCombo()
    {
        BindControl bindControl = new BindControl();
        HDDatabase objDB = new HDDatabase();
        DataTable dtDashboard = new DataTable();
        try
        {
            DataRow drCtrl = dsePageInfo.Tables["PageCtrl"].Select("control_name = 'Default Dashboard'")[0];
            string strBIndID = drCtrl["control_bind_id"].ToString();
            if (strBIndID != "")
            {
                dtDashboard = objDB.GetDataTable(bindControl.GetBindSql(strBIndID));
            }

            p_rol_default_dashboard.Items.Clear();
            // The blank entry lets a role have no default dashboard.
            p_rol_default_dashboard.Items.Add(new ListItem("", ""));
            if (dtDashboard != null)
            {
                // Select with an empty filter returns every row, and the sort expression orders
                // them by Fld ascending.
                foreach (DataRow dr in dtDashboard.Select("", "Fld asc"))
                {
                    ListItem ddlItem = new ListItem(dr["Fld"].ToString(), dr["Val"].ToString());
                    p_rol_default_dashboard.Items.Add(ddlItem);
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: LoadDashboardCombo() : " + exc.Message);
        }
        finally
        {
            dtDashboard.Dispose();
        }
    }

    /// <summary>
    /// Chooses between edit and insert mode on the first request. A PK loads the record and fills
    /// the form. CPY=0 then relabels the page as a copy and clears isEdit, so Save rather than
    /// Update is shown and the copy is inserted. For ?PK=X&amp;CPY=0 the header goes from Edit to
    /// Copy, setData runs with true and takes its copy branch, and btnSave appears. Returns false
    /// only after logging an exception.
    /// </summary>
    private bool checkEditOperation()
    {
        bool isEdit = false;
        try
        {
            if (!IsPostBack)
            {
                //to check query string and whether to do a insert or edit
                if (Request.QueryString["PK"] != null)
                {
                    lblHeader.Text = "Role Details - Edit";
                    // If Primary key is available then retrive the data and display in the edit mode
                    isEdit = true;

                    // getData returns false after an exception or when some page's object lacks
                    // read rights. The form then stays empty.
                    if (getData())
                    {
                        setData(isEdit);
                    }
                   
                }

                if (Request.QueryString["CPY"] != null)
                {
                    if (Request.QueryString["CPY"] == "0")
                    {
                        // Copy operation row AfRowId
                        lblHeader.Text = "Role Details - Copy";
                        isEdit = false;
                    }
                }

                // One pair of buttons, top and bottom, stays visible to match the mode chosen
                // above.
                if (isEdit)
                {
                    //remove save buttons
                    btnSave.Visible = false;
                    btnSave_bottom.Visible = false;
                    btnUpdate.Visible = true;
                    btnUpdate_bottom.Visible = true;
                }
                else
                {
                    btnUpdate.Visible = false;
                    btnUpdate_bottom.Visible = false;
                    btnSave.Visible = true;
                    btnSave_bottom.Visible = true;
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error :RoleSecurity: checkEditOperation() " + exc.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Locks the role fields and every save and update button. getData calls it when the user lacks
    /// read rights on a page's object.
    /// </summary>
    private void disableControls()
    {
        try
        {
            p_rol_role_id.Enabled = false;
            p_rol_role_name.Enabled = false;
            p_rol_default_dashboard.Enabled = false;
            btnSave.Enabled = false;
            btnUpdate.Enabled = false;
            btnSave_bottom.Enabled = false;
            btnUpdate_bottom.Enabled = false;

        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error: RoleSecurity: disableControls() : " + exc.Message);
        }
    }
   
    /// <summary>
    /// Reads the record for each page of the page set whose object the user may read, one table per
    /// page named by page_id, added in page order. setData's Tables[0] is therefore the first
    /// readable page. Any page without read rights disables the form and makes the result false, so
    /// setData is skipped.
    /// </summary>
    private bool getData()
    {
        HDDatabase objDB = new HDDatabase();
        bool blnRights = true;

        try
        {
            // Go through all the pages in the page set and only objects that we have read rights will be queried for data
            foreach (DataRow dr in dsePageInfo.Tables["page"].Rows)
            {
                // Check for read right before reading the data for the object
                // Future: We need to introduce a overridden data read function to pass in the list of records for which
                // we really need to do querying

                if ((hdds.getObjectRightsForUser(dr["object_id"].ToString(), "read")) == true)
                {
                    // The table name comes from page metadata and the key from PK with its quotes
                    // doubled. The query selects the rows whose af_row_id equals that key.
                    DataTable dt = objDB.GetDataTable("select * from " + dr["page_table_name"].ToString() + " where af_row_id = '" + Request.QueryString["PK"].ToString().Replace("'", "''") + "'");
                    dt.TableName = dr["page_id"].ToString();
                    // A copy is added so that it can join this DataSet whichever DataSet the
                    // returned table belongs to, because DataTableCollection.Add rejects a table
                    // already owned by another.
                    dseInputInfo.Tables.Add(dt.Copy());
                }
                else
                {
                    disableControls();
                    blnRights = false;
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error: RoleSecurity: getData() : " + exc.Message);
            return false;
        }
        return blnRights;
    }

    /// <summary>
    /// Prefixes the page set's icon HTML, fetched with the argument 2 as given, to the header text
    /// chosen by checkEditOperation. On failure a default icon image is prefixed instead, so the
    /// header keeps its text either way.
    /// </summary>
    private void getpageicons()
    {
        PageIcons pi = new PageIcons();
        try
        {
            lblHeader.Text = ("&nbsp;" + pi.geticontextfrompageset(Request.QueryString["pgs_id"].ToString(), 2) + ("&nbsp;" + lblHeader.Text));
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog(("Error : RoleSecurity: getpageicons() " + exc.Message));
            // set default value if exception
            lblHeader.Text = ("<img src=" + (PageIcons.strdefaulticon + "></img>&nbsp;") + lblHeader.Text);
        }
        finally
        {
            pi = null;
        }
    }

    /// <summary>
    /// Copies the first captured row into the form and ticks the grant boxes. When CPY is present,
    /// the role gets a fresh af_row_id from ScreenReader and the current user as owner. Saving then
    /// inserts a new role instead of overwriting the source. Otherwise the record's own key and
    /// owner are kept. Role ID, name and dashboard come from the record in both cases.
    /// </summary>
    private void setData(bool IsEdit)
    {
        try
        {
            // Tables[0] throws when getData added no table; the catch below logs it and the form
            // stays blank.
            if (dseInputInfo.Tables[0] != null && dseInputInfo.Tables[0].Rows.Count > 0)
            {
                if (IsEdit)
                {
                    if (Request.QueryString["CPY"] != null)
                    {
                        //if copy operation need to generate the af_row_id first that should be used as the hash key for opening the page in Edit mode
                        ScreenReader screenread = new ScreenReader();
                        // The fresh key goes into the hidden p_rol_af_row_id field, so the copy
                        // posts back with a key of its own instead of the source's.
                        p_rol_af_row_id.Value = screenread.getHashKey();
                        screenread = null;
                        //do not display owner for copy operation
                        p_rol_owner_id_dd.SelectedValue = Session["user_afrowid"].ToString();
                        p_rol_owner_id.Value = Session["user_afrowid"].ToString();

                        txt_p_rol_owner_id.Text = Session["userid"].ToString();
                    }
                    else
                    {
                        // Edit keeps the stored key and owner. GetUserIDFromAfrowid turns the
                        // owner's row id into the user ID shown in the text box.
                        p_rol_af_row_id.Value = dseInputInfo.Tables[0].Rows[0]["af_row_id"].ToString();
                        p_rol_owner_id_dd.SelectedValue = dseInputInfo.Tables[0].Rows[0]["owner_id"].ToString();
                        p_rol_owner_id.Value = dseInputInfo.Tables[0].Rows[0]["owner_id"].ToString();

                        //check the case sensitive text box for the value
                        LoadEditPage objLoadEdit = new LoadEditPage();
                        txt_p_rol_owner_id.Text = objLoadEdit.GetUserIDFromAfrowid(dseInputInfo.Tables[0].Rows[0]["owner_id"].ToString());
                        objLoadEdit = null; 
                    }
                    // Creation audit values are kept in hidden fields so they post back with the
                    // form.
                    p_rol_created_at.Value = dseInputInfo.Tables[0].Rows[0]["created_at"].ToString();
                    p_rol_created_by.Value = dseInputInfo.Tables[0].Rows[0]["created_by"].ToString();
                }
                else
                {
                    ScreenReader screenread = new ScreenReader();
                    p_rol_af_row_id.Value = screenread.getHashKey();
                    //use user_afrowid for displaying owner for new records
                    p_rol_owner_id_dd.SelectedValue = Session["userafrowid"].ToString();
                    p_rol_owner_id.Value = Session["user_afrowid"].ToString();

                    txt_p_rol_owner_id.Text = Session["userid"].ToString();
                }
                p_rol_role_id.Text = dseInputInfo.Tables[0].Rows[0]["role_id"].ToString();
                p_rol_role_name.Text = dseInputInfo.Tables[0].Rows[0]["role_name"].ToString();

                p_rol_default_dashboard.SelectedValue = dseInputInfo.Tables[0].Rows[0]["default_dashboard"].ToString();


                // Check is_accessible & Object access
                if (dsChildElement != null)
                {
                    if (dsChildElement.Tables.Count > 0)
                    {
                        foreach (DataTable dt in dsChildElement.Tables)
                        {
                            // Checking datatable column name for is_accessible and [read]
                            if (!dt.Columns.Contains("read"))
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    if ((dr["is_accessible"].ToString() != "") && (dr["is_accessible"].ToString() != "False"))
                                    {
                                        // The lookup rebuilds the ID that LoadChildElements gave
                                        // the box, from the same af_row_id.
                                        CheckBox chk = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_access_" + dr["af_row_id"].ToString());
                                        chk.Checked = true;
                                    }
                                }
                            }
                            else
                            {
                                // Render object grant datatable
                                foreach (DataRow dr in dt.Rows)
                                {
                                    // Each of the five rights is tested on its own, so any mix of
                                    // rights on one object is shown.
                                    if ((dr["read"].ToString() != "") && (dr["read"].ToString() != "False"))
                                    {
                                        CheckBox chk1 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_read_" + dr["af_row_id"].ToString());
                                        chk1.Checked = true;
                                    }
                                    if ((dr["create"].ToString() != "") && (dr["create"].ToString() != "False"))
                                    {
                                        CheckBox chk2 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_create_" + dr["af_row_id"].ToString());
                                        chk2.Checked = true;
                                    }
                                    if ((dr["edit"].ToString() != "") && (dr["edit"].ToString() != "False"))
                                    {
                                        CheckBox chk3 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_edit_" + dr["af_row_id"].ToString());
                                        chk3.Checked = true;
                                    }
                                    if ((dr["delete"].ToString() != "") && (dr["delete"].ToString() != "False"))
                                    {
                                        CheckBox chk4 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_delete_" + dr["af_row_id"].ToString());
                                        chk4.Checked = true;
                                    }
                                    if ((dr["change_owner"].ToString() != "") && (dr["change_owner"].ToString() != "False"))
                                    {
                                        CheckBox chk5 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_change_owner_" + dr["af_row_id"].ToString());
                                        chk5.Checked = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error: RoleSecurity: setData() : " + exc.Message);
        }
    }

    /// <summary>
    /// The icon is appended only on the first request, because view state keeps the label text
    /// afterwards and a postback would otherwise append it again. The tooltip literal is a dynamic
    /// control that is not kept, so it is added on every request. Does nothing when drpage is null.
    /// </summary>
    private void AddPageToolTip(DataRow drpage, ref Label lblHeader)
    {
        try
        {
            if (drpage != null)
            {
                if (!this.Page.IsPostBack)
                {
                    //Get the tooltip icon
                    lblHeader.Text = (lblHeader.Text + getTootipIcon(drpage));
                }

                //create the tooltip content
                Literal litToolTip = new Literal();
                litToolTip.Text = getTooltipContent(drpage);
                td_Page_ToopTip.Controls.Add(litToolTip);
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity:  AddPageToolTip() :" + exc.Message);
        }
    }

    /// <summary>
    /// Returns the clickable tooltip icon only when the page row has a non-blank page_desc.
    /// Otherwise it returns an empty string, so pages without a description get no icon.
    /// </summary>
    private string getTootipIcon(DataRow droPage)
    {
        try
        {
            if (!droPage.Table.Columns.Contains("page_desc"))
            {
                return "";
            }

            if (droPage["page_desc"].ToString().Trim() == "")
            {
                return "";
            }
            return "&nbsp;<img id=\"page_tooltip_img\" style=\"cursor:pointer;\" src=\"Images/collapse3.gif\" onClick=\"javascript:showHideTooltipDIV();\" border=\"0\"></img>";
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: getTootipIcon() :" + exc.Message);
            return "";
        }
    }

    /// <summary>
    /// Builds the tooltip body from the template file scripts\pagetooltipcontent.txt under the
    /// current request's directory. Every &lt;&lt;content&gt;&gt; marker is replaced with the
    /// encoded page_desc. Returns empty when there is no description, so AddPageToolTip then adds
    /// an empty literal.
    /// </summary>
    private string getTooltipContent(DataRow droPage)
    {
        try
        {
            if (!droPage.Table.Columns.Contains("page_desc"))
            {
                return "";
            }

            if (droPage["page_desc"].ToString().Trim() == "")
            {
                return "";
            }
            return getContent(HttpContext.Current.Server.MapPath("") + "\\scripts\\pagetooltipcontent.txt").Replace("<<content>>", CommonFunctions.SafeEncode(droPage["page_desc"].ToString()));
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: getTooltipContent() :" + exc.Message);
            return "";
        }
    }

    /// <summary>
    /// Returns the whole file text, or an empty string when the file is missing or reading fails.
    /// </summary>
    private string getContent(string fileName)
    {
        try
        {
            if (!File.Exists(fileName))
            {
                return "";
            }
            string contents = "";
            StreamReader sr = new StreamReader(fileName);
            contents = sr.ReadToEnd();
            sr.Close();
            sr = null;
            return contents;
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: getContent() :" + exc.Message);
            return "";
        }
    }
    /// <summary>
    /// Defaults the owner to the current user for a new role (no PK). It does the same for any
    /// request carrying both PK and CPY, whatever CPY's value. An edit without CPY keeps the owner
    /// that setData loads later.
    /// </summary>
    private void loadOwneridDropDown()
    {
        try
        {
            if (Request.QueryString["PK"] == null)
            {
                p_rol_owner_id.Value = Session["user_afrowid"].ToString();
                txt_p_rol_owner_id.Text = Session["userid"].ToString();
            }
            if (Request.QueryString["PK"] != null)
            {
                if (Request.QueryString["CPY"] != null)
                {
                    p_rol_owner_id.Value = Session["user_afrowid"].ToString();
                    txt_p_rol_owner_id.Text = Session["userid"].ToString();
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: loadOwneridDropDown() :" + exc.Message);
        }

    }

    /// <summary>
    /// Checks the change_owner right for the page set. Without it the owner text box is disabled.
    /// With it, a search link bound to the hidden p_rol_owner_id and the visible txt_p_rol_owner_id
    /// is added to the tdownerid cell, with "92" passed as given.
    /// </summary>
    private void CheckForChangeOwner()
    {
        try
        {
            security objSecurity = new security();
            bool blnisChangeOwnerExists = false;
            blnisChangeOwnerExists = objSecurity.getRightsForMRUObjects(HttpContext.Current.Request.QueryString["pgs_id"].ToString(), "change_owner");

            if (blnisChangeOwnerExists == false)
            {
                txt_p_rol_owner_id.Enabled = false;
            }
            else
            {               
                // Add a link button in javascript for opening the owner ID search popup                
                PageCommonFunctions pageCommonfunctions = new PageCommonFunctions();               
                pageCommonfunctions.AddSearchLink(ref tdownerid, "owner_id", "p_rol_owner_id", "txt_p_rol_owner_id", "92");
                pageCommonfunctions = null; 
            }
            objSecurity = null;
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog(("Error : RoleSecurity: CheckForChangeOwner() :" + exc.Message));
        }
    }
    /// <summary>
    /// Adds a print image button to lblPrintButton when the user may read the page's object. Its
    /// client script opens Print.aspx in a popup with pgs_id, PK and mn, and returns false so the
    /// click causes no postback. A missing PK or mn throws and is logged, and no button is added.
    /// </summary>
    private void putPrintButtons()
    {
        security sec = new security();
        try
        {
            if ((sec.getObjectRightsForUser((dsePageInfo.Tables["Page"].Rows[0]["object_id"].ToString()), "read") == true))
            {
                //This is the object level rights not field level read
                Label litLabel = (Label)(frmObj.FindControl("ContentPlaceHolder3").FindControl("lblPrintButton"));
                if (litLabel == null)
                {
                    return;
                }
                ImageButton btnprint = new ImageButton();
                btnprint.ID = "btnprintTop";
                btnprint.ToolTip = "Printer friendly page";
                btnprint.CausesValidation = false;
                btnprint.ImageUrl = "images/mb_button_print.GIF";
                // Each query value goes through toScriptUrlValue because it sits both in a URL and
                // inside a single-quoted JavaScript string.
                btnprint.OnClientClick = "javascript:Popup=(window.open('Print.aspx?pgs_id=" + toScriptUrlValue(strPageSetId) + "&PK=" + toScriptUrlValue(Request.QueryString["PK"].ToString()) + "&mn=" +
                    toScriptUrlValue(Request.QueryString["mn"].ToString()) + "','Popup'," + "'toolbar=no,location=no,status=yes,menubar=no,scrollbars=yes,resizable=yes,width=800,height=630,left=100,top=30')||window).focus(); return false;";
                litLabel.Controls.Add(btnprint);

                litLabel.Controls.Add(new LiteralControl("&nbsp;"));
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog(("Error: RoleSecurity: putPrintButtons()" + exc.Message));

        }
    }
    /// <summary>
    /// URL-encodes first and then JavaScript-escapes the result, so the value works as a query
    /// parameter and stays inside the surrounding script string. For "a b&amp;c", UrlEncode gives
    /// "a+b%26c", which JavaScriptStringEncode leaves unchanged. Null becomes an empty string.
    /// </summary>
    private static string toScriptUrlValue(string value)
    {
        return HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(value ?? ""));
    }
    /// <summary>
    /// With VMODE=1, adds an Edit, Copy or Delete image button for each of those rights the user
    /// holds on the page set, then makes the form read-only. It runs on every request, not only the
    /// first. The buttons are dynamic, so they and their Click handlers must exist again on the
    /// postback for ASP.NET to raise the click.
    /// </summary>
    private void isViewMode()
    {
        security sec = new security();

        bool blnwrite = false;
        bool blnupdate = false;
        bool blnDelete = false;
        try
        {
            if (((System.Web.HttpContext.Current.Request.QueryString["VMODE"] != null)) && (System.Web.HttpContext.Current.Request.QueryString["VMODE"] == "1"))
            {
                // The three flags start false and are set only through this call, so a button
                // appears only for a right it reports.
                sec.getPagesetRights(strPageSetId, ref blnwrite, ref blnupdate, ref blnDelete);
                //This is the object level rights not field level 
                //update=edit
                //write from=copy to= new
                //delete=delete

                Label litLabel = (Label)(frmObj.FindControl("ContentPlaceHolder3").FindControl("lblViewButton"));

                // Without the lblViewButton label the method returns before the read-only step
                // below, leaving the inputs as they were.
                if (litLabel == null)
                {
                    return;
                }

                if (blnupdate)
                {
                    ImageButton imgEdit = new ImageButton();
                    imgEdit.ID = "btnEditTop";
                    imgEdit.ImageUrl = "images/mb_button_edit.gif";
                    imgEdit.ToolTip = "Edit";
                    imgEdit.CausesValidation = false;

                    imgEdit.Click += new ImageClickEventHandler(btnEdit_Click);
                    litLabel.Controls.Add(imgEdit);
                    litLabel.Controls.Add(new LiteralControl("&nbsp;"));
                }
                if (blnwrite)
                {
                    ImageButton btncpy = new ImageButton();
                    btncpy.ID = "btnCpyTop";
                    btncpy.ToolTip = "Copy";
                    btncpy.CausesValidation = false;
                    btncpy.ImageUrl = "images/mb_button_copy.gif";
                    btncpy.Click += new ImageClickEventHandler(btnCpy_Click);
                    litLabel.Controls.Add(btncpy);
                    litLabel.Controls.Add(new LiteralControl("&nbsp;"));
                }
                if (blnDelete)
                {
                    // The delete button is added whenever delete rights exist. An active override
                    // that disables delete for this record swaps the confirm prompt for an alert
                    // that cancels the click.
                    bool blnDelBtn = true;
                    string strmessage = "";
                    //CheckOverrideAccess
                    getDelOverrideAccess(ref blnDelBtn, dsePageInfo.Tables["page"].Rows[0]["page_id"].ToString(), dsePageInfo.Tables["page"].Rows[0]["page_table_name"].ToString(), ref strmessage);

                    ImageButton btnDel = new ImageButton();
                    btnDel.ID = "btnDelTop";
                    btnDel.ToolTip = "Delete";
                    btnDel.CausesValidation = false;
                    btnDel.ImageUrl = "images/mb_button_delete.gif";
                    if (blnDelBtn)
                    {
                        // Returning false from the client script cancels the postback, so
                        // btnDel_Click runs only after the user confirms.
                        btnDel.OnClientClick = "javascript:if(!confirm(\"Are you sure you want to delete this Record ?\")){return false;};";
                    }
                    else
                    {
                        btnDel.OnClientClick = "javascript:alert('You do not have access to delete');return false;";
                    }
                    btnDel.Click += new ImageClickEventHandler(btnDel_Click);
                    litLabel.Controls.Add(btnDel);
                    litLabel.Controls.Add(new LiteralControl("&nbsp;"));
                }
                // make the page as read only page
                // make textboxes to read only & dropdowns,buttons to disabled mode
                p_rol_role_id.Enabled = false;
                p_rol_role_name.Enabled = false;
                p_rol_default_dashboard.Enabled = false;
                btnSave.Visible = false;
                btnSave_bottom.Visible = false;
                btnUpdate.Visible = false;
                btnUpdate_bottom.Visible = false;
                btnReset.Visible = false;
                btnReset_bottom.Visible = false;
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog(("Error: RoleSecurity: isViewMode()" + exc.Message));
        }
    }

    /// <summary>
    /// Reopens the page in edit mode unless an active edit override disables editing for this
    /// record. In that case it sends the user to NoAccess.aspx with the override row's key in PK.
    /// </summary>
    protected void btnEdit_Click(object sender, EventArgs e)
    {
        try
        {
            bool blnEdit = true;
            string strmessage = "";
            //CheckOverrideAccess
            getEditOverrideAccess(ref blnEdit, dsePageInfo.Tables["page"].Rows[0]["page_id"].ToString(), dsePageInfo.Tables["page"].Rows[0]["page_table_name"].ToString(), ref strmessage);
            if (blnEdit)
            {
                // The whole URL is lower-cased so VMODE is matched whatever its case, and query
                // keys are read case-insensitively, so PK still resolves. For
                // "...?pgs_id=5&PK=Ab&VMODE=1" the redirect goes to "...?pgs_id=5&pk=ab". Only a
                // VMODE that follows another parameter is removed.
                string strURL = Request.Url.ToString().ToLower();
                strURL = strURL.Replace("&vmode=1", "").Replace("&vmode=0", "");
                // The redirect needs a record key; without PK the click does nothing.
                if (strURL != "" && Request.QueryString["PK"] != null)
                {
                    Response.Redirect(strURL, true);
                }
            }
            else
            {
                // strmessage holds the af_row_id of the override row that getEditOverrideAccess
                // matched.
                string strNoAccessURL = "NoAccess.aspx?pgs_id=" + strPageSetId + "&PK=" + strmessage + "&mn=" + Request.QueryString["mn"];
                Response.Redirect(strNoAccessURL, true);
            }

        }
        catch (Exception exc)
        {
            LogWriter.WriteLog(("Error: RoleSecurity: btnEdit_Click() : " + exc.Message));
        }
    }
    //btnCopy
    protected void btnCpy_Click(object sender, EventArgs e)
    {
        try
        {
            // Strips VMODE as btnEdit_Click does and appends CPY=0. The reloaded page then runs in
            // copy mode: a new key, the current user as owner, the Save button, and
            // SaveChildElement inserting the copied grants.
            string strURL = Request.Url.ToString().ToLower();
            strURL = strURL.Replace("&vmode=1", "").Replace("&vmode=0", "");
            strURL = strURL + "&CPY=0";
            if (strURL != "" && Request.QueryString["PK"] != null)
            {
                Response.Redirect(strURL, true);
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog(("Error: RoleSecurity: btnCpy_Click() : " + exc.Message));
        }
    }
    protected void btnDel_Click(object sender, EventArgs e)
    {
        // Deletes the role and its grants. The delete override is checked again here on the
        // server, independent of the client-side prompt.
        try
        {
            string Rowid = "";
            string strpgs_id = "";
            bool blnDelBtn = true;
            string strmessage = "";
            //CheckOverrideAccess
            getDelOverrideAccess(ref blnDelBtn, dsePageInfo.Tables["page"].Rows[0]["page_id"].ToString(), dsePageInfo.Tables["page"].Rows[0]["page_table_name"].ToString(), ref strmessage);

            if (Request.QueryString["pgs_id"] != null)
            {
                strpgs_id = Request.QueryString["pgs_id"].ToString();
            }

            if (Request.QueryString["PK"] != null)
            {
                Rowid = Request.QueryString["PK"].ToString().Replace("'", "''");
            }
            // Nothing happens without a record key or when an override disabled delete.
            if (Rowid != "" && blnDelBtn)
            {
                //Forward to Datagrid page
                string strURL = Navigator.getURL(Request.Url.ToString());
                // An empty return URL leaves the user on this page with nothing deleted.
                if (strURL != "")
                {
                    //execute SP if only we are coming from Grid
                    if (strURL.Contains("DisplayGrid.aspx"))
                    {
                        // Only when the return URL is the grid page does a delete happen. The
                        // page-set info is loaded again and Master deletes the role record. The
                        // grant rows are removed only after that succeeds; a failed delete leaves
                        // both in place and does not redirect.
                        DataSet dsePageSetInfo = new DataSet();
                        PageInfoLoad oPIL = new PageInfoLoad();
                        dsePageSetInfo = oPIL.GetPageSetPageCtrlInfo(strpgs_id);
                        Master objMaster = new Master();
                        bool bResult = objMaster.ProcessOperation(dsePageSetInfo, Rowid, "DELETE");
                        if (bResult)
                        {
                            HDDatabase objDB = new HDDatabase();
                            // All four grant tables are cleared for the role in one batch, using
                            // the key whose quotes were doubled above.
                            string strQry = "delete from sy_rol_acc where role_id = '" + Rowid + "';" +
                            "delete from sy_obj_acc where role_id = '" + Rowid + "';" +
                            "delete from sy_report_acc where role_id = '" + Rowid + "';" +
                            "delete from sy_quick_link_access where role_id = '" + Rowid + "';";

                            SqlCommand cmd = new SqlCommand(strQry);
                            objDB.ExecuteCmdObj(cmd, true);
                            Response.Redirect(strURL, true);
                        }
                    }
                    else
                    {
                        // Any other return URL is followed without deleting anything.
                        Response.Redirect(strURL, true);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog(("Error: RoleSecurity: btnDel_Click() : " + exc.Message));
        }
    }

    /// <summary>
    /// Reads the active edit overrides for this page and applies each one whose condition matches
    /// the current record. Mode enable sets bEdit true, disable sets it false, and other modes
    /// leave it as it is. Later matches overwrite earlier ones, and Edit_rowid takes the af_row_id
    /// of the last match. With no matching rows, bEdit keeps the caller's value.
    /// </summary>
    private void getEditOverrideAccess(ref bool bEdit, string Page_id, string Object_Table_Name, ref string Edit_rowid)
    {
        try
        {
            HDDatabase objDB = new HDDatabase();
            DataSet dstemp = objDB.GetDataset("select * from sy_object_access_override where object='" + Page_id + "' and action='edit' and active='1';");

            foreach (DataRow dr in dstemp.Tables[0].Rows)
            {
                switch (dr["action"].ToString().ToLower())
                {
                    case "edit":
                        bool boverriden;
                        boverriden = getOverrideForThisRecord(dr["condition"].ToString());
                        if (boverriden)
                        {
                            if (dr["mode"].ToString().ToLower() == "enable")
                            {
                                bEdit = true;

                            }
                            else if (dr["mode"].ToString().ToLower() == "disable")
                            {
                                bEdit = false;
                            }
                            Edit_rowid = dr["af_row_id"].ToString();
                        }
                        break;
                }
            }
            dstemp.Dispose();
            dstemp = null;
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error: RoleSecurity: getEditOverrideAccess() : " + exc.Message);
        }
    }

    /// <summary>
    /// Tells whether the current record satisfies an override condition by selecting its af_row_id
    /// from the page table with the condition ANDed in. A non-empty result means it does. For the
    /// condition "status='closed'" the query ends "where af_row_id='&lt;PK&gt;' and
    /// status='closed'". An empty condition only tests that the record exists. An exception leaves
    /// the result at its initial true.
    /// </summary>
    private bool getOverrideForThisRecord(string Condition)
    {
        bool bresult = true;
        try
        {

            HDDatabase objDB = new HDDatabase();
            string strqry1;
            string strresult;
            // A missing PK is replaced before Replace is called, so this line does not throw;
            // quotes are doubled as in the other queries.
            string strPK = (Request.QueryString["PK"] ?? "").Replace("'", "''");
            strqry1 = "select af_row_id from " + dsePageInfo.Tables["page"].Rows[0]["page_table_name"].ToString() + " where af_row_id='" + strPK + "'";
            if (Condition != "")
            {
                strqry1 = "select af_row_id from " + dsePageInfo.Tables["page"].Rows[0]["page_table_name"].ToString() + " where af_row_id='" + strPK + "' and " + Condition;
            }
            strresult = objDB.GetColumnValue(strqry1);
            if (strresult != "")
            { //override the rights for this  operation
                bresult = true;
            }
            else
            {
                bresult = false;
            }

        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: getOverrideForThisRecord() : " + exc.Message);
        }

        return bresult;
    }

    /// <summary>
    /// Follows the same scheme as getEditOverrideAccess for the delete action. Each active override
    /// matching this record sets bDelete by its mode, the last match winning, and Delete_message
    /// takes that row's message column.
    /// </summary>
    private void getDelOverrideAccess(ref bool bDelete, string Page_id, string Object_Table_Name, ref string Delete_message)
    {
        try
        {
            HDDatabase objDB = new HDDatabase();
            DataSet dstemp = objDB.GetDataset("select * from sy_object_access_override where object='" + Page_id + "' and action='delete' and active='1';");

            foreach (DataRow dr in dstemp.Tables[0].Rows)
            {
                switch (dr["action"].ToString().ToLower())
                {
                    case "delete":
                        bool boverriden;
                        boverriden = getOverrideForThisRecord(dr["condition"].ToString());
                        if (boverriden)
                        {
                            if (dr["mode"].ToString().ToLower() == "enable")
                            {
                                bDelete = true;

                            }
                            else if (dr["mode"].ToString().ToLower() == "disable")
                            {
                                bDelete = false;
                            }
                            Delete_message = dr["message"].ToString();
                        }
                        break;
                }

            }
            dstemp.Dispose();
            dstemp = null;

        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: getDelOverrideAccess() : " + exc.Message);
        }
    }

    /// <summary>
    /// Wraps a message in a div styled mbErrorMessage or mbMessage. msg is inserted as given, so
    /// callers HTML-encode any variable text they pass, as SaveData and UpdateData do with error
    /// messages.
    /// </summary>
    private string wrapItAsMessage(string msg, bool isError)
    {
        return ("<div class=\"" + ((isError) ? "mbErrorMessage" : "mbMessage") + "\">" + (msg + "</div>"));
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            if (SaveData())
            {
                // If Task mode is Edit then update User Role if User input fields are updated
                SaveChildElement();
                string strRefURL = getRefURL();
                if (strRefURL.Length > 0)
                {
                    Response.Redirect(strRefURL);
                }
                else
                {
                    lblMessage.Text = wrapItAsMessage("Data Inserted Successfully", false);
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: btnSave_Click() : " + exc.Message);
        }
    }

    /// <summary>
    /// Same sequence as btnSave_Click, but with an update of the role record; SaveChildElement then
    /// inserts or updates the grants.
    /// </summary>
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        try
        {
            if (UpdateData())
            {
                // If Task mode is Edit then update User Role if User input fields are updated
                SaveChildElement();
                string strRefURL = getRefURL();
                if (strRefURL.Length > 0)
                {
                    Response.Redirect(strRefURL);
                }
                else
                {
                    lblMessage.Text = wrapItAsMessage("Data Inserted Successfully", false);
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: btnUpdate_Click() : " + exc.Message);
        }
    }

    /// <summary>
    /// Redirecting to the same URL starts a fresh GET. The next load is not a postback, so it
    /// refills the form from the stored record and drops unsaved edits.
    /// </summary>
    protected void btnReset_Click(object sender, EventArgs e)
    {
        try
        {
            string refreshURL = Request.Url.ToString();
            Response.Redirect(refreshURL);
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: btnReset_Click() : " + exc.Message);
        }
    }

    /// <summary>
    /// Captures the form into dseInputInfo with isSave true and inserts it through Master. A
    /// capture error or a failed insert shows an HTML-encoded message and returns false, so the
    /// caller writes no grants. An exception is logged and also returns false.
    /// </summary>
    private bool SaveData()
    {
        bool blnRes = true;
        try
        {
            ScreenReader clsScreenReader = new ScreenReader();
            Boolean isSave = true;

            dseInputInfo = clsScreenReader.CaptureData(strPageSetId, frmObj, dsePageInfo, isSave);

            if (clsScreenReader.errormessage != "")
            {
                lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Insert not successful. Error: " + HttpUtility.HtmlEncode(clsScreenReader.errormessage), true);
                return false;
            }

            Master objMaster = new Master();
            blnRes = objMaster.ProcessOperation(dsePageInfo, dseInputInfo, "INSERT");
            if (blnRes == false)
            {
                lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Insert not successful. Error: " + HttpUtility.HtmlEncode(objMaster.ErrorMessage), true);
            }
            else
            {
                lblMessage.Text = wrapItAsMessage("&nbsp;<img src='Images/info.gif' border='0'>&nbsp;Data Inserted Successfully.", false);
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: SaveData() : " + exc.Message);
            return false;
        }
        return blnRes;
    }

    /// <summary>
    /// Same as SaveData with isSave false and an UPDATE operation.
    /// </summary>
    private bool UpdateData()
    {
        bool blnRes = true;
        try
        {
            ScreenReader clsScreenReader = new ScreenReader();
            Boolean isSave = false;

            dseInputInfo = clsScreenReader.CaptureData(strPageSetId, frmObj, dsePageInfo, isSave);

            if (clsScreenReader.errormessage != "")
            {
                lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Update not successful. Error: " + HttpUtility.HtmlEncode(clsScreenReader.errormessage), true);
                return false;
            }

            Master objMaster = new Master();
            blnRes = objMaster.ProcessOperation(dsePageInfo, dseInputInfo, "UPDATE");
            if (blnRes == false)
            {
                lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Update not successful. Error: " + HttpUtility.HtmlEncode(objMaster.ErrorMessage), true);
            }
            else
            {
                lblMessage.Text = wrapItAsMessage("&nbsp;<img src='Images/info.gif' border='0'>&nbsp;Data Updated Successfully.", false);
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error : RoleSecurity: UpdateData() : " + exc.Message);
            return false;
        }
        return blnRes;
    }

    private void SaveChildElement()
    {
        ScreenReader objScreenReader = new ScreenReader();
        HDDatabase objDB = new HDDatabase();
        DataTable dtUpdatedRow = new DataTable();
        StringBuilder strQry = new StringBuilder();
        bool blnCopyMode = false;

        try
        {
            // Check for Edit or Copy mode
            if (Request.QueryString["CPY"] != null)
            {
                // 0 for copy mode nd 1 for edit mode
                if (Request.QueryString["CPY"] == "0")
                {
                    // Only CPY=0 is copy mode; any other CPY value, or none, counts as a normal
                    // save or update.
                    blnCopyMode = true;
                }
            }

            if (dsChildElement != null)
            {
                if (dsChildElement.Tables.Count > 0)
                {
                    // Checking datatable name for is_accessible and [read] value
                    foreach (DataTable dt in dsChildElement.Tables)
                    {
                        if (!dt.Columns.Contains("read"))
                        {
                            if (blnCopyMode)
                            {
                                DataColumn dcAccess = dt.Columns["is_accessible"];
                                // Remove all Expression, to add new expression for verifying the rowstate
                                dcAccess.Expression = "";
                            }

                            // AcceptChanges sets every row to Unchanged, so GetChanges later
                            // returns only the rows edited below. It must also come before
                            // SetAdded, which DataRow allows only on unchanged rows.
                            dt.AcceptChanges();
                            // Check available datarows and check changes based on primary key
                            foreach (DataRow dr in dt.Rows)
                            {
                                // A copy stores each access row of the role it copies, changed or not
                                if (blnCopyMode && dr["rol_af_row_id"].ToString() != "")
                                {
                                    dr.SetAdded();
                                }
                                CheckBox chk = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_access_" + dr["af_row_id"].ToString());
                                // Only real changes mark the row. Ticking sets true when the value
                                // is not already "True"; unticking sets false only when a grant
                                // exists with a value other than "False". No grant row and ticked
                                // gives Modified and later an INSERT with 1. Stored True and
                                // unticked gives an UPDATE to 0. Stored False and unticked stays
                                // unchanged and is skipped.
                                if (chk != null && chk.Checked == true && dr["is_accessible"].ToString() != "True")
                                {
                                    dr["is_accessible"] = true;
                                }
                                else if (chk != null && chk.Checked == false && dr["is_accessible"].ToString() != "False" && dr["is_accessible"].ToString() != "")
                                {
                                    dr["is_accessible"] = false;
                                }
                            }
                        }
                        else
                        {
                            if (blnCopyMode)
                            {
                                DataColumn dcRead = dt.Columns["read"];
                                dcRead.Expression = "";
                                DataColumn dcCreate = dt.Columns["create"];
                                dcCreate.Expression = "";
                                DataColumn dcEdit = dt.Columns["edit"];
                                dcEdit.Expression = "";
                                DataColumn dcDelete = dt.Columns["delete"];
                                dcDelete.Expression = "";
                                DataColumn dcCOwner = dt.Columns["change_owner"];
                                dcCOwner.Expression = "";
                            }

                            // Same reset as for the single-checkbox tables, done before SetAdded
                            // and the comparisons for each right.
                            dt.AcceptChanges();
                            foreach (DataRow dr in dt.Rows)
                            {
                                if (blnCopyMode && dr["rol_af_row_id"].ToString() != "")
                                {
                                    dr.SetAdded();
                                }
                                CheckBox chk1 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_read_" + dr["af_row_id"].ToString());
                                // Each of the five rights follows the same rule as is_accessible.
                                // Any one changed right marks the row, and the statement below
                                // then writes all five values.
                                if (chk1 != null && chk1.Checked == true && dr["read"].ToString() != "True")
                                {
                                    dr["read"] = true;
                                }
                                else if (chk1 != null && chk1.Checked == false && dr["read"].ToString() != "False" && dr["read"].ToString() != "")
                                {
                                    dr["read"] = false;
                                }

                                CheckBox chk2 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_create_" + dr["af_row_id"].ToString());
                                if (chk2 != null && chk2.Checked == true && dr["create"].ToString() != "True")
                                {
                                    dr["create"] = true;
                                }
                                else if (chk2 != null && chk2.Checked == false && dr["create"].ToString() != "False" && dr["create"].ToString() != "")
                                {
                                    dr["create"] = false;
                                }

                                CheckBox chk3 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_edit_" + dr["af_row_id"].ToString());
                                if (chk3 != null && chk3.Checked == true && dr["edit"].ToString() != "True")
                                {
                                    dr["edit"] = true;
                                }
                                else if (chk3 != null && chk3.Checked == false && dr["edit"].ToString() != "False" && dr["edit"].ToString() != "")
                                {
                                    dr["edit"] = false;
                                }

                                CheckBox chk4 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_delete_" + dr["af_row_id"].ToString());
                                if (chk4 != null && chk4.Checked == true && dr["delete"].ToString() != "True")
                                {
                                    dr["delete"] = true;
                                }
                                else if (chk4 != null && chk4.Checked == false && dr["delete"].ToString() != "False" && dr["delete"].ToString() != "")
                                {
                                    dr["delete"] = false;
                                }

                                CheckBox chk5 = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chk_change_owner_" + dr["af_row_id"].ToString());
                                if (chk5 != null && chk5.Checked == true && dr["change_owner"].ToString() != "True")
                                {
                                    dr["change_owner"] = true;
                                }
                                else if (chk5 != null && chk5.Checked == false && dr["change_owner"].ToString() != "False" && dr["change_owner"].ToString() != "")
                                {
                                    dr["change_owner"] = false;
                                }
                            }
                        }

                        // Get only changed records for insert or update process                        
                        dtUpdatedRow = dt.GetChanges();

                        // Process only when there is changes make to the data
                        if (dtUpdatedRow != null && dtUpdatedRow.Rows.Count > 0)
                        {
                            // Check weather datatable containst menu/report/quick links
                            if (dtUpdatedRow.Columns.Contains("menu_id"))
                            {
                                foreach (DataRow dr in dtUpdatedRow.Rows)
                                {
                                    // An existing grant outside copy mode is updated in place by
                                    // its own af_row_id. Otherwise a new grant row gets a fresh
                                    // key from getHashKey and is tied to the role through
                                    // @role_id.
                                    if (dr["rol_af_row_id"].ToString() != "" && blnCopyMode == false)
                                    {
                                        // Booleans are written as 1 or 0. The timestamp is UTC,
                                        // formatted by DateTime.ToString with the thread's current
                                        // culture, and the current user is recorded as modifier.
                                        strQry.Append("UPDATE [sy_rol_acc] SET [is_accessible] = " + (dr["is_accessible"].ToString() == "True" ? "1" : "0") + ",[modified_at] = '" + DateTime.Now.ToUniversalTime().ToString() +
                                        "',[modified_by] = '" + HttpContext.Current.Session["user_afrowid"].ToString() + "' WHERE [af_row_id] = '" + dr["rol_af_row_id"].ToString() + "';");
                                    }
                                    else
                                    {
                                        // Menus insert menu_id, matching the join on menu_id used
                                        // when the grid was loaded. A new row records the current
                                        // user as creator, modifier and owner.
                                        strQry.Append("INSERT INTO [sy_rol_acc]([af_row_id],[role_id],[menu_id],[is_accessible],[created_by],[created_at],[modified_at],[modified_by],[owner_id])VALUES('" +
                                         objScreenReader.getHashKey() + "',@role_id,'" + dr["menu_id"].ToString() + "'," + (dr["is_accessible"].ToString() == "True" ? "1" : "0") +
                                         ",'" + HttpContext.Current.Session["user_afrowid"].ToString() + "','" + DateTime.Now.ToUniversalTime().ToString() + "','" + DateTime.Now.ToUniversalTime().ToString() +
                                         "','" + HttpContext.Current.Session["user_afrowid"].ToString() + "','" + HttpContext.Current.Session["user_afrowid"].ToString() + "');");
                                    }
                                }
                            }
                            else if (dt.Columns.Contains("rpt_id"))
                            {
                                foreach (DataRow dr in dtUpdatedRow.Rows)
                                {
                                    if (dr["rol_af_row_id"].ToString() != "" && blnCopyMode == false)
                                    {
                                        strQry.Append("UPDATE [sy_report_acc] SET [is_accessible] = " + (dr["is_accessible"].ToString() == "True" ? "1" : "0") + ",[modified_at] = '" + DateTime.Now.ToUniversalTime().ToString() +
                                        "',[modified_by] = '" + HttpContext.Current.Session["user_afrowid"].ToString() + "' WHERE [af_row_id] = '" + dr["rol_af_row_id"].ToString() + "';");
                                    }
                                    else
                                    {
                                        // Reports store the report's own af_row_id in report_id,
                                        // the same column the load query joins on.
                                        strQry.Append("INSERT INTO [sy_report_acc]([af_row_id],[role_id],[report_id],[is_accessible],[created_by],[created_at],[modified_at],[modified_by],[owner_id])VALUES('" +
                                         objScreenReader.getHashKey() + "',@role_id,'" + dr["af_row_id"].ToString() + "'," + (dr["is_accessible"].ToString() == "True" ? "1" : "0") +
                                         ",'" + HttpContext.Current.Session["user_afrowid"].ToString() + "','" + DateTime.Now.ToUniversalTime().ToString() + "','" + DateTime.Now.ToUniversalTime().ToString() +
                                         "','" + HttpContext.Current.Session["user_afrowid"].ToString() + "','" + HttpContext.Current.Session["user_afrowid"].ToString() + "');");
                                    }
                                }
                            }
                            else if (dt.Columns.Contains("link_name"))
                            {
                                foreach (DataRow dr in dtUpdatedRow.Rows)
                                {
                                    if (dr["rol_af_row_id"].ToString() != "" && blnCopyMode == false)
                                    {
                                        strQry.Append("UPDATE [sy_quick_link_access] SET [is_accessible] = " + (dr["is_accessible"].ToString() == "True" ? "1" : "0") + ",[modified_at] = '" + DateTime.Now.ToUniversalTime().ToString() +
                                        "',[modified_by] = '" + HttpContext.Current.Session["user_afrowid"].ToString() + "' WHERE [af_row_id] = '" + dr["rol_af_row_id"].ToString() + "';");
                                    }
                                    else
                                    {
                                        // Quick links store the link's af_row_id in quick_link,
                                        // matching the load join.
                                        strQry.Append("INSERT INTO [sy_quick_link_access]([af_row_id],[role_id],[quick_link],[is_accessible],[created_by],[created_at],[modified_at],[modified_by],[owner_id])VALUES('" +
                                         objScreenReader.getHashKey() + "',@role_id,'" + dr["af_row_id"].ToString() + "'," + (dr["is_accessible"].ToString() == "True" ? "1" : "0") +
                                         ",'" + HttpContext.Current.Session["user_afrowid"].ToString() + "','" + DateTime.Now.ToUniversalTime().ToString() + "','" + DateTime.Now.ToUniversalTime().ToString() +
                                         "','" + HttpContext.Current.Session["user_afrowid"].ToString() + "','" + HttpContext.Current.Session["user_afrowid"].ToString() + "');");
                                    }
                                }
                            }
                            else
                            {
                                // The remaining table is the object table, and all five rights are
                                // written together.
                                foreach (DataRow dr in dtUpdatedRow.Rows)
                                {
                                    if (dr["rol_af_row_id"].ToString() != "" && blnCopyMode == false)
                                    {
                                        strQry.Append("UPDATE [sy_obj_acc] SET [read] = " + (dr["read"].ToString() == "True" ? "1" : "0") + ", [create] = " + (dr["create"].ToString() == "True" ? "1" : "0") +
                                        ", [edit] = " + (dr["edit"].ToString() == "True" ? "1" : "0") + ", [delete] = " + (dr["delete"].ToString() == "True" ? "1" : "0") + ", [change_owner] = " +
                                        (dr["change_owner"].ToString() == "True" ? "1" : "0") + ", [modified_at] = '" + DateTime.Now.ToUniversalTime().ToString() +
                                        "',[modified_by] = '" + HttpContext.Current.Session["user_afrowid"].ToString() + "' WHERE [af_row_id] = '" + dr["rol_af_row_id"].ToString() + "';");
                                    }
                                    else
                                    {
                                        // Object grants insert object_id, matching the join on
                                        // object_id at load time.
                                        strQry.Append("INSERT INTO [sy_obj_acc]([af_row_id],[role_id],[object_id],[read],[create],[edit],[delete],[change_owner],[created_by],[created_at],[modified_at],[modified_by],[owner_id])VALUES('" +
                                        objScreenReader.getHashKey() + "',@role_id,'" + dr["object_id"].ToString() + "'," + (dr["read"].ToString() == "True" ? "1" : "0") +
                                        "," + (dr["create"].ToString() == "True" ? "1" : "0") + "," + (dr["edit"].ToString() == "True" ? "1" : "0") + "," + (dr["delete"].ToString() == "True" ? "1" : "0") +
                                        "," + (dr["change_owner"].ToString() == "True" ? "1" : "0") + ",'" + HttpContext.Current.Session["user_afrowid"].ToString() + "','" + DateTime.Now.ToUniversalTime().ToString() +
                                        "','" + DateTime.Now.ToUniversalTime().ToString() + "','" + HttpContext.Current.Session["user_afrowid"].ToString() + "','" + HttpContext.Current.Session["user_afrowid"].ToString() + "');");
                                    }
                                }
                            }
                        }
                    }

                    // Nothing runs when no grid changed. Otherwise the statements from all four
                    // tables go in one command, with only @role_id bound as a parameter.
                    if(strQry.ToString() != "")
                    {
                        SqlCommand cmd = new SqlCommand(strQry.ToString());
                        // The role key comes from the row that SaveData or UpdateData captured, so
                        // a new or copied role's grants attach to its new key.
                        cmd.Parameters.AddWithValue("@role_id", dseInputInfo.Tables[0].Rows[0]["af_row_id"].ToString());
                        objDB.ExecuteCmdObj(cmd, true);
                    }
                }
            }
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error: RoleSecurity: SaveChildElement() : " + exc.Message);
        }
        finally
        {
            if (dtUpdatedRow != null)
            {
                dtUpdatedRow.Dispose();
            }
            strQry.Clear();
        }        
    }

    /// <summary>
    /// Builds the grid URL from pgs_id and mn as they arrive. A missing one throws inside the try,
    /// and the empty result tells the save handlers to stay on the page.
    /// </summary>
    private string getRefURL()
    {
        try
        {
            return "DisplayGrid.aspx?pgs_id=" + Request.QueryString["pgs_id"].ToString() + "&mn=" + Request.QueryString["mn"].ToString();
        }
        catch (Exception exc)
        {
            LogWriter.WriteLog("Error: RoleSecurity: getRefURL() : " + exc.Message);
            return "";
        }
    }
}
