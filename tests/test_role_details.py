"""Role Details (RoleSecurity.aspx) through the running site."""
import html, re
from conftest import Browser, BASE, FormFields, query, message, ticked
import requests

ROLE = "RoleSecurity.aspx?pgs_id=ps_role&mn=mn_roles"
GRID = "/DisplayGrid.aspx?pgs_id=ps_role&mn=mn_roles"
RIGHTS = ["chk_access_m000000000000003", "chk_access_ql00000000000002", "chk_access_rp00000000000002",
          "chk_edit_o000000000000004", "chk_read_o000000000000004"]


def save_role(browser, role_id, rights=RIGHTS, url=ROLE):
    browser.get(url)
    fields = {"p_rol_role_id": role_id, "p_rol_role_name": role_id + " team", "p_rol_default_dashboard": "db00000000000002"}
    browser.post(dict(fields, **{right: True for right in rights}), button="btnSave")
    found = query("select af_row_id from sy_rol where role_id = ?", role_id)
    return found[0][0] if found else None


def test_new_role_form(admin):
    page = admin.get(ROLE)
    assert re.search(r'<option value="db00000000000001">Sales Overview', page)
    assert admin.value("txt_p_rol_owner_id") == "admin" and admin.value("p_rol_owner_id") == "u000000000000001"
    for name in ["Roles", "Query Designer", "Customer", "Report SQL", "Sales", "Stock", "Quick Links", "New Customer"]:
        assert name in admin.text()
    assert "chk_change_owner_o000000000000004" in page and "icon_security.gif" in page
    assert "showHideTooltipDIV" in page and "A role groups the menus" in page
    assert query("select count(*) from sy_mnu_log where menu_id = 'mn_roles' and user_id = 'u000000000000001'")[0][0] > 0


def test_dashboard_list_without_a_bind(admin):
    query("update sy_pg_ctr set control_bind_id = '' where control_name = 'Default Dashboard'")
    try:
        admin.get(ROLE)
        assert re.findall(r'<option value="([^"]*)"', admin.page) == [""] and "Role ID" in admin.page
    finally:
        query("update sy_pg_ctr set control_bind_id = 'bd00000000000001' where control_name = 'Default Dashboard'")


def test_quick_links_only_for_the_root_role(clerk):
    clerk.get("RoleSecurity.aspx?pgs_id=ps_role")
    assert "Customer" in clerk.text() and "Quick Links" not in clerk.text() and "New Customer" not in clerk.text()


def test_save_stores_role_and_ticked_rights(admin):
    role = save_role(admin, "Sales")
    assert admin.response.status_code == 302 and admin.response.headers["Location"] == GRID
    assert query("select role_name, default_dashboard, owner_id from sy_rol where af_row_id = ?", role) == [
        ("Sales team", "db00000000000002", "u000000000000001")]
    assert query("select [read], [create], edit from sy_obj_acc where role_id = ?", role) == [(1, 0, 1)]
    admin.get(ROLE + "&PK=" + role)
    assert ticked(admin) == RIGHTS


def test_save_without_menu_says_inserted(admin):
    save_role(admin, "No menu", url="RoleSecurity.aspx?pgs_id=ps_role")
    assert "Data Inserted Successfully" in message(admin)


def test_edit_updates_role_and_rights(admin):
    role = save_role(admin, "Editors")
    admin.get(ROLE + "&PK=" + role)
    assert "Role Details - Edit" in admin.page and admin.value("p_rol_role_name") == "Editors team"
    admin.post({"p_rol_role_name": "Chief editors", "chk_edit_o000000000000004": None,
                "chk_create_o000000000000004": True, "chk_access_m000000000000002": True}, button="btnUpdate")
    assert admin.response.headers["Location"] == GRID
    admin.get(ROLE + "&PK=" + role)
    assert admin.value("p_rol_role_name") == "Chief editors"
    assert ticked(admin) == sorted(set(RIGHTS) - {"chk_edit_o000000000000004"} | {"chk_create_o000000000000004", "chk_access_m000000000000002"})
    assert query("select count(*) from sy_obj_acc where role_id = ?", role) == [(1,)]


def test_owner_search_popup_fills_the_owner_fields(admin):
    role = save_role(admin, "Owned")
    admin.get(ROLE + "&PK=" + role)
    popup = admin.http.get(BASE + html.unescape(re.search(r"window\.open\(&#39;(.*?)&#39;", admin.page).group(1))).text
    assert ("getElementById('ctl00_ContentPlaceHolder3_p_rol_owner_id').value = 'u000000000000002'; "
            "d.getElementById('ctl00_ContentPlaceHolder3_txt_p_rol_owner_id').value = 'clerk'") in html.unescape(popup)
    admin.post({"p_rol_owner_id": "u000000000000002", "txt_p_rol_owner_id": "clerk"}, button="btnUpdate")
    assert admin.get(ROLE + "&PK=" + role) and admin.value("txt_p_rol_owner_id") == "clerk"


def test_copy_stores_new_role_with_the_shown_rights(admin):
    role = save_role(admin, "Original")
    admin.get(ROLE + "&CPY=0&PK=" + role)
    assert "Role Details - Copy" in admin.page and admin.value("p_rol_af_row_id") not in ("", role)
    shown = ticked(admin)
    admin.post({"p_rol_role_id": "Copied"}, button="btnSave")
    copy = query("select af_row_id from sy_rol where role_id = 'Copied'")[0][0]
    admin.get(ROLE + "&PK=" + copy)
    assert copy != role and shown == RIGHTS and ticked(admin) == shown


def test_view_mode_buttons_and_delete(admin):
    role = save_role(admin, "Viewed")
    view = ROLE + "&VMODE=1&PK=" + role
    admin.get(view)
    for field in ["p_rol_role_id", "p_rol_role_name", "p_rol_default_dashboard", "chk_read_o000000000000004"]:
        assert re.search(r'name="[^"]*\$%s"[^>]*disabled' % field, admin.page)
    assert "btnSave" not in admin.page and "btnUpdate" not in admin.page and "btnReset" not in admin.page
    admin.post(image="btnEditTop")
    assert admin.response.headers["Location"].endswith("rolesecurity.aspx?pgs_id=ps_role&mn=mn_roles&pk=" + role)
    admin.get(view)
    admin.post(image="btnCpyTop")
    assert admin.response.headers["Location"].endswith("&pk=" + role + "&CPY=0")
    admin.get(view)
    admin.post(image="btnDelTop")
    assert admin.response.headers["Location"] == GRID
    assert query("select count(*) from sy_rol where af_row_id = ?", role) == [(0,)]
    assert query("select count(*) from sy_obj_acc where role_id = ?", role) == [(0,)]


def test_view_buttons_follow_rights_and_overrides(admin, clerk):
    admin.get("RoleSecurity.aspx?pgs_id=ps_role&VMODE=1&PK=e7029dafbe379f85")
    assert "You do not have access to delete" in admin.page
    admin.post(image="btnDelTop")
    assert query("select count(*) from sy_rol where af_row_id = 'e7029dafbe379f85'") == [(1,)]
    clerk.get("RoleSecurity.aspx?pgs_id=ps_role&VMODE=1&PK=e7029dafbe379f85")
    assert "btnEditTop" in clerk.page and "btnCpyTop" in clerk.page and "btnDelTop" not in clerk.page


def test_reset_reloads_the_same_url(admin):
    admin.get(ROLE)
    admin.post(button="btnReset")
    assert admin.response.headers["Location"] == BASE + ROLE


def test_refusals(clerk):
    for url in [ROLE, "RoleSecurity.aspx?pgs_id=ps_role&PK=nosuchrole"]:
        clerk.get(url)
        assert "You do not have sufficient access permission." in clerk.page and "TABLE1" not in clerk.page
    response = requests.get(BASE + ROLE, allow_redirects=False)
    assert response.status_code == 302 and response.headers["Location"].endswith("Login.aspx")


def test_save_refusals(admin):
    assert save_role(admin, "") is None
    assert "Data Insert not successful. Error: Role ID is mandatory." in message(admin)
    admin.get(ROLE)
    admin.post({"p_rol_role_id": "Twin", "p_rol_af_row_id": "c1e2a3b4c5d6e7f8"}, button="btnSave")
    assert "UNIQUE constraint failed: sy_rol.af_row_id" in message(admin)
    assert query("select role_id from sy_rol where af_row_id = 'c1e2a3b4c5d6e7f8'") == [("Clerk",)]
