/*
 * Turns an employee's computed payroll wage types into display rows, keeps a per-id wage type
 * cache held in memory and in one XML file, and works out the day counts used to prorate amounts.
 * GetWageType and GetWageTypeSpecific both call InitPayroll first, then build anonymous rows with
 * code, description, number, rate, amount and a type label, and return them through result.data.
 * The cache calls share state: GetWageTypeCache reloads WTCacheList from the file,
 * SaveWageTypeCache edits that in-memory list, and SaveWageTypeCacheToFile writes it back and sets
 * it to null, so a load must come before the next in-memory save. The prorate methods map a method
 * code ("CD" for calendar days, "WD" for working days) and a base code ("C" fixed, "A" actual) to
 * an integer, falling back to 1 for other codes.
 */
using log4net;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.RuleEngine;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent.Access;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using System.IO;
using System.Xml.Serialization;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        #region GetWageType

        /// <summary>
        /// Builds one employee's rows from payroll data for a period whose start and end are both
        /// today. Each wage type with a nonzero amount yields one row, followed by one row for each
        /// retro delta with the same code.
        /// </summary>
        public void GetWageType(string emp_id, ref SolreraResult result)
        {
            InitPayroll();
            var stPeriodPY = Converter.DatetimeToDateStrDB8(DateTime.Today);
            // Start and end of the period are the same value, today's date as a DB8 string, and
            // both are set before the payroll data is fetched.
            SetParamsValue(stPeriodPY, stPeriodPY);

            var data = GetPayrollDataUser(emp_id);

            ArrayList records = new ArrayList();

            // A null result leaves result.data untouched, so the caller keeps whatever it held
            // before.
            if (data == null)
            {
                return;
            }

            // Only the first record whose EmpID matches is used; when none matches, result.data
            // becomes an empty list.
            var one = data.AsParallel().Where(x => x.EmpID == emp_id).FirstOrDefault();
            if (one != null)
            {
                var code = new List<string>();
                foreach (var item in one.WTData)
                {
                    code.Add(item.Code);

                    // Zero-amount items produce no row of their own, but their code is still
                    // collected and their retro deltas are still listed below.
                    if (item.Amount != 0)
                    {
                        var curr = currency.Where(x => x.currency_id == item.Curr).Select(x => x.currency_name).FirstOrDefault();
                        curr = string.IsNullOrWhiteSpace(curr) ? "" : curr + "; ";

                        var desc = curr + item.Configuration.calculation_description; // Get Description
                        // Group "S", and any group other than "I" or "D", keeps the currency
                        // prefix plus calculation_description. "I" and "D" replace the label
                        // entirely, so it carries no currency. Example: type "N", regular "Y" and
                        // taxable "Y" give "Regular Net Income; Taxable Income;".
                        if (item.Configuration.wage_group != "S")
                        {
                            if (item.Configuration.wage_group == "I")
                            {
                                desc = (item.Configuration.type == "N" ? "Net Income;" : "Gross Income;");
                                desc = (item.Configuration.regular == "Y" ? "Regular " : "Irregular ") + desc;
                                desc += (item.Configuration.taxable == "Y" ? " Taxable Income;" : " NonTaxable Income;");
                            }
                            else if (item.Configuration.wage_group == "D")
                            {
                                desc = (item.Configuration.pretax == "Y" ? "PreTax Deduction;" : "AfterTax Deduction;");
                            }
                        }

                        // Valuation "D" blanks number and rate. Number keeps four decimals, so 1.5
                        // shows as 1.5000. Rate and amount are rounded to whole units with group
                        // separators, so 1234567.6 shows as 1,234,568.
                        var record = new
                        {
                            code = item.Code,
                            description = item.Description,
                            number = item.Configuration.valuation != "D" ? item.Number.ToString("##0.0000") : "",
                            rate = item.Configuration.valuation != "D" ? item.Rate.ToString("###,##0") : "",
                            amount = item.Amount.ToString("###,##0"),
                            description_type = desc
                        };
                        records.Add(record);
                    }

                    // Retro deltas are matched to the current item by code only, so they are
                    // listed even when the current item's own amount is zero.
                    var wt_rets = one.WTDeltaRetro.Where(x => x.Code == item.Code).ToList();
                    foreach (var wtr in wt_rets)
                    {
                        var wtr_amount = wtr.Amount;
                        // Deltas that round to 0.00 at two decimals are skipped: 0.004 formats as
                        // 0.00 and is dropped, while 0.02 is kept.
                        if (wtr_amount.ToString("###,##0.00") == "0.00") continue;
                        var curr = currency.Where(x => x.currency_id == item.Curr).Select(x => x.currency_name).FirstOrDefault();
                        curr = string.IsNullOrWhiteSpace(curr) ? "" : curr + "; ";

                        // The type label comes from the current item's configuration and currency,
                        // not the delta's. " (Retro)" is appended for groups "I" and "D" only.
                        var desc = curr + item.Configuration.calculation_description; // Get Description
                        if (item.Configuration.wage_group != "S")
                        {
                            if (item.Configuration.wage_group == "I")
                            {
                                desc = (item.Configuration.type == "N" ? "Net Income;" : "Gross Income;");
                                desc = (item.Configuration.regular == "Y" ? "Regular " : "Irregular ") + desc;
                                desc += (item.Configuration.taxable == "Y" ? " Taxable Income;" : "NonTaxable Income;");
                                desc += " (Retro)";
                            }
                            else if (item.Configuration.wage_group == "D")
                            {
                                desc = (item.Configuration.pretax == "Y" ? "PreTax Deduction;" : "AfterTax Deduction;");
                                desc += " (Retro)";
                            }
                        }

                        var wdesc = wtr.Description;
                        // The check ignores case, so a description that already contains "Retro"
                        // or "RETRO" is not suffixed a second time.
                        if (!wdesc.ToLower().Contains("retro")) {
                            wdesc += " (Retro)";
                        }

                        // Unlike the label, the visibility of number and rate follows the delta's
                        // own valuation setting. Code, description and amount also come from the
                        // delta.
                        var record = new
                        {
                            code = wtr.Code,
                            description = wdesc,
                            number = wtr.Configuration.valuation != "D" ? wtr.Number.ToString("##0.0000") : "",
                            rate = wtr.Configuration.valuation != "D" ? wtr.Rate.ToString("###,##0") : "",
                            amount = wtr.Amount.ToString("###,##0"),
                            description_type = desc // Description
                        };
                        records.Add(record);
                    }
                }
            }

            // Rows come back in item order, with each item's own row directly before its retro
            // rows.
            result.data = records;
        }
        #endregion

        #region CACHE

        /// <summary>
        /// Reads the entire cache file into the shared WTCacheList on every call and returns the
        /// wage types stored under wt_id. This replaces the in-memory list and any changes made
        /// since the last file save. A missing id gives an empty list. So does any exception, such
        /// as HttpContext.Current being null outside a web request; the error is logged.
        /// </summary>
        public List<WageType> GetWageTypeCache(string wt_id)
        {
            var ret = new List<WageType>();
            var start = DateTime.Now;
            try
            {
                var logPath = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string filePath = Path.Combine(logPath, "Payroll_Data_wt.xml");

                // One serializer per type is kept in the shared dictionary and reused, since
                // XmlSerializer instances made with this constructor are not cached by the
                // framework.
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(List<WTCache>)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(List<WTCache>)] = new XmlSerializer(typeof(List<WTCache>), new Type[0]);
                }
                WTCacheList = ReflectionUtil.Instance.GetObjectListFromXMLFile<List<WTCache>>(ReflectionUtil.CacheXmlSerializer[typeof(List<WTCache>)], filePath);

                if (WTCacheList != null && WTCacheList.Count > 0)
                {
                    // If several entries share the id, the first match found is returned.
                    var wti = WTCacheList.AsParallel().Where(x => x.wt_id == wt_id).FirstOrDefault();
                    ret = wti != null ? wti.wtList : ret;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                ret = new List<WageType>();
            }

            var interval = DateTime.Now.Subtract(start).TotalSeconds;
            return ret;
        }

        /// <summary>
        /// Updates the in-memory cache only. An existing entry for wt_id has its list replaced;
        /// otherwise a new entry is appended, so each id appears at most once when entries are
        /// added only here. Nothing reaches the file until SaveWageTypeCacheToFile runs.
        /// WTCacheList must have been loaded since the last file save, because that save sets it to
        /// null.
        /// </summary>
        public void SaveWageTypeCache(List<WageType> wtList, string wt_id)
        {
            var wti = WTCacheList.AsParallel().Where(x => x.wt_id == wt_id).FirstOrDefault();
            if (wti != null)
            {
                // The list is stored by reference, so later changes the caller makes to wtList
                // also show up in the cache.
                wti.wtList = wtList;
                return;
            }
            wti = new WTCache();
            wti.wt_id = wt_id;
            wti.wtList = wtList;
            WTCacheList.Add(wti);
        }

        /// <summary>
        /// Writes the whole in-memory cache to the file GetWageTypeCache reads. If the write fails,
        /// the error is logged and WTCacheList stays as it was, because the null assignment comes
        /// after the write.
        /// </summary>
        public void SaveWageTypeCacheToFile()
        {
            var start = DateTime.Now;
            try
            {
                // The list is written where GetWageTypeCache reads it, then released; the forced
                // generation-0 collection then reclaims it.
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(List<WTCache>)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(List<WTCache>)] = new XmlSerializer(typeof(List<WTCache>), new Type[0]);
                }
                ReflectionUtil.Instance.SaveObjectListToXMLFile(ReflectionUtil.CacheXmlSerializer[typeof(List<WTCache>)], WTCacheList, Path.Combine(HttpContext.Current.Server.MapPath("/Uploads/PayrollLog"), "Payroll_Data_wt.xml"));
                WTCacheList = null;
                GC.Collect(0, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }

            var interval = DateTime.Now.Subtract(start).TotalSeconds;
        }
        #endregion

        /// <summary>
        /// Works like GetWageType, but for the cached wage types under wt_id, ordered by
        /// Configuration.seq, and with no retro rows.
        /// </summary>
        public void GetWageTypeSpecific(string wt_id, ref SolreraResult result)
        {
            InitPayroll();

            var _wt = GetWageTypeCache(wt_id);

            ArrayList records = new ArrayList();

            // Set to an empty list first, so an early return still leaves result.data holding an
            // empty list rather than the caller's previous value.
            result.data = new List<WageType>();

            if (_wt == null)
            {
                return;
            }

            // Rows follow seq in ascending order; items with equal seq keep their cached order
            // because OrderBy is stable.
            _wt = _wt.OrderBy(x => x.Configuration.seq).ToList();
            foreach (var item in _wt)
            {
                // Same rules as in GetWageType: zero amounts are skipped, groups "I" and "D" get a
                // generated label without currency, and valuation "D" blanks number and rate.
                if (item.Amount != 0)
                {
                    var curr = currency.Where(x => x.currency_id == item.Curr).Select(x => x.currency_name).FirstOrDefault();
                    curr = string.IsNullOrWhiteSpace(curr) ? "" : curr + "; ";

                    var desc = curr + item.Configuration.calculation_description; // Get Description
                    if (item.Configuration.wage_group != "S")
                    {
                        if (item.Configuration.wage_group == "I")
                        {
                            desc = (item.Configuration.type == "N" ? "Net Income;" : "Gross Income;");
                            desc = (item.Configuration.regular == "Y" ? "Regular " : "Irregular ") + desc;
                            desc += (item.Configuration.taxable == "Y" ? " Taxable Income;" : "NonTaxable Income;");
                        }
                        else if (item.Configuration.wage_group == "D")
                        {
                            desc = (item.Configuration.pretax == "Y" ? "PreTax Deduction;" : "AfterTax Deduction;");
                        }
                    }

                    var record = new
                    {
                        code = item.Code,
                        description = item.Description,
                        number = item.Configuration.valuation != "D" ? item.Number.ToString("##0.0000") : "",
                        rate = item.Configuration.valuation != "D" ? item.Rate.ToString("###,##0") : "",
                        amount = item.Amount.ToString("###,##0"),
                        description_type = desc
                    };
                    records.Add(record);
                }
            }

            result.data = records;
        }

        void BindWTToLogTree(ref PayrollLog log, List<WageType> wt)
        {
            var count = wt.Count;
        }

        /// <summary>
        /// Creates a leaf node with an empty children list, so callers can add children without a
        /// null check.
        /// </summary>
        public PayrollLog CreateLog(string text, string iconCls)
        {
            return new PayrollLog() { text = text, iconCls = iconCls, children = new List<PayrollLog>(), leaf = true };
        }

        /// <summary>
        /// Formats one wage type as a single log line. Example: code, description, number 1.5000,
        /// rate 2,000.00 and amount 3,000.00, then the currency name in parentheses (empty
        /// parentheses when none is found), then start and end date.
        /// </summary>
        string LogFromWageType(WageType wt)
        {
            var ret = "WT:";
            if (ret != null)
            {
                var curr = currency.Where(x => x.currency_id == wt.Curr).Select(x => x.currency_name).FirstOrDefault();
                curr = string.IsNullOrWhiteSpace(curr) ? "" : curr;
                ret = string.Format("WT: {0} - {1} - {2} - {3} - {4} - ({5}) - {6} - {7}", wt.Code, wt.Description, wt.Number.ToString("###,##0.0000"), wt.Rate.ToString("###,##0.00"),
                                                          wt.Amount.ToString("###,##0.00"), curr, wt.StartDate, wt.EndDate);
            }
            return ret;
        }

        // General Scene
        public int GetBaseProrate(List<PersonalWorkShedule> persWS, string method, string @base, string stDate, string eDate)
        {
            // Prorate base for the general case. "CD" with "C" reads BASEPRORATEFIXCD for the
            // period, using 30 if it is missing or not an integer. "CD" with "A" counts calendar
            // days inclusively, so the 1st to the 30th gives 29 + 1 = 30. "WD" with "C" reads
            // BASEPRORATEFIXWD, default 22. "WD" with "A" counts persWS work-day entries inside
            // the range. Any other combination returns 1.
            int ret = 1;
            var startDate = Converter.DateStrDB8ToDatetime(stDate);
            var endDate = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                if (@base == "C")
                {
                    var out_CD_base = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXCD");
                    int new_CD_base;
                    if (!Int32.TryParse(out_CD_base, out new_CD_base)) { new_CD_base = 30; }
                    ret = new_CD_base;
                }
                if (@base == "A")
                {
                    ret = (endDate.Subtract(startDate).Days + 1);
                }
            }

            if (method == "WD")
            {
                if (@base == "C")
                {
                    var out_WD_base = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXWD");
                    int new_WD_base;
                    if (!Int32.TryParse(out_WD_base, out new_WD_base)) { new_WD_base = 22; }
                    ret = new_WD_base;
                }
                if (@base == "A")
                {
                    // Dates are compared as strings, with both ends included. The range test holds
                    // only while DateSpecified and the bounds share one format that sorts like the
                    // dates it encodes.
                    ret = persWS.AsParallel().Where(x => x.DayType.flag == workDayFlag && (x.DateSpecified.CompareTo(stDate) >= 0 && x.DateSpecified.CompareTo(eDate) <= 0)).Count();
                }
            }
            return ret;
        }

        //Resign Scene
        public int GetBaseProrateResign(List<PersonalWorkShedule> persWS, List<PersonalWorkShedule> WS, string method, string @base, string stDate, string eDate)
        {
            // Same rules as GetBaseProrate, except the actual working-day count is taken from WS
            // instead of persWS.
            int ret = 1;
            var startDate = Converter.DateStrDB8ToDatetime(stDate);
            var endDate = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                if (@base == "C")
                {
                    var out_CD_base = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXCD");
                    int new_CD_base;
                    if (!Int32.TryParse(out_CD_base, out new_CD_base)) { new_CD_base = 30; }
                    ret = new_CD_base;
                }
                if (@base == "A")
                {
                    ret = (endDate.Subtract(startDate).Days + 1);
                }
            }

            if (method == "WD")
            {
                if (@base == "C")
                {
                    var out_WD_base = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXWD");
                    int new_WD_base;
                    if (!Int32.TryParse(out_WD_base, out new_WD_base)) { new_WD_base = 22; }
                    ret = new_WD_base;
                }
                if (@base == "A")
                {
                    ret = WS.AsParallel().Where(x => x.DayType.flag == workDayFlag && (x.DateSpecified.CompareTo(stDate) >= 0 && x.DateSpecified.CompareTo(eDate) <= 0)).Count();
                }
            }
            return ret;
        }

        /// <summary>
        /// Same rules as GetBaseProrate, except the actual working-day count is taken from basepro.
        /// </summary>
        public int GetBaseProrateHiring(List<PersonalWorkShedule> persWS, List<PersonalWorkShedule> WS, List<PersonalWorkShedule> basepro, string method, string @base, string stDate, string eDate)
        {
            int ret = 1;
            var startDate = Converter.DateStrDB8ToDatetime(stDate);
            var endDate = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                if (@base == "C")
                {
                    var out_CD_base = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXCD");
                    int new_CD_base;
                    if (!Int32.TryParse(out_CD_base, out new_CD_base)) { new_CD_base = 30; }
                    ret = new_CD_base;
                }
                if (@base == "A")
                {
                    ret = (endDate.Subtract(startDate).Days + 1);
                }
            }

            if (method == "WD")
            {
                if (@base == "C")
                {
                    var out_WD_base = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXWD");
                    int new_WD_base;
                    if (!Int32.TryParse(out_WD_base, out new_WD_base)) { new_WD_base = 22; }
                    ret = new_WD_base;
                }
                if (@base == "A")
                {
                    ret = basepro.AsParallel().Where(x => x.DayType.flag == workDayFlag && (x.DateSpecified.CompareTo(stDate) >= 0 && x.DateSpecified.CompareTo(eDate) <= 0)).Count();
                }
            }
            return ret;
        }

        /// <summary>
        /// Counts days in the period without a base. "CD" gives the inclusive calendar-day count,
        /// so equal start and end give 1; "WD" counts persWS work-day entries in the range; any
        /// other method gives 1. An end before the start makes the "CD" count zero or negative: a
        /// start one day after the end gives -1 + 1 = 0.
        /// </summary>
        public int GetWorkingDay(List<PersonalWorkShedule> persWS, string stDate, string eDate, string method)
        {
            int ret = 1;
            var startDate = Converter.DateStrDB8ToDatetime(stDate);
            var endDate = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                ret = (endDate.Subtract(startDate).Days + 1);
            }

            if (method == "WD")
            {
                ret = persWS.AsParallel().Where(x => x.DayType.flag == workDayFlag && (x.DateSpecified.CompareTo(stDate) >= 0 && x.DateSpecified.CompareTo(eDate) <= 0)).Count();
            }
            return ret;
        }

        /// <summary>
        /// Same as GetWorkingDay, but working days are counted from WS.
        /// </summary>
        public int GetWorkingDayHiring(List<PersonalWorkShedule> persWS, List<PersonalWorkShedule> WS, string stDate, string eDate, string method)
        {
            int ret = 1;
            var startDate = Converter.DateStrDB8ToDatetime(stDate);
            var endDate = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                ret = (endDate.Subtract(startDate).Days + 1);
            }

            if (method == "WD")
            {
                ret = WS.AsParallel().Where(x => x.DayType.flag == workDayFlag && (x.DateSpecified.CompareTo(stDate) >= 0 && x.DateSpecified.CompareTo(eDate) <= 0)).Count();
            }
            return ret;
        }

        /// <summary>
        /// Gives the same counts as GetWorkingDay for the same schedule, dates and method.
        /// </summary>
        public int GetWorkingDayResign(List<PersonalWorkShedule> persWS, string stDate, string eDate, string stPeriodPY, string method)
        {
            int ret = 1;
            var startDate = Converter.DateStrDB8ToDatetime(stDate);
            var endDate = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                ret = (endDate.Subtract(startDate).Days + 1);
            }

            if (method == "WD")
            {
                ret = persWS.AsParallel().Where(x => x.DayType.flag == workDayFlag && (x.DateSpecified.CompareTo(stDate) >= 0 && x.DateSpecified.CompareTo(eDate) <= 0)).Count();
            }
            return ret;
        }
    }
}
