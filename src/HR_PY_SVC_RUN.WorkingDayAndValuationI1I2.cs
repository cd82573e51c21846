/*
 * Computes day counts for a payroll period and values constant-rate wage types. Day counts come
 * either from a calendar difference or from counting flagged work-schedule entries. The valuation
 * methods cross-join rate configuration rows with the current wage types and keep pairs whose date
 * ranges overlap. Each kept pair is clipped to the overlapping range and given a Rate and Amount.
 * Matched "I1" or "I2" wage types are replaced by these valued copies, and the caller's list is
 * refilled in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Returns 1 when method is neither "CD" nor "WD". Dates are 8-character DB strings, and
        /// the "WD" branch compares them as strings.
        /// </summary>
        public int GetWorkingDayHiringResign(List<PersonalWorkShedule> persWS,
            string stDate, string eDate, string stPeriodPY, string stmd02, string method)
        {
            int result = 1;

            DateTime stDateD = Converter.DateStrDB8ToDatetime(stDate);
            DateTime eDateD = Converter.DateStrDB8ToDatetime(eDate);
            DateTime stmd02D = Converter.DateStrDB8ToDatetime(stmd02);

            if (method == "CD")
            {
                // Whole days from stmd02 to stDate. For example, stDate 20240110 and stmd02
                // 20240101 give 9. The result is negative if stmd02 is later.
                result = (stDateD.Subtract(stmd02D)).Days;
            }
            if (method == "WD")
            {
                // Counts schedule entries flagged as work days whose date string lies within
                // stDate..eDate, with both ends included.
                result = persWS.AsParallel().Where(x =>
                    x.DayType.flag == workDayFlag &&
                    x.DateSpecified.CompareTo(stDate) >= 0 &&
                    x.DateSpecified.CompareTo(eDate) <= 0).Count();
            }

            return result;
        }

        /// <summary>
        /// Values "I1" wage types from the payConstValConf rows and logs each result. pyDate,
        /// defaultCurrPayroll and convTypeCurrHRPayroll come from class state.
        /// </summary>
        public void BacaTarifWageTypeI1(string stDate, string eDate, ref List<WageType> wtData, ref PayrollLog log, PayrollDataCache PYCACHE)
        {
            List<WageType> wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);
            // Date used for currency conversion: the year and month from stDate followed by
            // pyDate.
            string tglPayroll = stDate.Substring(0, 6) + pyDate;

            // A config row joins a wage type when the codes match, the wage type is "I1", and the
            // config range overlaps both stDate..eDate and the wage type's own range (it holds the
            // start, holds the end, or lies inside). The item covers only the overlap, e.g. wage
            // type 20240101–20240131 with config 20240115–20241231 gives 20240115–20240131. With
            // overwrite "Y" the wage type keeps its own Rate. Otherwise the config amount is used,
            // converted into the default currency when a different currency is set. Several
            // overlapping config rows give several items, and PLINQ does not keep input order.
            var wtDataNew1 = payConstValConf.AsParallel().SelectMany(x => wtDataNew.AsParallel(),
                (x, y) => new { x, y }).Where(a => (((a.x.start_date.CompareTo(stDate) <= 0 && a.x.end_date.CompareTo(stDate) >= 0) || (a.x.start_date.CompareTo(eDate) <= 0 && a.x.end_date.CompareTo(eDate) >= 0) || (a.x.start_date.CompareTo(stDate) >= 0 && a.x.end_date.CompareTo(eDate) <= 0)) &&
                  ((a.x.start_date.CompareTo(a.y.StartDate) <= 0 && a.x.end_date.CompareTo(a.y.StartDate) >= 0) || (a.x.start_date.CompareTo(a.y.EndDate) <= 0 && a.x.end_date.CompareTo(a.y.EndDate) >= 0) || (a.x.start_date.CompareTo(a.y.StartDate) >= 0 && a.x.end_date.CompareTo(a.y.EndDate) <= 0)) &&
                  (a.x.wage_type == a.y.Code)) && (a.y.Configuration.valuation == "I1")).Select(a => new WageType
                  {
                      StartDate = a.x.start_date.CompareTo(a.y.StartDate) <= 0 ? a.y.StartDate : a.x.start_date,
                      EndDate = a.x.end_date.CompareTo(a.y.EndDate) <= 0 ? a.x.end_date : a.y.EndDate,
                      Code = a.x.wage_type,
                      Description = a.y.Description,
                      Flag = a.y.Flag,
                      Number = a.y.Number,
                      Rate = a.y.Configuration.overwrite == "Y" ? a.y.Rate : (string.IsNullOrWhiteSpace(a.x.currency) || a.x.currency == defaultCurrPayroll) ? a.x.amount : (a.x.amount * GetCurrRate(convTypeCurrHRPayroll, a.x.currency, defaultCurrPayroll, tglPayroll, PYCACHE)),
                      Configuration = a.y.Configuration
                  }).ToList();


            if (wtDataNew1.Count() > 0)
            {
                // Once any match exists, every original "I1" entry is dropped, including entries
                // that had no matching config row.
                wtDataNew.RemoveAll(x => x.Configuration.valuation == "I1");
                string debug;
                foreach (WageType item in wtDataNew1)
                {
                    // Amount is Number times Rate, then passed through SolreraRound with 0 and
                    // "D".
                    item.Amount = item.Number * item.Rate;
                    item.Amount = SolreraRound(item.Amount, 0, "D");
                    wtDataNew.Add(item);

                    debug = LogFromWageType(item);
                    log.children.Add(CreateLog(debug, "icon-report_link"));
                }
                BindWTToLogTree(ref log, wtDataNew1);
            }
            else
            {
                // With no match, the original "I1" entries stay unvalued and only a log note is
                // added.
                if ((wtDataNew.Where(x => x.Configuration.valuation == "I1").Count()) > 0)
                    log.children.Add(CreateLog("WT Constant Valuation for some wage types specified does not exist", "icon-report_link"));
            }

            // Refills the caller's existing list object instead of assigning a new one.
            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }

        /// <summary>
        /// Works like BacaTarifWageTypeI1 but uses the passed configuration list. It skips the
        /// stDate..eDate filter, currency conversion, rounding and logging.
        /// </summary>
        public void BacaTarifWageTypeI1_Ext(string landscape, List<hr_cu0303> payConstValConf, ref List<WageType> wtData)
        {
            List<WageType> wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);

            // Matching and date clipping follow BacaTarifWageTypeI1. When overwrite is not "Y",
            // the raw config amount becomes the Rate.
            var wtDataNew1 = payConstValConf.SelectMany(x => wtDataNew,
                (x, y) => new { x, y }).Where(a => ((a.x.start_date.CompareTo(a.y.StartDate) <= 0 && a.x.end_date.CompareTo(a.y.StartDate) >= 0) || (a.x.start_date.CompareTo(a.y.EndDate) <= 0 && a.x.end_date.CompareTo(a.y.EndDate) >= 0) || (a.x.start_date.CompareTo(a.y.StartDate) >= 0 && a.x.end_date.CompareTo(a.y.EndDate) <= 0)) &&
                  (a.x.wage_type == a.y.Code)).Where(a => (a.y.Configuration.valuation == "I1")).Select(a => new WageType
                  {
                      StartDate = a.x.start_date.CompareTo(a.y.StartDate) <= 0 ? a.y.StartDate : a.x.start_date,
                      EndDate = a.x.end_date.CompareTo(a.y.EndDate) <= 0 ? a.x.end_date : a.y.EndDate,
                      Code = a.x.wage_type,
                      Description = a.y.Description,
                      Flag = a.y.Flag,
                      Number = a.y.Number,
                      Rate = a.y.Configuration.overwrite == "Y" ? a.y.Rate : a.x.amount,
                      Configuration = a.y.Configuration
                  }).ToList();

            // Here Amount is left unrounded.
            if (wtDataNew1.Count() > 0)
            {
                wtDataNew.RemoveAll(x => x.Configuration.valuation == "I1");
                foreach (WageType item in wtDataNew1)
                {
                    item.Amount = item.Number * item.Rate;
                    wtDataNew.Add(item);
                }
            }

            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }

        /// <summary>
        /// Values "I2" wage types from payScaleConstValConf rows, which must also match the
        /// employee pay scale records in payBasic.
        /// </summary>
        public void BacaTarifWageTypeI2(string stDate, string eDate, List<hr_md_emp_md0003> payBasic, ref List<WageType> wtData, ref PayrollLog log, PayrollDataCache PYCACHE)
        {
            List<WageType> wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);
            string tglPayroll = stDate.Substring(0, 6) + pyDate;

            // Three-way join of config row, payBasic record and wage type, adding to the I1-style
            // period and code checks. Pay area, class and grade must equal the record's values,
            // and pay_type must equal its pay_industry; "*" in the config matches anything. The
            // config range must also overlap the record's range. Clipping uses only the config and
            // wage type ranges, so each matching record yields its own item.
            var wtDataNew1 = payScaleConstValConf.AsParallel().SelectMany(x => payBasic,
                      (x, y) => new { x, y }).SelectMany(a => wtDataNew.AsParallel(),
                      (a, z) => new { a, z }).Where(a => (
                  (a.a.x.start_date.CompareTo(stDate) <= 0 && a.a.x.end_date.CompareTo(stDate) >= 0) || (a.a.x.start_date.CompareTo(eDate) <= 0 && a.a.x.end_date.CompareTo(eDate) >= 0) || (a.a.x.start_date.CompareTo(stDate) >= 0 && a.a.x.end_date.CompareTo(eDate) <= 0)) &&
                  (a.a.x.wage_type == a.z.Code) &&
                  (a.a.x.pay_area == a.a.y.pay_area || a.a.x.pay_area == "*") &&
                  (a.a.x.pay_class == a.a.y.pay_class || a.a.x.pay_class == "*") &&
                  (a.a.x.pay_grade == a.a.y.pay_grade || a.a.x.pay_grade == "*") &&
                  (a.a.x.pay_type == a.a.y.pay_industry || a.a.x.pay_type == "*") &&
                  (((a.a.x.start_date.CompareTo(a.a.y.start_date) <= 0 && a.a.x.end_date.CompareTo(a.a.y.start_date) >= 0) || (a.a.x.start_date.CompareTo(a.a.y.end_date) <= 0 && a.a.x.end_date.CompareTo(a.a.y.end_date) >= 0) || (a.a.x.start_date.CompareTo(a.a.y.start_date) >= 0 && a.a.x.end_date.CompareTo(a.a.y.end_date) <= 0)) &&
                  ((a.a.x.start_date.CompareTo(a.z.StartDate) <= 0 && a.a.x.end_date.CompareTo(a.z.StartDate) >= 0) || (a.a.x.start_date.CompareTo(a.z.EndDate) <= 0 && a.a.x.end_date.CompareTo(a.z.EndDate) >= 0) || (a.a.x.start_date.CompareTo(a.z.StartDate) >= 0 && a.a.x.end_date.CompareTo(a.z.EndDate) <= 0))) &&
                  (a.z.Configuration.valuation == "I2")).Select(a => new WageType
                  {
                      StartDate = a.a.x.start_date.CompareTo(a.z.StartDate) <= 0 ? a.z.StartDate : a.a.x.start_date,
                      EndDate = a.a.x.end_date.CompareTo(a.z.EndDate) <= 0 ? a.a.x.end_date : a.z.EndDate,
                      Code = a.a.x.wage_type,
                      Description = a.z.Description,
                      Flag = a.z.Flag,
                      Number = a.z.Number,
                      Rate = a.z.Configuration.overwrite == "Y" ? a.z.Rate : (string.IsNullOrWhiteSpace(a.a.x.currency) || a.a.x.currency == defaultCurrPayroll) ? a.a.x.amount : (a.a.x.amount * GetCurrRate(convTypeCurrHRPayroll, a.a.x.currency, defaultCurrPayroll, tglPayroll, PYCACHE)),
                      Configuration = a.z.Configuration,
                  }).ToList();


            if (wtDataNew1.Count() > 0)
            {
                // As with I1, all original "I2" entries are removed once any match exists.
                wtDataNew.RemoveAll(x => x.Configuration.valuation == "I2");
                string debug;
                foreach (WageType item in wtDataNew1)
                {
                    item.Amount = item.Number * item.Rate;
                    item.Amount = SolreraRound(item.Amount, 0, "D");
                    wtDataNew.Add(item);

                    debug = LogFromWageType(item);
                    log.children.Add(CreateLog(debug, "icon-report_link"));
                }
                BindWTToLogTree(ref log, wtDataNew1);
            }
            else
            {
                // Without a match, the "I2" entries are kept unchanged and a note is logged.
                if ((wtDataNew.Where(x => x.Configuration.valuation == "I2").Count()) > 0)
                    log.children.Add(CreateLog("WT Pay Scale Constant Valuation for some wage types specified does not exist", "icon-report_link"));
            }

            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }
    }
}
