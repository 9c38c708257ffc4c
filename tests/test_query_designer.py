"""Query Designer (Query_Builder.aspx) through the running site."""
import re
from conftest import BASE, FormFields, query, message

QUERY = "Query_Builder.aspx?pgs_id=ps_report_sql&mn=mn_query"
GRID = "/DisplayGrid.aspx?pgs_id=ps_report_sql&mn=mn_query"
CUSTOMER = "o000000000000004"
NAME, CITY, LIMIT = "at00000000000001", "at00000000000002", "at00000000000003"


def pick(browser, columns=(0, 1), url=QUERY):
    """Opens a new query, picks the Customer object and ticks its columns by position."""
    browser.get(url)
    browser.post({"p_sy_report_sql_list_object": CUSTOMER}, target="p_sy_report_sql_list_object")
    for column in columns:
        browser.post({"cblColumns$%d" % column: True}, target="cblColumns$%d" % column)


def sql(browser):
    return browser.value("p_sy_report_sql_report_base_sql").strip()


def check(browser, text, parameters=""):
    browser.post({"p_sy_report_sql_report_base_sql": text, "p_sy_report_sql_report_base_param": parameters,
                  "p_sy_report_sql_is_user_query": "1"}, button="btnCheck")
    return message(browser)


def save_query(browser, name):
    pick(browser)
    browser.post({"txt_Alias_" + CITY: "Town"}, target="txt_Alias_" + CITY)
    browser.post({"p_sy_report_sql_report_base_name": name}, button="btnSave")
    return query("select af_row_id from sy_report_sql where report_base_name = ?", name)[0][0]


def objects(browser):
    return re.findall(r'<option value="o\d+">([^<]*)', browser.get(QUERY).split("primary_object_id")[0])


def test_object_list_by_rights_and_filter(admin, clerk):
    assert objects(admin) == ["Customer", "Report SQL", "Report SQL Setting", "Role"]
    assert objects(clerk) == ["Customer"]
    query("update sy_usr set custodian_id = 'u000000000000002' where user_id = 'admin'")
    try:
        assert objects(clerk) == ["Customer", "Report SQL", "Report SQL Setting", "Role"]
    finally:
        query("update sy_usr set custodian_id = null where user_id = 'admin'")


def test_ticked_columns_build_the_sql(admin):
    pick(admin)
    assert "customer_name" in admin.text() and "credit_limit" in admin.text()
    assert sql(admin) == admin.value("txt_sql_builder").strip() == "select [customer_name], [city] from [customer] ;"


def test_new_page_keeps_sql_typed_before_an_object(admin):
    admin.get(QUERY)
    assert admin.value("p_sy_report_sql_list_object") == ""
    typed = "select customer_name from customer where credit_limit > 250"
    assert check(admin, typed) == "Query Parsed successfully." and sql(admin) == typed


def test_grid_edits_rebuild_the_sql(admin):
    pick(admin, (0, 2))
    steps = [({"txt_Alias_" + NAME: "Name"}, "txt_Alias_" + NAME,
              "select [customer_name] as [Name], [credit_limit] from [customer] ;"),
             ({"ddl_sort_type_" + LIMIT: "desc"}, "ddl_sort_type_" + LIMIT,
              "select [customer_name] as [Name], [credit_limit] from [customer]  Order By [credit_limit] desc;"),
             ({"ddl_Exp_" + LIMIT: "where", "txt_criteria_" + LIMIT: "500", "txt_Or1_" + LIMIT: "300"}, "ddl_Exp_" + LIMIT,
              "select [customer_name] as [Name], [credit_limit] from [customer] where [credit_limit] = '500' or [credit_limit] = '300' Order By [credit_limit] desc;"),
             ({"ddl_Exp_" + NAME: "group by"}, "ddl_Exp_" + NAME,
              "select [customer_name] as [Name], [credit_limit] from [customer]  group by [customer_name], [credit_limit] having [credit_limit] = '500' or [credit_limit] = '300' Order By [credit_limit] desc;"),
             ({"ddl_Exp_" + LIMIT: "sum"}, "ddl_Exp_" + LIMIT,
              "select [customer_name] as [Name], sum(credit_limit) from [customer]  group by [customer_name] having sum(credit_limit) = '500' or sum(credit_limit) = '300' Order By sum(credit_limit) desc;"),
             ({"chb_output_" + NAME: None}, "chb_output_" + NAME,
              "select sum(credit_limit) from [customer]  group by [customer_name] having sum(credit_limit) = '500' or sum(credit_limit) = '300' Order By sum(credit_limit) desc;")]
    for changes, target, expected in steps:
        admin.post(changes, target=target)
        assert sql(admin) == expected
    assert "Query Parsed successfully." in check(admin, sql(admin))


def test_unticking_every_column_and_ticking_again(admin):
    pick(admin, (0, 1))
    admin.post({"cblColumns$0": None}, target="cblColumns$0")
    assert sql(admin) == "select [city] from [customer] ;"
    admin.post({"cblColumns$1": None}, target="cblColumns$1")
    assert sql(admin) == "select * from [customer] ;" and "txt_Alias_" not in admin.page
    admin.post({"cblColumns$2": True}, target="cblColumns$2")
    assert sql(admin) == "select [credit_limit] from [customer] ;"


def test_check_messages(admin):
    pick(admin, ())
    cases = [("", "Please input a query."), ("show tables", "The SQL should be a select statement."),
             ("insert into customer select * from customer", "insert statements are not allowed."),
             ("update customer set city = 'x' where 1 = (select 1)", "update statements are not allowed."),
             ("delete from customer where 1 = (select 1)", "delete statements are not allowed."),
             ("truncate table customer; select 1", "truncate statements are not allowed."),
             ("alter table customer; select 1", "alter statements are not allowed."),
             ("drop table customer; select 1", "drop statements are not allowed."),
             ("select 1", "The query contains no 'from' clause. Please check the syntax."),
             ("select * from customer", "Query Parsed successfully."),
             ("select * from nosuch", "no such table: nosuch")]
    for text, expected in cases:
        assert expected in check(admin, text)
    assert check(admin, "select * from customer; update customer set city = 'Paris'") == "Query Parsed successfully."
    assert query("select count(*) from customer where city = 'Paris'") == [(0,)]
    assert check(admin, "select * from customer where city = $city$", "city.customer.city") == "Parameters not defined properly."
    assert check(admin, "select * from customer where city = $town$", "[city][customer.city]") == "Parameters not used in the SQL Query."
    assert check(admin, "select * from customer where city = '$city$'", "[city][customer.city]") == "Query Parsed successfully."
    assert admin.value("p_sy_report_sql_report_base_param") == "parameters [city][customer.city]"


def test_parameter_values_are_put_in(admin):
    pick(admin, ())
    cases = [("[top][customer.city]={!top_customer}", "no such column: Acme"),
             ("[top][customer.city]={!home_city}", "no such column: Leeds"),
             ("[top][customer.city]={@user_afrowid}", "no such column: u000000000000001"),
             ("[top][customer.city]=CurrentDate()", "no such column: " + query("select strftime('%m/%d/%Y', 'now')")[0][0]),
             ("[top][customer.city]", "no such column: ")]
    for parameters, expected in cases:
        assert expected in check(admin, "select [$top$], #top# from customer", parameters)


def test_save_stores_query_and_builder_rows(admin):
    next_id = int(query("select max(cast(report_base_id as integer)) from sy_report_sql")[0][0]) + 1
    row = save_query(admin, "Towns")
    assert admin.response.headers["Location"] == GRID
    assert query("select report_base_id, report_base_sql, is_system_query, primary_object_id from sy_report_sql where af_row_id = ?", row) == [
        (str(next_id), "select [customer_name], [city] as [Town] from [customer] ;", 1, CUSTOMER)]
    assert query("select attrib_id, alias, object_id from sy_report_sql_setting where query_id = ? order by attrib_id", row) == [
        (NAME, "", CUSTOMER), (CITY, "Town", CUSTOMER)]


def test_edit_restores_builder_and_updates(admin):
    row = save_query(admin, "Cities")
    kept = query("select af_row_id from sy_report_sql_setting where query_id = ? and attrib_id = ?", row, CITY)
    admin.get(QUERY + "&PK=" + row)
    assert "Query Designer - Edit" in admin.page and admin.value("txt_Alias_" + CITY) == "Town"
    assert admin.value("p_sy_report_sql_primary_object_id") == CUSTOMER and admin.value("cblColumns$1") == "on"
    admin.post({"cblColumns$0": None}, target="cblColumns$0")
    admin.post({"cblColumns$2": True}, target="cblColumns$2")
    admin.post({"txt_Alias_" + CITY: "City"}, target="txt_Alias_" + CITY)
    admin.post({"p_sy_report_sql_report_base_desc": "By city"}, button="btnUpdate")
    assert admin.response.headers["Location"] == GRID
    rows = query("select af_row_id, attrib_id, alias from sy_report_sql_setting where query_id = ? order by attrib_id", row)
    assert [tuple(r[1:]) for r in rows] == [(CITY, "City"), (LIMIT, "")] and rows[0][0] == kept[0][0]
    admin.get(QUERY + "&PK=" + row)
    assert sql(admin) == "select [city] as [City], [credit_limit] from [customer] ;" and admin.value("p_sy_report_sql_report_base_desc").strip() == "By city"


def test_edit_keeps_hand_written_sql(admin):
    pick(admin, ())
    typed = "select customer_name from customer where city = 'Leeds'"
    admin.post({"p_sy_report_sql_report_base_sql": typed, "p_sy_report_sql_is_user_query": "1",
                "p_sy_report_sql_report_base_name": "Hand written"}, button="btnSave")
    row = query("select af_row_id from sy_report_sql where report_base_name = 'Hand written'")[0][0]
    admin.get(QUERY + "&PK=" + row)
    admin.post(button="btnCheck")
    assert message(admin) == "Query Parsed successfully." and sql(admin) == typed
    admin.post(button="btnUpdate")
    assert query("select report_base_sql from sy_report_sql where af_row_id = ?", row) == [(typed,)]


def test_copy_stores_new_query_with_builder_rows(admin):
    row = save_query(admin, "Original query")
    admin.get(QUERY + "&CPY=0&PK=" + row)
    assert "Query Designer - Copy" in admin.page
    admin.post({"p_sy_report_sql_report_base_name": "Copied query"}, button="btnSave")
    copy = query("select af_row_id, report_base_id from sy_report_sql where report_base_name = 'Copied query'")
    assert copy[0][1] == str(int(query("select report_base_id from sy_report_sql where af_row_id = ?", row)[0][0]) + 1)
    assert query("select attrib_id, alias from sy_report_sql_setting where query_id = ? order by attrib_id", copy[0][0]) == [
        (NAME, ""), (CITY, "Town")]


def test_view_mode_disables_every_control(admin):
    admin.get(QUERY + "&VMODE=1&PK=rs00000000000001")
    controls = re.findall(r'<(?:input|select|textarea)(?![^>]*type="hidden")[^>]*>', admin.page)
    assert len(controls) > 10 and all("disabled" in control for control in controls)


def test_reset_refusals_and_number_check(admin, clerk):
    admin.get(QUERY)
    admin.post(button="btnReset")
    assert admin.response.headers["Location"] == BASE + QUERY
    for url in ["Query_Builder.aspx?pgs_id=ps_report_sql&mn=mn_roles", QUERY + "&PK=nosuchquery"]:
        clerk.get(url)
        assert "You do not have sufficient access permission." in clerk.page and "TABLE1" not in clerk.page
    pick(admin)
    admin.post({"p_sy_report_sql_report_base_name": "Bad id", "p_sy_report_sql_report_base_id": "abc"}, button="btnSave")
    assert message(admin) == "Data Insert not successful. Error: Base ID must be a number."
