/*
 * Adds payroll-run helpers to the partial HR_PY_SVC_RUN class that read and change lists of
 * WageType objects. Cumulation builds new summed wage types, while the foreign-currency,
 * dynamic-number and rounding steps change the passed items in place and may append to the list.
 * GetCurrRate reads the cached rate table and feeds GenerateForeignWT, which also relies on the
 * class-level wageTypesConf and defaultCurrPayroll. The remaining helpers step dates through a
 * period, load custom logic rows from SQL and count overtime in hundredths of an hour.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.Implementation;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using System.Data;
using System.Data.SqlClient;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.ServiceContract;

using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

using System.Data.Entity.Core.Objects;
using System.Configuration;

using SoldeVex.ZentaRa.Product.Core.BusinessComponent;


namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        #region repository

        #region cumulation 2015-08-02

        /// <summary>
        /// Sums source amounts per cumulation target: if codes A (100) and B (50) both map to C,
        /// the result has one C with Number 1 and Rate and Amount 150. A code listed under several
        /// targets adds to each, and a target missing from wageTypesConf gets no result.
        /// </summary>
        public List<WageType> GetCumulationWT_Ext(string landscape, List<hr_cu0300> wageTypesConf, List<hr_cu0305> cumulationConf, List<WageType> wtList)
        {
            #region update 2015-08-06

            // Pairs each cumulation rule with every source wage type of the same code, so a code
            // that appears twice in wtList is counted twice.
            var array_step = (from a in cumulationConf
                              from s in wtList.AsParallel<WageType>()
                              where a.wage_type == s.Code
                              select new { wage_type = a.wage_type, wage_type_cum = a.wage_type_cum, Amount = s.Amount });

            var cumulationBaseAmount = from x in array_step
                                       group x by x.wage_type_cum into g
                                       select new { wage_type_cum = g.Key, amount = g.Sum(xx => xx.Amount) };

            // Rate is set equal to the summed amount, so Number 1 times Rate reproduces Amount.
            List<WageType> cumulationWtList = (from a in wageTypesConf
                                               from asa in cumulationBaseAmount
                                               where a.code == asa.wage_type_cum
                                               select new WageType
                                               {
                                                   Code = a.code,
                                                   Description = a.description,
                                                   Number = 1,
                                                   Rate = asa.amount,
                                                   Amount = asa.amount,
                                                   Flag = "",
                                                   Configuration = a,

                                               }).ToList();


            return cumulationWtList;

            #endregion
        }

        #endregion
       
        #region master cache table

        #region dynamic method

        /// <summary>
        /// Steps date forward by duration units until it reaches akhirPeriod, then returns the last
        /// stepped date inside awalPeriod..akhirPeriod, or "" if there is none. number receives the
        /// steps that land within the period. Dates are compared as strings, so their format must
        /// sort in date order.
        /// </summary>
        private string GetNextDateInPeriod(string awalPeriod, string akhirPeriod, string date, string unit, int duration, bool repeatable, ref decimal number)
        {
            // Despite its name, this starts at date and is the moving date advanced on each pass.
            DateTime akhirPeriodDate = SoldeVex.ZentaRa.Product.HR.WebComponent.Util.Converter.DateStrDB8ToDatetime(date);
            string hasil = date;
            int count = 0, countReal = 0;

            // If date is already on or after akhirPeriod the loop never runs, number becomes 0 and
            // "" is returned.
            while(date.CompareTo(akhirPeriod)<0)
            {
                switch (unit)
                {
                    case "D":
                        akhirPeriodDate = akhirPeriodDate.AddDays(duration);
                        break;
                    case "W":
                        akhirPeriodDate = akhirPeriodDate.AddDays(duration * 7);
                        break;
                    case "M":
                        akhirPeriodDate = akhirPeriodDate.AddMonths(duration);
                        break;
                    case "Y":
                        akhirPeriodDate = akhirPeriodDate.AddYears(duration);
                        break;
                    default:
                        // An unknown unit returns at once and leaves number unchanged.
                        return "";
                }

                date = SoldeVex.ZentaRa.Product.HR.WebComponent.Util.Converter.DatetimeToDateStrDB8(akhirPeriodDate);


                // Example with period 20150201..20150228, monthly, duration 1, from 20141215:
                // 20150115 counts in both count and countReal, and 20150215 only in countReal. The
                // loop then stops, so number = 2 - 1 = 1 and 20150215 is returned.
                if (date.CompareTo(awalPeriod) < 0) count++;
                if (date.CompareTo(akhirPeriod) <= 0)
                {
                    countReal++;
                    hasil = date;
                }

                // A non-repeatable rule takes a single step, so at most one date can qualify.
                if (!repeatable) break;
            }

            number = countReal - count;
            if (awalPeriod.CompareTo(hasil) <= 0 && hasil.CompareTo(akhirPeriod) <= 0 && number > 0)
            {
                return hasil;
            }
            else
            {
                return "";
            }
        }



        /// <summary>
        /// Looks up amount2/amount1 for the conversion type and currency pair, with amount1 1 and
        /// amount2 13000 giving 13000. An exact date match is tried first, then the most recently
        /// dated rate for the pair, whatever its date, and otherwise 1.
        /// </summary>
        private decimal GetCurrRate(string convRateType, string currFrom, string currTo, string date_rate, PayrollDataCache PYCACHE)
        {
            decimal result = decimal.Parse("1.0000000", System.Globalization.CultureInfo.InvariantCulture);

            #region update 2015-08-06, speed boost

            var rates = from x in PYCACHE.base_cust_ref_currency_rate.AsParallel<base_cust_ref_currency_rate>()
                        where
                        x.convertion_type.CompareTo(convRateType) == 0 &&
                        x.curr1.CompareTo(currFrom) == 0 &&
                        x.curr2.CompareTo(currTo) == 0
                        select x;


            decimal rate =
                (from x in rates.AsParallel<base_cust_ref_currency_rate>()
                 where x.date_rate.CompareTo(date_rate) == 0
                 select (x.amount2.Value / x.amount1.Value)).FirstOrDefault();

            // A zero rate counts as no rate, so a stored zero falls through to the newest-date
            // fallback.
            if (rate > 0 || rate < 0)
            {
                result = rate; //us$ = 13000, rate=amount2/amount1
            }
            else
            {
                rate =
                    (from x in rates.AsParallel<base_cust_ref_currency_rate>().OrderByDescending(x => x.date_rate)
                     select (x.amount2.Value / x.amount1.Value)).FirstOrDefault();

                if (rate > 0 || rate < 0)
                {
                    result = rate; //us$ = 13000, rate=amount2/amount1
                }
                else
                {
                    result = decimal.Parse("1.0000000", System.Globalization.CultureInfo.InvariantCulture);
                }

            }


            return result;

            #endregion
        }

        /// <summary>
        /// Works in one of two modes. With copySourceToDestAndConvertInSource, each item in a
        /// non-default currency gets a copy under its wt_foreign code that keeps the original
        /// currency, and the item itself is converted into the payroll default currency. Otherwise
        /// each item gets a copy under its wt_foreign code, converted from defCurr into destCurr.
        /// Only items whose wt_foreign exists in wageTypesConf are handled.
        /// </summary>
        public void GenerateForeignWT(ref List<WageType> sourceWT, bool copySourceToDestAndConvertInSource, string defConvType, string dateRate, string defCurr, string destCurr, PayrollDataCache PYCACHE)
        {
            string convType = defConvType;
            decimal currRate = GetCurrRate(convType, defCurr, destCurr, dateRate, PYCACHE);
            decimal destCurrRate = currRate;

            #region update 2015-08-06, speed boost added
            // New items are collected here and appended after the loop, because adding to sourceWT
            // while iterating it would make the foreach throw.
            var destCurrWTList = new List<WageType>();
            foreach (var wt in sourceWT)
            {
                #region update 2015-9-2 fixing bing, change to use clone object
                var parentConfWT = wageTypesConf.AsParallel<hr_cu0300>().Where<hr_cu0300>(x => x.code == wt.Configuration.wt_foreign).FirstOrDefault<hr_cu0300>();
                if (parentConfWT != null)
                {
                    if (copySourceToDestAndConvertInSource)
                    {
                        if (string.IsNullOrWhiteSpace(wt.Curr)) continue;
                        if (wt.Curr.CompareTo(defCurr) == 0) continue;
                        // The copy is made before the conversion below, so the foreign-code item
                        // keeps the unconverted rate and amount.
                        WageType parentWT = Utilities.CreateDuplication(wt);

                        parentWT.Code = wt.Configuration.wt_foreign;
                        parentWT.Configuration = parentConfWT;
                        parentWT.Description = parentConfWT.description;
                        parentWT.Curr = wt.Curr;
                        destCurrWTList.Add(parentWT);

                        // The target configuration's own conversion type, when set, overrides the
                        // default for this item only.
                        convType = String.IsNullOrEmpty(parentConfWT.wt_foreign_conv_type) ? defConvType : parentConfWT.wt_foreign_conv_type;
                        currRate = GetCurrRate(convType, parentWT.Curr, defCurr, dateRate, PYCACHE);
                        wt.Rate = wt.Rate * currRate;
                        wt.Amount = wt.Amount * currRate;
                        wt.Curr = defaultCurrPayroll;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(destCurr)) continue;
                        if (destCurr.CompareTo(defCurr) == 0) continue; //input currency is default curr

                        // The copy is skipped when the list already holds a wage type with the
                        // foreign code.
                        if (sourceWT.AsParallel<WageType>().Where(x => x.Code == wt.Configuration.wt_foreign).Count() != 0) continue; //found parent reverenced

                        WageType parentWT = Utilities.CreateDuplication(wt);
                        parentWT.Code = wt.Configuration.wt_foreign;
                        parentWT.Configuration = parentConfWT;
                        parentWT.Description = parentConfWT.description;
                        convType = String.IsNullOrEmpty(parentConfWT.wt_foreign_conv_type) ? defConvType : parentConfWT.wt_foreign_conv_type;
                        currRate = GetCurrRate(convType, defCurr, destCurr, dateRate, PYCACHE);
                        parentWT.Rate = wt.Rate * currRate;
                        parentWT.Amount = wt.Amount * currRate;
                        parentWT.Curr = destCurr;
                        destCurrWTList.Add(parentWT);
                    }
                }
                #endregion
            }

            if (destCurrWTList.Count != 0)
            {
                sourceWT.AddRange(destCurrWTList);
            }
            #endregion

        }


        /// <summary>
        /// For each wage type that has an hr_cu0312 row with a number query, sets Number from that
        /// query, run with keydate and "emp_id:&lt;id&gt;". It then recomputes Amount as Number
        /// times Rate, rounded, and logs one leaf entry. The items are changed in place, and the
        /// returned list holds those same objects.
        /// </summary>
        public List<WageType> GenerateNumberDynamic(ref List<WageType> wtSource, ref PayrollLog logList, string keydate, string emp_id, PayrollDataCache PYCACHE)
        {
            List<WageType> dynamicWT = new List<WageType>();
            IUserControl uc = new UserControlImplementation();
            #region update 2015-08-06, speed boost
            foreach (WageType wt in wtSource)
            {
                // Only the first matching configuration row is used.
                var wt_conf = (from x in PYCACHE.hr_cu0312.AsParallel<hr_cu0312>()
                               where x.wage_type == wt.Code
                               select x).FirstOrDefault();

                if (wt_conf == null) continue;
                if (string.IsNullOrWhiteSpace(wt_conf.number_query_param)) continue;

                //update 2015-8-30, dynamic sp to include parameter keydate and emp_id

                decimal numberDec = uc.GetDynamicParameter<decimal>(_landscape, wt_conf.number_query_param, keydate, "emp_id:" + emp_id);

                wt.Number = numberDec;
                wt.Amount = wt.Number * wt.Rate;
                wt.Amount = SolreraRound(wt.Amount, 0, "D");
                dynamicWT.Add(wt);

                string settingDetail = LogFromWageType(wt);
                var rr = CreateLog(settingDetail, "icon-report_link");
                rr.leaf = true;

                logList.children.Add(rr);

            }

            return dynamicWT;
            #endregion
        }


        /// <summary>
        /// Only Rate is rounded, and Amount is then rebuilt from Number times the rounded Rate
        /// without further rounding.
        /// </summary>
        public static void VerifyAndRoundingWT(ref List<WageType> wt)
        {
            foreach (WageType i in wt)
            {
                i.Rate = SolreraRound(i.Rate, 0, "D");
                i.Amount = i.Number * i.Rate;
            }
        }

        //update 2015-08-03
        public static List<Dictionary<string, object>> GetCustomLogic(string logic_group)
        {
            // Reads all custom logic rows for the group, ordered by seq, each as a
            // column-name-to-value dictionary. The landscape parameter is fixed at "100".
            var results = new List<Dictionary<string, object>>();
            var query = "SELECT  * FROM " + typeof(hr_cust_py_custom_logic_running).Name + " WHERE landscape=@landscape AND logic_group=@logic_group ORDER BY seq ";
            var connection = new SqlConnection(Config.applicationSt);
            var command = new SqlCommand(query, connection);
            command.CommandType = CommandType.Text;

            // The query text is fixed here, so both Contains checks always succeed.
            if (query.Contains("@landscape"))
            {
                command.Parameters.Add(new SqlParameter("@landscape", "100"));
            }

            if (query.Contains("@logic_group"))
            {
                command.Parameters.Add(new SqlParameter("@logic_group", logic_group));
            }
            var adapter = new SqlDataAdapter(command);
            var table = new DataTable(typeof(hr_cust_py_custom_logic_running).Name);
            // Fill opens and closes the connection itself, so no explicit Open is needed.
            adapter.Fill(table);

            var columns = table.Columns.Cast<DataColumn>().ToArray();
            results = table.Rows.Cast<DataRow>().Select(r => columns.ToDictionary(c => c.ColumnName, c => r[c])).ToList();

            connection.Dispose();
            command.Dispose();
            return results;
        }


        /// <summary>
        /// Returns overtime duration in hundredths of an hour from "HHmm" strings. Type "A" moves
        /// the start up to intervallow when that is later, and type "B" pulls the end back to
        /// intervalhigh when that is earlier. Both clamps apply only to 4-character bounds.
        /// </summary>
        private decimal GetTotalJam(string ws_type, string day_type, string wage_type, string overtime_type, string day_before_flag, string intervallow, string intervalhigh, string time_start, string time_end)
        {
            //check time allowed calculate into overtime or not
            if (overtime_type == "A")
            {
                if (!string.IsNullOrWhiteSpace(intervallow))
                {
                    if (intervallow.Length == 4)
                    {
                        if (intervallow.CompareTo(time_start) > 0)
                        {
                            time_start = intervallow;
                        }
                    }
                }
            }

            if (overtime_type == "B")
            {
                if (!string.IsNullOrWhiteSpace(intervalhigh))
                {
                    if (intervalhigh.Length == 4)
                    {
                        if (intervalhigh.CompareTo(time_end) < 0)
                        {
                            time_end = intervalhigh;
                        }
                    }
                }
            }

            int t_akhir = int.Parse(time_end.Substring(0, 2));
            int t_mulai = int.Parse(time_start.Substring(0, 2));
            // Flag "1" means the end falls on the next day, so 24 is added to the end hour.
            if (day_before_flag == "1") { t_akhir += 24; }

            //hitung jam
            int hasil_jam, m_akhir, m_mulai, menit;
            hasil_jam = t_akhir - t_mulai;
            m_akhir = int.Parse(time_end.Substring(2, 2));
            m_mulai = int.Parse(time_start.Substring(2, 2));
            menit = m_akhir - m_mulai;
            // Example: start 1730 and end 2015 give 3 hours, or 300, and -15 minutes, or -25, so
            // 275, which is 2.75 hours. With flag "1", start 2200 and end 0130 give 300 + 50 =
            // 350.
            return (decimal)(hasil_jam * 100d) + (decimal)(menit * 100 / 60d);
        }

        #endregion

        #endregion

        #endregion
    }

}
