-- Stored procedures the component calls by name (EFExtensions CreateStoreCommand, CommandType.StoredProcedure),
-- written as PostgreSQL functions for the stand-in (stubs/SqlServer), which runs a call of procedure X as
-- SELECT * FROM dbo.<x lowercased>(name => value, ...) with the parameter names the C# code passes.
-- Loaded by start.sh after db/schema.sql.

-- ClearPayrollResultSpecific (DelPYResultPersonal, HR_PY_SVC_RUN.WarningsAndResults.cs): deletes one employee's payroll
-- result of one pay period and run period; the run log hr_tr0302 is kept per run period.
CREATE OR REPLACE FUNCTION dbo.clearpayrollresultspecific(landscape varchar, emp_id varchar,
    pay_period_month varchar, pay_period_year varchar, run_period_month varchar, run_period_year varchar)
RETURNS void
LANGUAGE sql
AS $$
    DELETE FROM dbo.hr_tr0300_new t WHERE t.landscape = $1 AND t.employee_id = $2
        AND t.pay_period_month = $3 AND t.pay_period_year = $4 AND t.run_period_month = $5 AND t.run_period_year = $6;
    DELETE FROM dbo.hr_tr0301_new t WHERE t.landscape = $1 AND t.employee_id = $2
        AND t.pay_period_month = $3 AND t.pay_period_year = $4 AND t.run_period_month = $5 AND t.run_period_year = $6;
    DELETE FROM dbo.hr_tr0301_cum_new t WHERE t.landscape = $1 AND t.employee_id = $2
        AND t.pay_period_month = $3 AND t.pay_period_year = $4 AND t.run_period_month = $5 AND t.run_period_year = $6;
    DELETE FROM dbo.hr_tr0301_retro_new t WHERE t.landscape = $1 AND t.employee_id = $2
        AND t.pay_period_month = $3 AND t.pay_period_year = $4 AND t.run_period_month = $5 AND t.run_period_year = $6;
    DELETE FROM dbo.hr_tr0302 t WHERE t.landscape = $1 AND t.employee_id = $2
        AND t.run_period_month = $5 AND t.run_period_year = $6;
$$;

-- Rpt_HR_PY_eSPT (GetDataESPT2, HR_PY_SVC_RUN.ESPT.cs): the annual 1721-A1 rows, one per employee with payroll
-- results in the tax year, columns in the order GetDataESPT2 copies them by position. A pay period counts with
-- its latest run. Figures come from the wage types the payroll parameters (hr_cu0307) name:
-- A1 = A7 REGGRS, A8 IREGGRS, A9 TOTGRSINCOME, A10 BIAYAJABATANREG + BIAYAJABATANIRREG, A12 = A10 + A11,
-- A13 = A9 - A12, A15 = A13 + A14, and from the year's last pay period A16 PTKP, A17 ANNTAXABLENCOMETOT,
-- A18 ANNTOTTAX; A20 = A18 - A19, A21 the year's MONTHTAX, A22 = A20 - A21 (A22a short, A22b over withheld).
-- Fields the data holds nothing for are 0 or empty. Tax status "K/1" gives Status_Kawin K, Jumlah_Tanggungan 1.
-- Blank filters select all; the company is the landscape (base_cust_ref_companycode has one row per landscape).
CREATE OR REPLACE FUNCTION dbo.rpt_hr_py_espt(landscape varchar, company_code varchar, tax_office varchar,
    year varchar, employee_status varchar, payroll_group varchar, emp_id_beg varchar, emp_id_end varchar)
RETURNS TABLE ("Kode_Form" text, "Tahun_Pajak" text, "Pembetulan" text, "Nomor_Urut" text, "NPWP_Pegawai" text,
    "Nama_Pegawai" text, "Alamat_Pegawai" text, "Jabatan_Pegawai" text, "Jenis_Kelamin" text, "Status_Pegawai" text,
    "Status_Kawin" text, "FLG_ASING" text, "Status_PTKP" text, "Jumlah_Tanggungan" text, "Masa_Perolehan_1" text,
    "Masa_Perolehan_2" text, "FLAG_STATUS" text, "A1" text, "FLG_A2" text, "A2" text, "A3" text, "A4" text,
    "A5" text, "A6" text, "A7" text, "A8" text, "A9" text, "A10" text, "A11" text, "A12" text, "A13" text,
    "A14" text, "A15" text, "A16" text, "A17" text, "A18" text, "A19" text, "A20" text, "A21" text, "A22" text,
    "A22a" text, "A22b" text, "A23" text, "A24" text, "FLG_A24" text, "BLN_A24" text)
LANGUAGE sql
AS $$
    WITH code AS (
        SELECT DISTINCT ON (p.pay_param) p.pay_param, p.value
        FROM dbo.hr_cu0307 p
        WHERE p.landscape = $1 AND p.start_date <= $4 || '1231' AND p.end_date >= $4 || '0101'
        ORDER BY p.pay_param, p.start_date DESC
    ), res AS (
        SELECT r.employee_id, r.pay_period_month, r.wage_type, r.amount::numeric AS amount
        FROM dbo.hr_tr0301_new r
        WHERE r.landscape = $1 AND r.pay_period_year = $4
            AND (coalesce($7, '') = '' OR r.employee_id >= $7) AND (coalesce($8, '') = '' OR r.employee_id <= $8)
            AND r.run_period_year || r.run_period_month = (SELECT max(l.run_period_year || l.run_period_month)
                FROM dbo.hr_tr0301_new l WHERE l.landscape = r.landscape AND l.employee_id = r.employee_id
                    AND l.pay_period_year = r.pay_period_year AND l.pay_period_month = r.pay_period_month)
    ), months AS (
        SELECT res.employee_id, min(res.pay_period_month) AS first_month, max(res.pay_period_month) AS last_month
        FROM res GROUP BY res.employee_id
    ), sums AS (
        SELECT m.employee_id, m.first_month, m.last_month,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'REGGRS'), 0) AS reg_gross,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'IREGGRS'), 0) AS irreg_gross,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'TOTGRSINCOME'), 0) AS gross,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param IN ('BIAYAJABATANREG', 'BIAYAJABATANIRREG')), 0) AS functional_cost,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'PTKP' AND res.pay_period_month = m.last_month), 0) AS ptkp,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'ANNTAXABLENCOMETOT' AND res.pay_period_month = m.last_month), 0) AS taxable,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'ANNTOTTAX' AND res.pay_period_month = m.last_month), 0) AS annual_tax,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'MONTHTAX'), 0) AS withheld
        FROM months m JOIN res ON res.employee_id = m.employee_id LEFT JOIN code c ON c.value = res.wage_type
        GROUP BY m.employee_id, m.first_month, m.last_month
    ), md1 AS (
        SELECT DISTINCT ON (e.emp_id) e.emp_id, e.full_name FROM dbo.hr_md_emp_md0001 e
        WHERE e.landscape = $1 AND e.start_date <= $4 || '1231' AND e.end_date >= $4 || '0101'
        ORDER BY e.emp_id, e.start_date DESC
    ), md2 AS (
        SELECT DISTINCT ON (e.emp_id) e.emp_id, e.employee_status, e.payroll_group, e.tax_office FROM dbo.hr_md_emp_md0002 e
        WHERE e.landscape = $1 AND e.start_date <= $4 || '1231' AND e.end_date >= $4 || '0101'
        ORDER BY e.emp_id, e.start_date DESC
    ), md3 AS (
        SELECT DISTINCT ON (e.emp_id) e.emp_id, e.npwp, e.tax_status FROM dbo.hr_md_emp_md0003 e
        WHERE e.landscape = $1 AND e.start_date <= $4 || '1231' AND e.end_date >= $4 || '0101'
        ORDER BY e.emp_id, e.start_date DESC
    )
    SELECT '1721-A1', $4, '0', (row_number() OVER (ORDER BY s.employee_id))::text, coalesce(md3.npwp, ''),
        coalesce(md1.full_name, ''), '', '', '', coalesce(md2.employee_status, ''),
        split_part(coalesce(md3.tax_status, ''), '/', 1), '', coalesce(md3.tax_status, ''), split_part(coalesce(md3.tax_status, ''), '/', 2), s.first_month,
        s.last_month, '', round(s.reg_gross)::text, '', '0', '0', '0',
        '0', '0', round(s.reg_gross)::text, round(s.irreg_gross)::text, round(s.gross)::text, round(s.functional_cost)::text, '0', round(s.functional_cost)::text, round(s.gross - s.functional_cost)::text,
        '0', round(s.gross - s.functional_cost)::text, round(s.ptkp)::text, round(s.taxable)::text, round(s.annual_tax)::text, '0', round(s.annual_tax)::text, round(s.withheld)::text, round(s.annual_tax - s.withheld)::text,
        round(greatest(s.annual_tax - s.withheld, 0))::text, round(greatest(s.withheld - s.annual_tax, 0))::text, '0', '0', '', ''
    FROM sums s
    LEFT JOIN md1 ON md1.emp_id = s.employee_id
    LEFT JOIN md2 ON md2.emp_id = s.employee_id
    LEFT JOIN md3 ON md3.emp_id = s.employee_id
    WHERE (coalesce($3, '') = '' OR md2.tax_office = $3) AND (coalesce($5, '') = '' OR md2.employee_status = $5)
        AND (coalesce($6, '') = '' OR md2.payroll_group = $6)
    ORDER BY s.employee_id
$$;

-- Rpt_Product_HR_PY_eSPT_1721_II (GetDataESPT1721II, HR_PY_SVC_RUN.ESPT.cs): the monthly 1721-II rows for pay
-- period yyyyMM, one per employee with results in it (its latest run), columns in the order GetDataESPT1721II
-- copies them: gross = TOTGRSINCOME, tax = MONTHTAX (wage types named by hr_cu0307). Blank filters select all.
CREATE OR REPLACE FUNCTION dbo.rpt_product_hr_py_espt_1721_ii(landscape varchar, companycode varchar,
    paygroup varchar, period varchar, taxoffice varchar)
RETURNS TABLE ("Masa_Pajak" text, "Tahun_Pajak" text, "Pembetulan" text, "NPWP_Pegawai" text, "Nama_Pegawai" text,
    "Jenis_Pegawai" text, "Kode_Status" text, "Jumlah_Tanggungan" text, "Tanggal_Terdaftar" text,
    "Penghasilan_Bruto" text, "PPh_Terutang" text)
LANGUAGE sql
AS $$
    WITH code AS (
        SELECT DISTINCT ON (p.pay_param) p.pay_param, p.value
        FROM dbo.hr_cu0307 p
        WHERE p.landscape = $1 AND p.start_date <= $4 || '31' AND p.end_date >= $4 || '01'
        ORDER BY p.pay_param, p.start_date DESC
    ), res AS (
        SELECT r.employee_id, r.wage_type, r.amount::numeric AS amount
        FROM dbo.hr_tr0301_new r
        WHERE r.landscape = $1 AND r.pay_period_year = substr($4, 1, 4) AND r.pay_period_month = substr($4, 5, 2)
            AND r.run_period_year || r.run_period_month = (SELECT max(l.run_period_year || l.run_period_month)
                FROM dbo.hr_tr0301_new l WHERE l.landscape = r.landscape AND l.employee_id = r.employee_id
                    AND l.pay_period_year = r.pay_period_year AND l.pay_period_month = r.pay_period_month)
    ), sums AS (
        SELECT res.employee_id,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'TOTGRSINCOME'), 0) AS gross,
            coalesce(sum(res.amount) FILTER (WHERE c.pay_param = 'MONTHTAX'), 0) AS tax
        FROM res LEFT JOIN code c ON c.value = res.wage_type
        GROUP BY res.employee_id
    ), md1 AS (
        SELECT DISTINCT ON (e.emp_id) e.emp_id, e.full_name FROM dbo.hr_md_emp_md0001 e
        WHERE e.landscape = $1 AND e.start_date <= $4 || '31' AND e.end_date >= $4 || '01'
        ORDER BY e.emp_id, e.start_date DESC
    ), md2 AS (
        SELECT DISTINCT ON (e.emp_id) e.emp_id, e.employee_type, e.payroll_group, e.tax_office FROM dbo.hr_md_emp_md0002 e
        WHERE e.landscape = $1 AND e.start_date <= $4 || '31' AND e.end_date >= $4 || '01'
        ORDER BY e.emp_id, e.start_date DESC
    ), md3 AS (
        SELECT DISTINCT ON (e.emp_id) e.emp_id, e.npwp, e.tax_status FROM dbo.hr_md_emp_md0003 e
        WHERE e.landscape = $1 AND e.start_date <= $4 || '31' AND e.end_date >= $4 || '01'
        ORDER BY e.emp_id, e.start_date DESC
    )
    SELECT substr($4, 5, 2), substr($4, 1, 4), '0', coalesce(md3.npwp, ''), coalesce(md1.full_name, ''),
        coalesce(md2.employee_type, ''), split_part(coalesce(md3.tax_status, ''), '/', 1), split_part(coalesce(md3.tax_status, ''), '/', 2), '',
        round(s.gross)::text, round(s.tax)::text
    FROM sums s
    LEFT JOIN md1 ON md1.emp_id = s.employee_id
    LEFT JOIN md2 ON md2.emp_id = s.employee_id
    LEFT JOIN md3 ON md3.emp_id = s.employee_id
    WHERE (coalesce($3, '') = '' OR md2.payroll_group = $3) AND (coalesce($5, '') = '' OR md2.tax_office = $5)
    ORDER BY s.employee_id
$$;
