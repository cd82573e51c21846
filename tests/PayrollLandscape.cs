/*
 * Seeds the configuration rows and employees that the payroll tests run against, and starts a run
 * directly for a landscape code. Seed writes the group and its control row, the wage types with
 * their cumulations, the tax tables, the hr_cu0307 codes and parameters, and the twelve calendar
 * periods of the period's year. Employee adds one employee's master data to a seeded landscape.
 * Run then calls PayrollExecution with empty filters. Each test uses its own landscape code, so
 * several landscapes can sit side by side in one database.
 */
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    /// <summary>
    /// Seeds one complete payroll landscape for runs: basic salary "1000" (md0004), allowance "2000"
    /// (md0005), BPJS "3100" = 4% employer share of the base cumulation "3000" (100% of 1000 + 2000),
    /// PPh 21 brackets (60M 5%, 250M 15%, 500M 25%, 5B 30%, above 35%), PTKP TK0 54M / K0 58.5M,
    /// every hr_cu0307 code (the summary codes are named like HitungPajak's log: RG, RTI, MRT, THP ...),
    /// proration by calendar days of the month (CD / A), payroll group "G1" with the calendar months of
    /// the period's year and its control row in start mode for the period.
    /// </summary>
    public static class PayrollLandscape
    {
        /// <summary>
        /// Each row pairs an hr_cu0307 pay parameter with the wage type code it points to. When the
        /// code holds a colon, the part before it is the cumulation wage type and the part after it
        /// is the source that feeds it.
        /// </summary>
        private static readonly string[,] Codes =
        {
            { "REGGRS", "RG" }, { "REGNET", "RN" }, { "IREGGRS", "IG" }, { "IREGNET", "IN" }, { "TOTGRSINCOME", "TGI" }, { "TOTINCOME", "TI" },
            { "NONTAXABLEINCOME", "NTI" }, { "REGGRSINCOME", "RGI" }, { "IREGGRSINCOME", "IGI" }, { "REGTAXABLEINCOME", "RTI" }, { "IRREGTAXABLEINCOME", "ITI" },
            { "BIAYAJABATANREG", "FCR" }, { "BIAYAJABATANIRREG", "FCI" }, { "PTKP", "PTKP" }, { "ANNREGINCOME", "ARI" }, { "ANNTOTINCOME", "AGI" },
            { "PREVAWALTHNREGULARINCOME", "APRI" }, { "PREVAWALTHNIRREGULARINCOME", "APII" }, { "PREVIOUSREGULARINCOME", "PRI" }, { "PREVIOUSIRREGULARINCOME", "PII" },
            { "ANNTAXABLENCOMETOT", "ATIT" }, { "ANNTAXABLEINCOMEREG", "ATIR" }, { "PREVAWALTHNREGULARTAX", "APRT" }, { "PREVAWALTHNIRREGULARTAX", "APIT" },
            { "PREVIOUSREGULARTAX", "PRT" }, { "PREVIOUSIRREGULARTAX", "PIT" }, { "ANNTOTTAX", "ATT" }, { "ANNREGTAX", "ART" }, { "MONTHIREGTAX", "MIT" },
            { "MONTHREGTAX", "MRT" }, { "MONTHTAX", "MT" }, { "NETINCOME", "NI" }, { "OTHDEDUCTTOT", "TD" }, { "TAKEHOMEPAY", "THP" },
            // year-to-date cumulations (hr_cu0305 from the code after the colon)
            { "CUMREGNETINCOME", "CRTI:RTI" }, { "CUMIRREGNETINCOME", "CITI:ITI" }, { "CUMBIAYAJABATANREG", "CFCR:FCR" }, { "CUMBIAYAJABATANIRREG", "CFCI:FCI" },
            { "CUMREGGRSINCOME", "CRGI:RGI" }, { "CUMIREGGRSINCOME", "CIGI:IGI" }, { "CUMREGTAX", "CMRT:MRT" }, { "CUMIREGTAX", "CMIT:MIT" },
        };

        /// <summary>
        /// These are written as hr_cu0307 values in the same loop shape as Codes, but they get no
        /// wage type or cumulation rows.
        /// </summary>
        private static readonly string[,] Parameters = { { "ENCRYPTPAYROLL", "0" }, { "WDAYFLAG", "W" }, { "DEFCURRPAYROLL", "IDR" }, { "PRORATEMETHOD", "CD" }, { "PRORATEBASE", "A" } };

        /// <summary> The configuration of landscape l for a run of period (yyyyMM) in group "G1". </summary>
        public static void Seed(string l, string period)
        {
            // The period must be yyyyMM. A string shorter than four characters throws
            // ArgumentOutOfRangeException here, and the year part is reused for the retro limit
            // and the period calendar.
            string year = period.Substring(0, 4);
            // The control row has status "S" for exactly this period, which is the combination
            // PayrollExecutionRefusesWithoutStartedControlOfThePeriod needs to succeed. Its retro
            // limit is the first month of the same year, so period "202401" gives "202401".
            var rows = new List<object>
            {
                new base_cust_ref_payroll_group { landscape = l, payroll_group = "G1", description = "Group One", payroll_period = "period_01" },
                new hr_tr_payroll_group_maintenance { landscape = l, payroll_group = "G1", status = "S", periode = period, retro_limitation = year + "01" },
                new base_cust_ref_emp_status { landscape = l, emp_status = "01", payroll = 1 },
                Wt(l, "1000", "Basic Salary", "G", "I"), Wt(l, "2000", "Fixed Allowance", "G", "I"), Wt(l, "3000", "BPJS Base", "", "S"),
                Wt(l, "3100", "BPJS Employer", "G", "I", "3000"),
                new hr_cu0305 { landscape = l, wage_type = "1000", wage_type_cum = "3000", start_date = "19000101", end_date = "99991231", percentage = 100 },
                new hr_cu0305 { landscape = l, wage_type = "2000", wage_type_cum = "3000", start_date = "19000101", end_date = "99991231", percentage = 100 },
                new base_cust_ref_jamsostek_pension { landscape = l, employer_wt = "3100", employer_percentage = 4, employee_percentage = 1 },
                new hr_cu0302 { landscape = l, tax_status = "TK0", ptkp = 54000000 }, new hr_cu0302 { landscape = l, tax_status = "K0", ptkp = 58500000 },
            };
            // Each row is a limit and a rate, stored as hr_cu0301 with seq 1 to 5 in array order.
            // The row order is therefore the bracket order, and the final row carries 0 as its
            // limit.
            decimal[,] brackets = { { 60000000, 5 }, { 250000000, 15 }, { 500000000, 25 }, { 5000000000, 30 }, { 0, 35 } };
            for (int i = 0; i < brackets.GetLength(0); i++)
                rows.Add(new hr_cu0301 { landscape = l, seq = i + 1, bracket = brackets[i, 0], bracket_rate = brackets[i, 1] });
            for (int i = 0; i < Codes.GetLength(0); i++)
            {
                // "CRTI:RTI" splits into ["CRTI", "RTI"]. A plain code such as "RG" gives a single
                // element and gets no cumulation row.
                string[] code = Codes[i, 1].Split(':');
                rows.Add(new hr_cu0307 { landscape = l, pay_param = Codes[i, 0], start_date = "19000101", end_date = "99991231", value = code[0] });
                // Every summary code also becomes a wage type with an empty type and group "S".
                // Because the code is not numeric, Wt gives it seq 9000.
                rows.Add(Wt(l, code[0], Codes[i, 0], "", "S"));
                if (code.Length > 1)
                    rows.Add(new hr_cu0305 { landscape = l, wage_type = code[1], wage_type_cum = code[0], start_date = "19000101", end_date = "99991231", percentage = 100 });
            }
            for (int i = 0; i < Parameters.GetLength(0); i++)
                rows.Add(new hr_cu0307 { landscape = l, pay_param = Parameters[i, 0], start_date = "19000101", end_date = "99991231", value = Parameters[i, 1] });
            foreach (int m in Enumerable.Range(1, 12))
            {
                string month = m.ToString("00");
                // DaysInMonth follows leap years. For 2024 and month 2 it gives "29", which is the
                // February period end that the log-list test expects.
                string end = System.DateTime.DaysInMonth(int.Parse(year), m).ToString("00");
                rows.Add(new hr_tr_payroll_period { landscape = l, payroll_period = "period_01", year = year, month = month, month_id = month, start_date = year + month + "01", end_date = year + month + end });
            }
            // All rows are handed to TestDb.Add in a single call after the list is complete.
            TestDb.Add(rows.ToArray());
        }

        /// <summary>
        /// Employee id in group "G1", hired on hired (yyyyMMdd), with a monthly basic salary from the
        /// hire and, unless null, an allowance for the month of period; correction status "C".
        /// </summary>
        public static void Employee(string l, string id, string hired, string taxStatus, string basic, string allowance, string period)
        {
            // The master data rows open on the hire date and never end, so the basic salary of
            // 1000 counts from hire onwards. A mid-month hire is what produces the prorated basic
            // in the run tests.
            var rows = new List<object>
            {
                new hr_md_emp_md0001 { landscape = l, emp_id = id, start_date = hired, end_date = "99991231", full_name = "Employee " + id },
                new hr_md_emp_md0002 { landscape = l, emp_id = id, start_date = hired, end_date = "99991231", assignment_class = "A", movement_type = "01", effective_status = "A", employee_status = "01", payroll_group = "G1" },
                new hr_md_emp_md0003 { landscape = l, emp_id = id, start_date = hired, end_date = "99991231", tax_status = taxStatus, npwp = "01.234.567.8-901.000", pay_grade = "A1" },
                new hr_md_emp_md0015 { landscape = l, emp_id = id, correction_status = "C" },
                new hr_md_emp_md0004 { landscape = l, emp_id = id, wage_type = "1000", start_date = hired, end_date = "99991231", amount = basic, number = 1, currency = "IDR" },
            };
            // A null allowance adds no md0005 row. Otherwise the row covers only the month of
            // period, so "202401" gives the first to the 31st of January, and later months get no
            // allowance.
            if (allowance != null)
                rows.Add(new hr_md_emp_md0005 { landscape = l, emp_id = id, wage_type = "2000", start_date = period + "01", end_date = period + System.DateTime.DaysInMonth(int.Parse(period.Substring(0, 4)), int.Parse(period.Substring(4, 2))).ToString("00"), amount = allowance, number = 1, currency = "IDR" });
            TestDb.Add(rows.ToArray());
        }

        private static hr_cu0300 Wt(string l, string code, string description, string type, string group, string @base = null)
        {
            // Numeric codes use their own number as seq, so "1000" sorts as 1000. Non-numeric
            // codes such as "THP" all get 9000.
            return new hr_cu0300 { landscape = l, code = code, description = description, start_date = "19000101", end_date = "99991231", type = type, regular = "Y", wage_group = group, taxable = "Y", valuation = "D", persen = 100, @base = @base, seq = int.TryParse(code, out int seq) ? seq : 9000 };
        }

        /// <summary> PayrollExecution of the group for the period, as the start calls it. </summary>
        public static SolreraResult Run(string landscape, string period, bool simulate = false, string payGroup = "G1")
        {
            // The result starts as successful and is passed by ref, so PayrollExecution reports
            // into this same object.
            var result = new SolreraResult { success = true };
            // Each call passes a new PayrollDataCache instance and blank values for all other
            // filters.
            new HR_PY_SVC_RUN(landscape, "tester").PayrollExecution(period, payGroup, "", "", "", "", "", "", false, "", "", simulate, "", new PayrollDataCache(), ref result);
            return result;
        }
    }
}
