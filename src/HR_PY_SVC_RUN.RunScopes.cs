/*
 * Supplies the filters, collection selectors and projections that a payroll run applies to one
 * employee and one pay period. They are kept as methods on two scope objects so they can read
 * shared state instead of taking it as arguments. EmployeeRunScope matches records to the run's
 * employee and to the pay or run period strings, and hands out whole cached reference sets.
 * PayPeriodScope holds the period bounds, schedules, wage lists and parameters that its predicates
 * read. Many predicates take a Pair of two rows, and selectors that ignore their argument and
 * return a full collection let every item be paired with every row, leaving the field matching to
 * the Pair predicates. The fields of PayPeriodScope, employeeScope above all, must be set before
 * its methods run, since the predicates dereference them.
 */
using System;
using System.Web;
using System.Linq;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;
using System.Transactions;
using System.Globalization;
using System.Data.OleDb;
using log4net;

using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        private sealed partial class EmployeeRunScope
        {
            /// <summary>
            /// Ignores x and returns the full cached status set as a parallel query, so each
            /// assignment row can be paired with every status row. The Pair predicates in
            /// PayPeriodScope then compare landscape and status code.
            /// </summary>
            public IEnumerable<base_cust_ref_emp_status> EmpStatusParallel(hr_md_emp_md0002 x)
            {
                return PYCACHE.base_cust_ref_emp_status.AsParallel();
            }

            /// <summary>
            /// Returns every cached wage type configuration regardless of x. IsWageEntryInPeriod is
            /// the predicate that compares an entry's wage_type with the configuration code for
            /// such pairs.
            /// </summary>
            public IEnumerable<hr_cu0300> WageTypeConfForWageEntry(hr_md_emp_md0005 x)
            {
                return PYCACHE.hr_cu0300.AsParallel();
            }

            /// <summary>
            /// These three selectors return the same full configuration set and differ only in the
            /// row type they accept.
            /// </summary>
            public IEnumerable<hr_cu0300> WageTypeConfForCu0311(hr_cu0311 y)
            {
                return PYCACHE.hr_cu0300.AsParallel();
            }

            public IEnumerable<hr_cu0300> WageTypeConfForCu0310(hr_cu0310 y)
            {
                return PYCACHE.hr_cu0300.AsParallel();
            }

            public IEnumerable<hr_cu0300> WageTypeConfForCu0310Alt(hr_cu0310 y)
            {
                return PYCACHE.hr_cu0300.AsParallel();
            }

            /// <summary>
            /// Unlike EmpStatusParallel, this returns the cached set as a plain sequence, so
            /// enumeration stays sequential. The argument is again ignored.
            /// </summary>
            public IEnumerable<base_cust_ref_emp_status> EmpStatusWithoutHiring(hr_md_emp_md0002 x)
            {
                return PYCACHE.base_cust_ref_emp_status;
            }

            /// <summary>
            /// Same body as EmpStatusWithoutHiring, so the two yield identical results.
            /// </summary>
            public IEnumerable<base_cust_ref_emp_status> EmpStatusAfterHiring(hr_md_emp_md0002 x)
            {
                return PYCACHE.base_cust_ref_emp_status;
            }

            /// <summary>
            /// Keeps only records of the run employee whose date_type is exactly "01".
            /// </summary>
            public bool IsJoinDateRecord(hr_md_emp_md0039 a)
            {
                return a.emp_id == payrollUser.EmpID && a.date_type == "01";
            }

            /// <summary>
            /// Reads periodPay as year in its first four characters and month in the next two, so
            /// it must be at least six characters long or Substring throws
            /// ArgumentOutOfRangeException. Both parts must equal the row's strings exactly.
            /// </summary>
            public bool IsPayPeriodResult(hr_tr0301_new x)
            {
                return x.pay_period_month == periodPay.Substring(4, 2) && x.pay_period_year == periodPay.Substring(0, 4);
            }

            /// <summary>
            /// Keeps results from months earlier than the pay month within the same year. With a
            /// pay month of "03", rows for "01" and "02" pass, but "03" and every month of another
            /// year do not. This relies on months being two-digit strings.
            /// </summary>
            public bool IsEarlierPayMonthResult(hr_tr0301_new x)
            {
                return x.pay_period_month.CompareTo(periodPay.Substring(4, 2)) < 0 && x.pay_period_year == periodPay.Substring(0, 4);
            }

            /// <summary>
            /// Identical to IsRunPeriodResult. It matches the run period columns, not the pay
            /// period ones, against PeriodRun's first four (year) and next two (month) characters.
            /// </summary>
            public bool IsRunPeriodResultAlt(hr_tr0301_new x)
            {
                return x.run_period_month == payrollUser.PeriodRun.Substring(4, 2) && x.run_period_year == payrollUser.PeriodRun.Substring(0, 4);
            }

            /// <summary>
            /// Applies the same run period test to header rows.
            /// </summary>
            public bool IsRunPeriodHeader(hr_tr0300_new x)
            {
                return x.run_period_month == payrollUser.PeriodRun.Substring(4, 2) && x.run_period_year == payrollUser.PeriodRun.Substring(0, 4);
            }

            public bool IsRunPeriodResult(hr_tr0301_new x)
            {
                return x.run_period_month == payrollUser.PeriodRun.Substring(4, 2) && x.run_period_year == payrollUser.PeriodRun.Substring(0, 4);
            }

            /// <summary>
            /// Applies the same run period test to cumulation rows, so a change to the period
            /// format must be made in all four run period predicates.
            /// </summary>
            public bool IsRunPeriodCumulation(hr_tr0301_cum_new x)
            {
                return x.run_period_month == payrollUser.PeriodRun.Substring(4, 2) && x.run_period_year == payrollUser.PeriodRun.Substring(0, 4);
            }
        }

        private sealed partial class PayPeriodScope
        {
            /// <summary>
            /// Predicates read the landscape and hiring movement code through employeeScope.run and
            /// the employee id through employeeScope.payrollUser, so this must be set before any of
            /// them runs.
            /// </summary>
            public EmployeeRunScope employeeScope;
            /// <summary>
            /// The pay period bounds are strings compared with CompareTo, so they order correctly
            /// only when they use the same fixed-width layout as the record date strings.
            /// </summary>
            public String stStartPeriod;
            public String stEndPeriod;
            public String monthBeforeAwalPeriodPay;
            public hr_md_emp_md0002 empAssignmentEffPayPeriod;
            public hr_md_emp_md0003 payBasicEffPayPeriod;
            public List<WageType> regularPayroll;
            public NumberFormatInfo numberInfo;
            /// <summary>
            /// When empty, each calendar row is matched against the ws_type of the employee's own
            /// schedule. When set, it overrides that type in the calendar predicates and in
            /// ToPersonalOvertime.
            /// </summary>
            public String normalWS;
            /// <summary>
            /// These are the timesheet window bounds. The timesheet variants of the predicates use
            /// them, and so does IsOvertimeInWindow when paramUsingTimesheetScheduleInOvertime is
            /// "YES".
            /// </summary>
            public String stStartPeriod_TM;
            public String stEndPeriod_TM;
            public List<PersonalWorkShedule> personalWorkShedule;
            public List<hr_md_emp_md0025> workScheduleGen;
            public List<hr_md_emp_md0025> workScheduleGenProrate;
            public String paramUsingTimesheetScheduleInOvertime;
            public List<WageType> cumulationWT;
            public List<base_cust_ref_jamsostek_pension> personalJamsostek;
            public List<base_cust_ref_jamsostek_pension> personalPension;
            public String[] thrWTCodeSplit;
            public WageType thrWT;
            public String prevPayMonth;
            /// <summary>
            /// This overlap test is shared by most predicates here. A record that covers the start
            /// or the end bound returns true at the outer level. The inner return is reached only
            /// when it covers neither, and then it passes only if it lies wholly inside the period.
            /// A record starting before the period and ending inside it covers the start and
            /// passes, while one ending before the period start fails the containment test.
            /// </summary>
            public bool IsWageTypeConfInPeriod(hr_cu0300 x)
            {
                if (x.start_date.CompareTo(stStartPeriod) > 0 || x.end_date.CompareTo(stStartPeriod) < 0)
                {
                    if (x.start_date.CompareTo(stEndPeriod) > 0 || x.end_date.CompareTo(stEndPeriod) < 0)
                    {
                        return x.start_date.CompareTo(stStartPeriod) >= 0 && x.end_date.CompareTo(stEndPeriod) <= 0;
                    }
                }

                return true;
            }

            public bool IsTaxRoundingDirectionParam(base_cust_parameter x)
            {
                // Parameter rows are found by exact name and landscape. They are kept when their
                // validity overlaps the period, in the single-comparison form: start not after the
                // period end and end not before the period start.
                return x.landscape == employeeScope.run._landscape && x.param == "HR_PY_TAX_ROUNDING_DIRECTION" && x.start_date.CompareTo(stEndPeriod) <= 0 && x.end_date.CompareTo(stStartPeriod) >= 0;
            }

            public bool IsTaxRoundingDecimalParam(base_cust_parameter x)
            {
                // Same overlap rule as the direction parameter, for the decimal setting.
                return x.landscape == employeeScope.run._landscape && x.param == "HR_PY_TAX_ROUNDING_DECIMAL" && x.start_date.CompareTo(stEndPeriod) <= 0 && x.end_date.CompareTo(stStartPeriod) >= 0;
            }

            /// <summary>
            /// Adds landscape and employee filters before the nested overlap test of
            /// IsWageTypeConfInPeriod. A row for another employee or landscape returns false
            /// whatever its dates.
            /// </summary>
            public bool IsAssignmentInPeriod(hr_md_emp_md0002 x)
            {
                if (x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID)
                {
                    if (x.start_date.CompareTo(stStartPeriod) > 0 || x.end_date.CompareTo(stStartPeriod) < 0)
                    {
                        if (x.start_date.CompareTo(stEndPeriod) > 0 || x.end_date.CompareTo(stEndPeriod) < 0)
                        {
                            return x.start_date.CompareTo(stStartPeriod) >= 0 && x.end_date.CompareTo(stEndPeriod) <= 0;
                        }
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Same employee filter and overlap test as IsAssignmentInPeriod, applied to pay basic
            /// rows.
            /// </summary>
            public bool IsPayBasicInPeriod(hr_md_emp_md0003 x)
            {
                if (x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID)
                {
                    if (x.start_date.CompareTo(stStartPeriod) > 0 || x.end_date.CompareTo(stStartPeriod) < 0)
                    {
                        if (x.start_date.CompareTo(stEndPeriod) > 0 || x.end_date.CompareTo(stEndPeriod) < 0)
                        {
                            return x.start_date.CompareTo(stStartPeriod) >= 0 && x.end_date.CompareTo(stEndPeriod) <= 0;
                        }
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Needs a wage entry and a configuration of the same code, both in the run landscape.
            /// The entry must lie wholly within the period, while its configuration only has to
            /// overlap it. An entry starting before the period start fails even if its
            /// configuration matches.
            /// </summary>
            public bool IsWageEntryInPeriod(Pair<hr_md_emp_md0005, hr_cu0300> a)
            {
                if (a.x.landscape == employeeScope.run._landscape && a.y.landscape == employeeScope.run._landscape && a.x.wage_type == a.y.code && a.x.emp_id == employeeScope.payrollUser.EmpID && a.x.start_date.CompareTo(stStartPeriod) >= 0 && a.x.end_date.CompareTo(stEndPeriod) <= 0)
                {
                    if (a.y.start_date.CompareTo(stStartPeriod) > 0 || a.y.end_date.CompareTo(stStartPeriod) < 0)
                    {
                        if (a.y.start_date.CompareTo(stEndPeriod) > 0 || a.y.end_date.CompareTo(stEndPeriod) < 0)
                        {
                            return a.y.start_date.CompareTo(stStartPeriod) >= 0 && a.y.end_date.CompareTo(stEndPeriod) <= 0;
                        }
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// When isEncrypted is "1", the stored amount is first passed through SQLUtil.SDE;
            /// otherwise it is parsed as stored. Both paths parse with numberInfo, so a string in
            /// another number format makes Decimal.Parse throw. Rate is the parsed value, and
            /// Amount is Number times that value passed to SolreraRound with 0 and "D". For
            /// example, Number 2 and an amount string of 1500 give Rate 1500 and Amount from
            /// rounding 3000.
            /// </summary>
            public WageType ToWageType(WageTypeDecrypt x)
            {

                return new WageType { Code = x.Code, StartDate = x.StartDate, EndDate = x.EndDate, Description = x.Description, Number = x.Number, Rate = isEncrypted == "1" ? Decimal.Parse(SQLUtil.SDE(x.Amount, "<DECRYPTION_KEY>"), numberInfo) : Decimal.Parse(x.Amount, numberInfo), Amount = isEncrypted == "1" ? SolreraRound((x.Number * Decimal.Parse(SQLUtil.SDE(x.Amount, "<DECRYPTION_KEY>"), numberInfo)), 0, "D") : SolreraRound((x.Number * Decimal.Parse(x.Amount, numberInfo)), 0, "D"), Curr = x.Curr, Flag = x.Flag, Configuration = x.Configuration };
            }

            /// <summary>
            /// Same landscape, employee and overlap filter as IsAssignmentInPeriod. Unlike
            /// IsJoinDateRecord, it does not look at date_type.
            /// </summary>
            public bool IsMd0039InPeriod(hr_md_emp_md0039 x)
            {
                if (x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID)
                {
                    if (x.start_date.CompareTo(stStartPeriod) > 0 || x.end_date.CompareTo(stStartPeriod) < 0)
                    {
                        if (x.start_date.CompareTo(stEndPeriod) > 0 || x.end_date.CompareTo(stEndPeriod) < 0)
                        {
                            return x.start_date.CompareTo(stStartPeriod) >= 0 && x.end_date.CompareTo(stEndPeriod) <= 0;
                        }
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Picks HR_PY_MEGA_TC parameter rows valid at any point of the period, using the same
            /// overlap form as the tax rounding parameters.
            /// </summary>
            public bool IsMegaTcParam(base_cust_parameter x)
            {
                return x.landscape == employeeScope.run._landscape && x.param == "HR_PY_MEGA_TC" && x.start_date.CompareTo(stEndPeriod) <= 0 && x.end_date.CompareTo(stStartPeriod) >= 0;
            }

            /// <summary>
            /// The window runs from the pay period start to stEndPeriod_TM. When the timesheet end
            /// lies after the pay period end, a schedule starting between those two ends still
            /// passes.
            /// </summary>
            public bool IsWorkScheduleUpToTimesheetEnd(hr_md_emp_md0025 x)
            {
                if (x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID)
                {
                    if (x.start_date.CompareTo(stStartPeriod) > 0 || x.end_date.CompareTo(stStartPeriod) < 0)
                    {
                        if (x.start_date.CompareTo(stEndPeriod_TM) > 0 || x.end_date.CompareTo(stEndPeriod_TM) < 0)
                        {
                            return x.start_date.CompareTo(stStartPeriod) >= 0 && x.end_date.CompareTo(stEndPeriod_TM) <= 0;
                        }
                    }

                    return true;
                }

                return false;
            }

            public bool IsWorkScheduleInPeriod(hr_md_emp_md0025 x)
            {
                // This is a plain inclusive overlap and is equivalent to the nested form used in
                // IsAssignmentInPeriod.
                return x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID && x.start_date.CompareTo(stEndPeriod) <= 0 && x.end_date.CompareTo(stStartPeriod) >= 0;
            }

            /// <summary>
            /// Personal day type rows use the direct overlap form with the pay period bounds, plus
            /// landscape and employee filters.
            /// </summary>
            public bool IsPersonalDayTypeInPeriod(hr_md_emp_md0125 x)
            {
                return x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID && x.start_date.CompareTo(stEndPeriod) <= 0 && x.end_date.CompareTo(stStartPeriod) >= 0;
            }

            /// <summary>
            /// Returns the generated schedules for every personal day type row, ignoring x. The
            /// prorate selectors below do the same with workScheduleGenProrate.
            /// </summary>
            public IEnumerable<hr_md_emp_md0025> WorkSchedules(hr_md_emp_md0125 x)
            {
                return workScheduleGen.AsParallel();
            }

            public IEnumerable<hr_md_emp_md0025> WorkSchedulesProrate(hr_md_emp_md0125 x)
            {
                return workScheduleGenProrate.AsParallel();
            }

            public IEnumerable<hr_md_emp_md0025> CalendarWorkSchedulesProrate(hr_tm_workschedule_calender x)
            {
                return workScheduleGenProrate.AsParallel();
            }

            /// <summary>
            /// &amp;&amp; binds tighter than ||, so the first test reads: (type equals the
            /// schedule's ws_type and normalWS is empty) or type equals normalWS. With normalWS
            /// set, only calendar rows of that type pass; with it empty, a row whose type is empty
            /// also passes. The row must then share the day type and have datespecified within the
            /// pay period, both bounds inclusive.
            /// </summary>
            public bool IsCalendarDayInPeriod(Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> a)
            {
                if (a.x.x.workschedule_type == a.x.y.ws_type && normalWS == "" || a.x.x.workschedule_type == normalWS)
                {
                    if ((a.x.x.day_type == a.y.day_type) && (a.x.x.datespecified.CompareTo(stStartPeriod) >= 0 && a.x.x.datespecified.CompareTo(stEndPeriod) <= 0))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Ignores the calendar row and returns the whole generated schedule list as a parallel
            /// query.
            /// </summary>
            public IEnumerable<hr_md_emp_md0025> CalendarWorkSchedules(hr_tm_workschedule_calender x)
            {
                return workScheduleGen.AsParallel();
            }

            /// <summary>
            /// Same type test as IsCalendarDayInPeriod, but the date window depends on normalWS.
            /// When it is empty, the calendar date must lie within the paired schedule record's own
            /// start and end. When it is set, the date must lie within the pay period. In both
            /// cases the day types must match.
            /// </summary>
            public bool IsCalendarDayInSchedule(Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> a)
            {
                if (a.x.x.workschedule_type == a.x.y.ws_type && normalWS == "" || a.x.x.workschedule_type == normalWS)
                {
                    if (((a.x.y.start_date.CompareTo(a.x.x.datespecified) <= 0 && a.x.y.end_date.CompareTo(a.x.x.datespecified) >= 0) && normalWS == "" || (stStartPeriod.CompareTo(a.x.x.datespecified) <= 0 && stEndPeriod.CompareTo(a.x.x.datespecified) >= 0) && normalWS != "") && a.x.x.day_type == a.y.day_type)
                    {
                        return true;
                    }
                }
                return false;
            }

            public IEnumerable<hr_md_emp_md0025> CalendarWorkSchedulesProrateAlt(hr_tm_workschedule_calender x)
            {
                return workScheduleGenProrate.AsParallel();
            }

            /// <summary>
            /// Same rule as IsCalendarDayInSchedule, so a change to one must be mirrored here.
            /// </summary>
            public bool IsCalendarDayInScheduleAlt(Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> a)
            {
                if (a.x.x.workschedule_type == a.x.y.ws_type && normalWS == "" || a.x.x.workschedule_type == normalWS)
                {
                    if (((a.x.y.start_date.CompareTo(a.x.x.datespecified) <= 0 && a.x.y.end_date.CompareTo(a.x.x.datespecified) >= 0) && normalWS == "" || (stStartPeriod.CompareTo(a.x.x.datespecified) <= 0 && stEndPeriod.CompareTo(a.x.x.datespecified) >= 0) && normalWS != "") && a.x.x.day_type == a.y.day_type)
                    {
                        return true;
                    }
                }
                return false;
            }

            public IEnumerable<hr_md_emp_md0025> CalendarWorkSchedulesProrateExtra(hr_tm_workschedule_calender x)
            {
                return workScheduleGenProrate.AsParallel();
            }

            /// <summary>
            /// Same rule as IsCalendarDayInPeriod, with the same precedence between normalWS and
            /// the schedule's ws_type.
            /// </summary>
            public bool IsCalendarDayInPeriodAlt(Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> a)
            {
                if (a.x.x.workschedule_type == a.x.y.ws_type && normalWS == "" || a.x.x.workschedule_type == normalWS)
                {
                    if ((a.x.x.day_type == a.y.day_type) && (a.x.x.datespecified.CompareTo(stStartPeriod) >= 0 && a.x.x.datespecified.CompareTo(stEndPeriod) <= 0))
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool IsDayUpToTimesheetEnd(PersonalWorkShedule x)
            {
                // This ends at the timesheet bound, whereas IsDayInPeriod ends at the pay period end.
                return x.DateSpecified.CompareTo(stStartPeriod) >= 0 && x.DateSpecified.CompareTo(stEndPeriod_TM) <= 0;
            }

            /// <summary>
            /// Both bounds are inclusive, so days equal to stStartPeriod or stEndPeriod are kept.
            /// </summary>
            public bool IsDayInPeriod(PersonalWorkShedule x)
            {
                return x.DateSpecified.CompareTo(stStartPeriod) >= 0 && x.DateSpecified.CompareTo(stEndPeriod) <= 0;
            }

            /// <summary>
            /// Same window as IsWorkScheduleUpToTimesheetEnd, from the pay period start to the
            /// timesheet end, for md0019 rows of the run employee.
            /// </summary>
            public bool IsMd0019UpToTimesheetEnd(hr_md_emp_md0019 x)
            {
                if (x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID)
                {
                    if (x.start_date.CompareTo(stStartPeriod) > 0 || x.end_date.CompareTo(stStartPeriod) < 0)
                    {
                        if (x.start_date.CompareTo(stEndPeriod_TM) > 0 || x.end_date.CompareTo(stEndPeriod_TM) < 0)
                        {
                            return x.start_date.CompareTo(stStartPeriod) >= 0 && x.end_date.CompareTo(stEndPeriod_TM) <= 0;
                        }
                    }

                    return true;
                }

                return false;
            }

            public bool IsMd0019InTimesheetPeriod(hr_md_emp_md0019 x)
            {
                if (x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID)
                {
                    // Both bounds here use the timesheet window, unlike IsMd0019UpToTimesheetEnd,
                    // which starts from the pay period start.
                    if (x.start_date.CompareTo(stStartPeriod_TM) > 0 || x.end_date.CompareTo(stStartPeriod_TM) < 0)
                    {
                        if (x.start_date.CompareTo(stEndPeriod_TM) > 0 || x.end_date.CompareTo(stEndPeriod_TM) < 0)
                        {
                            return x.start_date.CompareTo(stStartPeriod_TM) >= 0 && x.end_date.CompareTo(stEndPeriod_TM) <= 0;
                        }
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Absence rows pass when they overlap the timesheet window, using the same nested form
            /// with both timesheet bounds as IsMd0019InTimesheetPeriod.
            /// </summary>
            public bool IsAbsenceInTimesheetPeriod(hr_md_emp_md0018 x)
            {
                if (x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID)
                {
                    if (x.start_date.CompareTo(stStartPeriod_TM) > 0 || x.end_date.CompareTo(stStartPeriod_TM) < 0)
                    {
                        if (x.start_date.CompareTo(stEndPeriod_TM) > 0 || x.end_date.CompareTo(stEndPeriod_TM) < 0)
                        {
                            return x.start_date.CompareTo(stStartPeriod_TM) >= 0 && x.end_date.CompareTo(stEndPeriod_TM) <= 0;
                        }
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Unlike the overlap tests, overtime must lie wholly inside the window. The timesheet
            /// window applies only when paramUsingTimesheetScheduleInOvertime is exactly "YES"; any
            /// other value, null included, selects the pay period bounds.
            /// </summary>
            public bool IsOvertimeInWindow(hr_md_emp_md0016 x)
            {
                return x.landscape == employeeScope.run._landscape && x.emp_id == employeeScope.payrollUser.EmpID && (x.start_date.CompareTo(stStartPeriod) >= 0 && x.end_date.CompareTo(stEndPeriod) <= 0 && paramUsingTimesheetScheduleInOvertime != "YES" || x.start_date.CompareTo(stStartPeriod_TM) >= 0 && x.end_date.CompareTo(stEndPeriod_TM) <= 0 && paramUsingTimesheetScheduleInOvertime == "YES");
            }

            /// <summary>
            /// Returns the generated list as a plain sequence for each overtime row, ignoring x.
            /// </summary>
            public IEnumerable<hr_md_emp_md0025> OvertimeWorkSchedules(hr_md_emp_md0016 x)
            {
                return workScheduleGen;
            }

            /// <summary>
            /// The schedule type comes from normalWS when it is set and from the paired schedule
            /// row otherwise. The day type and the overtime row itself come from the md0016 side.
            /// </summary>
            public PersonalOvertime ToPersonalOvertime(Pair<hr_md_emp_md0016, hr_md_emp_md0025> a)
            {
                return new PersonalOvertime { wstype = normalWS == "" ? a.y.ws_type : normalWS, daytype = a.x.day_type, overtime_data = a.x };
            }

            /// <summary>
            /// Returns the full personal day list for each overtime item as a parallel query,
            /// ignoring x.
            /// </summary>
            public IEnumerable<PersonalWorkShedule> PersonalWorkShedules(PersonalOvertime x)
            {
                return personalWorkShedule.AsParallel();
            }

            public IEnumerable<WageType> CumulationRegularPayroll(hr_cu0305 x)
            {
                return regularPayroll;
            }

            /// <summary>
            /// Cumulation rules match a wage type by code and must overlap the period. There is no
            /// landscape or employee check here.
            /// </summary>
            public bool IsCumulationRuleInPeriod(Pair<hr_cu0305, WageType> a)
            {
                if (a.x.wage_type == a.y.Code)
                {
                    if (a.x.start_date.CompareTo(stStartPeriod) > 0 || a.x.end_date.CompareTo(stStartPeriod) < 0)
                    {
                        if (a.x.start_date.CompareTo(stEndPeriod) > 0 || a.x.end_date.CompareTo(stEndPeriod) < 0)
                        {
                            return a.x.start_date.CompareTo(stStartPeriod) >= 0 && a.x.end_date.CompareTo(stEndPeriod) <= 0;
                        }
                    }

                    return true;
                }
                return false;
            }

            /// <summary>
            /// A hiring record starts inside the period, bounds inclusive, with the run's hiring
            /// movement type. Its end date, landscape and employee are not checked.
            /// </summary>
            public bool IsHiringInPeriod(hr_md_emp_md0002 x)
            {
                return x.start_date.CompareTo(stEndPeriod) <= 0 && x.start_date.CompareTo(stStartPeriod) >= 0 && x.movement_type == employeeScope.run.move_type_code_hiring;
            }

            /// <summary>
            /// A status row counts when its landscape and status code match and its payroll flag is
            /// null or anything other than 1. It then passes only if its start date or its end date
            /// falls within the period, both bounds inclusive.
            /// </summary>
            public bool IsNonPayrollStatusInPeriod(Pair<hr_md_emp_md0002, base_cust_ref_emp_status> a)
            {
                if (a.x.landscape == a.y.landscape && a.x.employee_status == a.y.emp_status && (a.y.payroll == null || a.y.payroll != 1))
                {
                    return a.x.start_date.CompareTo(stStartPeriod) >= 0 && a.x.start_date.CompareTo(stEndPeriod) <= 0 || a.x.end_date.CompareTo(stStartPeriod) >= 0 && a.x.end_date.CompareTo(stEndPeriod) <= 0;
                }

                return false;
            }
            /// <summary>
            /// Same rule as IsNonPayrollStatusInPeriod, so the two must be changed together.
            /// </summary>
            public bool IsNonPayrollStatusInPeriodAfterHiring(Pair<hr_md_emp_md0002, base_cust_ref_emp_status> a)
            {
                if (a.x.landscape == a.y.landscape && a.x.employee_status == a.y.emp_status && (a.y.payroll == null || a.y.payroll != 1))
                {
                    return a.x.start_date.CompareTo(stStartPeriod) >= 0 && a.x.start_date.CompareTo(stEndPeriod) <= 0 || a.x.end_date.CompareTo(stStartPeriod) >= 0 && a.x.end_date.CompareTo(stEndPeriod) <= 0;
                }

                return false;
            }

            /// <summary>
            /// Returns personalJamsostek for every configuration row as a parallel query, ignoring
            /// x.
            /// </summary>
            public IEnumerable<base_cust_ref_jamsostek_pension> JamsostekRules(hr_cu0300 x)
            {
                return personalJamsostek.AsParallel();
            }

            /// <summary>
            /// Pairs each configuration and rule with every cumulation wage type, whose Rate
            /// ToContributionWageType uses as the base.
            /// </summary>
            public IEnumerable<WageType> CumulationWageTypes(Pair<hr_cu0300, base_cust_ref_jamsostek_pension> a)
            {
                return cumulationWT.AsParallel();
            }

            /// <summary>
            /// A configuration whose code equals the rule's employer_wt takes the employer
            /// percentage; any other takes the employee percentage. Number is that percentage over
            /// 100, and Amount rounds percentage times Rate over 100. For example, 2 percent on a
            /// Rate of 5,000,000 gives Number 0.02 and Amount from rounding 100,000. A null
            /// percentage makes .Value throw InvalidOperationException, and an empty valuation
            /// string makes the Flag index throw.
            /// </summary>
            public WageType ToContributionWageType(Pair<Pair<hr_cu0300, base_cust_ref_jamsostek_pension>, WageType> a)
            {
                return new WageType { Code = a.x.x.code, StartDate = stStartPeriod, EndDate = stEndPeriod, Description = a.x.x.description, Number = a.x.x.code == a.x.y.employer_wt ? a.x.y.employer_percentage.Value / 100 : a.x.y.employee_percentage.Value / 100, Rate = a.y.Rate, Amount = a.x.x.code == a.x.y.employer_wt ? SolreraRound(a.x.y.employer_percentage.Value * a.y.Rate / 100, 0, "D") : SolreraRound(a.x.y.employee_percentage.Value * a.y.Rate / 100, 0, "D"), Configuration = a.x.x, Flag = a.x.x.valuation[0].ToString() };
            }

            /// <summary>
            /// Same selector shape for pension rules, but returned as a plain sequence.
            /// CumulationWageTypesAlt does the same for cumulationWT.
            /// </summary>
            public IEnumerable<base_cust_ref_jamsostek_pension> PensionRules(hr_cu0300 x)
            {
                return personalPension;
            }

            public IEnumerable<WageType> CumulationWageTypesAlt(Pair<hr_cu0300, base_cust_ref_jamsostek_pension> a)
            {
                return cumulationWT;
            }
        }
    }
}
