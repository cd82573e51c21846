/*
 * Holds the per-run state of a payroll run object. This covers the landscape and user it was built
 * for, session and authentication flags, retro and run-period settings, and typed row lists. It
 * also holds many public wage type code strings that start empty and are assigned from outside.
 * Both constructors switch the calling thread to the en-US culture. DisposeData then empties and
 * nulls the configuration lists it names, so it belongs at the end of a run, after every member
 * that reads those lists.
 */
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using log4net;
namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        #region Singleton Instance Member Variable
        #region variables
        public string _landscape { get; set; }
        public string _userId { get; set; }
        public HttpSessionState _session { get; set; }
        public bool _sessionAuthenticated { get; set; }
        /// <summary>
        /// Read-only view of _sessionAuthenticated; the value can only change through the public
        /// setter of _sessionAuthenticated.
        /// </summary>
        public bool sessionAuthenticated { get { return _sessionAuthenticated; } }
        public bool _forceRetro { get; set; }
        public String _forceRetroMonth { get; set; }
        public String _forceRetroYear { get; set; }
        public string _run_period_month { get; set; }
        public string _run_period_year { get; set; }
        /// <summary>
        /// Private and keyed by string with object values, so any reader must cast each value to
        /// its real type.
        /// </summary>
        Dictionary<string, Object> variablePayroll = new Dictionary<string, Object>();
        /// <summary>
        /// Every list starts empty rather than null, so code can add to or search it before
        /// anything is loaded. After DisposeData, the lists that DisposeData names are null
        /// instead.
        /// </summary>
        public List<hr_cu0300> wageTypesConf = new List<hr_cu0300>();
        public List<hr_cu0301> taxBracketConf = new List<hr_cu0301>();       
        public List<hr_cu0301_01> taxBracketPesangonConf = new List<hr_cu0301_01>();
        public List<hr_cu0302> ptkpConf = new List<hr_cu0302>();
        public List<hr_cu0303> payConstValConf = new List<hr_cu0303>();
        public List<hr_cu0304> payScaleConstValConf = new List<hr_cu0304>();
        public List<hr_cu0305> cumulationConf = new List<hr_cu0305>();
        public List<hr_cu0307> PayrollParamConf = new List<hr_cu0307>();
        public List<base_cust_ref_emp_type> empType = new List<base_cust_ref_emp_type>();
        public List<base_cust_ref_mov_reason> movementReason = new List<base_cust_ref_mov_reason>();
        public List<base_cust_parameter> SystemParamConf = new List<base_cust_parameter>();
        public List<hr_tm_day_type> dayTypeConf = new List<hr_tm_day_type>();
        public List<hr_tm_public_holiday> pubHolidayConf = new List<hr_tm_public_holiday>();
        public List<hr_tm_workschedule_calender> wsCalConf = new List<hr_tm_workschedule_calender>();
        public List<base_cust_ref_overtimebracket> overtimeBracketConf = new List<base_cust_ref_overtimebracket>();
        /// <summary>
        /// DisposeData does not touch overtimeData, absenceData, empType, movementReason or
        /// WTCacheList, so these keep their rows and stay non-null after it runs.
        /// </summary>
        public List<hr_md_emp_md0016> overtimeData = new List<hr_md_emp_md0016>();
        public List<hr_md_emp_md0018> absenceData = new List<hr_md_emp_md0018>();
        public List<base_cust_ref_jamsostek_pension> jamsPensConf = new List<base_cust_ref_jamsostek_pension>();
        public List<hr_cust_bnft_loantype> loanTypeConf = new List<hr_cust_bnft_loantype>();
        public List<hr_tr_payroll_period> _payroll_date_list = new List<hr_tr_payroll_period>();
        public List<base_cust_ref_currency> currency = new List<base_cust_ref_currency>();
        public List<base_cust_ref_currency_convert_type> currency_convert_types = new List<base_cust_ref_currency_convert_type>();
        #endregion

        #region static attributes
        /// <summary>
        /// Despite the region name, these are instance fields, not static. Assigning one on a run
        /// object leaves every other instance unchanged.
        /// </summary>
        public string employee_status_code_termination = "04";
        public string workDayFlag = "WORK";
        public string move_type_code_hiring = "01";
        /// <summary>
        /// Starts as an empty string and stays so until a caller assigns it.
        /// </summary>
        public string HR_PY_TAX_ROUNDING_DIRECTION = "";

        #region Wage Types Tax Config

        /// <summary>
        /// Regular Gross Wage Type Code
        /// </summary>
        public string regGrossWTCode = "";

        /// <summary>
        /// Regular Net Wage Type Code
        /// </summary>
        public string regNetWTCode = "";

        /// <summary>
        /// Irregular Gross Wage Type Code
        /// </summary>
        public string irregGrossWTCode = "";

        /// <summary>
        /// Irregular Net Wage Type Code
        /// </summary>
        public string irregNetWTCode = "";


        /// <summary>
        /// Total Gross Wage Type Code
        /// </summary>
        public string totGrossInWTCode = "";

        /// <summary>
        /// Total Netto Wage Type Code
        /// </summary>
        public string totInWTCode = "";

        /// <summary>
        /// Non taxable income Wage Type Code
        /// </summary>
        public string nonTaxableIncomeWTCode = "";

        /// <summary>
        /// Like the documented codes above, these are public and start as empty strings. Each has
        /// to be assigned on the instance before code relies on it naming a real wage type.
        /// </summary>
        public string taxAllowanceIrregularForce = "";

        public string regGrossInWTCode = "";

        public string irregGrossInWTCode = "";

        public string regTaxInWTCode = "";

        public string irregTaxInWTCode = "";

        public string biayaJabRegWTCode = "";

        public string biayaJabIrregWTCode = "";

        public string ptkpWTCode = "";

        public string annualRegInWTCode = "";

        public string annualGrossInWTCode = "";

        public string prevAwalTahunRegInWTCode = "";

        public string prevAwalTahunIrregInWTCode = "";

        public string prevRegInWTCode = "";

        public string prevIrregInWTCode = "";

        public string annualTaxInTotWTCode = "";

        public string annualTaxInRegWTCode = "";

        public string prevAwalTahunRegTaxWTCode = "";

        public string prevAwalTahunIrregTaxWTCode = "";

        public string prevRegTaxWTCode = "";

        public string prevIrregTaxWTCode = "";

        public string annualTotTaxWTCode = "";

        public string annualRegTaxWTCode = "";

        public string monthIrregTaxCode = "";

        public string monthRegTaxCode = "";

        public string monthTaxCode = "";

        public string netInWTCode = "";

        public string othDeductWTCode = "";

        public string thpWTCode = "";
        #endregion


        #region balance_comp_loan
        /// <summary>
        /// Codes used for loan balance, payment and repayment amounts, all empty until assigned on
        /// the instance.
        /// </summary>
        public string loanBalanceAccumWTCode = "";

        public string loanPaymentAccumWTCode = "";

        public string loanRepaymentInterestAccumWTCode = "";

        public string loanRepaymentPrincipalAccumWTCode = "";

        public string loanSpecialRepaymentAccumWTCode = "";

        public string payrollLoanBalanceAktif = "";

        public string payrollLoanRepayInterestAktif = "";

        public string payrollLoanRepayPrincipalAktif = "";

        public string payrollLoanPaymentAktif = "";

        public string payrollLoanSpecialRepayAktif = "";
        #endregion

        #region Pesangon Balance Comp
        /// <summary>
        /// Codes for the severance-related tax allowance and tax amounts, empty until assigned.
        /// </summary>
        public string taxAllowancePesangonWTCode = "";

        public string taxPesangonWTCode = "";
        #endregion

        #region thr
        public string thrWTCode = "";
        #endregion
        #endregion

        #region cache
        /// <summary>
        /// Per-instance cache list. It starts empty and is neither cleared nor nulled by
        /// DisposeData.
        /// </summary>
        public List<WTCache> WTCacheList = new List<WTCache>();

        #endregion
        #endregion
        #region SingleInstance Method
        /// <summary>
        /// Sets CurrentCulture on the thread that constructs the object, not on the object itself.
        /// Later number and date parsing and formatting on that thread therefore uses en-US rules.
        /// For example, decimal.Parse("1.5") yields 1.5 and 1234.5m formats as "1234.5". Code
        /// running on other threads keeps its own culture.
        /// </summary>
        public HR_PY_SVC_RUN(string landscape, string userId)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            this._landscape = landscape;
            this._userId = userId;
        }
        /// <summary>
        /// Same culture change as the other constructor, but _landscape and _userId stay null until
        /// assigned through their properties.
        /// </summary>
        public HR_PY_SVC_RUN()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        #endregion
        #region utility methods
        /// <summary>
        /// Releases the loaded configuration in two passes: first Clear on each list, then setting
        /// each field to null. The list objects are emptied in place, so any other holder of the
        /// same list reference also sees it empty. The call must come once and last, because any
        /// member that reads one of these fields afterwards, including a second DisposeData, throws
        /// NullReferenceException.
        /// </summary>
        public void DisposeData()
        {
            wageTypesConf.Clear();
            taxBracketConf.Clear();
            taxBracketPesangonConf.Clear();
            ptkpConf.Clear();
            payConstValConf.Clear();
            payScaleConstValConf.Clear();
            cumulationConf.Clear();
            dayTypeConf.Clear();
            pubHolidayConf.Clear();
            wsCalConf.Clear();
            overtimeBracketConf.Clear();
            jamsPensConf.Clear();
            loanTypeConf.Clear();
            PayrollParamConf.Clear();
            SystemParamConf.Clear();
            currency.Clear();
            currency_convert_types.Clear();
            _payroll_date_list.Clear();
            
            // Dropping the references after clearing means this instance no longer keeps the list
            // objects reachable. Each list being null is now the state later code would find.
            wageTypesConf = null;
            taxBracketConf = null;
            taxBracketPesangonConf = null;
            ptkpConf = null;
            payConstValConf = null;
            payScaleConstValConf = null;
            cumulationConf = null;
            dayTypeConf = null;
            pubHolidayConf = null;
            wsCalConf = null;
            overtimeBracketConf = null;
            jamsPensConf = null;
            loanTypeConf = null;
            PayrollParamConf = null;
            SystemParamConf = null;
            currency = null;
            currency_convert_types = null;
            _payroll_date_list = null;
        }

        #endregion
    }
}
