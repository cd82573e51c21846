/*
 * Computes one employee's monthly income tax and, unless told to stop there, net income and
 * take-home pay for a payroll run, returning the input wage types together with every derived
 * total as wage-type entries. Income is split into regular and irregular, gross and net, and
 * taxable and non-taxable sums, and functional cost is deducted. Regular income is then annualised
 * with cumulative figures taken from payUser.cumPayroll, annual tax comes from a progressive
 * bracket table, and tax already withheld in the year is subtracted to leave this month's share.
 * Each derived amount becomes a wage type through its configured code in wageTypesConf and
 * ConvertHr_Cu0300ToWageType, is appended to one working list, and is also echoed into the log
 * when isLog is set. Later blocks read sums that earlier blocks produce, so the blocks must stay
 * in this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.Data;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using log4net;
using System.Web;
using System.Data.SqlClient;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.SysData;
using System.Collections.Concurrent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using EFExtensions;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// periodPay and periodRun are yyyyMM strings, as the appended "01" and the Substring(4, 2)
        /// calls show. taxSubsidyWT names the net tax-allowance codes that are pulled out of the
        /// net sums. inputWT items are added to the result by reference, not copied, and the
        /// percentage-deduction step near the end writes Rate and Amount on those same objects.
        /// With wtUntilMonthTax set, the result stops at month tax (MT).
        /// </summary>
        private List<WageType> HitungPajak(ZentaRaEntities ent, PayrollDataUser payUser, string periodPay, string periodRun,
            bool wtUntilMonthTax, List<hr_md_emp_md0002> empAssignment, List<hr_md_emp_md0003> payBasic,
            List<WageType> inputWT, List<WageType> taxSubsidyWT, ref PayrollLog log, bool isLog, PayrollDataCache PYCACHE)
        {
            DateTime datePayStart;
            DateTime datePayStart2;
            DateTime datePayEnd;
            DateTime dateRunStart;
            DateTime dateRunEnd;

            DateTime date1 = DateTime.Now;
            string date2 = Converter.DatetimeToDateStrDB8(DateTime.Today);

            datePayStart2 = Converter.DateStrDB8ToDatetime(periodPay + "01");
            datePayStart = datePayStart2;
            DateTime dateTmp;

            dateTmp = datePayStart2.AddMonths(1);
            datePayEnd = dateTmp.AddDays(-1);
            string datePayStartStr = Converter.DatetimeToDateStrDB8(datePayStart);
            string datePayEndStr = Converter.DatetimeToDateStrDB8(datePayEnd);

            dateRunStart = Converter.DateStrDB8ToDatetime(periodRun + "01");

            dateTmp = dateRunStart.AddMonths(1);
            dateRunEnd = dateTmp.AddDays(-1);
            string dateRunStartStr = Converter.DatetimeToDateStrDB8(dateRunStart);
            string dateRunEndStr = Converter.DatetimeToDateStrDB8(dateRunEnd);

            // The working list starts as a new list holding the caller's input wage types. Later
            // steps replace the net allowance entries with copies and append one entry per derived
            // total, so the returned list mixes inputs and results.
            List<WageType> wtList = new List<WageType>();
            wtList.AddRange(inputWT);

            //get sum reg gross wt
            decimal sumRegGross = wtList.AsParallel()
                .Where(x => x.Configuration.type == "G" && x.Configuration.regular == "Y"
                    && x.Configuration.wage_group == "I" && x.Configuration.taxable == "Y")
                .Sum(x => x.Amount);

            //regular gross
            WageType sumRegGrossWT = wageTypesConf.AsParallel().Where(x => x.code == regGrossWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumRegGross)).FirstOrDefault();
            // RG is the summed Amount (not Number times Rate) of taxable, regular, gross items in
            // income group I. FirstOrDefault yields null when regGrossWTCode is absent from
            // wageTypesConf, and that null is appended unchanged. Later filters over wtList read
            // Configuration on every entry, so each configured code is expected to exist.
            wtList.Add(sumRegGrossWT);
            // Logging only adds one child entry per derived total, labelled with its formula, and
            // never changes an amount.
            if (isLog)
            {
                string logStr = LogFromWageType(sumRegGrossWT);
                log.children.Add(CreateLog(logStr + " ==> Collect Sum Regular Gross", "icon-report_link"));
            }

            // Regular net tax allowances. Each taxSubsidyWT entry is paired with each wtList
            // entry. A pair is kept when the codes match and the subsidy's configuration is net
            // (N), regular and income group I. The kept pair becomes a new wage type with the
            // subsidy's code and description and the list entry's Number, Rate, Amount and
            // Configuration. AsParallel is used without AsOrdered, so the order of wagesTax is not
            // fixed.
            decimal sumRegNet = 0;
            var wagesTax = taxSubsidyWT.AsParallel()
                .SelectMany(x => wtList.AsParallel(), (x, y) => new { x = x, y = y })
                .Where(a => a.x.Code == a.y.Code && a.x.Configuration.type == "N" && a.x.Configuration.regular == "Y" && a.x.Configuration.wage_group == "I")
                .Select(a => new WageType
                {
                    Code = a.x.Code,
                    Description = a.x.Description,
                    Number = a.y.Number,
                    Rate = a.y.Rate,
                    Amount = a.y.Amount,
                    Configuration = a.y.Configuration
                })
                .ToList();
            // RNT, the total of these allowances, is kept apart so it can be taken out of RN below
            // and then added back in RGI and TI.
            decimal sumWagesTax = wagesTax.Sum(x => x.Amount);
            //remove tax & allowance from sumRegNet, because it wont be taxed
            for (int i = wtList.Count - 1; i >= 0; i--)
            {
                // Walking wtList from the end lets RemoveAt drop an entry without shifting entries
                // that have not been visited yet. Each entry whose code matches an allowance is
                // removed, and the copies are appended right after. The effect is that those
                // entries are replaced by copies carrying the subsidy's description.
                for (int j = wagesTax.Count - 1; j >= 0; j--)
                {
                    if (wtList[i].Code == wagesTax[j].Code)
                        wtList.RemoveAt(i);
                }
            }
            wtList.AddRange(wagesTax);
            if (isLog)
            {
                foreach (WageType item in wagesTax)
                {
                    string logStr = LogFromWageType(item);
                    log.children.Add(CreateLog(logStr + " ==> Collect Regular Net Tax Allowance", "icon-report_link"));
                }
            }
            //get sum reg net wt
            sumRegNet = wtList.AsParallel()
                .Where(x => x.Configuration.type == "N" && x.Configuration.regular == "Y"
                    && x.Configuration.wage_group == "I" && x.Configuration.taxable == "Y")
                .Sum(x => x.Amount);
            // RN is summed over a list that now contains the allowance copies, so a copy whose
            // configuration is taxable is counted in the sum once. Subtracting RNT keeps the
            // allowances out of RN. Example: taxable regular net items of 1,000,000 plus a taxable
            // allowance of 150,000 sum to 1,150,000, and RN becomes 1,000,000.
            sumRegNet -= sumWagesTax;
            //regular net
            WageType sumRegNetWT = wageTypesConf.AsParallel().Where(x => x.code == regNetWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumRegNet)).FirstOrDefault();
            // The RN entry is appended after the sum is taken, so it does not count itself.
            wtList.Add(sumRegNetWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumRegNetWT);
                log.children.Add(CreateLog(logStr + " ==> Collect Sum Regular Net", "icon-report_link"));
            }

            //get sum irreg gross wt
            decimal sumIrregGross = wtList.AsParallel()
                .Where(x => x.Configuration.type == "G" && x.Configuration.regular == "N"
                    && x.Configuration.wage_group == "I" && x.Configuration.taxable == "Y"
                    && x.Configuration.is_pesangon != "Y")
                .Sum(x => x.Amount);

            //irregular gross
            WageType sumIrregGrossWT = wageTypesConf.AsParallel().Where(x => x.code == irregGrossWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumIrregGross)).FirstOrDefault();
            // IG mirrors RG for irregular (regular N) gross items. It leaves out items flagged
            // is_pesangon, which are summed on their own further down.
            wtList.Add(sumIrregGrossWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumIrregGrossWT);
                log.children.Add(CreateLog(logStr + " ==> Collect Sum Irregular Gross", "icon-report_link"));
            }

            decimal sumIrregNet = 0;
            var irregWagesTax = taxSubsidyWT.AsParallel()
                .SelectMany(x => wtList.AsParallel(), (x, y) => new { x = x, y = y })
                .Where(a => a.x.Code == a.y.Code && a.x.Configuration.type == "N" && a.x.Configuration.regular == "N" && a.x.Configuration.wage_group == "I")
                .Select(a => new WageType
                {
                    Code = a.x.Code,
                    Description = a.x.Description,
                    Number = a.y.Number,
                    Rate = a.y.Rate,
                    Amount = a.y.Amount,
                    Configuration = a.y.Configuration
                })
                .ToList();
            // INT is found the same way as RNT but for irregular net allowances. The search runs
            // over the list that already holds the regular replacements and the RG, RN and IG
            // entries.
            decimal sumIrregWagesTax = irregWagesTax.Sum(x => x.Amount);
            //remove tax & allowance from sumIrregNet, because it wont be taxed
            for (int i = wtList.Count - 1; i >= 0; i--)
            {
                for (int j = irregWagesTax.Count - 1; j >= 0; j--)
                {
                    if (wtList[i].Code == irregWagesTax[j].Code)
                        wtList.RemoveAt(i);
                }
            }
            wtList.AddRange(irregWagesTax);
            if (isLog)
            {
                foreach (WageType item in irregWagesTax)
                {
                    string logStr = LogFromWageType(item);
                    log.children.Add(CreateLog(logStr + " ==> Collect Irregular Net Tax Allowance", "icon-report_link"));
                }
            }
            //get sum irreg net wt
            sumIrregNet = wtList.AsParallel()
                .Where(x => x.Configuration.type == "N" && x.Configuration.regular == "N"
                    && x.Configuration.wage_group == "I" && x.Configuration.taxable == "Y"
                    && x.Configuration.is_pesangon != "Y")
                .Sum(x => x.Amount);
            // IN excludes the irregular allowances in the same way RN excludes the regular ones,
            // and it also skips is_pesangon items.
            sumIrregNet -= sumIrregWagesTax;

            //irregular net
            WageType sumIrregNetWT = wageTypesConf.AsParallel().Where(x => x.code == irregNetWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumIrregNet)).FirstOrDefault();
            wtList.Add(sumIrregNetWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumIrregNetWT);
                log.children.Add(CreateLog(logStr + " ==> Collect Sum Irregular Net", "icon-report_link"));
            }

            //pesangon
            decimal pesangon = wtList.AsParallel()
                .Where(x => x.Configuration.wage_group == "I" && x.Configuration.is_pesangon == "Y")
                .Sum(x => SolreraRound(x.Number * x.Rate, 0, "D"));
            // The pesangon total covers income-group items flagged is_pesangon, whether gross or
            // net and taxable or not. Each item is Number times Rate, rounded by SolreraRound to 0
            // decimals in mode "D", rather than Amount. It enters TI below but not RGI, IGI or any
            // taxable sum. It is logged only when it is positive.
            if (isLog && pesangon > 0)
            {
                string logStr = "Total Pesangon : " + pesangon.ToString("###,##0.00");
                log.children.Add(CreateLog(logStr, "icon-report_link"));
            }

            decimal nonPretaxD = wtList.AsParallel()
                .Where(x => x.Configuration.wage_group == "D" && x.Configuration.taxable == "Y"
                    && x.Configuration.is_pesangon != "Y"
                    && x.Configuration.pretax == "N")
                .Sum(x => SolreraRound(x.Number * x.Rate, 0, "D"));
            if (isLog && nonPretaxD > 0)
            {
                string logStr = "Total Potongan Taxable Income : " + nonPretaxD.ToString("###,##0.00");
                log.children.Add(CreateLog(logStr, "icon-report_link"));
            }

            // NTI sums non-taxable income-group items other than is_pesangon ones, each as rounded
            // Number times Rate. It raises TI, and through TI the net income, without entering any
            // taxable figure.
            decimal sumNonTaxableIncome = wtList.AsParallel()
                .Where(x => x.Configuration.taxable == "N" && x.Configuration.wage_group == "I"
                    && x.Configuration.is_pesangon != "Y")
                .Sum(x => SolreraRound(x.Number * x.Rate, 0, "D"));

            //nontaxable income: NTI
            WageType sumNonTaxableIncomeWT = wageTypesConf.AsParallel().Where(x => x.code == nonTaxableIncomeWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumNonTaxableIncome))
                .FirstOrDefault();
            wtList.Add(sumNonTaxableIncomeWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumNonTaxableIncomeWT);
                log.children.Add(CreateLog(logStr + " ==> NTI = Collect All Non Taxable Income", "icon-report_link"));
            }

            // TI adds each income bucket once: the taxable gross and net sums, the allowances kept
            // apart as RNT and INT, pesangon and NTI. Example: RG 8,000,000, RN 1,000,000, RNT
            // 150,000, IG 2,000,000, IN and INT 0, pesangon 0 and NTI 300,000 give TI 11,450,000.
            decimal sumTotInWT = sumRegGross + sumRegNet + sumWagesTax + sumIrregGross + sumIrregNet + sumIrregWagesTax + pesangon + sumNonTaxableIncome;
            //total income: TI
            WageType sumTotInWageWT = wageTypesConf.AsParallel().Where(x => x.code == totInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotInWT)).FirstOrDefault();
            wtList.Add(sumTotInWageWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotInWageWT);
                log.children.Add(CreateLog(logStr + " ==> TI = Collect All Income", "icon-report_link"));
            }

            //reg gross in wt: RGI = RG + RN + RNT
            decimal sumRegGrossInWT = sumRegGross + sumRegNet + sumWagesTax;

            decimal nonTaxGrossRegIncome = inputWT.AsParallel()
                .Where(x => x.Configuration.taxable != "Y" && x.Configuration.regular == "Y"
                && x.Configuration.wage_group == "I")
                .Sum(x => x.Number * x.Rate);

            //reg gross in wt: RGI
            WageType regGrossInWTWT = wageTypesConf.AsParallel().Where(x => x.code == regGrossInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumRegGrossInWT))
                .FirstOrDefault();
            // RGI puts the regular allowance back on top of regular gross and net, and it is the
            // base for regular functional cost and taxable income. With the example above, RGI is
            // 9,150,000.
            wtList.Add(regGrossInWTWT);
            if (isLog)
            {
                string logStr = LogFromWageType(regGrossInWTWT);
                log.children.Add(CreateLog(logStr + " ==> RGI = RG + RN + RNT", "icon-report_link"));
            }

            //irregular gross in wt: IGI = IG + IN + INT
            decimal sumIrregGrossInWT = sumIrregGross + sumIrregNet + sumIrregWagesTax;

            decimal nonTaxGrossIrregIncome = inputWT.AsParallel()
                .Where(x => x.Configuration.taxable != "Y" && x.Configuration.regular == "N"
                && x.Configuration.wage_group == "I" && x.Configuration.is_pesangon != "Y")
                .Sum(x => x.Number * x.Rate);

            //irregular gross in wt: IGI
            WageType irregGrossInWTWT = wageTypesConf.AsParallel().Where(x => x.code == irregGrossInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumIrregGrossInWT))
                .FirstOrDefault();
            // IGI is the irregular counterpart of RGI. With the example above, IG 2,000,000 and no
            // irregular net or allowance give IGI 2,000,000.
            wtList.Add(irregGrossInWTWT);
            if (isLog)
            {
                string logStr = LogFromWageType(irregGrossInWTWT);
                log.children.Add(CreateLog(logStr + " ==> IGI = IG + IN + INT", "icon-report_link"));
            }

            //total gross in wt: TGI = RGI + IGI
            decimal totGrossInWT = sumRegGrossInWT + sumIrregGrossInWT;

            //total gross in WT
            WageType totGrossInWageWT = wageTypesConf.AsParallel().Where(x => x.code == totGrossInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, totGrossInWT)).FirstOrDefault();
            // TGI is stored as a wage type only. The later steps work from RGI and IGI directly.
            // In the example, TGI is 11,150,000.
            wtList.Add(totGrossInWageWT);
            if (isLog)
            {
                string logStr = LogFromWageType(totGrossInWageWT);
                log.children.Add(CreateLog(logStr + " ==> TGI = RG + RN + RNT + IG + IN + INT", "icon-report_link"));
            }

            // Twelve is the starting length of the annualisation span. GetVariablePenyetahunan
            // receives it by ref and may replace it. The same call sets dateStartYear, a yyyyMMdd
            // start that is compared with periodPay + "01", and monthBeforeAwalPenyetahunan, which
            // is matched against pay_period_month.
            int monthsCountLastYear = 12;

            string dateStartYear = "";
            string monthBeforeAwalPenyetahunan = "";
            decimal sumTotPrevAwalTahunRegIncome = 0;

            // Every later Substring on dateStartYear needs this call to leave it at least six
            // characters long. The empty initial value would make those calls throw.
            GetVariablePenyetahunan(ent, payUser, periodPay, periodRun, ref monthsCountLastYear, ref dateStartYear, ref monthBeforeAwalPenyetahunan, PYCACHE);

            // A start month other than 01 means the span began after January, so the amount the
            // cumulative table holds from before that start is read as APRI. The lookup keeps the
            // employee's rows with the cumulative regular net code, the start year, the month
            // before the start, the current run year and a run month at or after the start month.
            // Two-digit month strings compare correctly with CompareTo. The latest pay month, then
            // the latest run month, wins. amount is a string: null or empty becomes 0, and
            // anything else goes through Decimal.Parse.
            if (dateStartYear.Substring(4, 2).CompareTo("01") != 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumRegNetIncomeWTCode && x.pay_period_year == dateStartYear.Substring(0, 4) && x.pay_period_month == monthBeforeAwalPenyetahunan && x.run_period_year == payUser.hr_pay_run.run_year
                        && x.run_period_month.CompareTo(dateStartYear.Substring(4, 2)) >= 0
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.pay_period_month)
                    .ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumTotPrevAwalTahunRegIncome = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);
            }

            //accumulation regular taxable income before beginning of the tax year: APRI
            WageType sumTotPrevAwalTahunRegIncomeWT = wageTypesConf.AsParallel().Where(x => x.code == prevAwalTahunRegInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotPrevAwalTahunRegIncome)).FirstOrDefault();
            // APRI stays 0 when the span starts in month 01.
            wtList.Add(sumTotPrevAwalTahunRegIncomeWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotPrevAwalTahunRegIncomeWT) ;
                log.children.Add(CreateLog(logStr + " ==> Collect Cumulative Previous Taxable Regular Income (APRI) before Beginning of the Year Tax", "icon-report_link"));
            }

            //cumulative previous awal tahun irregular income
            decimal sumTotPrevAwalTahunIrregIncome = 0;
            // APII uses the same lookup as APRI, with the cumulative irregular net code.
            if (dateStartYear.Substring(4, 2).CompareTo("01") != 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumIrregNetIncomeWTCode && x.pay_period_year == dateStartYear.Substring(0, 4) && x.pay_period_month == monthBeforeAwalPenyetahunan && x.run_period_year == payUser.hr_pay_run.run_year
                        && x.run_period_month.CompareTo(dateStartYear.Substring(4, 2)) >= 0
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.pay_period_month)
                    .ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumTotPrevAwalTahunIrregIncome = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);
            }
            WageType sumTotPrevAwalTahunIrregIncomeWT = wageTypesConf.AsParallel().Where(x => x.code == prevAwalTahunIrregInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotPrevAwalTahunIrregIncome)).FirstOrDefault();
            wtList.Add(sumTotPrevAwalTahunIrregIncomeWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotPrevAwalTahunIrregIncomeWT);
                log.children.Add(CreateLog(logStr + " ==> Collect Cumulative Previous Taxable Irregular Income (APII) before Beginning of the Year Tax", "icon-report_link"));
            }

            decimal sumTotPrevRegIncome = 0;
            //if current period greater than start period, get cumulative until one month before pay period
            string monthBeforeAwalPeriodPay = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(periodPay + "01").AddMonths(-1)).Substring(4, 2);
            // Cumulative figures inside the span exist only when the pay month starts after
            // dateStartYear, so in the first month of the span PRI stays 0. The lookup reads the
            // row for the previous pay month in the run's period_year and the run year taken from
            // system_period_from. Subtracting APRI leaves PRI with only the part accumulated
            // inside the span.
            if ((periodPay + "01").CompareTo(dateStartYear) > 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumRegNetIncomeWTCode && x.pay_period_year == payUser.hr_pay_run.period_year && x.pay_period_month == monthBeforeAwalPeriodPay
                        && x.run_period_year == payUser.hr_pay_run.system_period_from.ToString().Substring(0, 4)
                        && x.run_period_month.CompareTo(dateStartYear.Substring(4, 2)) >= 0
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.pay_period_month)
                    .ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumTotPrevRegIncome = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);

                sumTotPrevRegIncome -= sumTotPrevAwalTahunRegIncome;
            }

            //cumulative previous reg income: PRI
            WageType sumTotPrevRegIncomeWT = wageTypesConf.AsParallel().Where(x => x.code == prevRegInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotPrevRegIncome)).FirstOrDefault();
            // The PRI entry is appended whether or not the lookup ran, so the list always carries
            // it.
            wtList.Add(sumTotPrevRegIncomeWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotPrevRegIncomeWT);
                log.children.Add(CreateLog(logStr + " ==> Collect Cumulative Previous Taxable Regular Income (PRI) period before, in time of Year Tax", "icon-report_link"));
            }

            //cumulative previous irreg income: PII
            decimal sumTotPrevIrregIncome = 0;
            // PII uses the same lookup as PRI, with the irregular code, and subtracts APII.
            if ((periodPay + "01").CompareTo(dateStartYear) > 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
					.Where(x => x.cum_wt_code == cumIrregNetIncomeWTCode && x.pay_period_year == payUser.hr_pay_run.period_year && x.pay_period_month == monthBeforeAwalPeriodPay
					&& x.run_period_year == payUser.hr_pay_run.system_period_from.ToString().Substring(0, 4)
					&& x.run_period_month.CompareTo(dateStartYear.Substring(4, 2)) >= 0
					&& x.employee_id == payUser.emp_data.emp_id)
					.OrderByDescending(x => x.pay_period_month)
					.ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumTotPrevIrregIncome = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);

                sumTotPrevIrregIncome -= sumTotPrevAwalTahunIrregIncome;
            }
            WageType sumTotPrevIrregIncomeWT = wageTypesConf.AsParallel().Where(x => x.code == prevIrregInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotPrevIrregIncome)).FirstOrDefault();
            wtList.Add(sumTotPrevIrregIncomeWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotPrevIrregIncomeWT) ;
                log.children.Add(CreateLog(logStr + " ==> Collect Cumulative Previous Taxable Irregular Income (PII) period before, in time of Year Tax", "icon-report_link"));
            }

            //cumulative functional cost from regular income before beginning of the tax year
            decimal sumPrevAwalTahunBiayaJabReg = 0;
            // This is the regular functional cost carried from before the span start. This lookup
            // and the other functional-cost and gross-income lookups filter on code, pay month,
            // run year and employee only. They do not filter on pay year or run month, and they
            // take the row with the latest run month.
            if (dateStartYear.Substring(4, 2).CompareTo("01") != 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumBiayaJabRegWTCode && x.pay_period_month == monthBeforeAwalPenyetahunan && x.run_period_year == payUser.hr_pay_run.run_year
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevAwalTahunBiayaJabReg = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);
            }

            //cumulative functional cost from regular income, period before in time of the tax year
            decimal sumPrevBiayaJabReg = 0;
            // This is the regular functional cost already taken earlier in the span, minus the
            // pre-span part. It lowers this month's cap below.
            if ((periodPay + "01").CompareTo(dateStartYear) > 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumBiayaJabRegWTCode && x.pay_period_year == payUser.hr_pay_run.period_year && x.pay_period_month == monthBeforeAwalPeriodPay
                        && x.run_period_year == payUser.hr_pay_run.system_period_from.ToString().Substring(0, 4)
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevBiayaJabReg = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);

                sumPrevBiayaJabReg -= sumPrevAwalTahunBiayaJabReg;
            }

            //cumulative regular gross income before beginning of the tax year
            decimal sumPrevAwalTahunRegGross = 0;
            // Regular gross carried from before the span is read only so it can be subtracted from
            // the in-span figure next.
            if (dateStartYear.Substring(4, 2).CompareTo("01") != 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumRegGrossIncomeWTCode && x.pay_period_month == monthBeforeAwalPenyetahunan && x.run_period_year == payUser.hr_pay_run.run_year
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevAwalTahunRegGross = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);
            }

            //cumulative regular gross income, period before in time of the tax year
            decimal sumPrevRegGross = 0;
            // Earlier in-span regular gross is used only in the final-month true-up of regular
            // functional cost.
            if ((periodPay + "01").CompareTo(dateStartYear) > 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumRegGrossIncomeWTCode && x.pay_period_year == payUser.hr_pay_run.period_year && x.pay_period_month == monthBeforeAwalPeriodPay
                        && x.run_period_year == payUser.hr_pay_run.system_period_from.ToString().Substring(0, 4)
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevRegGross = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);

                sumPrevRegGross -= sumPrevAwalTahunRegGross;
            }

            // periodPay is yyyyMM, so characters 4 and 5 are the pay month.
            int monthPeriodPay = int.Parse(periodPay.Substring(4, 2));
            // This counts the months from the span start to the pay month, inclusive. Start month
            // 03 and pay month 05 give 3. A pay month earlier than the start month, such as start
            // 07 and pay 02, gives -4, which is raised to 1 so the annualisation below never
            // divides by zero or a negative number.
            int monthsPassedCount = monthPeriodPay - int.Parse(dateStartYear.Substring(4, 2)) + 1;
            if (monthsPassedCount < 1)
                monthsPassedCount = 1;

            //functional cost from regular income, 5% with maximum 500.000 per month
            decimal biayaJabRegularIncome = Decimal.Parse("0.05") * sumRegGrossInWT;
            // Regular functional cost is 5% of RGI, capped at 500,000 per month passed less what
            // was already taken in the span, with the cap never below 0. Example: RGI 12,000,000
            // gives 600,000. With 3 months passed and 1,000,000 taken before, the cap is 500,000,
            // so 500,000 is used.
            decimal maxBiayaJabReg = 500000 * monthsPassedCount - sumPrevBiayaJabReg;
            if (maxBiayaJabReg < 0)
                maxBiayaJabReg = 0;
            biayaJabRegularIncome = biayaJabRegularIncome > maxBiayaJabReg ? maxBiayaJabReg : biayaJabRegularIncome;
            // Math.Round with no mode rounds halves to even, unlike the SolreraRound calls used
            // elsewhere.
            biayaJabRegularIncome = Math.Round(biayaJabRegularIncome, 0);
            // In the last month of the span the cost is recomputed over the whole span: 5% of RGI
            // plus earlier regular gross, capped at 500,000 per span month. If that is more than
            // the monthly caps allowed, this month's cost is raised to the remainder. Example: 12
            // months, earlier gross 110,000,000 and RGI 10,000,000 give 6,000,000. With 5,400,000
            // taken before and 500,000 now, this month becomes 600,000.
            if (monthsPassedCount == monthsCountLastYear)
            {
                decimal biayaJabRegYear = Decimal.Parse("0.05") * (sumRegGrossInWT + sumPrevRegGross);
                biayaJabRegYear = biayaJabRegYear > 500000 * monthsCountLastYear ? 500000 * monthsCountLastYear : biayaJabRegYear;
                biayaJabRegYear = Math.Round(biayaJabRegYear, 0);
                if (biayaJabRegYear > sumPrevBiayaJabReg + biayaJabRegularIncome)
                    biayaJabRegularIncome = biayaJabRegYear - sumPrevBiayaJabReg;
            }

            //cumulative functional cost from irregular income before beginning of the tax year
            decimal sumPrevAwalTahunBiayaJabIrreg = 0;
            // Irregular functional cost from before the span is read the same way as the regular
            // one, with the irregular code.
            if (dateStartYear.Substring(4, 2).CompareTo("01") != 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumBiayaJabIrregWTCode && x.pay_period_month == monthBeforeAwalPenyetahunan && x.run_period_year == payUser.hr_pay_run.run_year
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevAwalTahunBiayaJabIrreg = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);
            }

            //cumulative functional cost from irregular income, period before in time of the tax year
            decimal sumPrevBiayaJabIrreg = 0;
            // This is the irregular functional cost taken earlier in the span, net of the pre-span
            // part. Together with the regular figure, it lowers the shared cap on total cost.
            if ((periodPay + "01").CompareTo(dateStartYear) > 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumBiayaJabIrregWTCode && x.pay_period_year == payUser.hr_pay_run.period_year && x.pay_period_month == monthBeforeAwalPeriodPay
                        && x.run_period_year == payUser.hr_pay_run.system_period_from.ToString().Substring(0, 4)
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevBiayaJabIrreg = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);

                sumPrevBiayaJabIrreg -= sumPrevAwalTahunBiayaJabIrreg;
            }

            //cumulative irregular gross income before beginning of the tax year
            decimal sumPrevAwalTahunIrregGross = 0;
            // Irregular gross carried from before the span is subtracted from the in-span figure
            // next.
            if (dateStartYear.Substring(4, 2).CompareTo("01") != 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumIrregGrossIncomeWTCode && x.pay_period_month == monthBeforeAwalPenyetahunan && x.run_period_year == payUser.hr_pay_run.run_year
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevAwalTahunIrregGross = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);
            }

            //cumulative irregular gross income, period before in time of the tax year
            decimal sumPrevIrregGross = 0;
            // Earlier in-span irregular gross feeds only the final-month true-up of total
            // functional cost.
            if ((periodPay + "01").CompareTo(dateStartYear) > 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                    .Where(x => x.cum_wt_code == cumIrregGrossIncomeWTCode && x.pay_period_year == payUser.hr_pay_run.period_year && x.pay_period_month == monthBeforeAwalPeriodPay
                        && x.run_period_year == payUser.hr_pay_run.system_period_from.ToString().Substring(0, 4)
                        && x.employee_id == payUser.emp_data.emp_id)
                    .OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevIrregGross = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);

                sumPrevIrregGross -= sumPrevAwalTahunIrregGross;
            }

            //functional cost from total income
            decimal biayaJabTotalIncome = Decimal.Parse("0.05") * (sumRegGrossInWT + sumIrregGrossInWT);
            // Total functional cost is 5% of RGI plus IGI under one shared monthly cap, reduced by
            // both earlier regular and earlier irregular costs. The final-month true-up below
            // works the same way as the regular one, but over regular and irregular gross
            // together.
            decimal maxBiayaJabTotal = 500000 * monthsPassedCount - sumPrevBiayaJabReg - sumPrevBiayaJabIrreg;
            if (maxBiayaJabTotal < 0)
                maxBiayaJabTotal = 0;
            biayaJabTotalIncome = biayaJabTotalIncome > maxBiayaJabTotal ? maxBiayaJabTotal : biayaJabTotalIncome;
            biayaJabTotalIncome = Math.Round(biayaJabTotalIncome, 0);
            if (monthsPassedCount == monthsCountLastYear)
            {
                decimal biayaJabTotalYear = Decimal.Parse("0.05") * (sumRegGrossInWT + sumPrevRegGross + (sumIrregGrossInWT + sumPrevIrregGross));
                biayaJabTotalYear = biayaJabTotalYear > 500000 * monthsCountLastYear ? 500000 * monthsCountLastYear : biayaJabTotalYear;
                biayaJabTotalYear = Math.Round(biayaJabTotalYear, 0);
                if (biayaJabTotalYear > sumPrevBiayaJabReg + sumPrevBiayaJabIrreg + biayaJabTotalIncome)
                    biayaJabTotalIncome = biayaJabTotalYear - sumPrevBiayaJabReg - sumPrevBiayaJabIrreg;
            }
            if (isLog)
            {
                string logStr = "Functional Cost from Total Income : " + biayaJabTotalIncome.ToString("###,##0.00");
                log.children.Add(CreateLog(logStr, "icon-report_link"));
            }

            // The irregular share is what the total cost leaves after the regular cost. Total
            // 700,000 with regular 500,000 gives irregular 200,000. Total 400,000 with regular
            // 500,000 cuts regular to 400,000 and sets irregular to 0, so the two shares always
            // add up to the total.
            decimal biayaJabIrregularIncome = biayaJabTotalIncome - biayaJabRegularIncome;
            if (biayaJabIrregularIncome < 0)
            {
                biayaJabIrregularIncome = 0;
                biayaJabRegularIncome = biayaJabTotalIncome;
            }

            //functional cost from regular income: FCR
            WageType biayaJabRegWT = wageTypesConf.AsParallel().Where(x => x.code == biayaJabRegWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, biayaJabRegularIncome)).FirstOrDefault();
            wtList.Add(biayaJabRegWT);
            if (isLog)
            {
                string logStr = LogFromWageType(biayaJabRegWT);
                log.children.Add(CreateLog(logStr + " ==> Functional Cost from Regular Income", "icon-report_link"));
            }

            //functional cost from irregular income: FCI
            WageType biayaJabIrregWT = wageTypesConf.AsParallel().Where(x => x.code == biayaJabIrregWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, biayaJabIrregularIncome)).FirstOrDefault();
            wtList.Add(biayaJabIrregWT);
            if (isLog)
            {
                string logStr = LogFromWageType(biayaJabIrregWT);
                log.children.Add(CreateLog(logStr + " ==> Functional Cost from Irregular Income", "icon-report_link"));
            }

            //pre tax deduction
            decimal sumPretaxDeduction = inputWT.AsParallel()
                .Where(x => x.Configuration.pretax == "Y" && x.Configuration.wage_group == "D")
                .Sum(x => SolreraRound(x.Number * x.Rate, 0, "D"));

            //regular taxable income: RTI
            decimal sumRegTaxInWT = sumRegGrossInWT - sumPretaxDeduction - biayaJabRegularIncome;
            // RTI subtracts pre-tax deductions and FCR from RGI. Pre-tax deductions are inputWT
            // items of group D flagged pretax Y, each as rounded Number times Rate. These
            // deductions lower only the regular base, never ITI. Example: RGI 9,150,000, pre-tax
            // 100,000 and FCR 457,500 give RTI 8,592,500.
            WageType sumRegTaxInWTWT = wageTypesConf.AsParallel().Where(x => x.code == regTaxInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumRegTaxInWT)).FirstOrDefault();
            wtList.Add(sumRegTaxInWTWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumRegTaxInWTWT);
                log.children.Add(CreateLog(logStr + " ==> RTI = RGI - (Pre Tax Deduction) - FCR", "icon-report_link"));
            }

            //irregular taxable income: ITI
            decimal sumIrregTaxInWT = sumIrregGrossInWT - biayaJabIrregularIncome;
            // ITI takes only FCI off IGI. Pre-tax deductions are not applied to irregular income.
            WageType sumIrregTaxInWTWT = wageTypesConf.AsParallel().Where(x => x.code == irregTaxInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumIrregTaxInWT)).FirstOrDefault();
            wtList.Add(sumIrregTaxInWTWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumIrregTaxInWTWT);
                log.children.Add(CreateLog(logStr + " ==> ITI = IGI - FCI", "icon-report_link"));
            }

            if (monthsPassedCount < 1)
                monthsPassedCount = 1;

            //annual regular income: ARI
            decimal sumAnnualRegIncome = (sumRegTaxInWT + sumTotPrevRegIncome) * monthsCountLastYear / monthsPassedCount + sumTotPrevAwalTahunRegIncome;
            // ARI scales span-to-date regular taxable income to the full span and adds the
            // pre-span amount: (RTI + PRI) * span months / months passed + APRI. Example: RTI
            // 9,000,000, PRI 18,000,000, 12 months and 3 passed give 108,000,000 when APRI is 0.
            sumAnnualRegIncome = SolreraRound(sumAnnualRegIncome, 0, "D");
            WageType sumAnnualRegIncomeWT = wageTypesConf.AsParallel().Where(x => x.code == annualRegInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumAnnualRegIncome)).FirstOrDefault();
            wtList.Add(sumAnnualRegIncomeWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumAnnualRegIncomeWT);
                log.children.Add(CreateLog(logStr + " ==> ARI = ((RTI + PRI) * (" + monthsCountLastYear + "/" + monthsPassedCount + ") )(Summarize Amount Total along Year Tax) + APRI", "icon-report_link"));
            }

            //annual gross income: AGI
            decimal sumAnnualGrossIncome = sumAnnualRegIncome + sumIrregTaxInWT + sumTotPrevIrregIncome + sumTotPrevAwalTahunIrregIncome;
            // Irregular income is added without scaling. ITI, PII and APII are taken as they are,
            // so only regular income is annualised.
            sumAnnualGrossIncome = SolreraRound(sumAnnualGrossIncome, 0, "D");
            WageType sumAnnualGrossIncomeWT = wageTypesConf.AsParallel().Where(x => x.code == annualGrossInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumAnnualGrossIncome)).FirstOrDefault();
            wtList.Add(sumAnnualGrossIncomeWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumAnnualGrossIncomeWT);
                log.children.Add(CreateLog(logStr + " ==> AGI = ARI + ITI + PII + APII", "icon-report_link"));
            }

            //non taxable threshold: PTKP
            decimal ptkp = ptkpConf.Where(x => x.tax_status == payBasic.LastOrDefault().tax_status).Select(x => x.ptkp).FirstOrDefault();
            // PTKP is looked up in ptkpConf by the tax_status of the last payBasic record.
            // payBasic must hold at least one record, and a status with no match yields 0.
            WageType ptkpWT = wageTypesConf.AsParallel().Where(x => x.code == ptkpWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, ptkp)).FirstOrDefault();
            wtList.Add(ptkpWT);
            if (isLog)
            {
                string logStr = LogFromWageType(ptkpWT);
                log.children.Add(CreateLog(logStr + " ==> PTKP (" + payBasic.LastOrDefault().tax_status + ")", "icon-report_link"));
            }

            //annual taxable income total: ATIT
            decimal sumAnnualTaxIncomeTot = 0;
            // ATIT is AGI minus PTKP, rounded with the configured tax decimals and direction, and
            // floored at 0 so a low income produces no tax.
            sumAnnualTaxIncomeTot = sumAnnualGrossIncome - ptkp;
            sumAnnualTaxIncomeTot = SolreraRound(sumAnnualTaxIncomeTot, HR_PY_TAX_ROUNDING_DECIMAL, HR_PY_TAX_ROUNDING_DIRECTION);
            if (sumAnnualTaxIncomeTot < 0)
                sumAnnualTaxIncomeTot = 0;
            WageType sumAnnualTaxIncomeTotWT = wageTypesConf.AsParallel().Where(x => x.code == annualTaxInTotWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumAnnualTaxIncomeTot)).FirstOrDefault();
            wtList.Add(sumAnnualTaxIncomeTotWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumAnnualTaxIncomeTotWT);
                log.children.Add(CreateLog(logStr + " ==> ATIT = AGI - PTKP", "icon-report_link"));
            }

            //annual taxable income regular: ATIR
            decimal sumAnnualTaxIncomeReg = sumAnnualRegIncome - ptkp;
            // ATIR uses ARI only. The difference between the taxes on ATIT and ATIR is the tax
            // that irregular income adds, and MIT uses that difference below.
            sumAnnualTaxIncomeReg = SolreraRound(sumAnnualTaxIncomeReg, HR_PY_TAX_ROUNDING_DECIMAL, HR_PY_TAX_ROUNDING_DIRECTION);
            if (sumAnnualTaxIncomeReg < 0)
                sumAnnualTaxIncomeReg = 0;
            WageType sumAnnualTaxIncomeRegWT = wageTypesConf.AsParallel().Where(x => x.code == annualTaxInRegWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumAnnualTaxIncomeReg)).FirstOrDefault();
            wtList.Add(sumAnnualTaxIncomeRegWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumAnnualTaxIncomeRegWT);
                log.children.Add(CreateLog(logStr + " ==> ATIR = ARI - PTKP", "icon-report_link"));
            }

            //employees without tax id in the run year pay a higher rate
            decimal taxRateFactor = Decimal.Parse("1.20");
            // The rate factor starts at 1.20. It drops to 1.00 when any cached hr_md_emp_md0003
            // record of this employee with a non-empty npwp overlaps the run year. The overlap
            // test compares start_date and end_date as yyyyMMdd integers with the first and last
            // day of that year. This check reads PYCACHE, not payBasic.
            List<hr_md_emp_md0003> npwpData = PYCACHE.hr_md_emp_md0003.AsParallel()
                .Where(x => x.emp_id == payUser.emp_data.emp_id && !String.IsNullOrEmpty(x.npwp))
                .ToList();
            foreach (hr_md_emp_md0003 item in npwpData)
            {
                if (Convert.ToInt32(item.start_date) <= Convert.ToInt32(periodRun.Substring(0, 4) + "1231") && Convert.ToInt32(item.end_date) >= Convert.ToInt32(periodRun.Substring(0, 4) + "0101"))
                {
                    taxRateFactor = Decimal.Parse("1.00");
                    break;
                }
            }

            //annual total tax: ATT
            decimal sumAnnualTotTax = 0;
            // This is progressive tax on ATIT. Bracket values are cumulative upper limits read in
            // seq order. Each step compares the income still left with the width of the current
            // bracket, which is its limit minus the previous limit. A band that fits ends the
            // loop. Otherwise the full width is taxed and removed, and the last bracket taxes
            // whatever remains. Each slice is multiplied by bracket_rate percent and by
            // taxRateFactor.
            if (sumAnnualTaxIncomeTot > 0)
            {
                // Example with brackets 50,000,000 at 5 and 250,000,000 at 15 and an income of
                // 60,000,000. Seq 1 taxes 50,000,000 for 2,500,000 and leaves 10,000,000. Seq 2
                // has a width of 200,000,000 and holds the rest, adding 1,500,000. The total is
                // 4,000,000, or 4,800,000 with factor 1.20.
                long prevBracket = 0;
                for (int i = 1; i <= taxBracketConf.Count; i++)
                {
                    // The lookup by seq == i expects seq values to run from 1 to Count. A missing
                    // seq gives a null bracket.
                    hr_cu0301 bracket = taxBracketConf.AsParallel().Where(x => x.seq == i).FirstOrDefault();
                    if (sumAnnualTaxIncomeTot <= bracket.bracket - prevBracket && i <= taxBracketConf.Count)
                    {
                        sumAnnualTotTax = sumAnnualTotTax + sumAnnualTaxIncomeTot * bracket.bracket_rate * taxRateFactor / 100;
                        break;
                    }
                    if (sumAnnualTaxIncomeTot > bracket.bracket - prevBracket && i < taxBracketConf.Count)
                    {
                        sumAnnualTotTax = sumAnnualTotTax + (bracket.bracket - prevBracket) * bracket.bracket_rate * taxRateFactor / 100;
                        // sumAnnualTaxIncomeTot serves as the remaining income and is used up
                        // here. The ATIT wage type was created before the loop and keeps the full
                        // value, but after the loop the variable no longer holds ATIT.
                        sumAnnualTaxIncomeTot = sumAnnualTaxIncomeTot - (bracket.bracket - prevBracket);
                        prevBracket = long.Parse(bracket.bracket.ToString());
                    }
                    if (i == taxBracketConf.Count)
                    {
                        sumAnnualTotTax = sumAnnualTotTax + sumAnnualTaxIncomeTot * bracket.bracket_rate * taxRateFactor / 100;
                        break;
                    }
                }
            }
            sumAnnualTotTax = SolreraRound(sumAnnualTotTax, 0, "D");
            WageType sumAnnualTotTaxWT = wageTypesConf.AsParallel().Where(x => x.code == annualTotTaxWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumAnnualTotTax)).FirstOrDefault();
            wtList.Add(sumAnnualTotTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumAnnualTotTaxWT);
                log.children.Add(CreateLog(logStr + " ==> ATT = ATIT (Bracket Process)", "icon-report_link"));
            }

            //annual regular tax: ART
            decimal sumAnnualRegTax = 0;
            // ART runs the same bracket loop on ATIR, with the same rate factor, and likewise uses
            // up sumAnnualTaxIncomeReg.
            if (sumAnnualTaxIncomeReg > 0)
            {
                long prevBracket = 0;
                for (int i = 1; i <= taxBracketConf.Count; i++)
                {
                    hr_cu0301 bracket = taxBracketConf.AsParallel().Where(x => x.seq == i).FirstOrDefault();
                    if (sumAnnualTaxIncomeReg <= bracket.bracket - prevBracket && i <= taxBracketConf.Count)
                    {
                        sumAnnualRegTax = sumAnnualRegTax + sumAnnualTaxIncomeReg * bracket.bracket_rate * taxRateFactor / 100;
                        break;
                    }
                    if (sumAnnualTaxIncomeReg > bracket.bracket - prevBracket && i < taxBracketConf.Count)
                    {
                        sumAnnualRegTax = sumAnnualRegTax + (bracket.bracket - prevBracket) * bracket.bracket_rate * taxRateFactor / 100;
                        sumAnnualTaxIncomeReg = sumAnnualTaxIncomeReg - (bracket.bracket - prevBracket);
                        prevBracket = long.Parse(bracket.bracket.ToString());
                    }
                    if (i == taxBracketConf.Count)
                    {
                        sumAnnualRegTax = sumAnnualRegTax + sumAnnualTaxIncomeReg * bracket.bracket_rate * taxRateFactor / 100;
                        break;
                    }
                }
            }
            sumAnnualRegTax = SolreraRound(sumAnnualRegTax, 0, "D");
            WageType sumAnnualRegTaxWT = wageTypesConf.AsParallel().Where(x => x.code == annualRegTaxWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumAnnualRegTax)).FirstOrDefault();
            wtList.Add(sumAnnualRegTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumAnnualRegTaxWT);
                log.children.Add(CreateLog(logStr + " ==> ART = ATIR (Bracket Process)", "icon-report_link"));
            }

            // APRT is read the same way as APRI, with the cumulative regular tax code, and only
            // when the span starts after month 01.
            decimal sumTotPrevAwalTahunRegTax = 0;
            if (dateStartYear.Substring(4, 2).CompareTo("01") != 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                .Where(x => x.cum_wt_code == cumRegTaxWTCode && x.pay_period_year == dateStartYear.Substring(0, 4) && x.pay_period_month == monthBeforeAwalPenyetahunan && x.run_period_year == payUser.hr_pay_run.run_year
                && x.run_period_month.CompareTo(dateStartYear.Substring(4, 2)) >= 0
                && x.employee_id == payUser.emp_data.emp_id)
                .OrderByDescending(x => x.pay_period_month)
                .ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();

                sumTotPrevAwalTahunRegTax = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);
            }

            //accumulation regular tax before beginning of the tax year: APRT
            WageType sumTotPrevAwalTahunRegTaxWT = wageTypesConf.AsParallel().Where(x => x.code == prevAwalTahunRegTaxWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotPrevAwalTahunRegTax)).FirstOrDefault();
            wtList.Add(sumTotPrevAwalTahunRegTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotPrevAwalTahunRegTaxWT) ;
                log.children.Add(CreateLog(logStr + " ==> Collect Cumulative Previous Regular Tax (APRT) before Beginning of the Year Tax", "icon-report_link"));
            }

            decimal sumTotPrevAwalTahunIrregTax = 0;


            //cumulative previous awal tahun irreguler Tax:
            if (dateStartYear.Substring(4, 2).CompareTo("01") != 0)
            {
                // APIT is read the same way, with the cumulative irregular tax code.
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                        .Where(x => x.cum_wt_code == cumIrregTaxWTCode && x.pay_period_year == dateStartYear.Substring(0, 4) && x.pay_period_month == monthBeforeAwalPenyetahunan && x.run_period_year == payUser.hr_pay_run.run_year
                        && x.run_period_month.CompareTo(dateStartYear.Substring(4, 2)) >= 0
                        && x.employee_id == payUser.emp_data.emp_id)
                        .OrderByDescending(x => x.pay_period_month)
                        .ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();

                sumTotPrevAwalTahunIrregTax = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);
            }

            //awal tahun irreg tax accumulation: APIT
            WageType sumTotPrevAwalTahunIrregTaxWT = wageTypesConf.AsParallel().Where(x => x.code == prevAwalTahunIrregTaxWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotPrevAwalTahunIrregTax)).FirstOrDefault();
            wtList.Add(sumTotPrevAwalTahunIrregTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotPrevAwalTahunIrregTaxWT) ;
                log.children.Add(CreateLog(logStr + " ==> Collect Cumulative Previous Irregular Tax (APIT) before Beginning of the Year Tax", "icon-report_link"));
            }

            decimal sumTotPrevRegTax = 0;

            // PRT is the regular tax withheld in earlier months of the span. It comes from the
            // previous pay month's cumulative row, less APRT.
            if ((periodPay + "01").CompareTo(dateStartYear) > 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                .Where(x => x.cum_wt_code == cumRegTaxWTCode && x.pay_period_year == payUser.hr_pay_run.period_year && x.pay_period_month == monthBeforeAwalPeriodPay
                 && x.run_period_year == payUser.hr_pay_run.system_period_from.ToString().Substring(0, 4)
                && x.run_period_month.CompareTo(dateStartYear.Substring(4, 2)) >= 0
                 && x.employee_id == payUser.emp_data.emp_id)
                .OrderByDescending(x => x.pay_period_month)
                .ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();

                sumTotPrevRegTax = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);

                sumTotPrevRegTax -= sumTotPrevAwalTahunRegTax;
            }

            //previous regular tax accumulation: PRT
            WageType sumTotPrevRegTaxWT = wageTypesConf.AsParallel().Where(x => x.code == prevRegTaxWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotPrevRegTax)).FirstOrDefault();
            wtList.Add(sumTotPrevRegTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotPrevRegTaxWT);
                log.children.Add(CreateLog(logStr + " ==> Collect Cumulative Previous Regular Tax (PRT) period before, in time of Year Tax", "icon-report_link"));
            }

            decimal sumTotPrevIrregTax = 0;

            // PIT is the irregular tax withheld in earlier months of the span, less APIT.
            if ((periodPay + "01").CompareTo(dateStartYear) > 0)
            {
                var hr_tr0301_cum = payUser.cumPayroll.AsParallel()
                .Where(x => x.cum_wt_code == cumIrregTaxWTCode && x.pay_period_year == payUser.hr_pay_run.period_year && x.pay_period_month == monthBeforeAwalPeriodPay
                 && x.run_period_year == payUser.hr_pay_run.system_period_from.ToString().Substring(0, 4)
                && x.run_period_month.CompareTo(dateStartYear.Substring(4, 2)) >= 0
                 && x.employee_id == payUser.emp_data.emp_id)
                .OrderByDescending(x => x.pay_period_month)
                .ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();

                sumTotPrevIrregTax = String.IsNullOrEmpty(hr_tr0301_cum) ? 0 : Decimal.Parse(hr_tr0301_cum);

                sumTotPrevIrregTax -= sumTotPrevAwalTahunIrregTax;
            }

            //previous irregular tax accumulation: PIT
            WageType sumTotPrevIrregTaxWT = wageTypesConf.AsParallel().Where(x => x.code == prevIrregTaxWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotPrevIrregTax)).FirstOrDefault();
            wtList.Add(sumTotPrevIrregTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumTotPrevIrregTaxWT) ;
                log.children.Add(CreateLog(logStr + " ==> Collect Cumulative Previous Irregular Tax (PIT) period before, in time of Year Tax", "icon-report_link"));
            }

            // MIT charges the whole irregular tax at once. ATT minus ART is the tax due to
            // irregular income over the span, and the irregular tax already withheld before and
            // during the span is taken off. Example: ATT 5,000,000, ART 4,000,000, APIT 0 and PIT
            // 300,000 give 700,000. The result is negative when earlier withholding exceeds this
            // estimate.
            decimal sumMonthIrregTax = sumAnnualTotTax - sumAnnualRegTax - sumTotPrevAwalTahunIrregTax - sumTotPrevIrregTax;
            sumMonthIrregTax = SolreraRound(sumMonthIrregTax, 0, "D");
            //irregular month tax: MIT
            WageType sumMonthIrregTaxWT = wageTypesConf.AsParallel().Where(x => x.code == monthIrregTaxCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumMonthIrregTax)).FirstOrDefault();
            wtList.Add(sumMonthIrregTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumMonthIrregTaxWT);
                log.children.Add(CreateLog(logStr + " ==> MIT = ATT - ART - APIT - PIT", "icon-report_link"));
            }

            // MRT spreads regular tax evenly. The in-span part of ART (ART minus APRT) is prorated
            // to the months passed, and the regular tax withheld earlier in the span is taken off.
            // Example: ART 4,000,000, APRT 0, 3 of 12 months and PRT 600,000 give 400,000.
            // Multiplying before dividing keeps decimal precision until the rounding.
            decimal sumMonthRegTax = (sumAnnualRegTax - sumTotPrevAwalTahunRegTax) * monthsPassedCount / monthsCountLastYear - sumTotPrevRegTax;
            sumMonthRegTax = SolreraRound(sumMonthRegTax, 0, "D");
            //regular month tax: MRT
            WageType sumMonthRegTaxWT = wageTypesConf.AsParallel().Where(x => x.code == monthRegTaxCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumMonthRegTax)).FirstOrDefault();
            wtList.Add(sumMonthRegTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumMonthRegTaxWT) ;
                log.children.Add(CreateLog(logStr + " ==> MRT = ((ART - APRT) * (" + monthsPassedCount + " / " + monthsCountLastYear + ")) - (PRT)", "icon-report_link"));
            }

            // MT is the sum of the two rounded parts and is not rounded again.
            decimal sumMonthTax = sumMonthRegTax + sumMonthIrregTax;
            //month tax: MT
            WageType sumMonthTaxWT = wageTypesConf.AsParallel().Where(x => x.code == monthTaxCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumMonthTax)).FirstOrDefault();
            wtList.Add(sumMonthTaxWT);
            if (isLog)
            {
                string logStr = LogFromWageType(sumMonthTaxWT);
                log.children.Add(CreateLog(logStr + " ==> MT = MRT + MIT", "icon-report_link"));
            }

            // With wtUntilMonthTax set the list ends at MT. Otherwise net income, other deductions
            // and take-home pay are added.
            if (!wtUntilMonthTax)
            {
                // NI subtracts month tax from TI, which includes non-taxable income and pesangon.
                // With TI 11,450,000 and MT 700,000, NI is 10,750,000.
                decimal sumNetIncome = sumTotInWT - sumMonthTax;
                //net income: NI
                WageType sumNetIncomeWT = wageTypesConf.AsParallel().Where(x => x.code == netInWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumNetIncome)).FirstOrDefault();
                wtList.Add(sumNetIncomeWT);
                if (isLog)
                {
                    string logStr = LogFromWageType(sumNetIncomeWT);
                    log.children.Add(CreateLog(logStr + " ==> NI = TI - MT", "icon-report_link"));
                }

                // Fixed deductions are non-taxable group D items whose base is not the THP code,
                // each taken as rounded Number times Rate. Items based on the THP code are left
                // for the percentage step, so no item is counted twice.
                IEnumerable<WageType> inputWDeductionWT = inputWT.AsParallel().Where(x => x.Configuration.wage_group == "D"
                    && x.Configuration.taxable == "N" && x.Configuration.@base != thpWTCode);
                decimal sumTotDeduction = 0;
                foreach (WageType item in inputWDeductionWT)
                {
                    sumTotDeduction += SolreraRound(item.Number * item.Rate, 0, "D");
                    if (isLog)
                    {
                        string logStr = LogFromWageType(item);
                        log.children.Add(CreateLog(logStr + " ==> Deduction Item", "icon-report_link"));
                    }
                }
                sumTotDeduction = SolreraRound(sumTotDeduction, 0, "D");

                // For percentage deductions based on THP, each item's Rate is set to NI minus the
                // fixed deductions. Its Amount becomes Number times that Rate times persen over
                // 100, rounded. These assignments change the inputWT objects, which are also held
                // in the working list. Example: NI 10,000,000, fixed 500,000, Number 1 and persen
                // 2 give Rate 9,500,000 and Amount 190,000.
                IEnumerable<WageType> inputWDeductionWTPercent = inputWT.AsParallel().Where(x => x.Configuration.@base == thpWTCode);
                decimal sumTotDeductionPercentage = 0;
                foreach (WageType item in inputWDeductionWTPercent)
                {
                    item.Rate = sumNetIncome - sumTotDeduction;
                    item.Amount = item.Number * item.Rate * item.Configuration.persen / 100;
                    item.Amount = SolreraRound(item.Amount, 0, "D");
                    sumTotDeductionPercentage += item.Amount;
                    if (isLog)
                    {
                        string logStr = LogFromWageType(item);
                        log.children.Add(CreateLog(logStr + " ==> Deduction Item", "icon-report_link"));
                    }
                }
                // TD is the fixed deductions plus the rounded percentage total. Every percentage
                // item uses the same base, so one percentage item never lowers another's base.
                sumTotDeduction += SolreraRound(sumTotDeductionPercentage, 0, "D");

                //total other deduction: TD
                WageType sumOtherDeductPercentageWT = wageTypesConf.AsParallel().Where(x => x.code == othDeductWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTotDeduction))
                    .FirstOrDefault();
                wtList.Add(sumOtherDeductPercentageWT);
                if (isLog)
                {
                    string logStr = LogFromWageType(sumOtherDeductPercentageWT);
                    log.children.Add(CreateLog(logStr + " ==> Total Other Deduction (TD)", "icon-report_link"));
                }

                // THP is NI minus TD. Continuing the example, 10,000,000 minus (500,000 + 190,000)
                // gives 9,310,000.
                decimal sumTHP = sumNetIncome - sumTotDeduction;
                //thp in wage type
                WageType sumTHPWT = wageTypesConf.AsParallel().Where(x => x.code == thpWTCode).Select(x => ConvertHr_Cu0300ToWageType(x, sumTHP)).FirstOrDefault();
                wtList.Add(sumTHPWT);
                if (isLog)
                {
                    string logStr = LogFromWageType(sumTHPWT);
                    log.children.Add(CreateLog(logStr + " ==> THP = NI - TD", "icon-report_link"));
                }
            }


            DateTime date3 = DateTime.Now;
            double date4 = (date3.Subtract(date1)).TotalSeconds;


            // The returned list holds the input wage types, with net allowances replaced by their
            // copies, together with every derived entry, including any null entries for codes
            // missing from wageTypesConf.
            return wtList;
        }
    }
}
