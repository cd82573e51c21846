-- Database schema of the ZentaRa payroll component, for the PostgreSQL 15 that stands in for SQL Server
-- here (see stubs/SqlServer). Tables mirror the EF store model src/Model/ZentaRa.ssdl: schema dbo,
-- nvarchar(n) -> varchar(n), nvarchar(max) -> text, decimal -> numeric, int -> integer, bit -> boolean,
-- varbinary(max) -> bytea; primary keys are the model's natural keys. Run with psql into a fresh database.

CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE dbo.base_cust_parameter (
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    param varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    val1 text,
    PRIMARY KEY (landscape, param, start_date)
);

CREATE TABLE dbo.base_cust_ref_companycode (
    description text,
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape)
);

CREATE TABLE dbo.base_cust_ref_currency (
    currency_id varchar(50) NOT NULL,
    currency_name varchar(100),
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape, currency_id)
);

CREATE TABLE dbo.base_cust_ref_currency_convert_type (
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape)
);

CREATE TABLE dbo.base_cust_ref_currency_rate (
    amount1 numeric(18,4),
    amount2 numeric(18,4),
    convertion_type varchar(50) NOT NULL,
    curr1 varchar(50) NOT NULL,
    curr2 varchar(50) NOT NULL,
    date_rate varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape, convertion_type, curr1, curr2, date_rate)
);

CREATE TABLE dbo.base_cust_ref_emp_area (
    description text,
    emp_area varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_area)
);

CREATE TABLE dbo.base_cust_ref_emp_office (
    landscape varchar(50) NOT NULL,
    tax_office varchar(50),
    xid varchar(50) NOT NULL,
    PRIMARY KEY (landscape, xid)
);

CREATE TABLE dbo.base_cust_ref_emp_status (
    emp_status varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    payroll integer,
    PRIMARY KEY (landscape, emp_status)
);

CREATE TABLE dbo.base_cust_ref_emp_type (
    emp_type_final varchar(50),
    landscape varchar(50) NOT NULL,
    reason varchar(50) NOT NULL,
    status varchar(50) NOT NULL,
    PRIMARY KEY (landscape, reason, status)
);

CREATE TABLE dbo.base_cust_ref_jamsostek_pension (
    employee_percentage numeric(18,6),
    employer_percentage numeric(18,6),
    employer_wt varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape, employer_wt)
);

CREATE TABLE dbo.base_cust_ref_mov_reason (
    final varchar(50),
    landscape varchar(50) NOT NULL,
    reason varchar(50) NOT NULL,
    status varchar(50) NOT NULL,
    type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, type, reason, status)
);

CREATE TABLE dbo.base_cust_ref_overtimebracket (
    daytype varchar(50) NOT NULL,
    intervalhigh varchar(50),
    intervallow varchar(50),
    landscape varchar(50) NOT NULL,
    maximum varchar(50),
    minimum varchar(50) NOT NULL,
    wagetype varchar(50) NOT NULL,
    wstype varchar(50) NOT NULL,
    PRIMARY KEY (landscape, wstype, daytype, wagetype, minimum)
);

CREATE TABLE dbo.base_cust_ref_pay_grade (
    description text,
    landscape varchar(50) NOT NULL,
    pay_grade varchar(50) NOT NULL,
    PRIMARY KEY (landscape, pay_grade)
);

CREATE TABLE dbo.base_cust_ref_payroll_group (
    description text,
    landscape varchar(50) NOT NULL,
    payroll_date varchar(50),
    payroll_group varchar(50) NOT NULL,
    payroll_period varchar(50),
    PRIMARY KEY (landscape, payroll_group)
);

CREATE TABLE dbo.base_cust_ref_payroll_group_period (
    date_from varchar(50),
    date_to varchar(50),
    payroll_period varchar(50) NOT NULL,
    PRIMARY KEY (payroll_period)
);

CREATE TABLE dbo.base_cust_ref_tax_status (
    code varchar(50) NOT NULL,
    description text,
    PRIMARY KEY (code)
);

CREATE TABLE dbo.base_sys_filedata (
    content_type varchar(100),
    file_data bytea,
    file_name_id varchar(200) NOT NULL,
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape, file_name_id)
);

CREATE TABLE dbo.hr_cu0300 (
    base varchar(50),
    calculation_description text,
    code varchar(50) NOT NULL,
    credit_acc varchar(50),
    debit_acc varchar(50),
    description text,
    end_date varchar(50),
    grossup_seq varchar(50),
    is_pesangon varchar(50),
    landscape varchar(50) NOT NULL,
    overwrite varchar(50),
    persen numeric(18,6) NOT NULL DEFAULT 0,
    pretax varchar(50),
    regular varchar(50),
    seq integer,
    start_date varchar(50) NOT NULL,
    tax_subsidy varchar(50),
    taxable varchar(50),
    type varchar(50),
    valuation varchar(50),
    wage_group varchar(50),
    wt_foreign varchar(50),
    wt_foreign_conv_type varchar(50),
    PRIMARY KEY (landscape, code, start_date)
);

CREATE TABLE dbo.hr_cu0301 (
    bracket numeric(18,0) NOT NULL DEFAULT 0,
    bracket_rate numeric(18,6) NOT NULL DEFAULT 0,
    landscape varchar(50) NOT NULL,
    seq integer NOT NULL,
    PRIMARY KEY (landscape, seq)
);

CREATE TABLE dbo.hr_cu0301_01 (
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape)
);

CREATE TABLE dbo.hr_cu0302 (
    landscape varchar(50) NOT NULL,
    ptkp numeric(18,4) NOT NULL DEFAULT 0,
    tax_status varchar(50) NOT NULL,
    PRIMARY KEY (landscape, tax_status)
);

CREATE TABLE dbo.hr_cu0303 (
    amount numeric(18,4) NOT NULL DEFAULT 0,
    currency varchar(50),
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, wage_type, start_date)
);

CREATE TABLE dbo.hr_cu0304 (
    amount numeric(18,4) NOT NULL DEFAULT 0,
    change_by varchar(100),
    change_date varchar(50),
    created_by varchar(100),
    created_date varchar(50),
    currency varchar(50),
    description text,
    end_date varchar(50),
    isactive varchar(50),
    landscape varchar(50) NOT NULL,
    pay_area varchar(50) NOT NULL,
    pay_class varchar(50) NOT NULL,
    pay_grade varchar(50) NOT NULL,
    pay_type varchar(50) NOT NULL,
    promote_doc text,
    start_date varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, pay_type, pay_area, pay_class, pay_grade, wage_type, start_date)
);

CREATE TABLE dbo.hr_cu0304_summary (
    amount numeric(18,4) NOT NULL DEFAULT 0,
    currency varchar(50),
    description text,
    end_date varchar(50),
    isactive varchar(50),
    landscape varchar(50) NOT NULL,
    pay_area varchar(50) NOT NULL,
    pay_class varchar(50) NOT NULL,
    pay_grade_from varchar(50) NOT NULL,
    pay_grade_to varchar(50) NOT NULL,
    pay_type varchar(50) NOT NULL,
    promote_doc text,
    start_date varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, pay_type, pay_area, pay_class, pay_grade_from, pay_grade_to, wage_type, start_date)
);

CREATE TABLE dbo.hr_cu0305 (
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    percentage numeric(18,6),
    start_date varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    wage_type_cum varchar(50) NOT NULL,
    PRIMARY KEY (landscape, wage_type, wage_type_cum, start_date)
);

CREATE TABLE dbo.hr_cu0307 (
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    pay_param varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    value text,
    PRIMARY KEY (landscape, pay_param, start_date)
);

CREATE TABLE dbo.hr_cu0310 (
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape)
);

CREATE TABLE dbo.hr_cu0311 (
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape)
);

CREATE TABLE dbo.hr_cu0312 (
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    number_query_param text,
    start_date varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, wage_type, start_date)
);

CREATE TABLE dbo.hr_cust_bnft_loantype (
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape)
);

CREATE TABLE dbo.hr_cust_md_conf_sub (
    landscape varchar(50) NOT NULL,
    md_sub varchar(50) NOT NULL,
    md_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, md_type, md_sub)
);

CREATE TABLE dbo.hr_md_emp_md0001 (
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    full_name text,
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0002 (
    assignment_class varchar(50) NOT NULL,
    assignment_type varchar(50),
    effective_status varchar(50),
    emp_id varchar(50) NOT NULL,
    employee_area varchar(50),
    employee_status varchar(50),
    employee_subtype varchar(50),
    employee_type varchar(50),
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    level_id varchar(50),
    movement_type varchar(50),
    payroll_group varchar(50),
    start_date varchar(50) NOT NULL,
    tax_office varchar(50),
    PRIMARY KEY (landscape, emp_id, start_date, assignment_class)
);

CREATE TABLE dbo.hr_md_emp_md0003 (
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    npwp varchar(100),
    pay_area varchar(50),
    pay_class varchar(50),
    pay_grade varchar(50),
    pay_industry varchar(50),
    start_date varchar(50) NOT NULL,
    tax_status varchar(50),
    PRIMARY KEY (landscape, emp_id, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0004 (
    amount text,
    currency varchar(50),
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    number numeric(18,4) NOT NULL DEFAULT 0,
    start_date varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, wage_type, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0005 (
    amount text,
    currency varchar(50),
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    number numeric(18,4) NOT NULL DEFAULT 0,
    start_date varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, wage_type, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0015 (
    correction_status varchar(50),
    emp_id varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    payment_up_to varchar(50),
    retro_date varchar(50),
    PRIMARY KEY (landscape, emp_id)
);

CREATE TABLE dbo.hr_md_emp_md0016 (
    day_before_flag varchar(50),
    day_type varchar(50),
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    overtime_type varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    time_end varchar(50),
    time_start varchar(50),
    PRIMARY KEY (landscape, emp_id, start_date, overtime_type)
);

CREATE TABLE dbo.hr_md_emp_md0017 (
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0018 (
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0019 (
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0025 (
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    ws_type varchar(50),
    PRIMARY KEY (landscape, emp_id, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0033 (
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0035 (
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0039 (
    date_type varchar(50) NOT NULL,
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, date_type, start_date)
);

CREATE TABLE dbo.hr_md_emp_md0125 (
    day_type varchar(50) NOT NULL,
    emp_id varchar(50) NOT NULL,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, emp_id, start_date, day_type)
);

CREATE TABLE dbo.hr_md_orm_object (
    "class" varchar(50) NOT NULL,
    description text,
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    "object" varchar(50) NOT NULL,
    start_date varchar(50) NOT NULL,
    PRIMARY KEY (landscape, "class", "object", start_date)
);

CREATE TABLE dbo.hr_tm_day_type (
    day_type varchar(50) NOT NULL,
    flag varchar(50),
    landscape varchar(50) NOT NULL,
    PRIMARY KEY (landscape, day_type)
);

CREATE TABLE dbo.hr_tm_public_holiday (
    landscape varchar(50) NOT NULL,
    datespecified varchar(50) NOT NULL,
    PRIMARY KEY (landscape, datespecified)
);

CREATE TABLE dbo.hr_tm_workschedule_calender (
    datespecified varchar(50) NOT NULL,
    day_type varchar(50),
    landscape varchar(50) NOT NULL,
    workschedule_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, workschedule_type, datespecified)
);

CREATE TABLE dbo.hr_tr0300_new (
    employee_id varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    pay_period_month varchar(50) NOT NULL,
    pay_period_year varchar(50) NOT NULL,
    run_period_month varchar(50) NOT NULL,
    run_period_year varchar(50) NOT NULL,
    PRIMARY KEY (landscape, employee_id, pay_period_year, pay_period_month, run_period_year, run_period_month)
);

CREATE TABLE dbo.hr_tr0301_cum_new (
    amount text,
    cum_wt_code varchar(50) NOT NULL,
    employee_id varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    pay_period_month varchar(50) NOT NULL,
    pay_period_year varchar(50) NOT NULL,
    rate text,
    run_period_month varchar(50) NOT NULL,
    run_period_year varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, employee_id, pay_period_year, pay_period_month, run_period_year, run_period_month, cum_wt_code, wage_type)
);

CREATE TABLE dbo.hr_tr0301_new (
    amount text,
    employee_id varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    pay_period_month varchar(50) NOT NULL,
    pay_period_year varchar(50) NOT NULL,
    rate text,
    run_period_month varchar(50) NOT NULL,
    run_period_year varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, employee_id, pay_period_year, pay_period_month, run_period_year, run_period_month, wage_type)
);

CREATE TABLE dbo.hr_tr0301_retro_new (
    amount text,
    employee_id varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    pay_period_month varchar(50) NOT NULL,
    pay_period_year varchar(50) NOT NULL,
    run_period_month varchar(50) NOT NULL,
    run_period_year varchar(50) NOT NULL,
    wage_type varchar(50) NOT NULL,
    PRIMARY KEY (landscape, employee_id, pay_period_year, pay_period_month, run_period_year, run_period_month, wage_type)
);

CREATE TABLE dbo.hr_tr0302 (
    employee_id varchar(50) NOT NULL,
    landscape varchar(50) NOT NULL,
    log_xml_file bytea,
    run_message text,
    run_period_month varchar(50) NOT NULL,
    run_period_year varchar(50) NOT NULL,
    run_status varchar(50),
    PRIMARY KEY (landscape, employee_id, run_period_year, run_period_month)
);

CREATE TABLE dbo.hr_tr_payroll_group_maintenance (
    landscape varchar(50) NOT NULL,
    last_change varchar(50),
    payroll_group varchar(50) NOT NULL,
    periode varchar(50),
    retro_limitation varchar(50),
    status varchar(50),
    user_change varchar(100),
    PRIMARY KEY (landscape, payroll_group)
);

CREATE TABLE dbo.hr_tr_payroll_period (
    end_date varchar(50),
    landscape varchar(50) NOT NULL,
    month varchar(50) NOT NULL,
    month_id varchar(50),
    payroll_period varchar(50) NOT NULL,
    start_date varchar(50),
    year varchar(50) NOT NULL,
    PRIMARY KEY (landscape, payroll_period, year, month)
);

-- Custom plug-ins run by GetCustomLogic (raw SQL, not part of the EF model).
CREATE TABLE dbo.hr_cust_py_custom_logic_running (
    landscape varchar(50) NOT NULL,
    logic_group varchar(50) NOT NULL,
    seq integer NOT NULL,
    executed boolean,
    dll_name varchar(200),
    class_name varchar(200),
    method_name varchar(200),
    method_desc text,
    PRIMARY KEY (landscape, logic_group, seq)
);

-- Stored procedure ExecuteSQL (function import ZentaRaEntities.ExecuteSQL): runs the given SQL text.
-- Unqualified table names in the text resolve to schema dbo; SQL Server's DBCC cache commands do nothing.
CREATE OR REPLACE FUNCTION dbo.executesql(sql text) RETURNS integer
LANGUAGE plpgsql
SET search_path = dbo, public
AS $$
BEGIN
    EXECUTE sql;
    RETURN 0;
END;
$$;
