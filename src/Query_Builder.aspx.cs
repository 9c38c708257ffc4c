/*
 * Lets a signed-in user write or edit a saved report query (a sy_report_sql record), and can build
 * that query from the columns of one chosen object. Page_Load checks the session and access
 * rights, then loads the page-set metadata. On the first request it fills the object lists, sets
 * the owner and loads an existing record through getData and setData. On each postback it runs
 * getRelatedColumns, getQueryExpression and getQuery in that order to rebuild the column grid and
 * the generated SQL. The grid settings travel between requests as JSON in ViewState["Query_Table"]
 * and are read back into dtQueryExp. Save and Update run validateSQL and checkSQL, write the
 * record, and then write the column settings through SaveQueryBuild.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web.Script.Serialization;

public partial class QueryBuilder : System.Web.UI.Page
{
    /// <summary>
    /// Page-set id used to fetch this page's page and control metadata, and as the object key for
    /// the change_owner rights check.
    /// </summary>
    string strPageSetId = "ps_report_sql";
    /// <summary>
    /// Holds either the record read by getData or the form data captured by ScreenReader in
    /// SaveData/UpdateData. SaveQueryBuild reads Tables[0].Rows[0] for primary_object_id and
    /// af_row_id, so one of those two methods must fill it first in the same request.
    /// </summary>
    private DataSet dseInputInfo = new DataSet();
    /// <summary>
    /// Page and control metadata for strPageSetId, reloaded on every request. Row 0 of its "Page"
    /// table feeds the tooltip, and getData walks its page rows to find which tables to read.
    /// </summary>
    private DataSet dsePageInfo = new DataSet();
    /// <summary>
    /// Attribute rows (af_row_id, attrib_id, attrib_seq) of the selected object, filled by
    /// getRelatedColumns or loadQueryBuilder. getQuery and getAggregateCondition use it to turn a
    /// stored attribute af_row_id back into a column name, so it must be filled before they run.
    /// </summary>
    private DataSet dsObjAtt = new DataSet();
    /// <summary>
    /// One row per chosen column, with output, alias, sort_type, aggregate, criteria and or1..or3.
    /// Its attrib_id column holds the attribute's af_row_id and not its name. Because fields are
    /// not kept between requests, it is rebuilt from ViewState["Query_Table"] each time it is
    /// needed.
    /// </summary>
    private DataTable dtQueryExp = new DataTable();

    #region "Page Events"
    /// <summary>
    /// The master page's "Form1". It is passed to ScreenReader.CaptureData, and the grid controls
    /// are looked up under its ContentPlaceHolder3. It stays null if the master has no such
    /// control.
    /// </summary>
    private HtmlForm frmObj;
    /// <summary>
    /// Created at the start of Page_Load and used later by loadObjectList and getData for
    /// per-object read checks, so those methods depend on Page_Load having run.
    /// </summary>
    private security hdds;

    /// <summary>
    /// Theme can only be assigned during PreInit in ASP.NET, which is why it is read from the
    /// session here rather than in Page_Load.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        Theme = Convert.ToString(Session["theme"]);  
        Title = "MaxBlox";       
    }
    /// <summary>
    /// Every step sits inside one try block. An error anywhere is only logged, and the steps after
    /// it are skipped for that request.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        try
        {
            hdds = new security();

            // The null test has to come before the empty-string test, because calling ToString on
            // a missing session value would throw.
            if (Session["userid"] == null)
                Response.Redirect(hdds.SessionExpiryURL);

            if (Session["userid"].ToString() == "")
                Response.Redirect(hdds.SessionExpiryURL);


            // The menu click is logged whenever "mn" is present, before the access check, so
            // denied attempts are logged too.
            if (Request.QueryString["mn"] != null)
            {
                hdds.logMenuClick(Request.QueryString["mn"].ToString());
            }
            if (Request.QueryString["mn"] != null)
            {
                // A denial hides the header and TABLE1 and returns before the metadata loads, so
                // no list filling, record loading or query building happens.
                if (!hdds.checkObjectMenuAccess(Request.QueryString["mn"]))
                {
                    lblMessage.Text = wrapItAsMessage("<img src=\"Images/info.gif\" alt=\"\"></img>&nbsp;You do not have sufficient access permission.", true);
                    lblHeader.Visible = false;
                    TABLE1.Visible = false;
                    return;
                }
            }
            // The record-level check runs only when both PK and pgs_id are in the query string. A
            // request without pgs_id skips it.
            if (Request.QueryString["PK"] != null && Request.QueryString["pgs_id"] != null)
            {
                if (!(hdds.checkRecordAccess(Request.QueryString["PK"].ToString(), Request.QueryString["pgs_id"].ToString())))
                {
                    lblMessage.Text = wrapItAsMessage("<img src=\"Images/info.gif\" alt=\"\"></img>&nbsp;You do not have sufficient access permission.", true);
                    lblHeader.Visible = false;
                    TABLE1.Visible = false;
                    return;
                }
            }
            if (Master.FindControl("Form1") != null)
                frmObj = (HtmlForm)this.Master.FindControl("Form1");

            // The metadata is read again on postbacks as well, since the instance fields do not
            // survive between requests.
            PageInfoLoad objLoadPageInfo = new PageInfoLoad();
            dsePageInfo = objLoadPageInfo.GetPageSetPageCtrlInfo(strPageSetId);

            // The object lists must be filled before checkEditOperation, because setData selects
            // the stored primary object by looking it up among p_sy_report_sql_list_object's
            // items. checkEditOperation also sets the header text that getpageicons then prefixes
            // with the icon.
            if (!IsPostBack)
            {
                loadObjectList();
                loadOwneridDropDown();
                CheckForChangeOwner();
                                
                checkEditOperation();
                getpageicons();
                p_sy_report_sql_report_base_name.Focus();
            }

            // The order matters. getRelatedColumns reloads dsObjAtt and syncs dtQueryExp with the
            // checked columns. getQueryExpression recreates the dynamic grid controls so their
            // posted values and change events (Load_QueryFromExp) are restored. getQuery then
            // regenerates the SQL. Grid change events fire after Page_Load and regenerate the SQL
            // once more with the new values.
            if (IsPostBack)
            {
                getRelatedColumns();
                getQueryExpression();
                getQuery();
            }
            
            // Assumes the "Page" table has at least one row. The tooltip literal is added on every
            // request because a dynamically added control is gone after each postback.
            AddPageToolTip(dsePageInfo.Tables["Page"].Rows[0], ref lblHeader);
            
            /* View Mode Check */
            isViewMode();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Query Builder: Error : Page_Load : " + ex.Message);
        }
    }
    
    /// <summary>
    /// When the query string carries VMODE=1, every control on the page is disabled through
    /// DynamicDisplayI, and the column list, object list and both panels are disabled on top of
    /// that.
    /// </summary>
    private void isViewMode()
    {
        if (HttpContext.Current.Request.QueryString["VMODE"] != null)
        {
            if (HttpContext.Current.Request.QueryString["VMODE"] == "1")
            {

                DynamicDisplayI objDisplay = new DynamicDisplayI();
                objDisplay.disableControls(this);
                objDisplay = null;
                cblColumns.Enabled = false;
                p_sy_report_sql_list_object.Enabled = false;
                pnl_Sql_Expression.Enabled = false;
                pnlChbxColumn.Enabled = false;
            }
        }
    }

    #region "Query Builder"
    /// <summary>
    /// Fills both object drop-downs from sy_obj, filtered by applysecurity and then by a per-object
    /// read check. Names are sorted ascending, and a placeholder with an empty value comes first.
    /// </summary>
    private void loadObjectList()
    {
        HDDatabase objdb = new HDDatabase();
        DataTable dt = new DataTable();
        try
        {
            string sql = "Select * from sy_obj";
            // applysecurity appends the admin and custodian filter to the query, so the rights
            // check in the loop below only sees rows that filter lets through.
            sql = applysecurity(sql);
            dt = objdb.GetDataTable(sql);
            p_sy_report_sql_primary_object_id.Items.Clear();
            p_sy_report_sql_primary_object_id.Items.Add(new ListItem("--Select a Object--", ""));
            p_sy_report_sql_list_object.Items.Clear();
            p_sy_report_sql_list_object.Items.Add(new ListItem("--Select a Object--", ""));

            // Each readable object is shown by name with its af_row_id as the value. The same
            // ListItem instance goes into both lists.
            foreach (DataRow dr in dt.Select("", "object_name asc"))
            {
                if (hdds.getObjectRightsForUser(dr["object_id"].ToString(), "read"))
                {
                    ListItem li = new ListItem(dr["object_name"].ToString(), dr["af_row_id"].ToString());

                    p_sy_report_sql_primary_object_id.Items.Add(li);
                    p_sy_report_sql_list_object.Items.Add(li);
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("loadObjectList : Error : " + ex.Message);
        }
        finally
        {
            // The table is disposed in finally, so this happens on both the success and the
            // failure path.
            dt.Dispose();
        }
    }
    /// <summary>
    /// Adds the row filter from SecurityFilter to a query. A custodian filter that starts with
    /// lowercase "or" is joined to the admin filter inside parentheses; any other custodian filter
    /// is joined with "and". For example, admin "x=1" and custodian "or y=2" turn "Select * from
    /// sy_obj" into "Select * from sy_obj where (x=1 or y=2) ".
    /// </summary>
    private string applysecurity(string sql)
    {
        try
        {
            SecurityFilter objSF = new SecurityFilter();
            string afAdmin_sql = objSF.QueryForAFAdmin();
            string CustomGroupFilter = objSF.QueryForCustodianFilter();

            if (CustomGroupFilter.Trim() != "")
            {
                if (!CustomGroupFilter.StartsWith("or"))
                {
                    afAdmin_sql = afAdmin_sql + " and " + CustomGroupFilter;
                }
                else
                {
                    afAdmin_sql = "(" + afAdmin_sql + " " + CustomGroupFilter + ") ";
                }
            }

            // The match is case-sensitive and covers each lowercase "order by", so the where
            // clause lands before the ordering. A query without that text just has the where
            // clause appended.
            if (sql.Contains("order by"))
            {
                if (afAdmin_sql.Trim() != "")
                {
                    sql = sql.Replace("order by", "where " + afAdmin_sql + " order by");
                }
            }
            else
            {
                if (afAdmin_sql.Trim() != "")
                {
                    sql = sql + " where " + afAdmin_sql;
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Query Builder: applysecurity : Error : " + ex.Message);
            // If an error occurs, the query is returned as far as it was built, so the caller
            // still gets a runnable string.
            return sql;
        }
        return sql;
    }
    /// <summary>
    /// A new record (no PK) or a copy (PK plus CPY) gets the current user as owner: the hidden
    /// field holds the user's af_row_id and the text box holds the user id. A plain edit leaves the
    /// owner for setData to fill in.
    /// </summary>
    private void loadOwneridDropDown()
    {
        try
        {
            if (Request.QueryString["PK"] == null)
            {
                p_sy_report_sql_owner_id.Value = Session["user_afrowid"].ToString();
                txt_p_sy_report_sql_owner_id.Text = Session["userid"].ToString();
            }
            if (Request.QueryString["PK"] != null)
            {
                if (Request.QueryString["CPY"] != null)
                {
                    p_sy_report_sql_owner_id.Value = Session["user_afrowid"].ToString();
                    txt_p_sy_report_sql_owner_id.Text = Session["userid"].ToString();
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Query Builder: loadOwneridDropDown : Error : " + ex.Message);
        }
    }
    /// <summary>
    /// Users without the change_owner right on this page set get a disabled owner box. Users with
    /// it get a search link next to the owner fields.
    /// </summary>
    private void CheckForChangeOwner()
    {
        try
        {
            security objsecurity = new security();

            Boolean changeowner = false;
            changeowner = objsecurity.getRightsForMRUObjects(strPageSetId, "change_owner");
            if (!changeowner)
            {
                txt_p_sy_report_sql_owner_id.Enabled = false;
            }
            else
            {
                PageCommonFunctions objPageFunc = new PageCommonFunctions();
                objPageFunc.AddSearchLink(ref tdownerid, "owner_id", "p_sy_report_sql_owner_id", "txt_p_sy_report_sql_owner_id", "92");
                objPageFunc = null;
            }

            objsecurity = null;
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Query Builder: CheckForChangeOwner : Error : " + ex.Message);
        }
    }
    /// <summary>
    /// Runs only on the first request. A PK means edit mode and loads the record, and CPY=0 then
    /// switches the header and buttons to copy mode. In copy mode the record is still loaded
    /// through setData(true), but the button becomes Save and getSQLId supplies a new
    /// report_base_id. Every path returns true.
    /// </summary>
    private bool checkEditOperation()
    {
        bool isEdit = false;
        try
        {
            if (!IsPostBack)
            {
                if (Request.QueryString["PK"] != null)
                {
                    lblHeader.Text = " Query Designer - Edit";
                    isEdit = true;
                    // setData runs only when getData found no object the user lacks read rights
                    // on.
                    if (getData())
                    {
                        setData(isEdit);
                    }
                }
                if (Request.QueryString["CPY"] != null)
                {
                    if (Request.QueryString["CPY"] == "0")
                    {
                        lblHeader.Text = " Query Designer - Copy";
                        isEdit = false;
                    }
                }
                if (isEdit)
                {
                    btnSave.Visible = false;
                    btnUpdate.Visible = true;
                }
                else
                {
                    btnUpdate.Visible = false;
                    btnSave.Visible = true;
                    // New and copied records get the next free report_base_id, computed by
                    // getSQLId.
                    p_sy_report_sql_report_base_id.Text = getSQLId();
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Query Builder: checkEditOperation : Error : " + ex.Message);
            return true;
        }
        return true;
    }
    #endregion

    #region "Common Functions"
    /// <summary>
    /// Puts the page-set icon in front of the header. If pgs_id is missing, ToString throws and the
    /// catch puts in the default icon instead, so the header always gets an icon.
    /// </summary>
    private void getpageicons()
    {
        PageIcons objpageicons = new PageIcons();
        try
        {
            string strid = Request.QueryString["pgs_id"].ToString();
            lblHeader.Text = "&nbsp;" + objpageicons.geticontextfrompageset(strid, 2) + "&nbsp;" + lblHeader.Text;
            
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error :getpageicons() " + ex.Message);
            lblHeader.Text = "<img src=" + PageIcons.strdefaulticon + "></img>&nbsp;" + lblHeader.Text;
        }
        finally
        {
            objpageicons = null;
        }
    }

    /// <summary>
    /// The icon is added only on the first request, because the label keeps its text in view state
    /// and a second add would repeat it. The tooltip literal is added on every request because it
    /// is a dynamic control.
    /// </summary>
    private void AddPageToolTip(DataRow drpage, ref Label lblHeader)
    {
        if (drpage != null)
        {
            if (this.Page.IsPostBack == false)
                lblHeader.Text = lblHeader.Text + getTootipIcon(drpage);

            var theLiteral = new Literal();
            theLiteral.Text = getTooltipContent(drpage);
            td_Page_ToopTip.Controls.Add(theLiteral);
        }
    }
    /// <summary>
    /// Returns the clickable icon markup only when the page row has a non-empty page_desc column.
    /// Otherwise, or on any error, it returns an empty string.
    /// </summary>
    private string getTootipIcon(DataRow droPage)
    {
        try
        {
            if (droPage.Table.Columns.Contains("page_desc") == false)
                return "";
            if (droPage["page_desc"].ToString().Trim() == "")
                return "";
            return "&nbsp;<img id=\"page_tooltip_img\" style=\"cursor:pointer;\" src=\"Images/collapse3.gif\" onClick=\"javascript:showHideTooltipDIV();\" border=\"0\"></img>";

        }
        catch (Exception ex)
        {
            return "";
        }
    }
    /// <summary>
    /// Reads the tooltip template from scripts\pagetooltipcontent.txt under the current folder and
    /// puts the encoded page description in place of its &lt;&lt;content&gt;&gt; marker. If the
    /// template is missing, the result is empty.
    /// </summary>
    private string getTooltipContent(DataRow droPage)
    {
        if (droPage.Table.Columns.Contains("page_desc") == false)
            return "";
        if (droPage["page_desc"].ToString().Trim() == "")
            return "";
        return getContent(HttpContext.Current.Server.MapPath("") + "\\scripts\\pagetooltipcontent.txt").Replace("<<content>>", CommonFunctions.SafeEncode(droPage["page_desc"].ToString()));
    }
    /// <summary>
    /// Returns the whole file as text. A missing file or a read error gives an empty string rather
    /// than an exception.
    /// </summary>
    private string getContent(string fileName)
    {
        string content = "";
        try
        {
            if (System.IO.File.Exists(fileName) == false)
                return "";
            content = "";
            System.IO.StreamReader srContent;
            srContent = new System.IO.StreamReader(fileName);
            content = srContent.ReadToEnd();
            srContent.Close();
            srContent = null;
            return content;
        }
        catch (Exception ex)
        {

            return "";
        }
    }

    /// <summary>
    /// The message goes in unencoded, so any encoding must happen at the caller. The error and
    /// normal cases differ only by CSS class.
    /// </summary>
    private string wrapItAsMessage(string msg, Boolean isError)
    {
        return "<div class=\"" + ((isError) ? "mbErrorMessage" : "mbMessage") + "\">" + msg + "</div>";
    }
    #endregion

    #region "Save,Update and Reset"
    /// <summary>
    /// Captures the form into dseInputInfo and inserts it through Master.ProcessOperation. A
    /// capture error stops the insert. The result message is written to lblMessage, and the
    /// returned flag lets btnSave_Click skip saving the settings.
    /// </summary>
    private bool SaveData()
    {
        Boolean bSuccess = true;
        ScreenReader objscreen = new ScreenReader();

        // SaveData passes true here and UpdateData passes false; every other argument is the same.
        dseInputInfo = objscreen.CaptureData(strPageSetId, frmObj, dsePageInfo, true);
        if (objscreen.errormessage != "")
        {
            lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Insert not successful. Error: " + System.Web.HttpUtility.HtmlEncode(objscreen.errormessage), true);
            return false;
        }
        Master objmaster = new Master();
        bSuccess = objmaster.ProcessOperation(dsePageInfo, dseInputInfo, "INSERT");
        if (!bSuccess)
        {
            lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Insert not successful. Error: " + System.Web.HttpUtility.HtmlEncode(objmaster.ErrorMessage), true);
        }
        else
        {    
            lblMessage.Text = wrapItAsMessage("&nbsp;<img src='Images/info.gif' border='0'>&nbsp;Data Inserted Successfully.", false);
        }
        return bSuccess;
    }
    /// <summary>
    /// Builds the return URL to the grid page. If pgs_id or mn is missing, ToString throws and an
    /// empty string comes back, which makes the save handlers stay on this page.
    /// </summary>
    private string getRefURL()
    {
        try
        {
            return "DisplayGrid.aspx?pgs_id=" + Request.QueryString["pgs_id"].ToString() + "&mn=" + Request.QueryString["mn"].ToString();

        }
        catch { return ""; }

    }
    /// <summary>
    /// Next report_base_id, computed as the numeric maximum plus one. For example, a maximum of 41
    /// gives "42". An empty result or any error gives "1".
    /// </summary>
    private string getSQLId()
    {
        string retVal = "1";
        HDDatabase objhdb = new HDDatabase();
        try
        {
            string sqlId = objhdb.GetColumnValue("Select max(convert(int,report_base_id)) from sy_report_sql");
            if (sqlId != "")
            {
                retVal = Convert.ToString(Convert.ToInt32(sqlId) + 1);
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("getSQLId : Error : " + ex.Message);
            return "1";
        }
        return retVal;
    }
    /// <summary>
    /// Locks the name, description and SQL boxes and both save buttons. getData calls this when the
    /// user lacks read rights on a page's object.
    /// </summary>
    private void disableControls()
    {
        p_sy_report_sql_report_base_name.Enabled = false;
        p_sy_report_sql_report_base_desc.Enabled = false;
        p_sy_report_sql_report_base_sql.Enabled = false;
        btnSave.Enabled = false;
        btnUpdate.Enabled = false;
    }
    /// <summary>
    /// Looks up the record's report_base_id from the PK, then reads each metadata page's table by
    /// that id into dseInputInfo, naming each table after its page_id. setData finds the main
    /// record only if one page_id is "p_sy_report_sql". Any unreadable object returns false, but
    /// tables already added stay in dseInputInfo.
    /// </summary>
    private bool getData()
    {

        bool result = true;

        try
        {
            HDDatabase objhdb = new HDDatabase();
            string af_row_id = Request.QueryString["PK"].ToString();
            p_sy_report_sql_af_row_id.Value = af_row_id;
            string report_base_id = objhdb.GetColumnValue("select report_base_id from sy_report_sql where af_row_id = '" + af_row_id.Replace("'", "''") + "'");

            foreach (DataRow drPage in dsePageInfo.Tables["page"].Rows)
            {
                string object_id = drPage["object_id"].ToString();
                if (hdds.getObjectRightsForUser(object_id, "read"))
                {
                    string strSQL = "select * from " + drPage["page_table_name"].ToString() + " where report_base_id = '" + report_base_id + "'";
                    DataTable dtTempTable = objhdb.GetDataTable(strSQL);
                    dtTempTable.TableName = drPage["page_id"].ToString();
                    dseInputInfo.Tables.Add(dtTempTable.Copy());
                }
                else
                {
                    disableControls();
                    result = false;
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error : " + ex.Message);
            return false;
        }
        return result;
    }
    /// <summary>
    /// Copies row 0 of the loaded record into the form. Edit keeps the stored ids and owner, copy
    /// takes a fresh af_row_id and the current user as owner, and non-edit also gets a new
    /// report_base_id. System queries then rebuild their column grid through loadQueryBuilder.
    /// </summary>
    private void setData(bool IsEdit)
    {
        if (dseInputInfo.Tables["p_sy_report_sql"] != null)
        {
            if (dseInputInfo.Tables["p_sy_report_sql"].Rows[0] != null)
            {
                
                if (IsEdit)
                {
                    // A copy gets a new af_row_id from getHashKey, so saving inserts a new record
                    // instead of overwriting the source record.
                    if (Request.QueryString["CPY"] != null)
                    {
                        ScreenReader objScreen = new ScreenReader();
                        p_sy_report_sql_af_row_id.Value = objScreen.getHashKey();
                        objScreen = null;
                        p_sy_report_sql_owner_id_dd.SelectedValue = Session["user_afrowid"].ToString();
                        p_sy_report_sql_owner_id.Value = Session["user_afrowid"].ToString();
                        txt_p_sy_report_sql_owner_id.Text = Session["userid"].ToString();

                    }
                    else
                    {
                        p_sy_report_sql_af_row_id.Value = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["af_row_id"].ToString();
                        p_sy_report_sql_owner_id_dd.SelectedValue = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["owner_id"].ToString();
                        p_sy_report_sql_owner_id.Value = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["owner_id"].ToString();

                        // The owner box shows a user id, so the stored owner af_row_id is
                        // converted back through LoadEditPage.
                        LoadEditPage objLoadEdit = new LoadEditPage();
                        txt_p_sy_report_sql_owner_id.Text = objLoadEdit.GetUserIDFromAfrowid(dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["owner_id"].ToString());
                        objLoadEdit = null;
                    }
                    p_sy_report_sql_report_base_id.Text = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["report_base_id"].ToString();
                    p_sy_report_sql_created_at.Value = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["created_at"].ToString();
                    p_sy_report_sql_created_by.Value = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["created_by"].ToString();
                }
                else
                {
                    // Non-edit path: new row id, new report_base_id and the current user as owner.
                    // Only the text fields are then taken from the loaded row.
                    ScreenReader objScreen = new ScreenReader();
                    p_sy_report_sql_af_row_id.Value = objScreen.getHashKey();
                    p_sy_report_sql_report_base_id.Text = getSQLId();
                    p_sy_report_sql_owner_id_dd.SelectedValue = Session["userafrowid"].ToString();
                    p_sy_report_sql_owner_id.Value = Session["user_afrowid"].ToString();
                    txt_p_sy_report_sql_owner_id.Text = Session["userid"].ToString();
                }

                p_sy_report_sql_report_base_name.Text = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["report_base_name"].ToString();
                p_sy_report_sql_report_base_desc.Text = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["report_base_desc"].ToString();
                p_sy_report_sql_report_base_sql.Text = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["report_base_sql"].ToString();
                p_sy_report_sql_report_base_param.Text = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["report_base_param"].ToString();

                // The stored primary object is selected only if it is still in the list, which
                // means the user can read it. Otherwise the primary object is cleared.
                ListItem li = p_sy_report_sql_list_object.Items.FindByValue(dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["primary_object_id"].ToString());

                if (li != null)
                    p_sy_report_sql_list_object.SelectedValue = p_sy_report_sql_primary_object_id.SelectedValue = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["primary_object_id"].ToString();
                else
                    p_sy_report_sql_primary_object_id.SelectedValue = "";
                                
                // txt_sql_builder holds the generated SQL. checkSystemQuery compares it with the
                // edited SQL box to decide whether the query is still the generated one.
                txt_sql_builder.Text = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["report_base_sql"].ToString();

                String strSysQry = dseInputInfo.Tables["p_sy_report_sql"].Rows[0]["is_system_query"].ToString();
                // An empty value means false. Anything else goes through Convert.ToBoolean, which
                // accepts "True" or "False" in any letter case.
                p_sy_report_sql_is_system_query.Checked = (strSysQry == "") ? false : Convert.ToBoolean(strSysQry);
                // An empty is_user_query lets getQuery overwrite the SQL box with the generated
                // text. "1" keeps hand-written SQL from being replaced.
                p_sy_report_sql_is_user_query.Value = (p_sy_report_sql_is_system_query.Checked) ? "" : "1";

                // The grid is only reloaded for generated (system) queries that have a primary
                // object, because only those have saved column settings.
                if (p_sy_report_sql_is_system_query.Checked)
                {
                    if (p_sy_report_sql_primary_object_id.SelectedValue != "")
                        loadQueryBuilder();
                }
            }
        }
    }

    /// <summary>
    /// Runs the same text and server checks as Save but writes nothing. checkSQL reports its own
    /// errors in lblMessage, so only success is reported here.
    /// </summary>
    protected void btnCheck_Click(object sender, EventArgs e)
    {
        string val = validateSQL();
        if (val == "")
        {
            if (checkSQL())
            { 
                lblMessage.Text = wrapItAsMessage("&nbsp;<img src='Images/tick4.gif' border='0'>&nbsp;Query Parsed successfully.", false);
            }
        }
        else
        {
            lblMessage.Text = wrapItAsMessage("&nbsp;<img src='Images/error.gif' border='0'>&nbsp;" + val, true);
        }
    }
    /// <summary>
    /// checkSystemQuery must run before SaveData so the captured form carries the correct
    /// is_system_query flag. SaveData must finish before SaveQueryBuild, which reads the new
    /// record's ids from dseInputInfo. The &amp;&amp; means a failed insert skips the settings.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        string val = validateSQL();
        if (val == "")
        {
            if (checkSQL())
            {
                checkSystemQuery();
                if (SaveData() && SaveQueryBuild())
                {
                    string redirectURL = getRefURL();
                    if (redirectURL.Length > 0) Response.Redirect(redirectURL);
                }
            }
        }
        else
        {
            lblMessage.Text = wrapItAsMessage(val, true);
        }
    }
    /// <summary>
    /// Same sequence as Save, but UpdateData updates the existing record. SaveQueryBuild then
    /// reconciles the settings rows with the grid.
    /// </summary>
    protected void btnUpdate_Click(object sender, EventArgs e)
    {
        string val = validateSQL();
        if (val == "")
        {
            if (checkSQL())
            {
                checkSystemQuery();
                if (UpdateData() && SaveQueryBuild())
                {
                    string redirectURL = getRefURL();
                    if (redirectURL.Length > 0) Response.Redirect(redirectURL);
                }
            }
        }
        else
        {
            lblMessage.Text = wrapItAsMessage(val, true);
        }
    }
    /// <summary>
    /// Captures the form with the capture flag false and updates the record through
    /// Master.ProcessOperation. A capture error stops before any update. The outcome message goes
    /// to lblMessage, and the returned flag controls whether the settings are saved.
    /// </summary>
    private Boolean UpdateData()
    {
        Boolean bSuccess = true;
        ScreenReader objscreen = new ScreenReader();

        dseInputInfo = objscreen.CaptureData(strPageSetId, frmObj, dsePageInfo, false);
        if (objscreen.errormessage != "")
        {
            lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Update not successful. Error: " + System.Web.HttpUtility.HtmlEncode(objscreen.errormessage), true);
            return false;
        }
        Master objmaster = new Master();
        bSuccess = objmaster.ProcessOperation(dsePageInfo, dseInputInfo, "UPDATE");
        if (!bSuccess)
        {
            lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Data Update not successful. Error: " + System.Web.HttpUtility.HtmlEncode(objmaster.ErrorMessage), true);
        }
        else
        {
            lblMessage.Text = wrapItAsMessage("&nbsp;<img src='Images/info.gif' border='0'>&nbsp;Data Updated Successfully.", false);
        }
        return bSuccess;
    }
    /// <summary>
    /// Requesting the same URL again drops all posted and view-state values, so the page starts
    /// from its first-request state.
    /// </summary>
    protected void btnReset_Click(object sender, EventArgs e)
    {
        try
        {
            string strURL = Request.Url.ToString();
            Response.Redirect(strURL);
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error : Query Builder : btnReset_Click() : " + ex.Message);
        }
    }
    #endregion

    #region "Validation and Parameter setting"
    /// <summary>
    /// Returns an empty string when the SQL and parameter text pass, or else one HTML error
    /// message. The checks run in order and the first match wins. For example, "delete from t where
    /// id in (select id from u)" contains "select" but starts with "delete", so it is rejected.
    /// When parameters are given, the missing-from check is not reached.
    /// </summary>
    private string validateSQL()
    {
        string val = "";

        try
        {
            if (p_sy_report_sql_report_base_sql.Text.Trim() == "")
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Please input a query.";
            }
            else if (p_sy_report_sql_report_base_sql.Text.Trim().ToLower().Contains("select") == false)
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;The SQL should be a select statement.";
            }
            else if (p_sy_report_sql_report_base_sql.Text.Trim().ToLower().StartsWith("insert"))
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;insert statements are not allowed.";
            }
            else if (p_sy_report_sql_report_base_sql.Text.Trim().ToLower().StartsWith("update"))
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;update statements are not allowed.";
            }
            else if (p_sy_report_sql_report_base_sql.Text.Trim().ToLower().StartsWith("delete"))
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;delete statements are not allowed.";
            }
            else if (p_sy_report_sql_report_base_sql.Text.Trim().ToLower().StartsWith("truncate"))
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;truncate statements are not allowed.";
            }
            else if (p_sy_report_sql_report_base_sql.Text.Trim().ToLower().StartsWith("alter"))
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;alter statements are not allowed.";
            }
            else if (p_sy_report_sql_report_base_sql.Text.Trim().ToLower().StartsWith("drop"))
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;drop statements are not allowed.";
            }
            else if (p_sy_report_sql_report_base_param.Text.Trim() != "")
            {
                string[] strParams;

                // Each comma-separated parameter must look like "[name][table.field]", optionally
                // followed by "=value". For "[qty][orders.amount]=5", strData is "[qty]", strVal
                // splits into "[orders" and "amount]=5", and the query must contain "$qty$" or
                // "#qty#".
                strParams = p_sy_report_sql_report_base_param.Text.ToLower().Replace("parameters", "").Trim().Split(new char[] { ',' });

                foreach (string str in strParams)
                {
                    if (str.Trim() != "")
                    {
                        if (str.IndexOf(".") == -1)
                        {
                            val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Parameters not defined properly.";
                            break;
                        }

                        // The name runs up to and including the first "]". The bracket checks
                        // below reject a parameter whose name is not wrapped as "[name]".
                        string strData = str.Substring(0, str.IndexOf("]") + 1).Trim();
                        string original_string = strData;

                        if (!strData.StartsWith("[") || !strData.EndsWith("]"))
                        {
                            val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Parameters not defined properly.";
                            break;
                        }

                        // Splits what follows the name at dots. The first part must open with "[",
                        // the second must contain "]", and the first must not be closed before the
                        // dot, which rejects "[a].[b]".
                        string[] strVal = (str.Replace(strData, "")).Split(new char[] { '.' });

                        strData = strData.Replace("[", "$");
                        strData = strData.Replace("]", "$");

                        original_string = original_string.Replace("[", "#");
                        original_string = original_string.Replace("]", "#");

                        if (strVal.Length < 2)
                        {
                            val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Parameters not defined properly.";
                            break;
                        }
                        if ((!strVal[0].Trim().StartsWith("[")) || (!strVal[1].Trim().Contains("]")))
                        {
                            val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Parameters not defined properly.";
                            break;
                        }
                        if ((strVal[0].Trim().EndsWith("]")) && (strVal[1].Trim().StartsWith("[")))
                        {
                            val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Parameters not defined properly.";
                            break;
                        }

                        // The name must occur in the SQL in either placeholder form, "$name$" or
                        // "#name#", compared without regard to letter case.
                        if ((p_sy_report_sql_report_base_sql.Text.ToLower().IndexOf(strData.ToLower()) == -1) && (p_sy_report_sql_report_base_sql.Text.ToLower().IndexOf(original_string.ToLower()) == -1))
                        {
                            val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Parameters not used in the SQL Query.";
                            break;
                        }
                    }
                }
            }
            else if (p_sy_report_sql_report_base_sql.Text.ToLower().Contains("from") == false)
            {
                val = "<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;The query contains no 'from' clause. Please check the syntax.";
            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
        return val;
    }
    /// <summary>
    /// Confirms that the server can compile the query by running it with
    /// CommandBehavior.SchemaOnly, which asks only for the result's column information. There are
    /// three cases: plain SQL runs as is; placeholders without a parameter list are stripped out
    /// first; a parameter list supplies values for the placeholders first. Any exception goes into
    /// lblMessage and gives false.
    /// </summary>
    private bool checkSQL()
    {
        System.Data.SqlClient.SqlConnection objSQLConn = null;
        System.Data.SqlClient.SqlCommand objSQLCmd = null;

        // Adds the "parameters" keyword to a non-empty parameter list that lacks it. Because this
        // changes the text box, the saved record keeps the prefixed form.
        if ((!p_sy_report_sql_report_base_param.Text.Trim().ToLower().StartsWith("parameters")) && (p_sy_report_sql_report_base_param.Text.Trim() != ""))
        {
            p_sy_report_sql_report_base_param.Text = "parameters " + p_sy_report_sql_report_base_param.Text;
        }

        string qry = p_sy_report_sql_report_base_sql.Text;
        try
        {
            if ((qry.Contains("$") != true) && (qry.Contains("#") != true) && (p_sy_report_sql_report_base_param.Text.Trim() == ""))
            {
                lblMessage.Text = "";
                objSQLConn = new System.Data.SqlClient.SqlConnection(Session["dbcon"].ToString());
                objSQLConn.Open();
                objSQLCmd = new System.Data.SqlClient.SqlCommand(qry, objSQLConn);
                objSQLCmd.ExecuteReader(CommandBehavior.SchemaOnly).Close();
                objSQLConn.Close();
                objSQLCmd.Dispose();
                objSQLConn.Dispose();

                objSQLCmd = null;
                objSQLConn = null;
            }
            else if (((qry.Contains("$") == true) || (qry.Contains("#") == true)) && (p_sy_report_sql_report_base_param.Text.Trim() == ""))
            {
                // Each "$" and "#" must have a closing partner, or the query is rejected before
                // parameters are collected.
                if (checkVariables("$") == false)
                    return false;

                if (checkVariables("#") == false)
                    return false;


                // Every placeholder found is removed from the query text before the check. For
                // example, "where a = '$x$'" becomes "where a = ''", which still compiles.
                Hashtable hsParam = new Hashtable();
                getParameters("$", ref hsParam);
                getParameters("#", ref hsParam);
                
                string qry1 = qry;
                foreach (string str in hsParam.Keys)
                {
                    qry1 = qry1.Replace(str, "");
                }

                objSQLConn = new System.Data.SqlClient.SqlConnection(Session["dbcon"].ToString());
                objSQLConn.Open();
                objSQLCmd = new System.Data.SqlClient.SqlCommand(qry1, objSQLConn);
                objSQLCmd.ExecuteReader(CommandBehavior.SchemaOnly).Close();
                objSQLConn.Close();
                objSQLCmd.Dispose();
                objSQLConn.Dispose();

                objSQLCmd = null;
                objSQLConn = null;

                hsParam = null;
            }
            else if (p_sy_report_sql_report_base_param.Text.Trim() != "")
            {
                // Builds a map from each parameter definition to its test value. With "=value" the
                // text after "=" is used. Without it, getDefaultValue derives a value from the
                // field type, for example "0" for a non-text, non-date field.
                Hashtable hsParam = new Hashtable();
                string parameters = p_sy_report_sql_report_base_param.Text;

                if (p_sy_report_sql_report_base_param.Text.ToLower().StartsWith("parameters"))
                {
                    parameters = p_sy_report_sql_report_base_param.Text.Replace("parameters", "");
                }

                string[] strParams = parameters.Split(new char[] { ',' });

                foreach (string str in strParams)
                {
                    if (str.Trim() != "")
                    {
                        if (str.IndexOf("=") == -1)
                        {
                            // The text after the first "]" is the "[table.field]" part that
                            // getDefaultValue looks up.
                            hsParam.Add(str.Trim(), getDefaultValue(str.Substring(str.IndexOf("]") + 1).Trim()));
                        }
                        else
                        {
                            hsParam.Add(str.Substring(0, str.IndexOf("=")).Trim(), str.Substring(str.IndexOf("=") + 1).Trim());
                        }
                    }
                }

                // Values written as {!name}, {@name} or CurrentDate() are replaced with real
                // values before substitution.
                ReplaceSysVariables(ref hsParam);

                foreach (string str in hsParam.Keys)
                {
                    // The placeholder name is the key up to its last "[", with brackets removed.
                    // For "[qty][orders.amount]" that gives "$qty$", and the next step does the
                    // same with "#qty#".
                    string parName = "$" + str.Substring(0, str.LastIndexOf("[")).Replace("[", "").Replace("]", "") + "$";
                    // checkSingleQuote strips quotes from the value when the query already quotes
                    // the placeholder, so a text default of '' does not become doubled quotes.
                    string paramVal = checkSingleQuote(parName, hsParam[str].ToString(), qry);
                    qry = qry.Replace(parName, paramVal);

                    parName = "#" + str.Substring(0, str.LastIndexOf("[")).Replace("[", "").Replace("]", "") + "#";
                    paramVal = checkSingleQuote(parName, hsParam[str].ToString(), qry);
                    qry = qry.Replace(parName, paramVal);
                }

                objSQLConn = new System.Data.SqlClient.SqlConnection(Session["dbcon"].ToString());
                objSQLConn.Open();
                objSQLCmd = new System.Data.SqlClient.SqlCommand(qry, objSQLConn);
                objSQLCmd.ExecuteReader(CommandBehavior.SchemaOnly).Close();
                objSQLConn.Close();
                objSQLCmd.Dispose();
                objSQLConn.Dispose();

                objSQLCmd = null;
                objSQLConn = null;
                hsParam = null;
            }

        }
        catch (SqlException se)
        {
            lblMessage.Text = wrapItAsMessage("&nbsp;<img src='Images/error.gif' border='0'>&nbsp;" + se.Message, true);
            return false;
        }
        catch (Exception ex)
        {
            lblMessage.Text = wrapItAsMessage("&nbsp;<img src='Images/error.gif' border='0'>&nbsp;" + ex.Message, true);
            return false;
        }
        finally
        {
            // Closes and disposes the connection and command if an exception left them open. Each
            // success path sets both to null, so nothing is done twice.
            if (objSQLConn != null)
            {
                objSQLConn.Close();
                objSQLConn.Dispose();
                objSQLCmd = null;
            }
            if (objSQLCmd != null)
            {
                objSQLCmd.Dispose();
                objSQLConn = null;
            }
        }
        return true;
    }
    /// <summary>
    /// Looks at the 3 characters before the first occurrence of the placeholder. If those
    /// characters or the placeholder contain "%" or "'", leading and trailing quotes are trimmed
    /// from the value. For example, in "like '%$x$%'" the value "'abc'" becomes "abc". A
    /// placeholder within 3 characters of the start throws, and the value is returned unchanged.
    /// </summary>
    private string checkSingleQuote(string parName, string inputVal, string qry)
    {
        string retVal = inputVal;
        try
        {
            if (qry.IndexOf(parName) != -1)
            {
                string strChkQuote = qry.Substring(qry.IndexOf(parName) - 3, 3 + parName.Length);

                if ((strChkQuote.Contains("%")) || (strChkQuote.Contains("'")))
                {
                    retVal = inputVal.TrimStart(new char[]{'\''}).TrimEnd(new char[]{'\''});
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("checkSingleQuote:Error:" + ex.Message);
        }
        return retVal;
    }
    /// <summary>
    /// Test value for a parameter with no value, from the field's control_attrib_type in sy_pg_ctr.
    /// TX gives "''", DA or DT gives today's short date in quotes, and any other type gives "0". No
    /// matching row or an error gives "''".
    /// </summary>
    private string getDefaultValue(string object_field_id)
    {
        string retVal = "''";
        try
        {
            // For "[orders.amount]" the table part is "orders" and the field part is "amount",
            // split at the first dot with brackets removed.
            string table_name = object_field_id.Replace("[", "").Substring(0, object_field_id.Replace("[", "").IndexOf("."));
            string field_name = object_field_id.Substring(object_field_id.IndexOf(".") + 1).Replace("]", "");

            HDDatabase objHDB = new HDDatabase();

            DataTable dttable = objHDB.GetDataTable("select control_attrib_type from sy_pg_ctr where control_id='" + field_name.Replace("'", "''") + "' and page_id=(select af_row_id from sy_pg where page_table_name='" + table_name.Replace("'", "''") + "')");
            if (dttable.Rows.Count > 0)
            {
                if (dttable.Rows[0]["control_attrib_type"].ToString().ToUpper() == "TX")
                {
                    retVal = "''";
                }
                else if (dttable.Rows[0]["control_attrib_type"].ToString().ToUpper() == "DA" || dttable.Rows[0]["control_attrib_type"].ToString().ToUpper() == "DT")
                {
                    retVal = "'" + DateTime.Now.ToShortDateString() + "'";
                }
                else
                {
                    retVal = "0";
                }
            }
            dttable = null;
            objHDB = null;
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("getDefaultValue : Error : " + ex.Message);
        }
        return retVal;
    }
    /// <summary>
    /// Adds each placeholder that starts with sChar to hsParam, with an empty value. For "a = '$x$'
    /// and b = $y$", the first pair gives length 3 and adds "$x$", and the scan resumes after its
    /// closing marker to find "$y$". An unclosed marker takes the rest of the text, and trailing
    /// quotes are trimmed.
    /// </summary>
    private Hashtable getParameters(string sChar, ref Hashtable hsParam)
    {
        try
        {
            string qry = p_sy_report_sql_report_base_sql.Text.Trim();
            int start = 0;

            while (start < qry.Length & start != -1)
            {
                string strPar = "";
                start = qry.IndexOf(sChar, start);
                if (start != -1)
                {
                    int end = qry.IndexOf(sChar, start + 1);
                    if (end == -1) { end = qry.Length - start; } else { end = end - (start - 1); }
                    strPar = qry.Substring(start, end);
                    strPar = strPar.TrimEnd(new char[] { '\'' });
                    if (!hsParam.Contains(strPar))
                    {
                        hsParam.Add(strPar, "");
                    }
                    start = start + end;
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("getParameters : Error : " + ex.Message);
        }
        return hsParam;
    }
    /// <summary>
    /// Walks the markers two at a time. The first is an opening marker and the next must exist. For
    /// example, "$x$ and $y" fails on the second pair, sets a syntax message and returns false.
    /// </summary>
    private bool checkVariables(string sChar)
    {
        try
        {
            int start = 0;
            string qry = p_sy_report_sql_report_base_sql.Text;

            while (start < qry.Length & start != -1)
            {
                start = qry.IndexOf(sChar, start);

                if (start != -1)
                {
                    int end = qry.IndexOf(sChar, start + 1);
                    if (end < start)
                    { 
                        lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Please check the syntax", true);
                        return false;
                    }
                    start = end + 1;
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("checkVariables : Error : " + ex.Message);
            return false;
        }
        return true;
    }
    /// <summary>
    /// The keys are copied into a list first, because assigning a Hashtable value while enumerating
    /// its keys invalidates the enumerator. Values that match no known variable stay as they were.
    /// </summary>
    private void ReplaceSysVariables(ref Hashtable hsParam)
    {
        try
        {
            ArrayList arParam = new ArrayList();

            foreach (string str in hsParam.Keys)
            {
                arParam.Add(str);
            }

            foreach (string str in arParam)
            {
                if (hsParam[str].ToString().StartsWith("{!") && hsParam[str].ToString().EndsWith("}"))
                {
                    // {!name} system variables are built once and cached in the session under
                    // "sysvar". Later calls in the same session reuse them without querying again.
                    Hashtable htSysVar = new Hashtable();
                    if (System.Web.HttpContext.Current.Session["sysvar"] == null)
                    {
                        loadSystemVariables(ref htSysVar);
                        System.Web.HttpContext.Current.Session["sysvar"] = htSysVar;
                    }
                    else
                    {
                        htSysVar = (Hashtable)System.Web.HttpContext.Current.Session["sysvar"];
                    }

                    if (htSysVar.Contains(hsParam[str].ToString()))
                    {
                        hsParam[str] = htSysVar[hsParam[str].ToString()].ToString();
                    }
                }
                else if (hsParam[str].ToString().StartsWith("{@") && hsParam[str].ToString().EndsWith("}"))
                {
                    // {@name} application variables are loaded fresh from the security class on
                    // every match, with no caching.
                    security objsecurity = new security();
                    Hashtable htAppVar = new Hashtable();
                    objsecurity.loadAppVariables(ref htAppVar);
                    objsecurity = null;

                    if (htAppVar.Contains(hsParam[str].ToString()))
                    {
                        hsParam[str] = htAppVar[hsParam[str].ToString()].ToString();
                    }
                }
                else if (hsParam[str].ToString() == "CurrentDate()")
                {
                    hsParam[str] = DateTime.Now.ToShortDateString();
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in ReportSQL:ReplaceSysVariables: " + ex.Message);
        }
    }
    /// <summary>
    /// Fills sysVar from sy_var. For a DQ row, the value is a query: variables in it are replaced
    /// through Master.ReplaceVariables, and the single value it returns is stored under {!name}.
    /// For a CO row, the stored value is used, or the default when the value is empty.
    /// </summary>
    private void loadSystemVariables(ref Hashtable sysVar)
    {
        Master objMaster = new Master();
        try
        {
            DataSet dsVar = new DataSet();
            string strVarVal = "";

            HDDatabase objhdb = new HDDatabase();
            dsVar = objhdb.GetDataset("select * from sy_var");
            if (dsVar.Tables.Count > 0)
            {
                foreach (DataRow dr in dsVar.Tables[0].Rows)
                {
                    switch (dr["sy_var_type"].ToString())
                    {
                        case "DQ":
                            strVarVal = objhdb.GetColumnValue(objMaster.ReplaceVariables(dr["sy_var_value"].ToString(), ref sysVar));
                            if (sysVar.Contains("{!" + dr["sy_var_name"].ToString() + "}"))
                            {
                                // An existing DQ entry is overwritten only when the new result is
                                // non-empty and differs. The new result is lowercased and compared
                                // with the trimmed existing value.
                                if (((strVarVal.ToLower()) != (sysVar["{!" + dr["sy_var_name"].ToString() + "}"].ToString().Trim())) && (strVarVal.Trim() != ""))
                                {
                                    sysVar["{!" + dr["sy_var_name"].ToString() + "}"] = strVarVal;
                                }
                            }
                            else
                            {
                                sysVar.Add("{!" + dr["sy_var_name"].ToString() + "}", strVarVal);
                            }
                            break;
                        case "CO":
                            if (dr["sy_var_value"].ToString().Length > 0)
                            {
                                // Hashtable.Add throws on a name that is already present. The
                                // catch then logs the error, and the rows after it are not loaded.
                                sysVar.Add("{!" + dr["sy_var_name"].ToString() + "}", dr["sy_var_value"]);
                            }
                            else
                            {
                                sysVar.Add("{!" + dr["sy_var_name"].ToString() + "}", dr["sy_var_defaultvalue"]);
                            }
                            break;
                    }
                }
            }
            dsVar = null;
            objhdb = null;
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in ReportSQL:loadSystemVariables: " + ex.Message);
        }
        finally
        {
            objMaster = null;
        }
    }
    #endregion

    #region "Query Builder Section"
    /// <summary>
    /// Runs on every postback. It loads the selected object's attributes, resets the column list
    /// when the object changed, and restores dtQueryExp from ViewState or from the saved settings.
    /// It then adds a row for each newly checked column and removes the row of each unchecked one.
    /// With no object selected, it shows an error and hides the column panel.
    /// </summary>
    private void getRelatedColumns()
    {
        HDDatabase objdb = new HDDatabase();
        try
        {
            if (p_sy_report_sql_list_object.SelectedValue != "")
            {
                lblMessage.Text = "";

                lblQExpr.Visible = false;
                pnl_Sql_Expression.Visible = false;

                dsObjAtt = objdb.GetDataset("select af_row_id, attrib_id, attrib_seq from sy_obj_att where object_id='" + p_sy_report_sql_list_object.SelectedValue.Replace("'", "''") + "';");

                // A different selection in the object list means a new object. The grid state and
                // the column list are cleared, and the primary object follows the new choice, so
                // the next postback does not reset again.
                if (p_sy_report_sql_primary_object_id.SelectedValue != p_sy_report_sql_list_object.SelectedValue)
                {
                    ViewState["Query_Table"] = "";
                    p_sy_report_sql_is_user_query.Value = "";
                    cblColumns.Items.Clear();

                    foreach (DataRow dr in dsObjAtt.Tables[0].Select("", "attrib_seq asc"))
                    {
                        ListItem li = new ListItem(dr["attrib_id"].ToString(), dr["af_row_id"].ToString());
                        cblColumns.Items.Add(li);
                    }

                    p_sy_report_sql_primary_object_id.SelectedValue = p_sy_report_sql_list_object.SelectedValue;
                }

                // With no grid state yet (never set, empty, or the exact text {"data":null}), the
                // saved settings for the record's PK are loaded. Without a PK, the lookup uses an
                // empty id.
                if (ViewState["Query_Table"] == null || ViewState["Query_Table"].ToString() == "" || ViewState["Query_Table"].ToString() == "{\"data\":null}")
                {
                    string query_id = (Request.QueryString["PK"] != null) ? Request.QueryString["PK"].ToString() : "";
                    dtQueryExp = objdb.GetDataTable("select * from sy_report_sql_setting where query_id = '" + query_id.Replace("'", "''") + "';");
                }
                else
                {
                    dtQueryExp = JsonFunctions.JsonFunctions.JsonToDataTable(ViewState["Query_Table"].ToString());
                }

                for (int i = 0; i < cblColumns.Items.Count; i++)
                {
                    // Checkbox values are attribute af_row_ids, matching dtQueryExp's attrib_id
                    // column.
                    DataRow[] drQry = dtQueryExp.Select("attrib_id = '" + cblColumns.Items[i].Value + "'");
                    if (cblColumns.Items[i].Selected)
                    {
                        if (drQry.Length == 0)
                        {
                            // A newly checked column starts with only its id and output=true.
                            // Clearing is_user_query lets getQuery overwrite the SQL box with the
                            // new generated text.
                            DataRow dr = dtQueryExp.NewRow();
                            dr["attrib_id"] = cblColumns.Items[i].Value;
                            dr["output"] = true;
                            dtQueryExp.Rows.Add(dr);
                            p_sy_report_sql_is_user_query.Value = "";
                        }
                    }
                    else
                    {
                        if (drQry.Length > 0)
                        {
                            cblColumns.Items.FindByValue(cblColumns.Items[i].Value).Selected = false;
                            dtQueryExp.Rows.Remove(drQry[0]);
                            p_sy_report_sql_is_user_query.Value = "";
                        }
                    }
                }

                // The synced table is saved back to ViewState so getQuery and later postbacks see
                // the same column set.
                ViewState["Query_Table"] = new JavaScriptSerializer().Serialize(JsonFunctions.JsonFunctions.ToJson(dtQueryExp));

                lblColNames.Visible = true;
                cblColumns.Enabled = true;
                pnlChbxColumn.Visible = true;
                pnlChbxColumn.CssClass = "page_tooltip_div";

            }
            else
            {
                p_sy_report_sql_primary_object_id.SelectedValue = "";
                lblMessage.Text = wrapItAsMessage("Select a valid object.", true);
                lblColNames.Visible = false;
                cblColumns.Enabled = false;
                pnlChbxColumn.Visible = false;
                return;
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: getRelatedColumns: " + ex.Message);
        }
        finally
        {
            objdb = null;
        }
    }
    /// <summary>
    /// Builds the column settings grid: a header row, then one row per dtQueryExp row. Each row's
    /// control IDs end in the attribute af_row_id, which is how getQueryExpTable and
    /// loadQueryExpTable find them again. Nothing is added when there are no rows.
    /// </summary>
    private void getQueryExpression()
    {
        HDDatabase objdb = new HDDatabase();
        HtmlTable htbl = new HtmlTable();
        HtmlTableRow htr = new HtmlTableRow();
        HtmlTableCell htd = new HtmlTableCell();

        htbl.CellSpacing = 0;
        htbl.CellPadding = 2;
        
        try
        {

            if (dtQueryExp.Rows.Count > 0)
            {

                Label lbl = new Label();
                lbl.Text = "Output";
                lbl.Width = 40;

                htd.Controls.Add(lbl);
                htr.Cells.Add(htd);

                htd = new HtmlTableCell();
                Label lbl1 = new Label();
                lbl1.Text = "Field";
                lbl1.Width = 150;
                htd.Controls.Add(lbl1);
                htr.Cells.Add(htd);

                htd = new HtmlTableCell();
                Label lbl2 = new Label();
                lbl2.Text = "Alias";
                lbl2.Width = 100;
                htd.Controls.Add(lbl2);
                htr.Cells.Add(htd);

                htd = new HtmlTableCell();
                Label lbl3 = new Label();
                lbl3.Text = "Sort Type";
                lbl3.Width = 100;
                htd.Controls.Add(lbl3);
                htr.Cells.Add(htd);

                htd = new HtmlTableCell();
                Label lbl4 = new Label();
                lbl4.Text = "Expression";
                lbl4.Width = 100;
                htd.Controls.Add(lbl4);
                htr.Cells.Add(htd);

                htd = new HtmlTableCell();
                Label lbl5 = new Label();
                lbl5.Text = "Criteria";
                lbl5.Width = 100;
                htd.Controls.Add(lbl5);
                htr.Cells.Add(htd);

                htd = new HtmlTableCell();
                Label lbl6 = new Label();
                lbl6.Text = "Or..";
                lbl6.Width = 100;
                htd.Controls.Add(lbl6);
                htr.Cells.Add(htd);

                htd = new HtmlTableCell();
                Label lbl7 = new Label();
                lbl7.Text = "Or..";
                lbl7.Width = 100;
                htd.Controls.Add(lbl7);
                htr.Cells.Add(htd);

                htd = new HtmlTableCell();
                Label lbl8 = new Label();
                lbl8.Text = "Or..";
                lbl8.Width = 100;
                htd.Controls.Add(lbl8);
                htr.Cells.Add(htd);

                htr.Attributes.Add("class", "Grid_Header");
                htbl.Rows.Add(htr);

                // Entries of the Expression drop-down. Their mem_id values must equal the keywords
                // that getAggregateField and getAggregateCondition switch on, such as "where",
                // "group by", "sum" or "count distinct".
                DataTable dtMem = objdb.GetDataTable("select mem_name, mem_id, mem_seq from sy_acr_mem where acr_id='3644df6984de957Q';");

                foreach (DataRow dr in dtQueryExp.Rows)
                {
                    string fieldID = dr["attrib_id"].ToString();
                    htr = new HtmlTableRow();

                    htd = new HtmlTableCell();
                    CheckBox cb = new CheckBox();
                    // Starts checked. On postback the posted state replaces this value before the
                    // change event fires.
                    cb.ID = "chb_output_" + fieldID;
                    cb.Text = "";
                    cb.Checked = true;
                    cb.AutoPostBack = true;
                    cb.CheckedChanged += new EventHandler(Load_QueryFromExp);

                    htd.Controls.Add(cb);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htd = new HtmlTableCell();
                    DropDownList dd = new DropDownList();
                    dd.ID = "ddl_Fld_" + fieldID;
                    dd.CssClass = "controlfont";
                    dd.Width = 150;
                    dd.EnableViewState = false;

                    // The filter matches a single attribute, so this drop-down lists only the
                    // row's own column and getQueryExpTable reads that same id back.
                    foreach (DataRow drAtt in dsObjAtt.Tables[0].Select("af_row_id = '" + fieldID + "'", "attrib_seq asc"))
                    {
                        ListItem li1 = new ListItem(drAtt["attrib_id"].ToString(), drAtt["af_row_id"].ToString());
                        dd.Items.Add(li1);
                    }

                    dd.SelectedIndexChanged += new EventHandler(Load_QueryFromExp);

                    htd.Controls.Add(dd);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htd = new HtmlTableCell();
                    TextBox txt = new TextBox();
                    txt.ID = "txt_Alias_" + fieldID;
                    txt.CssClass = "controlfont";
                    txt.Width = 100;
                    txt.AutoPostBack = true;
                    txt.TextChanged += new EventHandler(Load_QueryFromExp);

                    htd.Controls.Add(txt);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htd = new HtmlTableCell();
                    DropDownList dd1 = new DropDownList();
                    dd1.ID = "ddl_sort_type_" + fieldID;
                    dd1.CssClass = "controlfont";
                    dd1.Width = 100;
                    ListItem li2 = new ListItem("", "");
                    dd1.Items.Add(li2);
                    li2 = new ListItem("Ascending", "asc");
                    dd1.Items.Add(li2);
                    li2 = new ListItem("Descending", "desc");
                    dd1.Items.Add(li2);


                    dd1.AutoPostBack = true;
                    dd1.SelectedIndexChanged += new EventHandler(Load_QueryFromExp);

                    htd.Controls.Add(dd1);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htd = new HtmlTableCell();
                    DropDownList dd2 = new DropDownList();
                    dd2.ID = "ddl_Exp_" + fieldID;
                    dd2.CssClass = "controlfont";
                    dd2.Width = 100;
                    ListItem li = new ListItem("", "");
                    dd2.Items.Add(li);
                    foreach (DataRow dr1 in dtMem.Select("", "mem_seq asc"))
                    {
                        ListItem li3 = new ListItem(dr1["mem_name"].ToString(), dr1["mem_id"].ToString());
                        dd2.Items.Add(li3);
                    }
                    
                    dd2.AutoPostBack = true;
                    // The expression drop-down has its own handler, because choosing "group by" or
                    // "having" also changes other rows.
                    dd2.SelectedIndexChanged += new EventHandler(Load_QueryFromExp_Agg);
                    
                    htd.Controls.Add(dd2);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htd = new HtmlTableCell();
                    TextBox txt1 = new TextBox();
                    txt1.ID = "txt_criteria_" + fieldID;
                    txt1.CssClass = "controlfont";
                    txt1.Width = 100;
                    txt1.AutoPostBack = true;
                    txt1.TextChanged += new EventHandler(Load_QueryFromExp);
                    
                    htd.Controls.Add(txt1);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htd = new HtmlTableCell();
                    TextBox txt2 = new TextBox();
                    txt2.ID = "txt_Or1_" + fieldID;
                    txt2.CssClass = "controlfont";
                    txt2.Width = 100;
                    txt2.AutoPostBack = true;
                    txt2.TextChanged += new EventHandler(Load_QueryFromExp);
                    
                    htd.Controls.Add(txt2);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htd = new HtmlTableCell();
                    TextBox txt3 = new TextBox();
                    txt3.ID = "txt_Or2_" + fieldID;
                    txt3.CssClass = "controlfont";
                    txt3.Width = 100;
                    txt3.AutoPostBack = true;
                    txt3.TextChanged += new EventHandler(Load_QueryFromExp);
                    
                    htd.Controls.Add(txt3);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htd = new HtmlTableCell();
                    TextBox txt4 = new TextBox();
                    txt4.ID = "txt_Or3_" + fieldID;
                    txt4.CssClass = "controlfont";
                    txt4.Width = 100;
                    txt4.AutoPostBack = true;
                    txt4.TextChanged += new EventHandler(Load_QueryFromExp);
                    htd.Controls.Add(txt4);
                    htd.VAlign = "middle";
                    htr.Cells.Add(htd);

                    htbl.Rows.Add(htr);
                }

                htbl.Width = "100%";
                // The table goes into the panel only after all rows are built. Since it is
                // recreated on each postback, the posted values of its controls can be restored.
                pnl_Sql_Expression.Controls.Add(htbl);

                pnl_Sql_Expression.CssClass = "page_tooltip_div";

                lblQExpr.Visible = true;
                pnl_Sql_Expression.Visible = true;
             }

        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: getQueryExpression: " + ex.Message);
        }
        finally
        {
            objdb = null;
        }
    }

    /// <summary>
    /// Turns dtQueryExp into a select statement and stores it in txt_sql_builder, and in the SQL
    /// box unless the user's own text is protected. Example: "amount" with sum, alias total and
    /// sort desc, plus "region" with group by, on table orders, gives "select sum(amount) as
    /// [total], [region] from [orders]  group by [region] Order By sum(amount) desc;".
    /// </summary>
    private void getQuery()
    {
        HDDatabase objdb = new HDDatabase();
        string sqlCols = "";
        string sqlTable = "";
        string sqlWhr = "";
        string sqlAggr = "";
        string sqlOrder = "";

        try
        {
            if (p_sy_report_sql_list_object.SelectedValue == "none")
            {
                p_sy_report_sql_report_base_sql.Text = "";
            }
            else
            {
                // The table name comes from the selected object's object_table and is wrapped in
                // brackets.
                sqlTable = "[" + objdb.GetColumnValue("select object_table from sy_obj where af_row_id = '" + p_sy_report_sql_list_object.SelectedValue.Replace("'", "''") + "'") + "]";
                
                if (ViewState["Query_Table"] != null && ViewState["Query_Table"].ToString() != "")
                {
                    dtQueryExp = JsonFunctions.JsonFunctions.JsonToDataTable(ViewState["Query_Table"].ToString());
                }
                
                if (dtQueryExp != null && dtQueryExp.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtQueryExp.Rows)
                    {
                        // The attribute af_row_id is mapped back to its column name. If the
                        // attribute is missing from dsObjAtt, indexing [0] throws, and the whole
                        // build is logged and skipped.
                        sqlCols = dsObjAtt.Tables[0].Select("af_row_id = '" + dr["attrib_id"].ToString() + "'")[0]["attrib_id"].ToString();
                        
                        getAggregateField(ref sqlCols, dr["aggregate"].ToString());
                        
                        if (dr["sort_type"].ToString() != "")
                        {
                            // Sorting uses the column expression with its aggregate applied, and
                            // the alias is attached only after this point. Sorted columns appear
                            // in the order of the dtQueryExp rows.
                            sqlOrder = (sqlOrder.Length > 0) ? sqlOrder + ", " + sqlCols + " " + dr["sort_type"].ToString() : " Order By " + sqlCols + " " + dr["sort_type"].ToString();
                        }
                        sqlCols += (dr["alias"].ToString() == "") ? "" : " as [" + dr["alias"].ToString() + "]";
                        // A column whose text already appears in the select list is not added
                        // again. Columns with output false still shape the where, group and sort
                        // clauses.
                        if ((!sqlAggr.Contains(sqlCols)) && (Convert.ToBoolean(dr["output"].ToString())))
                        {
                            sqlAggr = (sqlAggr.Length > 0) ? sqlAggr + ", " + sqlCols : sqlCols;
                        }
                    }

                    getAggregateCondition(dtQueryExp, ref sqlWhr, sqlTable, dsObjAtt);
                }

                txt_sql_builder.Text = @"select " + ((sqlAggr == "") ? "*" : sqlAggr) + " from " + sqlTable + " " + sqlWhr + sqlOrder + ";";
                // The SQL box is overwritten only while is_user_query is empty, so hand-edited SQL
                // survives postbacks.
                if (p_sy_report_sql_is_user_query.Value == "")
                {
                    p_sy_report_sql_report_base_sql.Text = @"select " + ((sqlAggr == "") ? "*" : sqlAggr) + " from " + sqlTable + " " + sqlWhr + sqlOrder + ";";
                }

            }


        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: getQuery: " + ex.Message);
        }
        finally
        {
            objdb = null;
        }
    }
    /// <summary>
    /// Wraps a column name in the chosen aggregate. For example, "count distinct" turns "id" into
    /// "count(distinct id)". Any other value, including "where", "group by" and "having", only
    /// brackets the name, so "region" becomes "[region]".
    /// </summary>
    private void getAggregateField(ref string sField, string sAggregate)
    {
        try
        {
            switch (sAggregate.ToLower())
            {
                case "avg":
                    sField = "avg(" + sField + ")";
                    break;
                case "avg distinct":
                    sField = "avg(distinct " + sField + ")";
                    break;
                case "count":
                    sField = "count(" + sField + ")";
                    break;
                case "count distinct":
                    sField = "count(distinct " + sField + ")";
                    break;
                case "max":
                    sField = "max(" + sField + ")";
                    break;
                case "max distinct":
                    sField = "max(distinct " + sField + ")";
                    break;
                case "min":
                    sField = "min(" + sField + ")";
                    break;
                case "min distinct":
                    sField = "min(distinct " + sField + ")";
                    break;
                case "sum":
                    sField = "sum(" + sField + ")";
                    break;
                case "sum distinct":
                    sField = "sum(distinct " + sField + ")";
                    break;
                default:
                    sField = "[" + sField + "]";
                    break;
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: getAggregateField: " + ex.Message);
        }
    }
    /// <summary>
    /// Builds the where, group by and having text from rows that have an aggregate set. Criteria on
    /// rows without one are ignored. For a "where" row on status with criteria open and or1 new,
    /// the result is "where [status] = 'open' or [status] = 'new'". Criteria from different rows
    /// are joined with "and". Quotes in values are doubled.
    /// </summary>
    private void getAggregateCondition(DataTable dtQueryExp, ref string sAggregate, string sTable, DataSet dsObjAtt)
    {
        string sField = "";
        string sWhere = "";
        string sGroupBy = "";
        string sHaving = "";

        string sCritr = "";
        string sOr1 = "";
        string sOr2 = "";
        string sOr3 = "";


        try
        {
            foreach (DataRow dr in dtQueryExp.Rows)
            {
                if (dr["aggregate"].ToString() != "")
                {
                    sField = dsObjAtt.Tables[0].Select("af_row_id = '" + dr["attrib_id"].ToString() + "'")[0]["attrib_id"].ToString();
                    sCritr = dr["criteria"].ToString().Replace("'", "''");
                    sOr1 = dr["or1"].ToString().Replace("'", "''");
                    sOr2 = dr["or2"].ToString().Replace("'", "''");
                    sOr3 = dr["or3"].ToString().Replace("'", "''");
                    switch (dr["aggregate"].ToString().ToLower())
                    {
                        case "where":
                            getAggregateField(ref sField, dr["aggregate"].ToString());

                            if (sCritr != "")
                                sWhere = (sWhere.Length <= 0) ? "where " + sField + " = '" + sCritr + "'" : sWhere + " and " + sField + " = '" + sCritr + "'";

                            if (sOr1 != "")
                                sWhere = (sWhere.Length <= 0) ? "where " + sField + " = '" + sOr1 + "'" : sWhere + " or " + sField + " = '" + sOr1 + "'";

                            if (sOr2 != "")
                                sWhere = (sWhere.Length <= 0) ? "where " + sField + " = '" + sOr2 + "'" : sWhere + " or " + sField + " = '" + sOr2 + "'";

                            if (sOr3 != "")
                                sWhere = (sWhere.Length <= 0) ? "where " + sField + " = '" + sOr3 + "'" : sWhere + " or " + sField + " = '" + sOr3 + "'";

                            break;
                        case "group by":
                        case "having":
                        case "avg":
                        case "avg distinct":
                        case "count":
                        case "count distinct":
                        case "max":
                        case "max distinct":
                        case "min":
                        case "min distinct":
                        case "sum":
                        case "sum distinct":

                            getAggregateField(ref sField, dr["aggregate"].ToString());

                            // Only "group by" and "having" rows add to the group by list.
                            // Aggregate rows add their criteria to the having clause, using the
                            // aggregated expression as the column.
                            if (dr["aggregate"].ToString().ToLower() == "group by" || dr["aggregate"].ToString().ToLower() == "having")
                                sGroupBy = (sGroupBy.Length > 0) ? sGroupBy + ", " + sField : " group by " + sField;

                            if (sCritr != "")
                                sHaving = (sHaving.Length <= 0) ? " having " + sField + " = '" + sCritr + "'" : sHaving + " and " + sField + " = '" + sCritr + "'";

                            if (sOr1 != "")
                                sHaving = (sHaving.Length <= 0) ? " having " + sField + " = '" + sOr1 + "'" : sHaving + " or " + sField + " = '" + sOr1 + "'";

                            if (sOr2 != "")
                                sHaving = (sHaving.Length <= 0) ? " having " + sField + " = '" + sOr2 + "'" : sHaving + " or " + sField + " = '" + sOr2 + "'";

                            if (sOr3 != "")
                                sHaving = (sHaving.Length <= 0) ? " having " + sField + " = '" + sOr3 + "'" : sHaving + " or " + sField + " = '" + sOr3 + "'";

                            break;
                    }
                }
            }
            // The result is where, then group by, then having. The group by and having parts begin
            // with a space, and the where part does not.
            sAggregate = sWhere + sGroupBy + sHaving;
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: getAggregateCondition: " + ex.Message);
        }
    }
    /// <summary>
    /// Reads every grid control's current value back into dtQueryExp and saves it to ViewState. The
    /// controls must already exist in this request, which getQueryExpression ensures during
    /// Page_Load. The output flag is stored as "True" or "False", which getQuery parses.
    /// </summary>
    private void getQueryExpTable()
    {
        try
        {
            if (ViewState["Query_Table"] != null)
            {
                dtQueryExp = JsonFunctions.JsonFunctions.JsonToDataTable(ViewState["Query_Table"].ToString());

                foreach (DataRow dr in dtQueryExp.Rows)
                {
                    string fieldID = dr["attrib_id"].ToString();

                    CheckBox cb = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chb_output_" + fieldID);
                    DropDownList dd = (DropDownList)frmObj.FindControl("ContentPlaceHolder3").FindControl("ddl_Fld_" + fieldID);
                    TextBox txt = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_Alias_" + fieldID);
                    DropDownList dd1 = (DropDownList)frmObj.FindControl("ContentPlaceHolder3").FindControl("ddl_sort_type_" + fieldID);
                    DropDownList dd2 = (DropDownList)frmObj.FindControl("ContentPlaceHolder3").FindControl("ddl_Exp_" + fieldID);
                    TextBox txt1 = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_criteria_" + fieldID);
                    TextBox txt2 = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_Or1_" + fieldID);
                    TextBox txt3 = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_Or2_" + fieldID);
                    TextBox txt4 = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_Or3_" + fieldID);

                    dr["object_id"] = p_sy_report_sql_list_object.SelectedValue;
                    dr["attrib_id"] = dd.SelectedValue;
                    dr["output"] = cb.Checked.ToString();
                    dr["alias"] = txt.Text;
                    dr["sort_type"] = dd1.SelectedValue;
                    dr["aggregate"] = dd2.SelectedValue;
                    dr["criteria"] = txt1.Text;
                    dr["or1"] = txt2.Text;
                    dr["or2"] = txt3.Text;
                    dr["or3"] = txt4.Text;
                }

                ViewState["Query_Table"] = new JavaScriptSerializer().Serialize(JsonFunctions.JsonFunctions.ToJson(dtQueryExp));
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: getQueryExpTable: " + ex.Message);
        }
    }
    private void getDefaultObj()
    {
    }
    /// <summary>
    /// Fires after Page_Load when a grid control changes. It takes the grid values again and
    /// regenerates the SQL, which also replaces any hand-written text in the SQL box.
    /// </summary>
    protected void Load_QueryFromExp(object sender, EventArgs e)
    {
        p_sy_report_sql_is_user_query.Value = "";
        getQueryExpTable();
        getQuery();
    }
    /// <summary>
    /// Choosing "group by" or "having" switches every other row whose stored aggregate is where,
    /// empty or null to "group by". Those non-aggregated columns then appear in the group by clause
    /// that getAggregateCondition builds.
    /// </summary>
    protected void Load_QueryFromExp_Agg(object sender, EventArgs e)
    {
        p_sy_report_sql_is_user_query.Value = "";
        DropDownList ddlSender = (DropDownList)sender;
        if (ddlSender.SelectedValue == "group by" || ddlSender.SelectedValue == "having")
        {
            foreach (DataRow dr in dtQueryExp.Select("aggregate in ('where', '') or aggregate is null"))
            {
                DropDownList ddlExp = (DropDownList)frmObj.FindControl("ContentPlaceHolder3").FindControl("ddl_Exp_" + dr["attrib_id"].ToString());
                if (ddlExp.ID != ddlSender.ID)
                {
                    // The drop-down must be set as well as the row, because getQueryExpTable
                    // reloads dtQueryExp from ViewState and takes the value from this control.
                    ddlExp.SelectedValue = "group by";
                    dr["aggregate"] = "group by";
                }
            }
        }
        getQueryExpTable();
        getQuery();
    }
    /// <summary>
    /// The query counts as system-generated only when the SQL box matches the generated text
    /// exactly. Any hand edit clears the flag, and SaveQueryBuild then deletes the grid's settings
    /// rows instead of saving them.
    /// </summary>
    private void checkSystemQuery()
    {
        try
        {
            if (txt_sql_builder.Text != p_sy_report_sql_report_base_sql.Text)
            {
                p_sy_report_sql_is_system_query.Checked = false;
            }
            else
            {
                p_sy_report_sql_is_system_query.Checked = true;
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: checkSystemQuery: " + ex.Message);
        }
    }
    /// <summary>
    /// First-request rebuild of the grid for a saved system query. It loads the settings for the PK
    /// and the object's attributes, checks the stored columns, creates the grid controls and fills
    /// them, then seeds ViewState. A stored attribute missing from the column list makes
    /// FindByValue return null, and the rest of this is skipped.
    /// </summary>
    private void loadQueryBuilder()
    {
        HDDatabase objdb = new HDDatabase();
        try
        {
            if (Request.QueryString["PK"] != null)
            {
                dtQueryExp = objdb.GetDataTable("select * from sy_report_sql_setting where query_id = '" + Request.QueryString["PK"].ToString().Replace("'", "''") + "';");

                if (dtQueryExp.Rows.Count > 0)
                {
                    dsObjAtt = objdb.GetDataset("select af_row_id, attrib_id, attrib_seq from sy_obj_att where object_id='" + p_sy_report_sql_list_object.SelectedValue.Replace("'", "''") + "';");

                    cblColumns.Items.Clear();

                    foreach (DataRow dr in dsObjAtt.Tables[0].Select("", "attrib_seq asc"))
                    {
                        ListItem li = new ListItem(dr["attrib_id"].ToString(), dr["af_row_id"].ToString());
                        cblColumns.Items.Add(li);
                    }

                    foreach (DataRow dr in dtQueryExp.Rows)
                    {
                        cblColumns.Items.FindByValue(dr["attrib_id"].ToString()).Selected = true;
                    }

                    getQueryExpression();
                    // Must follow getQueryExpression, because it fills controls that
                    // getQueryExpression creates.
                    loadQueryExpTable();

                    ViewState["Query_Table"] = new JavaScriptSerializer().Serialize(JsonFunctions.JsonFunctions.ToJson(dtQueryExp));

                    lblColNames.Visible = true;
                    cblColumns.Enabled = true;
                    pnlChbxColumn.Visible = true;
                    pnlChbxColumn.CssClass = "page_tooltip_div";
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: loadQueryBuilder: " + ex.Message);
        }
    }
    /// <summary>
    /// Copies each settings row into its grid controls. Setting SelectedValue to a value a
    /// drop-down does not hold throws, so stored sort_type and aggregate values must be among the
    /// drop-down choices, or the remaining rows are not filled.
    /// </summary>
    private void loadQueryExpTable()
    {
        try
        {
            foreach (DataRow dr in dtQueryExp.Rows)
            {
                CheckBox cb = (CheckBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("chb_output_" + dr["attrib_id"].ToString());
                DropDownList dd = (DropDownList)frmObj.FindControl("ContentPlaceHolder3").FindControl("ddl_Fld_" + dr["attrib_id"].ToString());
                TextBox txt = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_Alias_" + dr["attrib_id"].ToString());
                DropDownList dd1 = (DropDownList)frmObj.FindControl("ContentPlaceHolder3").FindControl("ddl_sort_type_" + dr["attrib_id"].ToString());
                DropDownList dd2 = (DropDownList)frmObj.FindControl("ContentPlaceHolder3").FindControl("ddl_Exp_" + dr["attrib_id"].ToString());
                TextBox txt1 = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_criteria_" + dr["attrib_id"].ToString());
                TextBox txt2 = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_Or1_" + dr["attrib_id"].ToString());
                TextBox txt3 = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_Or2_" + dr["attrib_id"].ToString());
                TextBox txt4 = (TextBox)frmObj.FindControl("ContentPlaceHolder3").FindControl("txt_Or3_" + dr["attrib_id"].ToString());

                cb.Checked = Convert.ToBoolean(dr["output"].ToString());
                txt.Text = dr["alias"].ToString();
                dd1.SelectedValue = dr["sort_type"].ToString();
                dd2.SelectedValue = dr["aggregate"].ToString();
                txt1.Text = dr["criteria"].ToString();
                txt2.Text = dr["or1"].ToString();
                txt3.Text = dr["or2"].ToString();
                txt4.Text = dr["or3"].ToString();
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: loadQueryExpTable: " + ex.Message);
        }
    }
    /// <summary>
    /// Saves the grid settings to sy_report_sql_setting after the record is written. For a system
    /// query, rows matching saved rows by af_row_id are updated, new rows are inserted and saved
    /// rows missing from the grid are deleted. A copy, or a query with nothing saved yet, inserts
    /// all rows. A non-system query deletes the grid's rows. Failures show a message and return
    /// false, and an empty grid returns true.
    /// </summary>
    private bool SaveQueryBuild()
    {
        Master objMaster = new Master();
        ScreenReader objscreen = new ScreenReader();
        HDDatabase objdb = new HDDatabase();

        DataSet dsePageInfoSetting = new System.Data.DataSet();
        DataSet dseInputInfoSetting = new System.Data.DataSet();
        DataTable dtTempQSetting = new DataTable();
        DataTable dttable_save = new DataTable();

        Boolean IsCheckCopy = false;

        string afrowidQ = "";
        try
        {
            if (ViewState["Query_Table"] != null && ViewState["Query_Table"].ToString() != "")
            {
                dtQueryExp = JsonFunctions.JsonFunctions.JsonToDataTable(ViewState["Query_Table"].ToString());
            }

            if (dtQueryExp != null && dtQueryExp.Rows.Count > 0)
            {
                if (p_sy_report_sql_is_system_query.Checked)
                {
                    if (Request.QueryString["CPY"] != null)
                    {
                        if (Request.QueryString["CPY"] == "0")
                        {
                            IsCheckCopy = true;                            
                        }
                    }

                    PageInfoLoad objPageinfoQ = new PageInfoLoad();
                    dsePageInfoSetting = objPageinfoQ.GetPageSetPageCtrlInfo("report_sql_setting");

                    DataColumn colObjTempQ = dtQueryExp.Columns["object_id"];
                    // Expression columns give every row the same value, taken from the record just
                    // captured, so all settings rows point at this record's object.
                    colObjTempQ.Expression = "'" + dseInputInfo.Tables[0].Rows[0]["primary_object_id"].ToString() + "'";

                    DataColumn colQueryTempQ = dtQueryExp.Columns["query_id"];
                    colQueryTempQ.Expression = "'" + dseInputInfo.Tables[0].Rows[0]["af_row_id"].ToString().Replace("'", "''") + "'";

                    //for insert..
                    dtQueryExp.TableName = "p_report_sql_setting";

                    //getting existing records..
                    SqlCommand cmdSetting = new SqlCommand("select * from sy_report_sql_setting where query_id = @query_id");
                    // Existing settings rows are looked up by the record's af_row_id, the same
                    // value stamped into query_id above.
                    cmdSetting.Parameters.AddWithValue("@query_id", dseInputInfo.Tables[0].Rows[0]["af_row_id"].ToString());
                    dtTempQSetting = objdb.GetDataTable(cmdSetting);

                    // With nothing saved yet or in copy mode, every grid row is inserted, owned by
                    // the current user.
                    if (dtTempQSetting.Rows.Count == 0 || IsCheckCopy)
                    {
                        colObjTempQ = dtQueryExp.Columns["owner_id"];
                        colObjTempQ.Expression = "'" + System.Web.HttpContext.Current.Session["user_afrowid"].ToString() + "'";
                        
                        if (IsCheckCopy)
                        {
                            DataColumn colAFTempQ = dtQueryExp.Columns["af_row_id"];
                            colAFTempQ.Expression = "";
                        }

                        dseInputInfoSetting.Tables.Add(dtQueryExp.Copy());

                        if (!objMaster.ProcessOperation(dsePageInfoSetting, dseInputInfoSetting, "INSERT")) throw new Exception(objMaster.ErrorMessage);
                    }
                    else
                    {
                        //itereate each row and check..
                        dttable_save = dtQueryExp.Clone();
                        foreach (DataRow drTempQ in dtTempQSetting.Rows)
                        {
                            // Each saved row is matched to a grid row by af_row_id. For example,
                            // saved A and B with grid rows B and C give: B updated, C inserted, A
                            // deleted. Matched rows are moved to the update table so only new rows
                            // are left for the insert.
                            DataRow[] drQry = dtQueryExp.Select("af_row_id = '" + drTempQ["af_row_id"].ToString() + "'");

                            if (drQry.Length == 0)
                            {
                                //delete the row..
                                afrowidQ += "'" + drTempQ["af_row_id"].ToString() + "',";
                            }
                            else
                            {
                                //update the row..                                
                                if (drQry[0]["owner_id"].ToString() == "")
                                {
                                    drQry[0]["owner_id"] = HttpContext.Current.Session["user_afrowid"].ToString();
                                }

                                dttable_save.ImportRow(drQry[0]);
                                dtQueryExp.Rows.Remove(drQry[0]);
                            }
                        }
                        //insert leftover records
                        colObjTempQ = dtQueryExp.Columns["owner_id"];
                        colObjTempQ.Expression = "'" + System.Web.HttpContext.Current.Session["user_afrowid"].ToString() + "'";

                        dseInputInfoSetting.Tables.Add(dtQueryExp.Copy());
                        if (!objMaster.ProcessOperation(dsePageInfoSetting, dseInputInfoSetting, "INSERT")) throw new Exception(objMaster.ErrorMessage);

                        dseInputInfoSetting = new System.Data.DataSet();
                        dseInputInfoSetting.Tables.Add(dttable_save.Copy());
                        if (!objMaster.ProcessOperation(dsePageInfoSetting, dseInputInfoSetting, "UPDATE")) throw new Exception(objMaster.ErrorMessage);

                        //for Delete..
                        if (afrowidQ != "")
                        {
                            // The ids gathered above form the IN list, and the trailing comma is
                            // removed first.
                            SqlCommand sqlCmd = new SqlCommand("delete from sy_report_sql_setting where af_row_id in (" + afrowidQ.TrimEnd(new char[] { ',' }) + ");");
                            objdb.ExecuteCmdObj(sqlCmd, true);
                        }
                    }
                }
                else
                {
                    // A query that is no longer generated keeps no column settings, so every grid
                    // row id is gathered for deletion.
                    foreach (DataRow drTempQ in dtQueryExp.Rows)
                    {                        
                        afrowidQ += "'" + drTempQ["af_row_id"].ToString() + "',";
                    }
                    //for Delete..
                    if (afrowidQ != "")
                    {
                        SqlCommand sqlCmd = new SqlCommand("delete from sy_report_sql_setting where af_row_id in (" + afrowidQ.TrimEnd(new char[] { ',' }) + ");");
                        objdb.ExecuteCmdObj(sqlCmd, true);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("Error in QueryBuilder: SaveQueryBuild: " + ex.Message);
            lblMessage.Text = wrapItAsMessage("<img src=\"Images/error.gif\" alt=\"Error\"></img>&nbsp;Query settings not saved. Error: " + System.Web.HttpUtility.HtmlEncode(ex.Message), true);
            return false;
        }
        finally
        {
            objdb = null;

            if (dsePageInfoSetting != null)
            {
                dsePageInfoSetting.Dispose();
            }
            if (dseInputInfoSetting != null)
            {
                dseInputInfoSetting.Dispose();
            }
            if (dtTempQSetting != null)
            {
                dtTempQSetting.Dispose();
            }
            if (dttable_save != null)
            {
                dttable_save.Dispose();
            }
        }
        return true;
    }
    #endregion

    #endregion
}
