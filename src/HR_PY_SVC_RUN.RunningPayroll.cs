/*
 * Calculates one employee's payroll for every pay period from a retro start up to the run period,
 * and records each step in a PayrollLog tree. For each pay period it picks the valid assignment
 * and pay basic, builds the work schedule, prorates regular pay for hiring or resignation, and
 * adds additional pay, valuations, overtime, cumulation, contributions and THR. It then repeats
 * the tax calculation to gross up tax allowances before taking the final result. Each period's
 * cumulation rows are appended to user.cumPayroll, so the next period builds on them. Without
 * simulate, the run period's stored rows are deleted and replaced in two SaveChanges calls, and
 * the employee object is then serialized to an XML file together with its log; CreateLogWageType
 * builds the wage type nodes of that log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// One employee's payroll for the run period user.PeriodRun. Every pay period from the retro
        /// start up to the run period is calculated in turn (without retro only the run period); the
        /// run period's wage types end in user.WTData, the differences of earlier pay periods in
        /// user.WTDeltaRetro. Unless simulate, the results are written through db, so they commit or
        /// roll back with the caller's transaction. Failure is an exception.
        /// </summary>
        private void RunningPayroll(ZentaRaEntities db, System.Data.Common.DbTransaction trans, PayrollDataUser user, bool simulate, PayrollDataCache PYCACHE, ref PayrollLog log)
        {
            // The callers read log.children also after a failure, so the tree is set up first.
            log.text = string.Format("{0} - {1}", user.EmpID, user.EmpName);
            log.emp_id = user.EmpID;
            log.iconCls = "icon-book_go";
            log.children = new List<PayrollLog>();

            string periodRun = user.PeriodRun;
            // This scope is shared by every pay period of the loop below, and only its periodPay
            // is reassigned per period.
            EmployeeRunScope employeeScope = new EmployeeRunScope { run = this, payrollUser = user, PYCACHE = PYCACHE };

            // The group run (its users carry the period type) hands over the shared cache, which
            // may hold another landscape, period or older records: its first employee loads the
            // landscape's configuration, and each employee its own records. PayrollExecutionSVC
            // runs the employee its caller loaded into the cache.
            if (!string.IsNullOrEmpty(user.PeriodType) && PayrollDataCache.CounterRunning == 1)
                PYCACHE.GetDataCacheFromDB(_landscape, periodRun, user.PeriodType, _userId);
            if (!string.IsNullOrEmpty(user.PeriodType))
                PYCACHE.GetPersonalDataCacheFromDB(_landscape, periodRun, new List<string> { user.EmpID }, user.PayGroup, _userId);

            //retro start: forced month or the employee's retro date, not before the group's retro limitation
            string retroLimitation = db.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == user.PayGroup).Select(x => x.retro_limitation).FirstOrDefault() ?? periodRun;
            string retroDate = PYCACHE.hr_md_emp_md0015.Where(x => x.emp_id == user.EmpID).Select(x => x.retro_date).FirstOrDefault();
            // A forced retro takes the year and month of the first payroll date matching
            // IsForcedRetroPeriod, which is null when none match. Otherwise the first six
            // characters of the employee's retro date are used. Example: run 202405 with retro
            // date 20240215 gives 202402.
            string periodRetro = _forceRetro ? _payroll_date_list.Where(IsForcedRetroPeriod).Select(x => x.year + x.month).FirstOrDefault() : (string.IsNullOrEmpty(retroDate) ? periodRun : retroDate.Substring(0, 6));
            // Both values are yyyyMM strings of equal length, so CompareTo orders them like
            // numbers. A missing or later retro start falls back to the run period.
            if (periodRetro == null || periodRetro.CompareTo(periodRun) > 0) periodRetro = periodRun;
            // Continuing the example, a limitation of 202403 lifts the start from 202402 to
            // 202403, so the pay periods 202403 to 202405 are calculated.
            if (periodRetro.CompareTo(retroLimitation) < 0) periodRetro = retroLimitation;

            GetHistPayrollEmployee(user, periodRetro, periodRun, PYCACHE);
            // LastOrDefault takes the last matching master record in cache order, and it is null
            // if the cache has none.
            user.emp_data = PYCACHE.hr_md_emp_md0001.Where(x => x.landscape == _landscape && x.emp_id == user.EmpID).LastOrDefault();
            // period_year is left unset here and is filled in for each pay period inside the loop.
            user.hr_pay_run = new PayRun
            {
                run_year = periodRun.Substring(0, 4),
                system_period_from = _payroll_date_list.Where(x => x.year + x.month == periodRun).Select(PayrollPeriodStart).FirstOrDefault()
            };

            // Both bounds are inclusive. The ordering by start and then end date matters because
            // each period's cumulation rows feed the next period.
            List<hr_tr_payroll_period> payPeriods = _payroll_date_list.Where(x => (x.year + x.month).CompareTo(periodRetro) >= 0 && (x.year + x.month).CompareTo(periodRun) <= 0)
                .OrderBy(PeriodStartOrder).ThenBy(PeriodEndOrder).ToList();
            // These rows are collected for all periods and written only after the loop, and only
            // when not simulating.
            List<hr_tr0300_new> headerRows = new List<hr_tr0300_new>();
            List<hr_tr0301_new> monthlyRows = new List<hr_tr0301_new>();
            List<hr_tr0301_cum_new> cumRows = new List<hr_tr0301_cum_new>();

            foreach (hr_tr_payroll_period period in payPeriods)
            {
                // The year and month are concatenated, e.g. "2024" + "03" gives "202403".
                employeeScope.periodPay = period.year + period.month;
                PayPeriodScope periodScope = new PayPeriodScope { employeeScope = employeeScope, stStartPeriod = PayrollPeriodStart(period), stEndPeriod = PayrollPeriodEnd(period) };
                // The time management window starts out equal to the payroll window.
                periodScope.stStartPeriod_TM = periodScope.stStartPeriod;
                periodScope.stEndPeriod_TM = periodScope.stEndPeriod;
                periodScope.normalWS = "";
                periodScope.paramUsingTimesheetScheduleInOvertime = "";
                periodScope.numberInfo = CultureInfo.CurrentCulture.NumberFormat;
                // Only the two-digit month is kept, and the year is dropped. Example: 202403
                // becomes 20240301, one month back is 20240201, so the result is "02"; for 202401
                // it is "12".
                periodScope.monthBeforeAwalPeriodPay = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(employeeScope.periodPay + "01").AddMonths(-1)).Substring(4, 2);

                // the personal cache holds the records of one period
                if (payPeriods.Count > 1)
                    PYCACHE.GetPersonalDataCacheFromDB(_landscape, employeeScope.periodPay, new List<string> { user.EmpID }, user.PayGroup, _userId);
                // Parameters are reset and read again for each period. The tax rounding direction
                // keeps its previous value when no parameter is found, and a decimal that cannot
                // be parsed leaves HR_PY_TAX_ROUNDING_DECIMAL at 0.
                InitPayroll();
                SetParamsValue(periodScope.stStartPeriod, periodScope.stEndPeriod);
                HR_PY_TAX_ROUNDING_DIRECTION = SystemParamConf.Where(periodScope.IsTaxRoundingDirectionParam).Select(ParameterValue).FirstOrDefault() ?? HR_PY_TAX_ROUNDING_DIRECTION;
                int.TryParse(SystemParamConf.Where(periodScope.IsTaxRoundingDecimalParam).Select(ParameterValueKey).FirstOrDefault(), out HR_PY_TAX_ROUNDING_DECIMAL);

                PayrollLog periodLog = CreateLog(string.Format("Pay Period {0} ({1} - {2}), Run Period {3}", employeeScope.periodPay, periodScope.stStartPeriod, periodScope.stEndPeriod, periodRun), "icon-book_go");
                periodLog.leaf = false;
                log.children.Add(periodLog);

                //assignment and pay basic valid in the period
                List<hr_md_emp_md0002> empAssignment = PYCACHE.hr_md_emp_md0002.Where(periodScope.IsAssignmentInPeriod).OrderBy(Md0002StartDate).ThenBy(Md0002EndDate).ToList();
                List<hr_md_emp_md0003> payBasic = PYCACHE.hr_md_emp_md0003.Where(periodScope.IsPayBasicInPeriod).OrderBy(Md0003StartDate).ThenBy(Md0003EndDate).ToList();
                // After sorting by start and then end date, the last record is the latest one
                // valid in the period; it is null when there is none.
                periodScope.empAssignmentEffPayPeriod = empAssignment.LastOrDefault();
                periodScope.payBasicEffPayPeriod = payBasic.LastOrDefault();
                user.hr_pay_run.period_year = period.year;
                // A period without an assignment whose status has payroll status is skipped
                // entirely and gets no header, result or cumulation row. Passing this check also
                // guarantees that empAssignmentEffPayPeriod is not null below, while
                // payBasicEffPayPeriod may still be null.
                if (empAssignment.SelectMany(employeeScope.EmpStatusParallel, PairEmployeeStatus).Where(IsPayrollStatus).Select(StatusEmployeeId).FirstOrDefault() == null)
                {
                    periodLog.children.Add(CreateLog("No assignment with payroll status in the pay period", "icon-report_link"));
                    continue;
                }
                periodLog.children.Add(CreateLog(string.Format("Assignment : {0} - {1} - {2}; Pay Basic : {3} - {4}", periodScope.empAssignmentEffPayPeriod.start_date, periodScope.empAssignmentEffPayPeriod.payroll_group, periodScope.empAssignmentEffPayPeriod.employee_status,
                    periodScope.payBasicEffPayPeriod == null ? "" : periodScope.payBasicEffPayPeriod.pay_grade, periodScope.payBasicEffPayPeriod == null ? "" : periodScope.payBasicEffPayPeriod.tax_status), "icon-report_link"));

                //personal work schedule: personal day types before the work schedule calendar
                periodScope.workScheduleGen = PYCACHE.hr_md_emp_md0025.Where(periodScope.IsWorkScheduleUpToTimesheetEnd).OrderBy(Md0025StartDate).ThenBy(Md0025EndDate).ToList();
                periodScope.workScheduleGenProrate = PYCACHE.hr_md_emp_md0025.Where(periodScope.IsWorkScheduleInPeriod).OrderBy(Md0025StartKey).ThenBy(Md0025EndKey).ToList();
                List<hr_md_emp_md0125> personalDayType = PYCACHE.hr_md_emp_md0125.Where(periodScope.IsPersonalDayTypeInPeriod).ToList();
                List<PersonalWorkShedule> wsDay = personalDayType.SelectMany(periodScope.WorkSchedules, PairDayTypeAssignment).SelectMany(DayTypesParallel, PairAssignmentDayType).Where(IsMatchingDayType).Select(ToPersonalWorkSchedule).ToList();
                List<PersonalWorkShedule> wsCal = wsCalConf.SelectMany(periodScope.CalendarWorkSchedules, PairCalendarScheduleAlt).SelectMany(CalendarDayTypesAlt, PairCalendarDayTypeAlt).Where(periodScope.IsCalendarDayInSchedule).Select(ToCalendarWorkScheduleAlt).ToList();
                // A calendar day is kept only if no personal day type has the same date. Example:
                // a personal entry for 20240310 replaces the calendar's 20240310.
                periodScope.personalWorkShedule = wsDay.Concat(wsCal.Where(x => !wsDay.Any(y => y.DateSpecified == x.DateSpecified))).Where(periodScope.IsDayUpToTimesheetEnd).ToList();
                // The same merge is repeated on the period-bound lists, and the result becomes the
                // base schedule workShedule.
                wsDay = personalDayType.SelectMany(periodScope.WorkSchedulesProrate, PairDayTypeAssignmentAlt).SelectMany(DayTypesParallelAlt, PairAssignmentDayTypeAlt).Where(IsMatchingDayTypeAlt).Select(ToPersonalWorkScheduleAlt).ToList();
                wsCal = wsCalConf.SelectMany(periodScope.CalendarWorkSchedulesProrate, PairCalendarSchedule).SelectMany(CalendarDayTypes, PairCalendarDayType).Where(periodScope.IsCalendarDayInPeriod).Select(ToCalendarWorkSchedule).ToList();
                List<PersonalWorkShedule> workShedule = wsDay.Concat(wsCal.Where(x => !wsDay.Any(y => y.DateSpecified == x.DateSpecified))).Where(periodScope.IsDayInPeriod).ToList();

                //prorate for hiring / resignation inside the period
                string prorateMethod = GetPayrollParam(periodScope.stStartPeriod, periodScope.stEndPeriod, "PRORATEMETHOD");
                string prorateBase = GetPayrollParam(periodScope.stStartPeriod, periodScope.stEndPeriod, "PRORATEBASE");
                // Only the first hiring in the period counts. When there is one, the resignation
                // status is looked for after it.
                hr_md_emp_md0002 hiring = empAssignment.Where(periodScope.IsHiringInPeriod).FirstOrDefault();
                Pair<hr_md_emp_md0002, base_cust_ref_emp_status> resign = hiring == null ? empAssignment.SelectMany(employeeScope.EmpStatusWithoutHiring, PairEmployeeStatus).Where(periodScope.IsNonPayrollStatusInPeriod).FirstOrDefault()
                    : empAssignment.SelectMany(employeeScope.EmpStatusAfterHiring, PairEmployeeStatus).Where(periodScope.IsNonPayrollStatusInPeriodAfterHiring).FirstOrDefault();
                // Both counts start at 1, so without hiring or resignation the prorate check below
                // leaves regular pay unchanged.
                decimal workDay = 1;
                decimal baseDay = 1;
                if (hiring != null && resign != null)
                {
                    // When someone is hired and resigns in the same period, working days are
                    // counted between the hiring start and the resignation status date, and the
                    // base is taken as for a hiring.
                    workDay = GetWorkingDayHiringResign(periodScope.personalWorkShedule, resign.x.start_date, periodScope.stEndPeriod, periodScope.stStartPeriod, hiring.start_date, prorateMethod);
                    baseDay = GetBaseProrateHiring(periodScope.personalWorkShedule, workShedule, workShedule, prorateMethod, prorateBase, periodScope.stStartPeriod, periodScope.stEndPeriod);
                }
                else if (hiring != null)
                {
                    workDay = GetWorkingDayHiring(periodScope.personalWorkShedule, workShedule, hiring.start_date, periodScope.stEndPeriod, prorateMethod);
                    baseDay = GetBaseProrateHiring(periodScope.personalWorkShedule, workShedule, workShedule, prorateMethod, prorateBase, periodScope.stStartPeriod, periodScope.stEndPeriod);
                }
                else if (resign != null)
                {
                    // The last working day is the day before the non-payroll status takes effect.
                    // Example: a status start of 20240316 gives 20240315.
                    string lastDay = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(resign.x.start_date).AddDays(-1));
                    workDay = GetWorkingDayResign(periodScope.personalWorkShedule, periodScope.stStartPeriod, lastDay, periodScope.stStartPeriod, prorateMethod);
                    baseDay = GetBaseProrateResign(periodScope.personalWorkShedule, workShedule, prorateMethod, prorateBase, periodScope.stStartPeriod, periodScope.stEndPeriod);
                }

                //regular pay
                periodScope.regularPayroll = GetRegularPayMD(user.EmpID, _landscape, periodScope.stStartPeriod, periodScope.stEndPeriod, user.PeriodType, _userId, PYCACHE);
                // Prorating scales each rate by workDay / baseDay and rounds the amount with "D"
                // to 0 decimals. Example: 6,000,000 × 11 / 22 gives 3,000,000, and a base of 0
                // sets the rate to 0.
                if (workDay != baseDay)
                {
                    periodLog.children.Add(CreateLog(string.Format("Prorate ({0}/{1}) : {2} / {3}", prorateMethod, prorateBase, workDay, baseDay), "icon-report_link"));
                    foreach (WageType item in periodScope.regularPayroll)
                    {
                        item.Rate = baseDay == 0 ? 0 : item.Rate * workDay / baseDay;
                        item.Amount = SolreraRound(item.Number * item.Rate, 0, "D");
                    }
                }
                periodLog.children.Add(CreateLogWageType("Regular Pay", periodScope.regularPayroll));

                //additional pay
                List<WageType> additionalPay = PYCACHE.hr_md_emp_md0005.SelectMany(employeeScope.WageTypeConfForWageEntry, PairWageEntry).Where(periodScope.IsWageEntryInPeriod).OrderBy(WageEntryStartDate).ThenBy(WageEntryEndDate)
                    .Select(ToDecryptedWageType).Select(periodScope.ToWageType).ToList();
                periodLog.children.Add(CreateLogWageType("Additional Pay", additionalPay));

                List<WageType> wtData = new List<WageType>();
                wtData.AddRange(periodScope.regularPayroll);
                wtData.AddRange(additionalPay);

                PayrollLog valuationLog = CreateLog("Valuation", "icon-book_go");
                valuationLog.leaf = false;
                periodLog.children.Add(valuationLog);
                // The I1 valuation runs before I2, and only I2 reads the pay basic records.
                BacaTarifWageTypeI1(periodScope.stStartPeriod, periodScope.stEndPeriod, ref wtData, ref valuationLog, PYCACHE);
                BacaTarifWageTypeI2(periodScope.stStartPeriod, periodScope.stEndPeriod, payBasic, ref wtData, ref valuationLog, PYCACHE);

                //foreign currency into the payroll currency
                if (wtData.Any(HasForeignWageType))
                    GenerateForeignWT(ref wtData, true, convTypeCurrHRPayroll, periodScope.stStartPeriod.Substring(0, 6) + pyDate, defaultCurrPayroll, defaultCurrPayroll, PYCACHE);

                //overtime and absence
                overtimeData = PYCACHE.hr_md_emp_md0016.Where(periodScope.IsOvertimeInWindow).ToList();
                absenceData = PYCACHE.hr_md_emp_md0018.Where(periodScope.IsAbsenceInTimesheetPeriod).ToList();
                // Each overtime entry is paired with every work schedule whose range covers its
                // start date. An entry with no such schedule drops out, and overlapping schedules
                // produce one entry each.
                List<PersonalOvertime> personalOvertime = overtimeData.SelectMany(periodScope.OvertimeWorkSchedules, (x, y) => new Pair<hr_md_emp_md0016, hr_md_emp_md0025>(x, y))
                    .Where(a => a.y.start_date.CompareTo(a.x.start_date) <= 0 && a.y.end_date.CompareTo(a.x.start_date) >= 0).Select(periodScope.ToPersonalOvertime).ToList();
                List<WageType> overtimeWT = GetOvertimeDataWT(periodScope.stStartPeriod, periodScope.stEndPeriod, overtimeBracketConf, wageTypesConf.Where(periodScope.IsWageTypeConfInPeriod).ToList(), personalOvertime, false).ToList();
                wtData.AddRange(overtimeWT);
                periodLog.children.Add(CreateLogWageType(string.Format("Overtime ({0} entries), Absence ({1} entries)", overtimeData.Count, absenceData.Count), overtimeWT));

                //cumulation, then the valuation on it
                periodScope.cumulationWT = GetCumulationWT(wtData, periodScope.stStartPeriod, periodScope.stEndPeriod);
                periodLog.children.Add(CreateLogWageType("Cumulation", periodScope.cumulationWT));
                BacaTarifWageTypeI3(periodScope.cumulationWT, ref wtData, ref valuationLog);

                //jamsostek / pension contributions on their base cumulation
                periodScope.personalJamsostek = jamsPensConf;
                // A configuration matches a rule when its code equals the rule's employer_wt. Each
                // match is then paired with the cumulation wage type whose code equals the rule's
                // base, giving one contribution per match.
                List<WageType> jamsostekWT = wageTypesConf.Where(periodScope.IsWageTypeConfInPeriod).SelectMany(periodScope.JamsostekRules, (x, y) => new Pair<hr_cu0300, base_cust_ref_jamsostek_pension>(x, y)).Where(a => a.x.code == a.y.employer_wt)
                    .SelectMany(periodScope.CumulationWageTypes, (a, z) => new Pair<Pair<hr_cu0300, base_cust_ref_jamsostek_pension>, WageType>(a, z)).Where(a => a.y.Code == a.x.x.@base).Select(periodScope.ToContributionWageType).ToList();
                wtData.AddRange(jamsostekWT);
                periodLog.children.Add(CreateLogWageType("Jamsostek / Pension", jamsostekWT));

                //thr: months of service below a year give its share
                periodScope.thrWTCodeSplit = thrWTCode.Split(',');
                // Only the first wage type whose code appears in the comma-separated list is
                // adjusted.
                periodScope.thrWT = wtData.Where(x => periodScope.thrWTCodeSplit.Contains(x.Code)).FirstOrDefault();
                // The join date is the earliest start date among the join records, and it is null
                // when there is none, which skips the adjustment.
                string joinDate = PYCACHE.hr_md_emp_md0039.Where(employeeScope.IsJoinDateRecord).OrderBy(Md0039StartDate).ThenBy(Md0039EndDate).Select(Md0039StartDate).FirstOrDefault();
                if (periodScope.thrWT != null && joinDate != null)
                {
                    DateTime dtJoin = Converter.DateStrDB8ToDatetime(joinDate);
                    DateTime dtEnd = Converter.DateStrDB8ToDatetime(periodScope.stEndPeriod);
                    // Months are counted by calendar month only, and days are ignored. Example:
                    // join 20230815 and period end 20240331 give 12 × 1 + 3 − 8 = 7, so the rate
                    // becomes rate × 7 / 12; from 12 months upward the rate is unchanged.
                    int masaKerja = (dtEnd.Year - dtJoin.Year) * 12 + dtEnd.Month - dtJoin.Month;
                    if (masaKerja < 12)
                    {
                        periodScope.thrWT.Rate = masaKerja < 0 ? 0 : periodScope.thrWT.Rate * masaKerja / 12;
                        periodScope.thrWT.Amount = SolreraRound(periodScope.thrWT.Number * periodScope.thrWT.Rate, 0, "D");
                    }
                    periodLog.children.Add(CreateLog(LogFromWageType(periodScope.thrWT) + " ==> THR (" + masaKerja + " months)", "icon-report_link"));
                }

                GenerateNumberDynamic(ref wtData, ref valuationLog, periodScope.stEndPeriod, user.EmpID, PYCACHE);
                VerifyAndRoundingWT(ref wtData);
                // After rounding, wage types are grouped by code and summed, so each code enters
                // the tax calculation once.
                wtData = wtData.GroupBy(WageTypeCode).Select(SumWageTypeGroup).ToList();

                //gross up: tax allowances take the tax they name, until it stays the same
                PayrollLog taxLog = CreateLog("PPh 21", "icon-book_go");
                taxLog.leaf = false;
                // Wage types are paired with their configurations, only the taxable net ones with
                // subsidy are kept, and they are processed in gross-up sequence.
                List<Pair<WageType, hr_cu0300>> grossUp = wtData.SelectMany(GetWageTypeConfigurations, CombineWageTypeConfiguration).Where(IsTaxableNetWithSubsidy).OrderBy(GetGrossUpSequence).ToList();
                List<WageType> taxSubsidyWT = grossUp.Select(a => a.x).ToList();
                // Each round recomputes tax and sets every allowance to the tax for its
                // configuration code, stopping when no allowance changed. Example: 0 → 100 (diff
                // 100), 100 → 105 (diff 5), 105 → 105 (diff 0). The loop is capped at 100 rounds
                // and keeps the last values.
                for (int i = 0; i < 100 && grossUp.Count > 0; i++)
                {
                    List<WageType> taxWT = HitungPajak(db, user, employeeScope.periodPay, periodRun, true, empAssignment, payBasic, wtData, taxSubsidyWT, ref taxLog, false, PYCACHE);
                    decimal diff = 0;
                    foreach (Pair<WageType, hr_cu0300> a in grossUp)
                    {
                        // The tax lines whose code equals the configuration code are summed
                        // through CalculateTocTxAmount.
                        decimal tax = taxWT.Where(x => x.Code == a.y.code).Sum(CalculateTocTxAmount);
                        diff += Math.Abs(tax - a.x.Rate);
                        a.x.Rate = tax;
                        a.x.Amount = SolreraRound(a.x.Number * tax, 0, "D");
                    }
                    if (diff == 0) break;
                }
                // The final call, with the flags swapped, produces the list that is logged, stored
                // and compared for retro, rather than wtData itself.
                List<WageType> result = HitungPajak(db, user, employeeScope.periodPay, periodRun, false, empAssignment, payBasic, wtData, taxSubsidyWT, ref taxLog, true, PYCACHE);
                periodLog.children.Add(taxLog);
                periodLog.children.Add(CreateLogWageType("Result", result));

                //results of the period, cumulations from the month before
                headerRows.Add(new hr_tr0300_new { landscape = _landscape, employee_id = user.EmpID, pay_period_year = period.year, pay_period_month = period.month, run_period_year = periodRun.Substring(0, 4), run_period_month = periodRun.Substring(4, 2) });
                // Rates and amounts are stored as invariant-culture strings; the cumulation and
                // retro steps parse them back the same way.
                monthlyRows.AddRange(result.Select(x => new hr_tr0301_new
                {
                    landscape = _landscape, employee_id = user.EmpID, pay_period_year = period.year, pay_period_month = period.month,
                    run_period_year = periodRun.Substring(0, 4), run_period_month = periodRun.Substring(4, 2), wage_type = x.Code,
                    rate = x.Rate.ToString(CultureInfo.InvariantCulture), amount = x.Amount.ToString(CultureInfo.InvariantCulture)
                }));
                periodScope.regularPayroll = result;
                // The rate is this period's amount × percentage / 100. The amount adds the latest
                // stored cumulation for the same cumulation code and wage type in the previous
                // month, or 0 when that is missing or empty. Example: 5,000,000 at 100% plus
                // 10,000,000 gives 15,000,000.
                List<hr_tr0301_cum_new> cumPeriod = cumulationConf.SelectMany(periodScope.CumulationRegularPayroll, (x, y) => new Pair<hr_cu0305, WageType>(x, y)).Where(periodScope.IsCumulationRuleInPeriod).Select(a => new hr_tr0301_cum_new
                {
                    landscape = _landscape, employee_id = user.EmpID, pay_period_year = period.year, pay_period_month = period.month,
                    run_period_year = periodRun.Substring(0, 4), run_period_month = periodRun.Substring(4, 2), wage_type = a.y.Code, cum_wt_code = a.x.wage_type_cum,
                    rate = (a.y.Amount * a.x.percentage.Value / 100).ToString(CultureInfo.InvariantCulture),
                    amount = (a.y.Amount * a.x.percentage.Value / 100 + user.cumPayroll.Where(x => x.cum_wt_code == a.x.wage_type_cum && x.wage_type == a.y.Code && x.pay_period_year == period.year && x.pay_period_month == periodScope.monthBeforeAwalPeriodPay)
                        .OrderByDescending(GetCumulativePayPeriod).ThenByDescending(GetCumulativeRunPeriod).Select(GetCumulativeAmount).Select(x => string.IsNullOrEmpty(x) ? 0 : decimal.Parse(x, CultureInfo.InvariantCulture)).FirstOrDefault()).ToString(CultureInfo.InvariantCulture)
                }).ToList();
                // the next pay period and the tax read them as the latest cumulation
                user.cumPayroll.AddRange(cumPeriod);
                cumRows.AddRange(cumPeriod);

                //retro: difference to the last result of the pay period
                if (employeeScope.periodPay.CompareTo(periodRun) < 0)
                {
                    // Earlier results of this pay period come latest run first, so the lookup
                    // below uses the latest run's amount for each code.
                    List<hr_tr0301_new> prevResult = user.monthlyPayroll.Where(employeeScope.IsPayPeriodResult).OrderByDescending(GetSummaryRunPeriod1).ToList();
                    // Codes that appeared in an earlier result but are missing now are added, so
                    // they are still compared.
                    List<WageType> retroWT = result.Concat(wageTypesConf.Where(x => prevResult.Select(GetRetroWageTypeCode).Contains(x.code) && !result.Any(y => y.Code == x.code)).Select(CreateRetroWageType)).ToList();
                    foreach (WageType item in retroWT)
                    {
                        // Codes without an earlier row are compared with 0. Example: 3,200,000 now
                        // against 3,000,000 before gives a delta of +200,000.
                        decimal delta = item.Amount - prevResult.Where(x => x.wage_type == item.Code).Select(x => decimal.Parse(x.amount, CultureInfo.InvariantCulture)).FirstOrDefault();
                        if (delta != 0)
                            user.WTDeltaRetro.Add(new WageType { Code = item.Code, StartDate = periodScope.stStartPeriod, EndDate = periodScope.stEndPeriod, Description = item.Description, Number = 1, Rate = delta, Amount = delta, Configuration = item.Configuration });
                    }
                }
                else
                {
                    // Only the run period's result becomes WTData, sorted by wage type sequence.
                    user.WTData = result.OrderBy(WageTypeSequence).ToList();
                    periodLog.children.Add(CreateLogWageType("Summary", result.Where(IsSummaryNetIncome).Concat(result.Where(IsSummaryOtherDeduction)).Concat(result.Where(IsSummaryThp)).ToList()));
                    periodLog.children.Add(CreateLog(string.Format("Payslip : Debit {0} - Credit {1} - THP {2}", result.Where(HasDebitAccount).Sum(GetDebitAmount).ToString("###,##0.00"),
                        result.Where(HasCreditAccount).Sum(GetCreditAmount).ToString("###,##0.00"), result.Where(IsPayslipThp).Sum(WageTypeAmount).ToString("###,##0.00")), "icon-report_link"));
                }
            }

            // retro differences are paid in the run period
            List<WageType> retroSum = user.WTDeltaRetro.GroupBy(WageTypeCode).Select(SumWageTypeGroup).ToList();
            if (retroSum.Count > 0)
                log.children.Add(CreateLogWageType("Retro Difference", retroSum));

            // In simulation nothing is deleted or added, but the log is still set and written to
            // the file below.
            if (!simulate)
            {
                // a repeated run replaces the results of its run period
                string runYear = periodRun.Substring(0, 4);
                string runMonth = periodRun.Substring(4, 2);
                // Rows of the run year are loaded and then narrowed in memory with the scope's
                // predicate.
                foreach (hr_tr0300_new item in db.hr_tr0300_new.Where(x => x.landscape == _landscape && x.employee_id == user.EmpID && x.run_period_year == runYear).ToList().Where(employeeScope.IsRunPeriodHeader))
                    db.hr_tr0300_new.DeleteObject(item);
                foreach (hr_tr0301_new item in db.hr_tr0301_new.Where(x => x.landscape == _landscape && x.employee_id == user.EmpID && x.run_period_year == runYear).ToList().Where(employeeScope.IsRunPeriodResult))
                    db.hr_tr0301_new.DeleteObject(item);
                foreach (hr_tr0301_cum_new item in db.hr_tr0301_cum_new.Where(x => x.landscape == _landscape && x.employee_id == user.EmpID && x.run_period_year == runYear).ToList().Where(employeeScope.IsRunPeriodCumulation))
                    db.hr_tr0301_cum_new.DeleteObject(item);
                // Retro rows are matched on the exact run year and month.
                foreach (hr_tr0301_retro_new item in db.hr_tr0301_retro_new.Where(x => x.landscape == _landscape && x.employee_id == user.EmpID && x.run_period_year == runYear && x.run_period_month == runMonth).ToList())
                    db.hr_tr0301_retro_new.DeleteObject(item);
                // This first save sends the deletions to the database before any new row is added.
                db.SaveChanges();

                headerRows.ForEach(db.hr_tr0300_new.AddObject);
                monthlyRows.ForEach(db.hr_tr0301_new.AddObject);
                cumRows.ForEach(db.hr_tr0301_cum_new.AddObject);
                foreach (WageType item in retroSum)
                {
                    // Retro differences are stored with the run period as their pay period as
                    // well.
                    db.hr_tr0301_retro_new.AddObject(new hr_tr0301_retro_new { landscape = _landscape, employee_id = user.EmpID, pay_period_year = runYear, pay_period_month = runMonth, run_period_year = runYear, run_period_month = runMonth, wage_type = item.Code, amount = item.Amount.ToString(CultureInfo.InvariantCulture) });
                }
                db.SaveChanges();
            }

            // the employee's file read by GetPayrollDataUser(emp_id)
            user.LogList = log.children;
            // A failure while writing the file is only logged, so the method still returns
            // normally after the database work.
            try
            {
                string folder = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string xmlFilePath = Path.Combine(folder, string.Format("Payroll_Log_{0}.xml", user.EmpID));
                // The serializer is created once, with WageType as an extra known type, and then
                // reused from the shared cache.
                if (ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollDataUser)) == false)
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(PayrollDataUser)] = new XmlSerializer(typeof(PayrollDataUser), new Type[] { typeof(WageType) });
                }
                ReflectionUtil.Instance.SaveObjectListToXMLFile(ReflectionUtil.CacheXmlSerializer[typeof(PayrollDataUser)], user, xmlFilePath);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
        }

        /// <summary>
        /// A log node listing the wage types of one step; they are kept under its wt_id for
        /// GetWageTypeSpecific.
        /// </summary>
        private PayrollLog CreateLogWageType(string text, List<WageType> wtList)
        {
            PayrollLog node = CreateLog(text, "icon-book_go");
            node.leaf = false;
            // A new GUID for every node keeps each step's wage type list under its own key.
            node.wt_id = Guid.NewGuid().ToString();
            foreach (WageType item in wtList)
            {
                node.children.Add(CreateLog(LogFromWageType(item), "icon-report_link"));
            }
            // ToList passes a separate list, so later additions to wtList do not reach the cached
            // copy, although the WageType items themselves are shared.
            SaveWageTypeCache(wtList.ToList(), node.wt_id);
            return node;
        }
    }
}
