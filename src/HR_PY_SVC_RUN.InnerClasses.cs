/*
 * Holds the data shapes and small LINQ helpers for a payroll run: option bags, per-employee result
 * holders, log tree nodes, wage-type rows and generic field holders. The predicates test a wage
 * type's hr_cu0300 Configuration flags ("G"/"N" type, "I"/"D" wage group, "Y"/"N" flags) or
 * compare its Code with wage-type codes held in instance fields such as monthRegTaxCode, thpWTCode
 * and netInWTCode. Those code-comparing helpers are instance methods because they read that
 * per-instance state, while the flag tests and selectors are static. Every amount helper
 * multiplies Number by Rate and never reads Amount, except the debit and credit getters, which
 * return Amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using log4net;
using System.Reflection;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SysData = SoldeVex.ZentaRa.Product.HR.SysData;
using WebStateControl = SoldeVex.ZentaRa.Product.HR.WebComponent.WebState.WebStateControl;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// One logger is shared by every instance, named after the declaring type found by
        /// reflection when the class is first initialised.
        /// </summary>
        private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These four values are public static and not readonly, so an assignment anywhere changes
        /// them for every instance and every run in the process at once.
        /// </summary>
        public static string isEncrypted = "1";
        public static string convTypeCurrHRPayroll = "01";

        public static string defaultCurrPayroll = "02";
        public static string pyDate = "01";

        /// <summary>
        /// Collects the run options (period, pay group, employee range, retro and simulate
        /// switches) together with the log tree the run produces, in resultData.
        /// </summary>
        [Serializable]
        public class PayrollExecutionData : IDisposable
        {
            /// <summary>
            /// All selection criteria are plain strings, so empty, null and any format of period or
            /// employee ID are accepted here unchecked.
            /// </summary>
            public string period { get; set; }
            public string payGroup { get; set; }
            public string empArea { get; set; }
            public string empType { get; set; }
            public string empSubType { get; set; }
            public string empIDStart { get; set; }
            public string empIDEnd { get; set; }
            public string payrollStatus { get; set; }
            public bool forceRetro { get; set; }
            public string forceRetroMonth { get; set; }
            public string forceRetroYear { get; set; }
            public bool simulate { get; set; }
            /// <summary>
            /// Root nodes of the run log; each PayrollLog can hold its own children, so this list
            /// is the top of a tree.
            /// </summary>
            public List<PayrollLog> resultData { get; set; }

            /// <summary>
            /// Dispose only drops the reference to the list; it does not dispose the PayrollLog
            /// items, which other references may still reach.
            /// </summary>
            public void Dispose()
            {

                resultData = null;
            }
        }

        /// <summary>
        /// Progress figures are all strings, so counter, total and time_spent carry text, not
        /// numbers, and need conversion before any arithmetic.
        /// </summary>
        [Serializable]
        public class ProgressRun
        {
            public string counter { get; set; }

            public string total { get; set; }

            public string running { get; set; }

            public string time_spent { get; set; }
        }

        /// <summary>
        /// One node of the run log tree: leaf, expanded and iconCls describe how the node is shown,
        /// err marks a failed line, and wtData can attach the wage types behind the entry.
        /// </summary>
        [Serializable]
        public class PayrollLog : IDisposable
        {
            public string text { get; set; }
            public string emp_id { get; set; }
            public string wt_id { get; set; }
            public bool leaf { get; set; }
            public bool expanded { get; set; }
            public bool err { get; set; }
            public string iconCls { get; set; }

            /// <summary>
            /// Holds child nodes of the same type, so the tree can nest to any depth; a leaf node
            /// may leave this null.
            /// </summary>
            public List<PayrollLog> children { get; set; }

            public List<WageType> wtData { get; set; }

            /// <summary>
            /// Clearing children and wtData only detaches them; nested nodes and wage types are not
            /// disposed one by one.
            /// </summary>
            public void Dispose()
            {
                children = null;

                wtData = null;
            }

        }

        public class PersonalWorkShedule
        {
            public string WorkSheduleType { get; set; }

            public string DateSpecified { get; set; }

            public hr_tm_day_type DayType { get; set; }

            public hr_tm_public_holiday PublicHoliday { get; set; }

        }

        /// <summary>
        /// Mirrors WageType without Rate and with Amount held as a string instead of a decimal, and
        /// unlike WageType it carries no Serializable attribute.
        /// </summary>
        public class WageTypeDecrypt
        {
            public int Sequence { get; set; }
            public string StartDate { get; set; }
            public string EndDate { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }
            public decimal Number { get; set; }
            public string Amount { get; set; }
            public string Curr { get; set; }
            public string Flag { get; set; }
            #region Master Data
            public hr_cu0300 Configuration { get; set; }
            #endregion
        }

        /// <summary>
        /// Ties one wage type ID, wt_id, to a list of WageType rows; Dispose only clears that list
        /// reference.
        /// </summary>
        [Serializable]
        public class WTCache : IDisposable
        {
            public string wt_id { get; set; }
            public List<WageType> wtList { get; set; }

            public void Dispose()
            {
                wtList = null;
            }
        }

        /// <summary>
        /// One wage-type line of a payroll result; its Configuration is the hr_cu0300 row that the
        /// flag predicates below read, and most of them dereference it without a null check.
        /// </summary>
        [Serializable]
        public class WageType : IDisposable
        {
            public int Sequence { get; set; }
            public string StartDate { get; set; }
            public string EndDate { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }
            public decimal Number { get; set; }
            /// <summary>
            /// Rate and Number feed the Number * Rate helpers; Amount is read only by the debit and
            /// credit getters in the payslip helpers.
            /// </summary>
            public decimal Rate { get; set; }            
            public decimal Amount { get; set; }
            public string Curr { get; set; }
            public string Flag { get; set; }
            public hr_cu0300 Configuration { get; set; }

            /// <summary>
            /// Dispose has an empty body, so disposing a WageType releases nothing.
            /// </summary>
            public void Dispose()
            {

            }

        }

        /// <summary>
        /// Holds everything gathered for one employee in a run: identity and grouping, log entries,
        /// wage-type results, retro deltas, header, monthly and cumulative rows, master data and
        /// caps.
        /// </summary>
        [Serializable]
        public class PayrollDataUser : IDisposable
        {
            public string EmpID { get; set; }
            public string EmpName { get; set; }
            public string PayGroup { get; set; }
            public string EmpType { get; set; }
            public string EmpSubType { get; set; }
            public string PeriodRun { get; set; }
            public string PeriodType { get; set; }

            public List<HR_PY_SVC_RUN.PayrollLog> LogList { get; set; }

            public List<HR_PY_SVC_RUN.WageType> WTData { get; set; }

            public List<HR_PY_SVC_RUN.WageType> WTDeltaRetro { get; set; }

            public List<hr_tr0302> IndividuPayLog { get; set; }

            public List<hr_tr0300_new> payHeaderData { get; set; }

            public List<hr_tr0301_new> monthlyPayroll { get; set; }

            public List<hr_tr0301_cum_new> cumPayroll { get; set; }

            /// <summary>
            /// emp_data and hr_pay_run are single objects and stay set after Dispose, which clears
            /// only the list properties.
            /// </summary>
            public hr_md_emp_md0001 emp_data { get; set; }

            public PayRun hr_pay_run { get; set; }

            #region (+) Realese 2018-02-12 - New Functionality - hr_cu0007, hr_cu0008, hr_cu0009
            public List<BPJSCap> BPJSCap { get; set; }
            #endregion
            /// <summary>
            /// Each list is set to null, not emptied, so code touching these properties after
            /// Dispose must handle null.
            /// </summary>
            public void Dispose()
            {
                LogList = null;

                WTData = null;

                WTDeltaRetro = null;

                IndividuPayLog = null;

                payHeaderData = null;

                monthlyPayroll = null;

                cumPayroll = null;

                BPJSCap = null;
            }
        }

        public class PersonalOvertime
        {
            public string wstype { get; set; }
            public string daytype { get; set; }
            public hr_md_emp_md0016 overtime_data { get; set; }

        }

        /// <summary>
        /// Keeps two time windows, A and B, for the same schedule type and day type, each with its
        /// own start, end and day-before flag, all as strings.
        /// </summary>
        public class PersonalOvertimeCombine
        {
            public string wstype { get; set; }
            public string daytype { get; set; }
            public string start_date { get; set; }
            public string end_date { get; set; }
            public string time_start_A { get; set; }
            public string time_end_A { get; set; }
            public string time_start_B { get; set; }
            public string time_end_B { get; set; }
            public string day_before_flag_A { get; set; }
            public string day_before_flag_B { get; set; }
        }
        #region (+) Realese 2018-02-12 - New Functionality - hr_cu0007, hr_cu0008, hr_cu0009
        /// <summary>
        /// Pairs a wage type code with a cap amount; amount is nullable, so a row can exist with no
        /// cap value.
        /// </summary>
        public class BPJSCap
        {
            public string wt_code { get; set; }
            public decimal? amount { get; set; }
        }
        #endregion
        #region (+) Realese 2018-02-26 - New Functionality - hr_md_emp_md0008
        /// <summary>
        /// One employee's figures keyed by ID number; the numbering skips 7, 9, 13 and 14, so only
        /// the listed IDs can be carried.
        /// </summary>
        public class eSPT
        {
            public string employee_id { get; set; }
            public decimal ID1 { get; set; }
            public decimal ID2 { get; set; }
            public decimal ID3 { get; set; }
            public decimal ID4 { get; set; }
            public decimal ID5 { get; set; }
            public decimal ID6 { get; set; }
            public decimal ID8 { get; set; }
            public decimal ID10 { get; set; }
            public decimal ID11 { get; set; }
            public decimal ID12 { get; set; }
            public decimal ID15 { get; set; }
            public decimal ID16 { get; set; }
            public decimal ID17 { get; set; }
            public decimal ID18 { get; set; }
            public decimal ID19 { get; set; }
            public decimal ID20 { get; set; }
        }

        #endregion

        #region Inner Class
        /// <summary>
        /// Uses public fields, not properties, for a row number and its pay and run periods.
        /// </summary>
        public class payroll_result
        {
            public int no;
            public string pay_period;
            public string run_period;
        }

        /// <summary>
        /// Same shape as payroll_result, with run status and message text in place of the pay
        /// period.
        /// </summary>
        public class payroll_status_running
        {
            public int no;
            public string run_period;
            public string run_status;
            public string run_message;
        }
        #endregion

        /*
        * Generate THP RUN
        */
        private IEnumerable<hr_cu0300> GetWageTypeConfigurations(WageType x)
        {
            // Yields the whole wageTypesConf sequence whatever x is, as a PLINQ query, so pairing
            // each wage type with this result gives every configuration once per wage type, in no
            // guaranteed order unless AsOrdered is applied.
            return wageTypesConf.AsParallel();
        }

        /*
         * Generate gross up td
         */
        private static Pair<HR_PY_SVC_RUN.WageType, hr_cu0300> CombineWageTypeConfiguration(HR_PY_SVC_RUN.WageType x, hr_cu0300 y)
        {
            // Wraps a wage type and a configuration row in a Pair, so later predicates can compare
            // the two.
            return new Pair<HR_PY_SVC_RUN.WageType, hr_cu0300>(x, y);
        }

        private static bool IsTaxableNetWithSubsidy(Pair<HR_PY_SVC_RUN.WageType, hr_cu0300> a)
        {
            // Passes only when x is a taxable net income type that is not is_pesangon and its
            // tax_subsidy equals the code of configuration y; in a cross product this picks out
            // the single y that names x's subsidy. Comparisons are case-sensitive, so "y" does not
            // count as "Y".
            return a.x.Configuration.type == "N" && a.x.Configuration.wage_group == "I" && a.x.Configuration.taxable == "Y" && a.x.Configuration.is_pesangon != "Y" && a.x.Configuration.tax_subsidy == a.y.code;
        }

        private static string GetGrossUpSequence(Pair<HR_PY_SVC_RUN.WageType, hr_cu0300> a)
        {
            // Returns x's grossup_seq as a string, so sorting by it compares text: "10" orders
            // before "9".
            return a.x.Configuration.grossup_seq;
        }

        /*
         * Generate TOC Gross-up TD
         */
        private static bool IsRegularGrossIncome(HR_PY_SVC_RUN.WageType x)
        {
            // Regular gross income, not is_pesangon; a null is_pesangon counts as not "Y" and
            // passes, while a null Configuration throws.
            return x.Configuration.type == "G" && x.Configuration.regular == "Y" && x.Configuration.wage_group == "I" && x.Configuration.is_pesangon != "Y";
        }

        /*
         * Generate TOC Gross-up I
         */
        private static bool IsPretaxDeduction(HR_PY_SVC_RUN.WageType x)
        {
            // A deduction group row passes only when pretax is exactly "Y"; the type flag is not
            // checked, so both "G" and "N" rows can match.
            return x.Configuration.wage_group == "D" && x.Configuration.pretax == "Y";
        }

        /// <summary>
        /// Compares Code with monthRegTaxCode by ordinal string equality; if that field is null,
        /// only a wage type with a null Code matches.
        /// </summary>
        private bool IsMonthRegularTax(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == monthRegTaxCode;
        }

        /*
         * Generate TOC Tx
         */
        private static decimal CalculateTocTxAmount(HR_PY_SVC_RUN.WageType x)
        {
            // Example: Number 2 and Rate 150000 give 300000; the stored Amount is ignored, and a
            // decimal product beyond its range throws OverflowException.
            return x.Number * x.Rate;
        }

        private bool IsMonthRegularTaxTocTx(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == monthRegTaxCode;
        }

        private static bool IsRegularNet(HR_PY_SVC_RUN.WageType x)
        {
            return x.Configuration.type == "N" && x.Configuration.regular == "Y";
        }

        /*
         * Generate TOC THP
         */
        private static string GetTocThpCode1(HR_PY_SVC_RUN.WageType x)
        {
            // Like the other Code selectors here, returns Code unchanged so it can act as a
            // grouping or join key.
            return x.Code;
        }

        private static string GetTocThpCode2(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code;
        }

        private static string GetTocThpCode3(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code;
        }

        private static string GetTocThpCode4(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code;
        }

        private bool IsMonthRegularTaxTocThp(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == monthRegTaxCode;
        }

        /// <summary>
        /// Same Number * Rate product as the other calculators; Number 1 with Rate 0 yields 0.
        /// </summary>
        private static decimal CalculateTocThpAmount(HR_PY_SVC_RUN.WageType x)
        {
            return x.Number * x.Rate;
        }

        private static decimal GetTocThpRate(HR_PY_SVC_RUN.WageType x)
        {
            return x.Rate;
        }

        /*
         * Generate THP V2
         */

        private static bool IsGrossIncomeThpV2(HR_PY_SVC_RUN.WageType x)
        {
            // Gross income, irregular or regular, that is not severance; net wage types never pass.
            return x.Configuration.type == "G" && (x.Configuration.regular == "N" || x.Configuration.regular == "Y") && x.Configuration.wage_group == "I" && x.Configuration.is_pesangon != "Y";
        }

        private static bool IsIrregularGrossIncome(HR_PY_SVC_RUN.WageType x)
        {
            // Same test as IsRegularGrossIncome except regular must be exactly "N", so a row with
            // any other regular value fits neither.
            return x.Configuration.type == "G" && x.Configuration.regular == "N" && x.Configuration.wage_group == "I" && x.Configuration.is_pesangon != "Y";
        }

        private static string GetThpV2Code(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code;
        }

        /*
         * Generate net
         */

        private static string GetNetCode1(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code;
        }

        private static string GetNetCode2(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code;
        }

        private static string GetNetCode3(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code;
        }

        /*
         * Generate TD
         */

        private bool IsMonthTax(HR_PY_SVC_RUN.WageType x)
        {
            // Matches on monthTaxCode, not monthRegTaxCode, which the regular-tax helpers use.
            return x.Code == monthTaxCode;
        }

        private static decimal CalculateTdMonthTaxAmount(HR_PY_SVC_RUN.WageType x)
        {
            return x.Number * x.Rate;
        }

        private bool IsMonthRegularTaxTd(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == monthRegTaxCode;
        }

        private static decimal CalculateTdRegularTaxAmount(HR_PY_SVC_RUN.WageType x)
        {
            return x.Number * x.Rate;
        }

        private static bool IsIrregularNet(HR_PY_SVC_RUN.WageType x)
        {
            // Net type with regular "N"; together with IsRegularNet it splits net rows, and rows
            // whose regular flag is neither value fall into neither.
            return x.Configuration.type == "N" && x.Configuration.regular == "N";
        }

        /*
        *  Get Cumulative
        */
        private static string GetCumulativePayPeriod(hr_tr0301_cum_new x)
        {
            // The three cumulative getters read a pay period month, a run period month and an
            // amount from one cumulative row; the amount comes back as a string.
            return x.pay_period_month;
        }

        private static string GetCumulativeRunPeriod(hr_tr0301_cum_new x)
        {
            return x.run_period_month;
        }

        private static string GetCumulativeAmount(hr_tr0301_cum_new x)
        {
            return x.amount;
        }

        /*
         * Generate TD Irreguler V2
         */

        private bool IsTaxAllowanceIrregularForce(hr_cu0300 x)
        {
            // Tests a configuration row, not a wage type, against the taxAllowanceIrregularForce
            // code.
            return x.code == taxAllowanceIrregularForce;
        }

        /*
        * Generate TD Irreguler V2
        */

        private bool IsMonthTaxIrregular(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == monthTaxCode;
        }

        private static decimal CalculateTdIrregularAmount(HR_PY_SVC_RUN.WageType x)
        {
            return x.Number * x.Rate;
        }

        /// <summary>
        /// Returns Rate alone, so a caller can keep the rate apart from the Number * Rate product.
        /// </summary>
        private static decimal GetTdIrregularRate(HR_PY_SVC_RUN.WageType x)
        {
            return x.Rate;
        }

        #region (+) Realese 2018-02-14 - New Functionality - hr_md_emp_md0029, hr_md_emp_md0030 
        private static bool IsNonTaxableSeverance(HR_PY_SVC_RUN.WageType x)
        {
            // Unlike the other income tests, this one does not check type, so both gross and net
            // rows can pass; taxable must be anything but "Y", null included.
            return x.Configuration.regular == "N" && x.Configuration.wage_group == "I" && x.Configuration.taxable != "Y" && x.Configuration.is_pesangon == "Y";
        }
        #endregion

        /*
         * Generate TD V3
         */

        private static bool IsNetTdV3(HR_PY_SVC_RUN.WageType x)
        {
            // Every net row passes whatever its regular flag, so regular and irregular net types
            // are taken together.
            return x.Configuration.type == "N";
        }

        /*
         * Generate Repot TER
         */

        private static bool IsNetTer(HR_PY_SVC_RUN.WageType x)
        {
            return x.Configuration.type == "N";
        }

        private static decimal CalculateTerAmount(HR_PY_SVC_RUN.WageType x)
        {
            return x.Number * x.Rate;
        }

        #region (+) Realese 2018-02-14 - New Functionality - hr_md_emp_md0029, hr_md_emp_md0030 - CHANGES

        /*
       * Generate Repot TER
       */
        private bool IsTaxAllowanceSeverance(hr_cu0300 y)
        {
            // Matches a configuration row on taxAllowancePesangonWTCode, for pairing with wage
            // types.
            return y.code == taxAllowancePesangonWTCode;
        }

        /*
        * Generate Repot TER part 2
        */
        private static decimal CalculateTerPart2Amount(HR_PY_SVC_RUN.WageType x)
        {
            return x.Number * x.Rate;
        }

        /*
         * Generate Report Tx
         */
        private bool IsTaxSeverance(hr_cu0300 y)
        {
            // Matches a configuration row on taxPesangonWTCode; it is a separate field from the
            // tax allowance code above.
            return y.code == taxPesangonWTCode;
        }
        #endregion

        /*
         * Generate Payroll Retro / Result
         */
        private static string GetRetroWageTypeCode(hr_tr0301_new x)
        {
            return x.wage_type;
        }

        private static HR_PY_SVC_RUN.WageType CreateRetroWageType(hr_cu0300 x)
        {
            // Builds a row from configuration only: Number 1, Rate 0 and Amount 0, so the Number *
            // Rate helpers give 0 until Rate is set; Sequence stays 0 and both dates stay null.
            return new HR_PY_SVC_RUN.WageType { Code = x.code, Description = x.description, Number = 1, Rate = 0, Amount = 0, Configuration = x };
        }

        private static string GetResultWageTypeCode(hr_tr0301_new x)
        {
            return x.wage_type;
        }

        private static HR_PY_SVC_RUN.WageType CreateResultWageType(hr_cu0300 x)
        {
            // Builds the same placeholder as CreateRetroWageType; the two differ only in name.
            return new HR_PY_SVC_RUN.WageType { Code = x.code, Description = x.description, Number = 1, Rate = 0, Amount = 0, Configuration = x };
        }

        /*
         * Generate Payroll Concatenation Retro / Result
         */

        private static string GetConcatRetroPayPeriod(hr_tr0301_cum_new x)
        {
            return x.pay_period_month;
        }

        private static string GetConcatRetroRunPeriod(hr_tr0301_cum_new x)
        {
            return x.run_period_month;
        }

        private static string GetConcatResultPayPeriod(hr_tr0301_cum_new x)
        {
            return x.pay_period_month;
        }

        private static string GetConcatResultRunPeriod(hr_tr0301_cum_new x)
        {
            return x.run_period_month;
        }

        /*
         * Generate Summary
         */

        private static string GetSummaryRunPeriod1(hr_tr0301_new x)
        {
            // Both summary getters read run_period_month from a monthly row, which lets them serve
            // as grouping keys.
            return x.run_period_month;
        }

        private static string GetSummaryRunPeriod2(hr_tr0301_new x)
        {
            return x.run_period_month;
        }

        private bool IsSummaryNetIncome(HR_PY_SVC_RUN.WageType x)
        {
            // The summary, bank and payslip checks compare Code with netInWTCode, othDeductWTCode
            // or thpWTCode, so each group picks the same three codes.
            return x.Code == netInWTCode;
        }

        private bool IsSummaryOtherDeduction(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == othDeductWTCode;
        }

        private bool IsSummaryThp(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == thpWTCode;
        }

        private static string GetSummaryCode(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code;
        }

        /*
         * Bank Statement
         */

        private bool IsBankNetIncome(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == netInWTCode;
        }

        private bool IsBankOtherDeduction(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == othDeductWTCode;
        }

        private bool IsBankThp(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == thpWTCode;
        }

        /*
         * Payslip Log
         */

        private static bool HasDebitAccount(HR_PY_SVC_RUN.WageType x)
        {
            // The only Configuration checks that tolerate a null Configuration; blank or
            // whitespace debit_acc counts as absent.
            return x.Configuration != null && !string.IsNullOrWhiteSpace(x.Configuration.debit_acc);
        }

        private static decimal GetDebitAmount(HR_PY_SVC_RUN.WageType x)
        {
            // Returns the stored Amount, not Number * Rate, so a placeholder row built with Amount
            // 0 adds nothing to a debit total.
            return x.Amount;
        }

        private static bool HasCreditAccount(HR_PY_SVC_RUN.WageType x)
        {
            return x.Configuration != null && !string.IsNullOrWhiteSpace(x.Configuration.credit_acc);
        }

        private static decimal GetCreditAmount(HR_PY_SVC_RUN.WageType x)
        {
            return x.Amount;
        }

        private bool IsPayslipThp(HR_PY_SVC_RUN.WageType x)
        {
            return x.Code == thpWTCode;
        }

        /*
         * Execute Payroll
         */

        private bool IsMonthlyThp(hr_tr0301_new x)
        {
            // Monthly and cumulative rows are matched on wage_type against thpWTCode, the same
            // code used for wage-type rows.
            return x.wage_type == thpWTCode;
        }

        private bool IsCumulativeThp(hr_tr0301_cum_new x)
        {
            return x.wage_type == thpWTCode;
        }

        /*
      * Get Info Pegawai Untuk Penentuan PTKP
      */
        private static string GetStartDate(hr_md_emp_md0002 x)
        {
            // start_date is a string, so ordering by it compares text, which matches date order
            // only if every date has the same fixed-width format.
            return x.start_date;
        }

        #region (+) Realese 2018-02-29 - New Functionality - eSPT
        /*
        * Get Last Employe Job
        */

        private static string GetTaxOffice1(base_cust_ref_emp_office x)
        {
            // The two tax office getters return the same field and can serve as sort or group
            // keys.
            return x.tax_office;
        }

        private static string GetTaxOffice2(base_cust_ref_emp_office x)
        {
            return x.tax_office;
        }
        #endregion
        #region (+) Realese 2018-02-28 - New Functionality - eSPT
        /*
            * Generate eSPT Payroll Retro / Result
        */

        private static HR_PY_SVC_RUN.eSPT SelectESPT(HR_PY_SVC_RUN.eSPT x)
        {
            // Returns the item itself, an identity projection.
            return x;
        }

        /*
            * Grouping eSPT
        */

        private static string GetOfficeEmployeeId(OfficeEmployee<string, string> x)
        {
            // Each id getter returns the key field of its holder type for grouping or joins.
            return x.emp_id;
        }

        private static string GetEmployeeId1(EmployeeIdName<string, string> x)
        {
            return x.employee_id;
        }

        private static string GetEmployeeId2(EmployeeIdName<string, string> x)
        {
            return x.employee_id;
        }

        #endregion

        #region (+) eTHP V2 - xxx

        /*
	     * Get Employee Personal for Firring Date
	    */

        private static EmployeePersonal<string, string, string> CreateEmployeePersonal(hr_md_emp_md0001 x)
        {
            // Copies three master data fields into a generic holder, in constructor order
            // landscape, emp_id, full_name.
            return new EmployeePersonal<string, string, string>(x.landscape, x.emp_id, x.full_name);
        }

        /* 
		* Get Employee Personal for Firring Date
	    */
        private static EmployeeAssignment<string, string, string, string, string, string, string> CreateEmployeeAssignment(hr_md_emp_md0002 x)
        {
            // Copies seven assignment fields in constructor order; start_date stays a string.
            return new EmployeeAssignment<string, string, string, string, string, string, string>(x.landscape, x.emp_id, x.start_date, x.payroll_group, x.employee_type, x.employee_subtype, x.employee_status);
        }
        #endregion

        private static int? GetConfigurationSequence(HR_PY_SVC_RUN.WageType x)
        {
            // seq is nullable; ordering by this key with the default comparer puts rows with no
            // seq before all numbered rows.
            return x.Configuration.seq;
        }
    }

    #region MyRegion
    /// <summary>
    /// A mutable two-field holder; the constructor's X and Y go to fields x and y, which the
    /// gross-up predicates read as wage type and configuration.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public TFirst x;
        public TSecond y;
        public Pair(TFirst X, TSecond Y)
        {
            x = X;
            y = Y;
        }
    }

    /// <summary>
    /// Three generic fields set by position: A is landscape, B is emp_id, C is full_name; nothing
    /// is checked or converted.
    /// </summary>
    public class EmployeePersonal<TLandscape, TEmpId, TFullName>
    {
        public TLandscape landscape;
        public TEmpId emp_id;
        public TFullName full_name;

        public EmployeePersonal(TLandscape A, TEmpId B, TFullName C)
        {
            landscape = A;
            emp_id = B;
            full_name = C;
        }
    }

    /// <summary>
    /// Seven generic fields set by position, A to G, in declaration order; swapping arguments of
    /// the same type compiles silently.
    /// </summary>
    public class EmployeeAssignment<TLandscape, TEmpId, TStartDate, TPayrollGroup, TEmployeeType, TEmployeeSubtype, TEmployeeStatus>
    {
        public TLandscape landscape;
        public TEmpId emp_id;
        public TStartDate start_date;
        public TPayrollGroup payroll_group;
        public TEmployeeType employee_type;
        public TEmployeeSubtype employee_subtype;
        public TEmployeeStatus employee_status;

        public EmployeeAssignment(TLandscape A, TEmpId B, TStartDate C, TPayrollGroup D, TEmployeeType E, TEmployeeSubtype F, TEmployeeStatus G)
        {
            landscape = A;
            emp_id = B;
            start_date = C;
            payroll_group = D;
            employee_type = E;
            employee_subtype = F;
            employee_status = G;
        }
    }

    #region (+) Realese 2018-02-28 - New Functionality - eSPT
    /// <summary>
    /// Pairs a group_opd value with an emp_id; GetOfficeEmployeeId reads only emp_id.
    /// </summary>
    public class OfficeEmployee<TGroupOpd, TEmpId>
    {
        public TGroupOpd group_opd;
        public TEmpId emp_id;

        public OfficeEmployee(TGroupOpd X, TEmpId Y)
        {
            group_opd = X;
            emp_id = Y;
        }
    }

    /// <summary>
    /// Pairs an employee_id with an employee_name, set by position; GetEmployeeId1 and
    /// GetEmployeeId2 read only employee_id.
    /// </summary>
    public class EmployeeIdName<TEmployeeId, TEmployeeName>
    {
        public TEmployeeId employee_id;
        public TEmployeeName employee_name;

        public EmployeeIdName(TEmployeeId X, TEmployeeName Y)
        {
            employee_id = X;
            employee_name = Y;
        }
    }
    #endregion
    #endregion
}
