/*
 * Turns one employee's overtime records into wage-type quantities for a payroll period. Records
 * are first merged per start date into one entry holding up to one A and one B time range, and
 * that per-day map is stored in variablePayroll. Each day is then matched against the overtime
 * brackets for its work-schedule and day type, whose wage type must be valid in the period.
 * GetTotalJam measures the overtime for each bracket, and the part of that total falling inside
 * the bracket's min..max band becomes a quantity. Quantities are finally summed per wage-type
 * code.
 */
#region Using Directive

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Xml.Xsl;
using System.Collections;
using System.Security;
using System.Security.Cryptography;
using System.Configuration;
using System.Net.Mail;
using System.Web;

using SoldeVex.Core.Util;

using SoldeVex.ZentaRa.Product.HR.DataComponentUtil;
using SoldeVex.ZentaRa.Product.HR.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;

using SoldeVex.ZentaRa.Product.Core.DataComponent;
using EFExtensions;

using System.Data.Entity;
using SoldeVex.ZentaRa.Product.HR.HRSysData;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using CONFIG_COMPONENTS = SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

using LOG = SoldeVex.ZentaRa.Common.BusinessComponent.Log;
#endregion Using Directive

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent

{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Returns one WageType per code with Number summed across all days and brackets, Rate 0
        /// and Amount 0. The GroupBy result is lazy, so it is evaluated when the caller enumerates
        /// it. bracketCombineInADay selects whether A and B totals are banded together or
        /// separately.
        /// </summary>
        private IEnumerable<WageType> GetOvertimeDataWT(string stStartPeriod, string stEndPeriod, 
                                                List<base_cust_ref_overtimebracket> _overtimeBracketConf, 
                                                List<hr_cu0300> _wageTypesConf, 
                                                List<PersonalOvertime> personalOvertime,
                                                bool bracketCombineInADay)
        {
            // Keeps a bracket only if its wage type is valid on the period start, on the period
            // end, or lies wholly inside the period. Dates are compared as strings, so this
            // matches date order only when every date shares one sortable format. The query is
            // deferred and is re-run for each day in the loop below.
            var joinOTBracketWageType = from overtimebracket in _overtimeBracketConf from wagetype in _wageTypesConf.AsParallel()
                                        where overtimebracket.wagetype == wagetype.code && 
                                              ((wagetype.start_date.CompareTo(stStartPeriod) <= 0 && wagetype.end_date.CompareTo(stStartPeriod) >= 0) ||
                                               (wagetype.start_date.CompareTo(stEndPeriod) <= 0 && wagetype.end_date.CompareTo(stEndPeriod) >= 0) ||
                                               (wagetype.start_date.CompareTo(stStartPeriod) >= 0 && wagetype.end_date.CompareTo(stEndPeriod) <= 0))
                                        select new
                                        {
                                            // Each row carries the bracket's band limits (min,
                                            // max), its interval bounds for GetTotalJam and the
                                            // matched wage-type configuration row, which is copied
                                            // into each generated WageType.
                                            ws_type = overtimebracket.wstype,
                                            day_type = overtimebracket.daytype,
                                            wage_type = overtimebracket.wagetype,
                                            description = wagetype.description,
                                            min = overtimebracket.minimum,
                                            max = overtimebracket.maximum,
                                            intervallow = overtimebracket.intervallow,
                                            intervalhigh = overtimebracket.intervalhigh,
                                            conf = wagetype
                                        };

            // Keyed by overtime start date, so all records for the same date collapse into one
            // entry.
            Dictionary<string, PersonalOvertimeCombine> persOvertimeCombineDict = new Dictionary<string, PersonalOvertimeCombine>();

            foreach (var item in personalOvertime)
            {
                // The first record seen for a date fixes that entry's end_date, wstype and
                // daytype; later records for the same date only fill the A or B time slots.
                if (!persOvertimeCombineDict.ContainsKey(item.overtime_data.start_date))
                {
                    persOvertimeCombineDict[item.overtime_data.start_date] = new PersonalOvertimeCombine();
                    persOvertimeCombineDict[item.overtime_data.start_date].start_date = item.overtime_data.start_date;
                    persOvertimeCombineDict[item.overtime_data.start_date].end_date = item.overtime_data.end_date;
                    persOvertimeCombineDict[item.overtime_data.start_date].wstype = item.wstype;
                    persOvertimeCombineDict[item.overtime_data.start_date].daytype = item.daytype;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_start_A = String.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_end_A = string.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].day_before_flag_A = string.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_start_B = String.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_end_B = string.Empty;
                    persOvertimeCombineDict[item.overtime_data.start_date].day_before_flag_B = string.Empty;
                }

                // A later record of the same type on the same date overwrites the earlier one's
                // times. Types other than A or B still create the day entry but leave both slots
                // empty, so that day yields no quantity.
                if (item.overtime_data.overtime_type == "A")
                {
                    persOvertimeCombineDict[item.overtime_data.start_date].day_before_flag_A = item.overtime_data.day_before_flag;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_start_A = item.overtime_data.time_start;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_end_A = item.overtime_data.time_end;
                }
                else if (item.overtime_data.overtime_type == "B")
                {
                    persOvertimeCombineDict[item.overtime_data.start_date].day_before_flag_B = item.overtime_data.day_before_flag;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_start_B = item.overtime_data.time_start;
                    persOvertimeCombineDict[item.overtime_data.start_date].time_end_B = item.overtime_data.time_end;
                }
            }

            // Shared through variablePayroll so other payroll steps can read the merged per-day
            // overtime; it is stored before any quantities are computed.
            variablePayroll["persOvertimeCombineDict"] = persOvertimeCombineDict;

            List<WageType> generatedWageType = new List<WageType>();

            foreach (var overtimeItem in persOvertimeCombineDict.Values)
            {
                // decimal.Parse on min throws FormatException if a bracket's minimum is not
                // numeric. Brackets are applied from the lowest minimum upward.
                var sortedOvertimeBracket = from x in joinOTBracketWageType.AsParallel()
                                            where x.day_type == overtimeItem.daytype && x.ws_type == overtimeItem.wstype
                                            orderby decimal.Parse(x.min) ascending
                                            select x;

                foreach (var item in sortedOvertimeBracket.ToList())
                {
                    // The counters are reset for every bracket, so each bracket produces its own
                    // WageType entries before the final grouping.
                    decimal NumberA = 0;
                    decimal NumberB = 0;
                    decimal NumberCombine = 0;
                    decimal totalJamOTA = 0;
                    decimal totalJamOTB = 0;

                    // A slot is measured only when both its start and end times are present;
                    // otherwise its total stays 0 and that column contributes nothing.
                    string timeA_start = overtimeItem.time_start_A;
                    string timeA_end = overtimeItem.time_end_A;
                    if (!String.IsNullOrWhiteSpace(timeA_start) && !String.IsNullOrWhiteSpace(timeA_end))
                    {
                        totalJamOTA = GetTotalJam(overtimeItem.wstype, overtimeItem.daytype, item.wage_type, "A", overtimeItem.day_before_flag_A, item.intervallow, item.intervalhigh, timeA_start, timeA_end);
                    } // jika jam A ada

                    string timeB_start = overtimeItem.time_start_B;
                    string timeB_end = overtimeItem.time_end_B;
                    if (!String.IsNullOrWhiteSpace(timeB_start) && !String.IsNullOrWhiteSpace(timeB_end))
                    {
                        totalJamOTB = GetTotalJam(overtimeItem.wstype, overtimeItem.daytype, item.wage_type, "B", overtimeItem.day_before_flag_B, item.intervallow, item.intervalhigh, timeB_start, timeB_end);
                    }// jika jam B ada

                    // In combined mode A and B are summed before banding, so one day's overtime
                    // fills each bracket once; in per-column mode each column is banded on its
                    // own, giving up to two entries per bracket.
                    if (bracketCombineInADay)
                    {
                        decimal totalJam = totalJamOTA + totalJamOTB;
                        if (totalJam > 0)
                        {
                            // Totals are scaled by 100, and a bracket applies once the total
                            // exceeds the previous whole unit. With min 2, max 3 and total 250:
                            // 100 <= 250, Max_Math = min(300, 250) = 250, result = 250 - 200 + 100
                            // = 150, giving 1.5. With min 1, max 1: result = 100 - 100 + 100 =
                            // 100, giving 1. Together these give 2.5, matching 250 / 100.
                            if ((decimal.Parse(item.min.ToString()) - 1) * 100 <= totalJam)
                            {
                                decimal Max_Math = Math.Min(decimal.Parse(item.max.ToString()) * 100, totalJam);

                                // A total exactly equal to (min - 1) * 100 passes the check but
                                // yields 0, which the Number > 0 checks below then discard.
                                decimal resultCombine = Max_Math - decimal.Parse(item.min.ToString()) * 100 + 100;
                                NumberCombine += decimal.Parse(resultCombine.ToString()) / 100;
                            }
                        }
                    }// jika bracket perorgali total jam A dan B
                    else
                    { 
                        // untuk kolom A
                        if (!String.IsNullOrWhiteSpace(timeA_start) && !String.IsNullOrWhiteSpace(timeA_end))
                        {
                            // Same banding as the combined case, applied only to column A's total;
                            // a bracket whose band starts above the total is skipped.
                            if ((decimal.Parse(item.min.ToString()) - 1) * 100 <= totalJamOTA)
                            {
                                decimal Max_Math = Math.Min(decimal.Parse(item.max.ToString()) * 100, totalJamOTA);

                                decimal Min = decimal.Parse(item.min.ToString()) * 100;
                                decimal resultDesA = Max_Math - Min + 100;
                                NumberA += decimal.Parse(resultDesA.ToString()) / 100;
                            }
                        }// jika jam A ada

                        // untuk kolom B
                        if (!String.IsNullOrWhiteSpace(timeB_start) && !String.IsNullOrWhiteSpace(timeB_end))
                        {
                            // Same banding for column B, independent of how column A fared on this
                            // bracket.
                            if ((decimal.Parse(item.min.ToString()) - 1) * 100 <= totalJamOTB)
                            {
                                decimal Max_MathB = Math.Min(decimal.Parse(item.max.ToString()) * 100, totalJamOTB);

                                decimal MinCal = decimal.Parse(item.min.ToString()) * 100;
                                decimal resultDesB = Max_MathB - MinCal + 100;
                                NumberB += decimal.Parse(resultDesB.ToString()) / 100;
                            }
                        }// jika jam B ada
                    } // jika bracket perkolom

                    // Only positive quantities become entries; the per-column and combined
                    // branches never both run, so for one bracket either A/B entries or a combined
                    // entry appear.
                    if (NumberA > 0)
                    {
                        WageType wageType = new WageType();
                        wageType.StartDate = stStartPeriod;
                        wageType.EndDate = stEndPeriod;
                        wageType.Code = item.wage_type;
                        wageType.Description = item.description;
                        wageType.Configuration = item.conf;
                        wageType.Number = NumberA;
                        wageType.Rate = 0;
                        wageType.Amount = 0;
                        generatedWageType.Add(wageType);
                    }// jika ada di kolom A

                    if (NumberB > 0)
                    {
                        WageType wageType = new WageType();
                        wageType.StartDate = stStartPeriod;
                        wageType.EndDate = stEndPeriod;
                        wageType.Code = item.wage_type;
                        wageType.Description = item.description;
                        wageType.Configuration = item.conf;
                        wageType.Number = NumberB;
                        wageType.Rate = 0;
                        wageType.Amount = 0;
                        generatedWageType.Add(wageType);
                    }// jika ada di kolom B

                    // Entries from all days and brackets share the period dates, so grouping by
                    // code below loses no date detail.
                    if (NumberCombine > 0)
                    {
                        WageType wageType = new WageType();
                        wageType.StartDate = stStartPeriod;
                        wageType.EndDate = stEndPeriod;
                        wageType.Code = item.wage_type;
                        wageType.Description = item.description;
                        wageType.Configuration = item.conf;
                        wageType.Number = NumberCombine;
                        wageType.Rate = 0;
                        wageType.Amount = 0;
                        generatedWageType.Add(wageType);
                    }// jika ada di kolom Combine A dan B
                }
            }
            // Number and Amount are summed per code, while the other fields come from the group's
            // first entry. Every entry carries the same period dates and Rate 0, and entries with
            // the same code normally share their description and configuration.
            var result = generatedWageType.GroupBy(x => x.Code).
                Select(g => new WageType()
                {
                    Code = g.Key,
                    StartDate = g.Select(y => y.StartDate).First(),
                    EndDate = g.Select(y => y.EndDate).First(),
                    Description = g.Select(y => y.Description).First(),
                    Configuration = g.Select(y => y.Configuration).First(),
                    Number = g.Sum(y => y.Number),
                    Rate = g.Select(y => y.Rate).First(),
                    Amount = g.Sum(y => y.Amount)
                });
            
            // The grouping is deferred, so it runs over generatedWageType each time the returned
            // sequence is enumerated.
            return result;
        }
    }
}
