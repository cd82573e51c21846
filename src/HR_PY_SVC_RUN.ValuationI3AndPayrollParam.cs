/*
 * Prices indirectly valued wage types and reads and writes payroll parameters. The I2 method
 * prices wage types from pay scale rows that fit the employee's pay attributes and period. The two
 * I3 methods set each rate as a percentage of a cumulated base wage type's amount. Each pricing
 * method builds a new list holding the same entries, swaps in the computed ones, then clears and
 * refills the caller's list so the caller keeps its list object. The parameter readers use
 * hr_cu0307 rows, and the dated reader caches them per landscape in PayrollParamConf.
 */
using System;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Data.Common;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using System.Web.UI.WebControls;
using System.Web.UI;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using EFExtensions;
using System.Data.Entity.Core.Objects;
using System.Data;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        #region PengenaanIndirectWageType

        /// <summary>
        /// Pairs every pay scale row with every pay basic row, then keeps pairs that match an I2
        /// wage type by code, where area, class, grade and type each match or are "*", and where
        /// the pay scale period overlaps the wage type period. One entry is produced per matching
        /// pair, so overlapping scale rows yield several entries for one code.
        /// </summary>
        public void BacaTarifWageTypeI2_Ext(string landscape, List<hr_cu0304> payScaleConstValConf, List<hr_md_emp_md0003> payBasic, ref List<WageType> wtData)
        {
            List<WageType> wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);

            var wtTemp = (from x in payScaleConstValConf.SelectMany(x => payBasic, (x, y) => new { x, y })
                            from z in wtDataNew
                            where x.x.wage_type == z.Code &&
                            (x.x.pay_area == x.y.pay_area || x.x.pay_area == "*") &&
                            (x.x.pay_class == x.y.pay_class || x.x.pay_class == "*") &&
                            (x.x.pay_grade == x.y.pay_grade || x.x.pay_grade == "*") &&
                            (x.x.pay_type == x.y.pay_industry || x.x.pay_type == "*") &&
                            ((x.x.start_date.CompareTo(z.StartDate) <= 0 && x.x.end_date.CompareTo(z.StartDate) >= 0) ||
                                       (x.x.start_date.CompareTo(z.EndDate) <= 0 && x.x.end_date.CompareTo(z.EndDate) >= 0) ||
                                       (x.x.start_date.CompareTo(z.StartDate) >= 0 && x.x.end_date.CompareTo(z.EndDate) <= 0)) &&
                            z.Configuration.valuation == "I2"
                            select new WageType()
                            {
                                // Clips to the overlap: the later start and the earlier end. For a
                                // wage type 20240101–20240131 and a scale row 20240115–99991231
                                // this gives 20240115–20240131. Dates are compared as strings,
                                // which orders them only for equal-width, year-first values such
                                // as those written at 163.
                                StartDate = x.x.start_date.CompareTo(z.StartDate) <= 0 ? z.StartDate : x.x.start_date,
                                EndDate = x.x.end_date.CompareTo(z.EndDate) <= 0 ? x.x.end_date : z.EndDate,
                                Code = x.x.wage_type,
                                Description = z.Description,
                                Flag = z.Flag,
                                Number = z.Number,
                                Rate = (z.Configuration.overwrite == "Y" ? z.Rate : x.x.amount),
                                Configuration = z.Configuration
                            }).ToList();
            // With no match, I2 entries are left unpriced. With any match, every I2 entry is
            // dropped, including ones that matched nothing, and only the computed entries replace
            // them.
            if (wtTemp.Count != 0)
            {
                wtDataNew.RemoveAll(z => z.Configuration.valuation == "I2");
                foreach (WageType item in wtTemp)
                {
                    // For example, Number 3 and Rate 50000 give Amount 150000.
                    item.Amount = item.Number * item.Rate;
                    wtDataNew.Add(item);
                }
            }
            // Clearing and refilling, rather than assigning, puts the result into the caller's
            // list object.
            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }

        /// <summary>
        /// Matches each I3 entry to the cumulation entries whose code equals its base. The rate is
        /// persen percent of that base's amount, or of its own rate when overwrite is "Y". A base
        /// amount of 2000000 with persen 10 gives rate 200000. AsParallel does not keep source
        /// order, so computed entries may be appended in any order.
        /// </summary>
        public void BacaTarifWageTypeI3(List<WageType> cumulationWT, ref List<WageType> wtData, ref PayrollLog log)
        {
            List<WageType> wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);

            var wtTemp = (from x in cumulationWT
                         from y in wtDataNew.AsParallel()
                         where x.Code == y.Configuration.@base && y.Configuration.valuation == "I3"
                         select new WageType()
                         {
                             StartDate = y.StartDate,
                             EndDate = y.EndDate,
                             Code = y.Code,
                             Description = y.Description,
                             Flag = y.Flag,
                             Number = y.Number,
                             Rate = (y.Configuration.overwrite == "Y" ? y.Rate * y.Configuration.persen / 100 : (x.Amount * y.Configuration.persen / 100)),
                             Configuration = y.Configuration
                         }).ToList();

            // A log line is written only when I3 entries exist yet none found a base in
            // cumulationWT.
            if (wtTemp.Count == 0)
            {
                if (wtDataNew.Where(x => x.Configuration.valuation == "I3").Count() != 0)
                {
                    log.children.Add(CreateLog("WT Personal Indirect Valuation for some wage types does not exist", "icon-report_link"));
                }
            }
            else
            {                
                foreach (WageType item in wtTemp)
                {
                    item.Amount = item.Number * item.Rate;
                    // The rounded value replaces the raw product before the entry is stored and
                    // logged.
                    item.Amount = SolreraRound(item.Amount, 0, "D");
                    // Removes only the same-code I3 originals whose base is not thpWTCode, never
                    // an entry computed here. I3 entries based on thpWTCode, and unmatched I3
                    // entries, remain next to the computed ones.
                    wtDataNew.RemoveAll(x => x.Configuration.valuation == "I3" && x.Configuration.@base != thpWTCode && x.Code == item.Code && !wtTemp.Contains(x));
                    wtDataNew.Add(item);
                    // Adds one log child per computed entry, then passes the full computed list to
                    // BindWTToLogTree.
                    log.children.Add(CreateLog(LogFromWageType(item), "icon-report_link"));
                }
                BindWTToLogTree(ref log, wtTemp);
            }
            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }

        /// <summary>
        /// Same pricing as BacaTarifWageTypeI3, but with no log, no rounding and no parallel query.
        /// When any match exists, it removes every I3 entry, including unmatched ones and those
        /// based on thpWTCode.
        /// </summary>
        public static void BacaTarifWageTypeI3_Ext(List<WageType> cumulationWT, ref List<WageType> wtData)
        {
            List<WageType> wtDataNew = new List<WageType>();
            wtDataNew.AddRange(wtData);

            var wtTemp = (from x in cumulationWT
                         from y in wtDataNew
                         where x.Code == y.Configuration.@base && y.Configuration.valuation == "I3"
                         select new WageType()
                         {
                             StartDate = y.StartDate,
                             EndDate = y.EndDate,
                             Code = y.Code,
                             Description = y.Description,
                             Flag = y.Flag,
                             Number = y.Number,
                             Rate = (y.Configuration.overwrite == "Y" ? y.Rate * y.Configuration.persen / 100 : (x.Amount * y.Configuration.persen / 100)),
                             Configuration = y.Configuration
                         }).ToList();

            if (wtTemp.Count != 0)
            {
                wtDataNew.RemoveAll(x => x.Configuration.valuation == "I3");
                foreach (WageType item in wtTemp)
                {
                    item.Amount = item.Number * item.Rate;
                    wtDataNew.Add(item);
                }
            }

            wtData.Clear();
            wtData.AddRange(wtDataNew);
        }

        #endregion
                       
        #region Payroll Param Reader

        /// <summary>
        /// Updates the first row with this name in any landscape and period. With no such row it
        /// inserts one for landscape "100" with dates 20000101–99991231. PayrollParamConf is not
        /// refreshed, so GetPayrollParam on an instance that has already loaded it keeps returning
        /// the old value.
        /// </summary>
        public void SetPayrollParamDirect(string payParam, string value)
        {
            using (ZentaRaEntities ERP = new ZentaRaEntities())
            {
                hr_cu0307 PayrollParam = ERP.hr_cu0307.Where(x => x.pay_param == payParam).FirstOrDefault();
                if (PayrollParam != null)
                {
                    PayrollParam.value = value;
                    ERP.SaveChanges();
                }
                else
                {
                    PayrollParam = new hr_cu0307();
                    PayrollParam.landscape = "100";
                    PayrollParam.pay_param = payParam;
                    PayrollParam.value = value;
                    PayrollParam.start_date = "20000101";
                    PayrollParam.end_date = "99991231";
                    ERP.hr_cu0307.AddObject(PayrollParam);
                    ERP.SaveChanges();
                }                
            }
        }

        /// <summary>
        /// Ignores landscape and dates and returns the first matching row's value, or "" when no
        /// row exists.
        /// </summary>
        public string GetPayrollParamDirect(string payParam)
        {
            string res = "";
            using (ZentaRaEntities ERP = new ZentaRaEntities())
            {             
                hr_cu0307 PayrollParam;
                PayrollParam = ERP.hr_cu0307.Where(x => x.pay_param == payParam).FirstOrDefault();
                if (PayrollParam != null)
                {
                    res = PayrollParam.value;
                }    
            }
            return res;
        }

        public string GetPayrollParam(string payParam)
        {
            // Today is used as both ends of the period.
            var currentDate = Converter.DatetimeToDateStrDB8(DateTime.Now);
            return GetPayrollParam(currentDate, currentDate, payParam);
        }

        public string GetPayrollParamStat(string landscape, string payParam)
        {
            var currentDate = Converter.DatetimeToDateStrDB8(DateTime.Now);
            return GetPayrollParamStat(landscape, currentDate, currentDate, payParam);
        }

        /// <summary>
        /// Loads the landscape's rows once into PayrollParamConf. An empty result is reloaded on
        /// every call.
        /// </summary>
        public string GetPayrollParam(string sPeriod, string ePeriod, string payParam)
        {
            using (ZentaRaEntities ERP = new ZentaRaEntities())
            {
                if ((this.PayrollParamConf == null) || (this.PayrollParamConf.Count == 0))
                {
                    this.PayrollParamConf = ERP.hr_cu0307.Where(x => x.landscape == this._landscape).ToList();
                }
                // A row qualifies when its period contains sPeriod or ePeriod. A row lying wholly
                // between them does not qualify. The latest end_date wins, then the latest
                // start_date. For period 20240301, rows ending 99991231 and 20241231 both qualify
                // and the open-ended row wins. A missing row or a null value returns "".
                return PayrollParamConf.AsParallel().Where(x => x.landscape == this._landscape &&
                    x.pay_param == payParam &&
                    ((x.start_date.CompareTo(sPeriod) <= 0 && x.end_date.CompareTo(sPeriod) >= 0) ||
                    (x.start_date.CompareTo(ePeriod) <= 0 && x.end_date.CompareTo(ePeriod) >= 0))
                     ).OrderByDescending(x => x.end_date).ThenByDescending(x => x.start_date).Select(x => x.value).FirstOrDefault() ?? "";
            }
        }
        #endregion
    }
}
