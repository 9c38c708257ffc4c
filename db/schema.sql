-- Schema and seed rows of the application database (T-SQL and SQLite common subset).
-- Keys: every af_row_id is a 16-character key; *.role_id of the access tables holds sy_rol.af_row_id;
-- sy_obj_acc.object_id is sy_obj.object_id; sy_obj_att.object_id is sy_obj.af_row_id;
-- sy_pg_ctr.page_id is sy_pg.af_row_id; sy_report_sql_setting.query_id is sy_report_sql.af_row_id.

create table sy_usr (af_row_id nvarchar(16) primary key, user_id nvarchar(50), user_name nvarchar(100), role_id nvarchar(16), theme nvarchar(50), custodian_id nvarchar(16));
create table sy_rol (af_row_id nvarchar(16) primary key, role_id nvarchar(50), role_name nvarchar(100), default_dashboard nvarchar(16), owner_id nvarchar(16), created_at nvarchar(30), created_by nvarchar(16), modified_at nvarchar(30), modified_by nvarchar(16));
create table sy_mnu (af_row_id nvarchar(16) primary key, menu_id nvarchar(50), menu_name nvarchar(100));
create table sy_mnu_log (af_row_id nvarchar(16) primary key, menu_id nvarchar(50), user_id nvarchar(16), clicked_at nvarchar(30));
create table sy_rol_acc (af_row_id nvarchar(16) primary key, role_id nvarchar(16), menu_id nvarchar(50), is_accessible bit, created_by nvarchar(16), created_at nvarchar(30), modified_at nvarchar(30), modified_by nvarchar(16), owner_id nvarchar(16));
create table sy_obj (af_row_id nvarchar(16) primary key, object_id nvarchar(50), object_name nvarchar(100), object_table nvarchar(100), owner_id nvarchar(16));
create table sy_obj_acc (af_row_id nvarchar(16) primary key, role_id nvarchar(16), object_id nvarchar(50), [read] bit, [create] bit, edit bit, [delete] bit, change_owner bit, created_by nvarchar(16), created_at nvarchar(30), modified_at nvarchar(30), modified_by nvarchar(16), owner_id nvarchar(16));
create table sy_obj_att (af_row_id nvarchar(16) primary key, object_id nvarchar(16), attrib_id nvarchar(100), attrib_seq int);
create table sy_report (af_row_id nvarchar(16) primary key, rpt_id nvarchar(50), rpt_name nvarchar(100));
create table sy_report_acc (af_row_id nvarchar(16) primary key, role_id nvarchar(16), report_id nvarchar(16), is_accessible bit, created_by nvarchar(16), created_at nvarchar(30), modified_at nvarchar(30), modified_by nvarchar(16), owner_id nvarchar(16));
create table sy_quick_links (af_row_id nvarchar(16) primary key, link_name nvarchar(100));
create table sy_quick_link_access (af_row_id nvarchar(16) primary key, role_id nvarchar(16), quick_link nvarchar(16), is_accessible bit, created_by nvarchar(16), created_at nvarchar(30), modified_at nvarchar(30), modified_by nvarchar(16), owner_id nvarchar(16));
create table sy_object_access_override (af_row_id nvarchar(16) primary key, object nvarchar(50), action nvarchar(20), active bit, condition nvarchar(1000), mode nvarchar(20), message nvarchar(200));
create table sy_report_sql (af_row_id nvarchar(16) primary key, report_base_id nvarchar(20), report_base_name nvarchar(100), report_base_desc nvarchar(500), report_base_sql nvarchar(4000), report_base_param nvarchar(1000), primary_object_id nvarchar(16), is_system_query bit, owner_id nvarchar(16), created_at nvarchar(30), created_by nvarchar(16), modified_at nvarchar(30), modified_by nvarchar(16));
create table sy_report_sql_setting (af_row_id nvarchar(16) primary key, query_id nvarchar(16), object_id nvarchar(16), attrib_id nvarchar(16), output bit, alias nvarchar(100), sort_type nvarchar(10), aggregate nvarchar(30), criteria nvarchar(200), or1 nvarchar(200), or2 nvarchar(200), or3 nvarchar(200), owner_id nvarchar(16), created_at nvarchar(30), created_by nvarchar(16), modified_at nvarchar(30), modified_by nvarchar(16));
create table sy_pgs (af_row_id nvarchar(16) primary key, pgs_id nvarchar(50), pgs_name nvarchar(100), icon_id nvarchar(16));
create table sy_pg (af_row_id nvarchar(16) primary key, page_id nvarchar(50), page_set_id nvarchar(50), page_seq int, page_table_name nvarchar(100), object_id nvarchar(50), page_desc nvarchar(1000));
create table sy_pg_ctr (af_row_id nvarchar(16) primary key, page_id nvarchar(16), control_id nvarchar(50), control_name nvarchar(100), control_attrib_type nvarchar(2), control_bind_id nvarchar(16), is_mandatory bit, control_seq int);
create table sy_bnd (af_row_id nvarchar(16) primary key, bind_name nvarchar(100), bind_sql nvarchar(1000));
create table sy_ss_icon (af_row_id nvarchar(16) primary key, icon_name nvarchar(100), icon_url nvarchar(200));
create table sy_var (af_row_id nvarchar(16) primary key, sy_var_name nvarchar(50), sy_var_type nvarchar(2), sy_var_value nvarchar(1000), sy_var_defaultvalue nvarchar(200));
create table sy_acr_mem (af_row_id nvarchar(16) primary key, acr_id nvarchar(16), mem_id nvarchar(30), mem_name nvarchar(30), mem_seq int);
create table sy_dashboard (af_row_id nvarchar(16) primary key, dashboard_name nvarchar(100));
create table customer (af_row_id nvarchar(16) primary key, customer_name nvarchar(100), city nvarchar(100), credit_limit int, owner_id nvarchar(16));

insert into sy_rol (af_row_id, role_id, role_name, default_dashboard, owner_id, created_at, created_by) values
('e7029dafbe379f85', 'Administrator', 'Administrator', 'db00000000000001', 'u000000000000001', '2026-01-01', 'u000000000000001'),
('c1e2a3b4c5d6e7f8', 'Clerk', 'Clerk', 'db00000000000002', 'u000000000000001', '2026-01-01', 'u000000000000001');
insert into sy_usr values
('u000000000000001', 'admin', 'Administrator', 'e7029dafbe379f85', 'Default', null),
('u000000000000002', 'clerk', 'Clerk', 'c1e2a3b4c5d6e7f8', 'Default', null);
insert into sy_mnu values
('m000000000000001', 'mn_roles', 'Roles'), ('m000000000000002', 'mn_query', 'Query Designer'),
('m000000000000003', 'mn_customers', 'Customers'), ('m000000000000004', 'mn_reports', 'Reports');
insert into sy_rol_acc (af_row_id, role_id, menu_id, is_accessible) values
('ra00000000000001', 'e7029dafbe379f85', 'mn_roles', 1), ('ra00000000000002', 'e7029dafbe379f85', 'mn_query', 1),
('ra00000000000003', 'e7029dafbe379f85', 'mn_customers', 1), ('ra00000000000004', 'e7029dafbe379f85', 'mn_reports', 1),
('ra00000000000005', 'c1e2a3b4c5d6e7f8', 'mn_roles', 0), ('ra00000000000006', 'c1e2a3b4c5d6e7f8', 'mn_query', 1),
('ra00000000000007', 'c1e2a3b4c5d6e7f8', 'mn_customers', 1);
insert into sy_obj values
('o000000000000001', 'obj_role', 'Role', 'sy_rol', 'u000000000000001'),
('o000000000000002', 'obj_report_sql', 'Report SQL', 'sy_report_sql', 'u000000000000001'),
('o000000000000003', 'obj_report_sql_setting', 'Report SQL Setting', 'sy_report_sql_setting', 'u000000000000001'),
('o000000000000004', 'obj_customer', 'Customer', 'customer', 'u000000000000002');
insert into sy_obj_acc (af_row_id, role_id, object_id, [read], [create], edit, [delete], change_owner) values
('oa00000000000001', 'e7029dafbe379f85', 'obj_role', 1, 1, 1, 1, 1),
('oa00000000000002', 'e7029dafbe379f85', 'obj_report_sql', 1, 1, 1, 1, 1),
('oa00000000000003', 'e7029dafbe379f85', 'obj_report_sql_setting', 1, 1, 1, 1, 1),
('oa00000000000004', 'e7029dafbe379f85', 'obj_customer', 1, 1, 1, 1, 1),
('oa00000000000005', 'c1e2a3b4c5d6e7f8', 'obj_role', 1, 1, 1, 0, 0),
('oa00000000000006', 'c1e2a3b4c5d6e7f8', 'obj_report_sql', 1, 1, 1, 0, 0),
('oa00000000000007', 'c1e2a3b4c5d6e7f8', 'obj_report_sql_setting', 1, 1, 1, 0, 0),
('oa00000000000008', 'c1e2a3b4c5d6e7f8', 'obj_customer', 1, 0, 0, 0, 0);
insert into sy_obj_att values
('at00000000000001', 'o000000000000004', 'customer_name', 1), ('at00000000000002', 'o000000000000004', 'city', 2),
('at00000000000003', 'o000000000000004', 'credit_limit', 3),
('at00000000000004', 'o000000000000001', 'role_id', 1), ('at00000000000005', 'o000000000000001', 'role_name', 2);
insert into customer values
('cu00000000000001', 'Acme', 'Leeds', 500, 'u000000000000002'), ('cu00000000000002', 'Birch', 'York', 300, 'u000000000000002'),
('cu00000000000003', 'Cobalt', 'Leeds', 200, 'u000000000000002');
insert into sy_report values ('rp00000000000001', 'rpt_sales', 'Sales'), ('rp00000000000002', 'rpt_stock', 'Stock');
insert into sy_report_acc (af_row_id, role_id, report_id, is_accessible) values ('rc00000000000001', 'e7029dafbe379f85', 'rp00000000000001', 1);
insert into sy_quick_links values ('ql00000000000001', 'New Customer'), ('ql00000000000002', 'My Reports');
insert into sy_quick_link_access (af_row_id, role_id, quick_link, is_accessible) values ('qa00000000000001', 'e7029dafbe379f85', 'ql00000000000001', 1);
insert into sy_object_access_override values
('ov00000000000001', 'p_rol', 'delete', 1, 'role_id = ''Administrator''', 'disable', 'The Administrator role can not be deleted.'),
('ov00000000000002', 'p_rol', 'edit', 0, '', 'disable', '');
insert into sy_ss_icon values ('ic00000000000001', 'Security', 'Images/icon_security.gif'), ('ic00000000000002', 'Reports', 'Images/icon_report.gif');
insert into sy_pgs values
('ps00000000000001', 'ps_role', 'Role Details', 'ic00000000000001'),
('ps00000000000002', 'ps_report_sql', 'Query Designer', 'ic00000000000002'),
('ps00000000000003', 'report_sql_setting', 'Query Designer Settings', null);
insert into sy_pg values
('pg00000000000001', 'p_rol', 'ps_role', 1, 'sy_rol', 'obj_role', 'A role groups the menus, objects, reports and quick links its users may open.'),
('pg00000000000002', 'p_sy_report_sql', 'ps_report_sql', 1, 'sy_report_sql', 'obj_report_sql', ''),
('pg00000000000003', 'p_report_sql_setting', 'report_sql_setting', 1, 'sy_report_sql_setting', 'obj_report_sql_setting', '');
insert into sy_bnd values ('bd00000000000001', 'Dashboards', 'select dashboard_name as Fld, af_row_id as Val from sy_dashboard');
insert into sy_dashboard values ('db00000000000001', 'Sales Overview'), ('db00000000000002', 'Daily Tasks');
insert into sy_pg_ctr values
('pc00000000000001', 'pg00000000000001', 'role_id', 'Role ID', 'TX', null, 1, 1),
('pc00000000000002', 'pg00000000000001', 'role_name', 'Role Name', 'TX', null, 0, 2),
('pc00000000000003', 'pg00000000000001', 'default_dashboard', 'Default Dashboard', 'TX', 'bd00000000000001', 0, 3),
('pc00000000000004', 'pg00000000000001', 'owner_id', 'Owner', 'TX', null, 0, 4),
('pc00000000000011', 'pg00000000000002', 'report_base_id', 'Base ID', 'NU', null, 0, 1),
('pc00000000000012', 'pg00000000000002', 'report_base_name', 'Name', 'TX', null, 1, 2),
('pc00000000000013', 'pg00000000000002', 'report_base_desc', 'Description', 'TX', null, 0, 3),
('pc00000000000014', 'pg00000000000002', 'report_base_sql', 'SQL', 'TX', null, 0, 4),
('pc00000000000015', 'pg00000000000002', 'report_base_param', 'Parameters', 'TX', null, 0, 5),
('pc00000000000016', 'pg00000000000002', 'primary_object_id', 'Primary Object', 'TX', null, 0, 6),
('pc00000000000017', 'pg00000000000002', 'is_system_query', 'System Query', 'BL', null, 0, 7),
('pc00000000000018', 'pg00000000000002', 'owner_id', 'Owner', 'TX', null, 0, 8),
('pc00000000000021', 'pg00000000000003', 'query_id', 'Query', 'TX', null, 0, 1),
('pc00000000000022', 'pg00000000000003', 'object_id', 'Object', 'TX', null, 0, 2),
('pc00000000000023', 'pg00000000000003', 'attrib_id', 'Field', 'TX', null, 0, 3),
('pc00000000000024', 'pg00000000000003', 'output', 'Output', 'BL', null, 0, 4),
('pc00000000000025', 'pg00000000000003', 'alias', 'Alias', 'TX', null, 0, 5),
('pc00000000000026', 'pg00000000000003', 'sort_type', 'Sort Type', 'TX', null, 0, 6),
('pc00000000000027', 'pg00000000000003', 'aggregate', 'Expression', 'TX', null, 0, 7),
('pc00000000000028', 'pg00000000000003', 'criteria', 'Criteria', 'TX', null, 0, 8),
('pc00000000000029', 'pg00000000000003', 'or1', 'Or 1', 'TX', null, 0, 9),
('pc00000000000030', 'pg00000000000003', 'or2', 'Or 2', 'TX', null, 0, 10),
('pc00000000000031', 'pg00000000000003', 'or3', 'Or 3', 'TX', null, 0, 11),
('pc00000000000032', 'pg00000000000003', 'owner_id', 'Owner', 'TX', null, 0, 12);
insert into sy_var values
('vr00000000000001', 'home_city', 'CO', 'Leeds', 'York'),
('vr00000000000002', 'top_customer', 'DQ', 'select customer_name from customer where city = ''{!home_city}'' order by credit_limit desc', '');
insert into sy_acr_mem values
('am00000000000001', '3644df6984de957Q', 'where', 'Where', 1), ('am00000000000002', '3644df6984de957Q', 'group by', 'Group By', 2),
('am00000000000003', '3644df6984de957Q', 'having', 'Having', 3), ('am00000000000004', '3644df6984de957Q', 'avg', 'Avg', 4),
('am00000000000005', '3644df6984de957Q', 'avg distinct', 'Avg Distinct', 5), ('am00000000000006', '3644df6984de957Q', 'count', 'Count', 6),
('am00000000000007', '3644df6984de957Q', 'count distinct', 'Count Distinct', 7), ('am00000000000008', '3644df6984de957Q', 'max', 'Max', 8),
('am00000000000009', '3644df6984de957Q', 'max distinct', 'Max Distinct', 9), ('am00000000000010', '3644df6984de957Q', 'min', 'Min', 10),
('am00000000000011', '3644df6984de957Q', 'min distinct', 'Min Distinct', 11), ('am00000000000012', '3644df6984de957Q', 'sum', 'Sum', 12),
('am00000000000013', '3644df6984de957Q', 'sum distinct', 'Sum Distinct', 13);
insert into sy_report_sql values
('rs00000000000001', '1', 'Customers by city', 'Names and cities', 'select [customer_name], [city] from [customer] ;', '', 'o000000000000004', 1, 'u000000000000001', '2026-01-01', 'u000000000000001', null, null);
insert into sy_report_sql_setting (af_row_id, query_id, object_id, attrib_id, output, owner_id) values
('st00000000000001', 'rs00000000000001', 'o000000000000004', 'at00000000000001', 1, 'u000000000000001'),
('st00000000000002', 'rs00000000000001', 'o000000000000004', 'at00000000000002', 1, 'u000000000000001');
