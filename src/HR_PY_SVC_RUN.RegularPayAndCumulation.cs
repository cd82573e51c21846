/*
 * Reads payroll parameter values and builds an employee's regular-pay wage type lines and the
 * cumulated wage types derived from them for a period. GetPayrollParamStat looks up one parameter
 * in the PayrollParamConf list, loading it from hr_cu0307 when the list is empty. GetRegularPayMD
 * reloads PYCACHE when needed. It then keeps the employee's wage type records that overlap the
 * period, joins them to their hr_cu0300 configuration and turns stored amounts into decimals.
 * GetCumulationWT takes such a list and narrows the shared wageTypesConf field. It sums
 * percentages of amounts into target wage types from cumulationConf.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using System.Web;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        public string GetPayrollParamStat(string landscape, string sPeriod, string ePeriod, string payParam)
        {
            string value;


            using (ZentaRaEntities context = new ZentaRaEntities())
            {
                // PayrollParamConf is kept across calls and is loaded only when null or empty, so
                // later calls read the rows loaded for the landscape of the call that filled it.
                if (PayrollParamConf == null || PayrollParamConf.Count == 0)
                    PayrollParamConf = context.hr_cu0307
                        .Where(x => x.landscape == landscape)
                        .ToList();
                // Gives an empty string both when no row has this pay_param and when the matching
                // value is null or empty.
                value = PayrollParamConf.AsParallel().Where(x => x.pay_param == payParam).Select(x => x.value).FirstOrDefault();
                return string.IsNullOrEmpty(value) ? "" : value;
            }
        }
        public List<WageType> GetRegularPayMD(string emp_id, string landscape, string startPeriod, string endPeriod, string period_type,string userId,PayrollDataCache PYCACHE)
        {
            List<WageType> wtListEmp = new List<WageType>();
            // The cache is reloaded when it has never been filled, or when the landscape or the
            // four-character year prefix of startPeriod differs from what it holds; the reload
            // takes the yyyyMM month of startPeriod, which must be at least six characters.
            if ((string.IsNullOrEmpty(PYCACHE.Landscape) && string.IsNullOrEmpty(PYCACHE.PeriodYear)) || (landscape.CompareTo(PYCACHE.Landscape) !=0) || startPeriod.Substring(0,4).CompareTo(PYCACHE.PeriodYear) != 0)
            {
                // Only the first six characters of startPeriod are passed, so a startPeriod of
                // 20240115 loads with 202401.
                PYCACHE.GetDataCacheFromDB(landscape, startPeriod.Substring(0, 6), period_type, userId);
            }
            //FIND WAGE TYPES AND APPLY CONFIGURATION
            List<WageTypeDecrypt> wtList = 
                PYCACHE.hr_md_emp_md0004.AsParallel().Where(x => x.landscape == landscape && x.emp_id == emp_id).Where(x => (x.start_date.CompareTo(startPeriod) <= 0) && x.end_date.CompareTo(startPeriod) >= 0 || 
                (x.start_date.CompareTo(endPeriod) <= 0) && x.end_date.CompareTo(endPeriod) >= 0 || 
                (x.start_date.CompareTo(startPeriod) >= 0) && x.end_date.CompareTo(endPeriod) <= 0)
                .OrderBy(x => x.start_date).ThenBy(x => x.end_date).Select(x => new WageTypeDecrypt
            {
                Code = x.wage_type,
                StartDate = x.start_date,
                EndDate = x.end_date,
                Description = "",
                Number = x.number,
                Amount = x.amount,
                Curr = x.currency,
                Flag = "",
                Configuration = new hr_cu0300() 
            }).ToList();
            // Each wage type is paired with every hr_cu0300 row of the same landscape and code
            // whose validity covers startPeriod or endPeriod. A wage type with no such row is
            // dropped, and one with two rows appears twice. valuation must have at least one
            // character for Flag.
            List<WageTypeDecrypt> wtListDesc =
                wtList.AsParallel().SelectMany(x=>PYCACHE.hr_cu0300.AsParallel(), (x,y)=> new {x,y})
                .Where(a => a.y.landscape == landscape && a.x.Code == a.y.code
                && (a.y.start_date.CompareTo(startPeriod) <= 0 && a.y.end_date.CompareTo(startPeriod) >= 0 ||
                (a.y.start_date.CompareTo(endPeriod) <= 0 && a.y.end_date.CompareTo(endPeriod) >= 0)))
                .OrderBy(a => a.x.StartDate).ThenBy(a => a.x.EndDate).Select(a => new WageTypeDecrypt
            {
                Code = a.x.Code,
                StartDate = a.x.StartDate,
                EndDate = a.x.EndDate,
                Description = a.y.description,
                Number = a.x.Number,
                Amount = a.x.Amount,
                Curr =a.x.Curr,
                Flag =a.y.valuation.Substring(0,1),
                Configuration = a.y
            }).ToList();
            // Amount text is parsed with the current culture's separators, so stored amounts must
            // be written in that format.
            NumberFormatInfo numberFormat = CultureInfo.CurrentCulture.NumberFormat;
            WageType wt;
            // Rate holds the parsed unit amount, and Amount multiplies it by Number.
            foreach (WageTypeDecrypt a in wtListDesc)
            {
                // Amount is Number times the rate, passed to SolreraRound with 0 and "D";
                // decrypted and plain amounts go through the same parse and rounding.
                wt = new WageType
                {
                    Code = a.Code,
                    StartDate = a.StartDate,
                    EndDate = a.EndDate,
                    Description = a.Description,
                    Number = a.Number,
                    Rate = (HR_PY_SVC_RUN.isEncrypted == "1")? (decimal.Parse(SQLUtil.SDE(a.Amount, "DECRYPTION_KEY_PLACEHOLDER"), numberFormat)) : (decimal.Parse(a.Amount, numberFormat)),
                    Amount = (HR_PY_SVC_RUN.isEncrypted == "1")? (SolreraRound((a.Number * (decimal.Parse(SQLUtil.SDE(a.Amount, "DECRYPTION_KEY_PLACEHOLDER"), numberFormat))), 0, "D")) : (SolreraRound((a.Number * (decimal.Parse(a.Amount, numberFormat))), 0, "D")),
                    Curr = a.Curr,
                    Flag = a.Flag,
                    Configuration = a.Configuration
                };
                wtListEmp.Add(wt);
            }
            wtList = null;
            wtListDesc = null;
            return wtListEmp;
        }

        /// <summary>
        /// Narrows the wageTypesConf field to rows overlapping the period, and this narrowing stays
        /// for later calls. It takes the entry with the latest EndDate for each code. Each matching
        /// cumulationConf row adds Amount × percentage / 100 to its wage_type_cum, and percentage
        /// must have a value. Example: A = 1,000,000 at 50% and B = 200,000 at 100% into C give C a
        /// base of 700,000.
        /// </summary>
        public List<WageType> GetCumulationWT(List<WageType> wtList, string startPeriod, string endPeriod)
        {
            //Filter wage type configuration on periods
            wageTypesConf = wageTypesConf.AsParallel().Where(x => (x.start_date.CompareTo(startPeriod) <= 0) && x.end_date.CompareTo(startPeriod) >= 0 ||
                (x.start_date.CompareTo(endPeriod) <= 0) && x.end_date.CompareTo(endPeriod) >= 0 ||
                (x.start_date.CompareTo(startPeriod) >= 0) && x.end_date.CompareTo(endPeriod) <= 0)
                .ToList();
            //select distinct wage types
            List<WageType> wtListCum = wtList.OrderByDescending(a => a.EndDate).GroupBy(x => x.Code).Select(g => g.FirstOrDefault()).ToList();
          
            //combine cumulation with wage type is results
            var cumulationBaseAmount = cumulationConf.SelectMany(x => wtListCum, (x, y) => new { x, y }).Where(a => a.x.wage_type == a.y.Code && ((a.x.start_date.CompareTo(startPeriod) <= 0) && a.x.end_date.CompareTo(startPeriod) >= 0 ||
                (a.x.start_date.CompareTo(endPeriod) <= 0) && a.x.end_date.CompareTo(endPeriod) >= 0 ||
                (a.x.start_date.CompareTo(startPeriod) >= 0) && a.x.end_date.CompareTo(endPeriod) <= 0
                )).Select(a => new { wage_type = a.x.wage_type, wage_type_cum = a.x.wage_type_cum, percentage = a.x.percentage, Amount = a.y.Amount })
                .GroupBy(x => x.wage_type_cum).Select(g => new { wage_type_cum = g.Key, amount = g.Sum(xx => (xx.Amount) * (xx.percentage).Value / (100)) }).ToList();

            //filter cumulation wage types that is in wage type list

            if (cumulationBaseAmount.Count() > 0)
            {
                // Each overlapping wageTypesConf row whose code is a cumulation target becomes one
                // line with Number 1. Rate and Amount are both base × persen / 100, passed to
                // SolreraRound with 0 and "D". A base of 700,000 with persen 10 gives 70,000
                // before rounding. StartDate, EndDate and Curr are left unset.
                List<WageType> wtcum =
                    wageTypesConf.AsParallel().SelectMany(x => cumulationBaseAmount, (x, y) => new { x, y })
                                .Where(a => (a.x.start_date.CompareTo(startPeriod) <= 0 && a.x.end_date.CompareTo(startPeriod) >= 0 ||
                                (a.x.start_date.CompareTo(endPeriod) <= 0 && a.x.end_date.CompareTo(endPeriod) >= 0) ||
                                (a.x.start_date.CompareTo(startPeriod) >= 0 && a.x.end_date.CompareTo(endPeriod) <= 0)) && a.x.code == a.y.wage_type_cum)
                .Select(a => new WageType
                {
                    Code = a.x.code,
                    Description = a.x.description,
                    Number = 1,
                    Rate = SolreraRound(((a.y.amount) * (a.x.persen) / (100)), 0, "D"),
                    Amount = SolreraRound(((a.y.amount) * (a.x.persen) / (100)), 0, "D"),
                    Flag = "",
                    Configuration = a.x
                }).ToList();
                return wtcum;
            }
            // When no cumulation rule matches a wage type in the list, the result is an empty
            // list.
            return new List<WageType>();
        }
    }
}
