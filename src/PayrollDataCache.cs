using log4net;
using SoldeVex.Core.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Reflection;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    /// <summary>
    /// This is the shared payroll cache. The global part holds pay rules, rates and status codes
    /// for a landscape and period. The personal part holds employee records for the same period.
    /// Each part is loaded and cleared by its own pair of methods.
    /// </summary>
    public class PayrollDataCache : Base
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static bool StopRunning = false;
        public static bool IsRunningPayroll = false;
        public static int CounterRunning = 0;
        public static int TotalRunning = 0;
        public static string TimeSpent = "";


        /// <summary>
        /// Extensions run in GetPersonalDataCacheFromDB fill this dictionary, keyed by variable
        /// name.
        /// </summary>
        public Dictionary<string, object> CustomVariable = new Dictionary<string, object>();

        private static PayrollDataCache instance = null;

        public List<hr_md_emp_md0001> hr_md_emp_md0001 { get; set; }
        public List<hr_md_emp_md0002> hr_md_emp_md0002 { get; set; }
        public List<hr_md_emp_md0003> hr_md_emp_md0003 { get; set; }
        public List<hr_md_emp_md0004> hr_md_emp_md0004 { get; set; }
        public List<hr_md_emp_md0005> hr_md_emp_md0005 { get; set; }
        public List<hr_md_emp_md0015> hr_md_emp_md0015 { get; set; }
        public List<hr_md_emp_md0016> hr_md_emp_md0016 { get; set; }
        public List<hr_md_emp_md0017> hr_md_emp_md0017 { get; set; }

        public List<hr_md_emp_md0019> hr_md_emp_md0019 { get; set; }
        public List<hr_md_emp_md0018> hr_md_emp_md0018 { get; set; }
        public List<hr_md_emp_md0025> hr_md_emp_md0025 { get; set; }
        public List<hr_md_emp_md0033> hr_md_emp_md0033 { get; set; }
        public List<hr_md_emp_md0035> hr_md_emp_md0035 { get; set; }
        public List<hr_md_emp_md0039> hr_md_emp_md0039 { get; set; }
        public List<hr_md_emp_md0125> hr_md_emp_md0125 { get; set; }
        public List<hr_cu0300> hr_cu0300 { get; set; }
        public List<hr_cu0310> hr_cu0310 { get; set; }
        public List<hr_cu0311> hr_cu0311 { get; set; }
        public List<hr_cu0312> hr_cu0312 { get; set; }
        public List<base_cust_ref_emp_status> base_cust_ref_emp_status { get; set; }
        public List<base_cust_ref_currency_rate> base_cust_ref_currency_rate { get; set; }
        public List<hr_tr0300_new> hr_tr0300_new { get; set; }
        public List<hr_tr0301_new> hr_tr0301_new { get; set; }
        public List<hr_tr0301_cum_new> hr_tr0301_cum_new { get; set; }
        public List<hr_tr0302> hr_tr0302 { get; set; }
        public string Landscape { get; set; }
        public string PeriodYear { get; set; }

        /// <summary>
        /// The instance is created on first access and shared by every caller, so all of them read
        /// and reload the same lists.
        /// </summary>
        public static PayrollDataCache Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PayrollDataCache();
                }

                return instance;
            }
        }

        public static bool IsSingleRunPayrollSession
        {
            // This is a constant, so callers always take the single-run path.
            get { return true; }
        }

        public static object lockSingleRunPayrollSession = true;
        public static string SessionIDInSingleRunPayroll = "";

        private void Instanciation()
        {
            hr_md_emp_md0001 = new List<hr_md_emp_md0001>();
            hr_md_emp_md0002 = new List<hr_md_emp_md0002>();
            hr_md_emp_md0003 = new List<hr_md_emp_md0003>();
            hr_md_emp_md0004 = new List<hr_md_emp_md0004>();
            hr_md_emp_md0005 = new List<hr_md_emp_md0005>();
            hr_md_emp_md0015 = new List<hr_md_emp_md0015>();
            hr_md_emp_md0016 = new List<hr_md_emp_md0016>();
            hr_md_emp_md0017 = new List<hr_md_emp_md0017>();
            hr_md_emp_md0019 = new List<hr_md_emp_md0019>();
            hr_md_emp_md0018 = new List<hr_md_emp_md0018>();
            hr_md_emp_md0025 = new List<hr_md_emp_md0025>();
            hr_md_emp_md0033 = new List<hr_md_emp_md0033>();
            hr_md_emp_md0035 = new List<hr_md_emp_md0035>();
            hr_md_emp_md0039 = new List<hr_md_emp_md0039>();
            hr_md_emp_md0125 = new List<hr_md_emp_md0125>();
            hr_cu0300 = new List<hr_cu0300>();
            hr_cu0310 = new List<hr_cu0310>();
            hr_cu0311 = new List<hr_cu0311>();
            hr_cu0312 = new List<hr_cu0312>();
            base_cust_ref_emp_status = new List<base_cust_ref_emp_status>();
            base_cust_ref_currency_rate = new List<base_cust_ref_currency_rate>();
            hr_tr0300_new = new List<hr_tr0300_new>();
            hr_tr0301_new = new List<hr_tr0301_new>();
            hr_tr0301_cum_new = new List<hr_tr0301_cum_new>();
            hr_tr0302 = new List<hr_tr0302>();

            CustomVariable = new Dictionary<string, object>();
        }
        public void PersonalInstanciation()
        {
            hr_md_emp_md0001 = new List<hr_md_emp_md0001>();
            hr_md_emp_md0002 = new List<hr_md_emp_md0002>();
            hr_md_emp_md0003 = new List<hr_md_emp_md0003>();
            hr_md_emp_md0004 = new List<hr_md_emp_md0004>();
            hr_md_emp_md0005 = new List<hr_md_emp_md0005>();
            hr_md_emp_md0015 = new List<hr_md_emp_md0015>();
            hr_md_emp_md0016 = new List<hr_md_emp_md0016>();
            hr_md_emp_md0017 = new List<hr_md_emp_md0017>();
            hr_md_emp_md0019 = new List<hr_md_emp_md0019>();
            hr_md_emp_md0018 = new List<hr_md_emp_md0018>();
            hr_md_emp_md0025 = new List<hr_md_emp_md0025>();
            hr_md_emp_md0033 = new List<hr_md_emp_md0033>();
            hr_md_emp_md0035 = new List<hr_md_emp_md0035>();
            hr_md_emp_md0039 = new List<hr_md_emp_md0039>();
            hr_md_emp_md0125 = new List<hr_md_emp_md0125>();
        }


        /// <summary>
        /// period is read as yyyyMM: characters 0 to 3 are the year and characters 4 and 5 are the
        /// month.
        /// </summary>
        public void GetDataCacheFromDB(string landscape, string period, string period_type, string _userId)
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // This replaces every list, including the employee lists and CustomVariable, so a
            // global reload discards personal data and extension variables loaded earlier. Load
            // the global part before the personal part.
            Instanciation();

            try
            {
                string periodAwalDate;
                string periodAkhirDate;
                // These are defaults that getpayrolldate can overwrite. Period "202403" gives
                // "20240101" and "20240331". A period shorter than six characters throws here, and
                // the catch below logs it and passes it on.
                periodAwalDate = period.Substring(0, 4) + "0101";
                periodAkhirDate = period + "31";

                HR_PY_SVC_RUN pys = new HR_PY_SVC_RUN(landscape, _userId);

                pys.getpayrolldate(period_type, period.Substring(0, 4), period.Substring(4, 2), "", ref periodAwalDate, ref periodAkhirDate, ref periodAkhirDate);

                Landscape = landscape;
                PeriodYear = period.Substring(0, 4);

                base_cust_ref_emp_status.AddRange(Db.base_cust_ref_emp_status.Where(x => x.landscape == landscape).ToList());

                // This keeps rates dated inside the period, with both ends included.
                base_cust_ref_currency_rate.AddRange(Db.base_cust_ref_currency_rate.Where(x => x.landscape == landscape
                    && x.date_rate.CompareTo(periodAwalDate) >= 0
                    && x.date_rate.CompareTo(periodAkhirDate) <= 0).ToList());

                // This keeps rows whose range overlaps the period: they start on or before its end
                // and end on or after its start. Comparing strings gives date order only for
                // fixed-width yyyyMMdd values.
                hr_cu0300.AddRange(Db.hr_cu0300.Where(x => x.landscape == landscape
                    && x.start_date.CompareTo(periodAkhirDate) <= 0
                    && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());

                hr_cu0310.AddRange(Db.hr_cu0310.Where(x => x.landscape == landscape).ToList());

                hr_cu0311.AddRange(Db.hr_cu0311.Where(x => x.landscape == landscape).ToList());

                hr_cu0312.AddRange(Db.hr_cu0312.Where(x => x.landscape == landscape
                    && x.start_date.CompareTo(periodAkhirDate) <= 0
                    && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());

                System.GC.Collect(0, System.GCCollectionMode.Forced);
                System.GC.WaitForPendingFinalizers();
                
                Db.ExecuteSQL("DBCC FREEPROCCACHE;");
                Db.ExecuteSQL("DBCC DROPCLEANBUFFERS;");

            }
            catch (Exception ex)
            {
                // The error is logged and passed on, so the caller does not run on a partly
                // filled cache.
                Log.Error("GetDataCacheFromDB : " + ex.Message, ex);
                throw;
            }
            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
        }

        /// <summary>
        /// empIDList selects the employees whose records are loaded. Rows are kept only when they
        /// fall in the period returned by getpayrolldate.
        /// </summary>
        public void GetPersonalDataCacheFromDB(string landscape, string period, List<string> empIDList, string period_type, string _userId)
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();

            // This replaces the employee lists only. Pay rules, rates and CustomVariable stay, so
            // extensions see the variables left by earlier runs.
            PersonalInstanciation();

            try
            {              
                string periodAwalDate;
                string periodAkhirDate;
                string periodAkhirYear;
                Log.Info("GetPersonalDataCacheFromDB");

                string period_year = period.Substring(0, 4);
                periodAwalDate = "";
                periodAkhirDate = "";
                periodAkhirYear = "";

                HR_PY_SVC_RUN pys = new HR_PY_SVC_RUN(landscape, _userId);

                Landscape = landscape;
                PeriodYear = period_year;

                ZentaRaEntities db = new ZentaRaEntities();

                try
                {
                    // Here period_type is a payroll group code that is mapped to its payroll
                    // period. GetDataCacheFromDB passes period_type to getpayrolldate as it
                    // stands.
                    var payroll_period = db.base_cust_ref_payroll_group.Where(x => x.payroll_group == period_type && x.landscape == landscape).Select(x => x.payroll_period).FirstOrDefault();
                    // The bounds start empty and are set only through these refs. periodAkhirYear
                    // replaces periodAkhirDate as the upper bound for the tables that filter on
                    // it.
                    pys.getpayrolldate(payroll_period, period.Substring(0, 4), period.Substring(4, 2), "", ref periodAwalDate, ref periodAkhirDate, ref periodAkhirYear);
                    Log.Info(payroll_period.ToString());

                    // Each employee gets one query per table, so 100 employees cost 1,500 queries.
                    // A duplicate emp_id loads its rows twice. An empty list loads no rows, but
                    // the extensions still run.
                    foreach (var emp_id in empIDList)
                    {
                        var md0001 = db.hr_md_emp_md0001.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirDate) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList();
                        hr_md_emp_md0001.AddRange(md0001);
                        Log.Info(md0001.Count().ToString());
                    }

                    foreach (var emp_id in empIDList)
                    {
                        hr_md_emp_md0002.AddRange(db.hr_md_emp_md0002.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirYear) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }

                    foreach (var emp_id in empIDList)
                    {
                        hr_md_emp_md0003.AddRange(db.hr_md_emp_md0003.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirDate) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }
                    foreach (var emp_id in empIDList)
                    {
                        hr_md_emp_md0004.AddRange(db.hr_md_emp_md0004.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirDate) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }
                    foreach (var emp_id in empIDList)
                    {
                        hr_md_emp_md0005.AddRange(db.hr_md_emp_md0005.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirDate) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }

                    foreach (var emp_id in empIDList)
                    {
                        // This table has no date filter, so every row for the employee is loaded.
                        hr_md_emp_md0015.AddRange(db.hr_md_emp_md0015.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0).ToList());
                    }
                    foreach (var emp_id in empIDList)
                    {
                        hr_md_emp_md0016.AddRange(db.hr_md_emp_md0016.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirYear) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }
                    foreach (var emp_id in empIDList)
                    {
                        hr_md_emp_md0017.AddRange(db.hr_md_emp_md0017.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirYear) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }
                    foreach (var emp_id in empIDList)
                    {

                        hr_md_emp_md0019.AddRange(db.hr_md_emp_md0019.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirYear) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }

                    foreach (var emp_id in empIDList)
                    {

                        hr_md_emp_md0018.AddRange(db.hr_md_emp_md0018.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirYear) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }

                    foreach (var emp_id in empIDList)
                    {

                        hr_md_emp_md0025.AddRange(db.hr_md_emp_md0025.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirYear) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }

                    foreach (var emp_id in empIDList)
                    {

                        hr_md_emp_md0033.AddRange(db.hr_md_emp_md0033.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirDate) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }
                    foreach (var emp_id in empIDList)
                    {

                        hr_md_emp_md0035.AddRange(db.hr_md_emp_md0035.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirDate) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }
                    foreach (var emp_id in empIDList)
                    {

                        hr_md_emp_md0039.AddRange(db.hr_md_emp_md0039.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirDate) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }
                    foreach (var emp_id in empIDList)
                    {

                        hr_md_emp_md0125.AddRange(db.hr_md_emp_md0125.Where(x => x.landscape == landscape && x.emp_id.CompareTo(emp_id) == 0 && x.start_date.CompareTo(periodAkhirYear) <= 0 && x.end_date.CompareTo(periodAwalDate) >= 0).ToList());
                    }
                    

                    List<Dictionary<string, object>> CustomVariableGlobalCache = HR_PY_SVC_RUN.GetCustomLogic("CUSTOM_VARIABLE_GLOBAL_CACHE");

                    foreach (var item in CustomVariableGlobalCache)
                    {
                        // An extension runs only when "executed" is the string "True", the value
                        // of true.ToString(). The match is case-sensitive, so "true" or "1" skips
                        // the extension.
                        bool executed = item["executed"].ToString() == true.ToString();
                        if (executed)
                        {
                            string dll_name = item["dll_name"].ToString();
                            string class_name = item["class_name"].ToString();
                            string method_name = item["method_name"].ToString();
                            string method_desc = item["method_desc"].ToString();

                            try
                            {
                                new ReflectionUtil();

                                // The extension method must take these five arguments in this
                                // order. CustomVariable goes in at index 4 and is read back
                                // afterwards, so the method may replace the dictionary. If it
                                // stores something that is not a Dictionary<string, object> there,
                                // the "as" cast leaves CustomVariable null.
                                object[] args = new object[] { Db, landscape, period, empIDList, CustomVariable };
                                SoldeVex.Core.Util.Util.InvokeMethod(dll_name, class_name, method_name, 5, ref args);

                                CustomVariable = args[4] as Dictionary<string, object>;
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex.Message, ex);
                            }
                        }
                    }
                }
                finally
                {
                    // The local context is disposed even when a query throws, and the outer catch
                    // then logs the error and passes it on.
                    if (db != null) { db.Dispose(); }
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                throw;
            }
            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
        }

        public void ClearCache()
        {
            // The lists become null, not empty, so reading them before the next GetDataCacheFromDB
            // throws NullReferenceException. Employee lists and CustomVariable are not touched.
            hr_cu0300 = null;
            hr_cu0310 = null;
            hr_cu0311 = null;
            hr_cu0312 = null;
            base_cust_ref_emp_status = null;
            base_cust_ref_currency_rate = null;
            hr_tr0300_new = null;
            hr_tr0301_new = null;
            hr_tr0301_cum_new = null;
            hr_tr0302 = null;

            System.GC.Collect(0, System.GCCollectionMode.Forced);
            System.GC.WaitForPendingFinalizers();


            if (Log.IsDebugEnabled)
            {
                Log.Debug("Payroll data cache are cleared.");
            }
        }

        public void PersonalClearCache()
        {
            // These lists become null, so reading them before the next GetPersonalDataCacheFromDB
            // throws. Pay rules and rates stay loaded.
            hr_md_emp_md0001 = null;
            hr_md_emp_md0002 = null;
            hr_md_emp_md0003 = null;
            hr_md_emp_md0004 = null;
            hr_md_emp_md0005 = null;
            hr_md_emp_md0015 = null;
            hr_md_emp_md0016 = null;
            hr_md_emp_md0017 = null;
            hr_md_emp_md0019 = null;
            hr_md_emp_md0018 = null;
            hr_md_emp_md0025 = null;
            hr_md_emp_md0033 = null;
            hr_md_emp_md0035 = null;
            hr_md_emp_md0039 = null;
            hr_md_emp_md0125 = null;

            System.GC.Collect(0, System.GCCollectionMode.Forced);
            System.GC.WaitForPendingFinalizers();


            if (Log.IsDebugEnabled)
            {
                Log.Debug("Payroll personal data cache are cleared.");
            }
        }
    }
}
