/*
 * Provides the key selectors, pairing functions, predicates and projections used by the payroll
 * run's LINQ queries over periods, employee records, wage types, overtime brackets and work
 * schedules. Static members only read their arguments. Instance members also read the class's
 * shared state: the forced retro year and month, dayTypeConf and pubHolidayConf, which must be
 * loaded before those members are invoked. A work-schedule row is built in steps: a day-type
 * assignment or calendar row is paired with a schedule record, then with a configured day type,
 * then projected with a public-holiday lookup. Several members exist in identical copies (Key, Alt
 * and Extra variants) and return the same results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.Core.Util;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Period and record dates are returned as stored strings, so any ordering or range check
        /// built on these keys uses string comparison, not date arithmetic.
        /// </summary>
        private static string PayrollPeriodStart(hr_tr_payroll_period period) { return period.start_date; }
        private static string PayrollPeriodEnd(hr_tr_payroll_period period) { return period.end_date; }
        private static string UserEmployeeId(PayrollDataUser user) { return user.EmpID; }
        private static string UserEmployeeIdKey(PayrollDataUser user) { return user.EmpID; }
        /// <summary>
        /// Nullable, so ordering by this key places wage types with no configured sequence together
        /// rather than failing.
        /// </summary>
        private static int? WageTypeSequence(WageType wageType) { return wageType.Configuration.seq; }

        private static string Cu0307EndDate(hr_cu0307 config) { return config.end_date; }
        private static string Cu0307StartDate(hr_cu0307 config) { return config.start_date; }
        private static string Cu0307Value(hr_cu0307 config) { return config.value; }
        private static string Cu0307ValueKey(hr_cu0307 config) { return config.value; }
        /// <summary>
        /// The bracket is x and its wage type configuration is y; ToBracketRow reads them in that
        /// order.
        /// </summary>
        private static Pair<base_cust_ref_overtimebracket, hr_cu0300> PairBracketWithWageType(base_cust_ref_overtimebracket bracket, hr_cu0300 wageType) { return new Pair<base_cust_ref_overtimebracket, hr_cu0300>(bracket, wageType); }
        /// <summary>
        /// Copies bracket fields in a fixed positional order: schedule type, day type, wage type,
        /// configuration description, minimum, maximum, interval low, interval high, then the
        /// configuration itself.
        /// </summary>
        private static OvertimeBracketRow<string, string, string, string, string, string, string, string, hr_cu0300> ToBracketRow(Pair<base_cust_ref_overtimebracket, hr_cu0300> pair) { return new OvertimeBracketRow<string, string, string, string, string, string, string, string, hr_cu0300>(pair.x.wstype, pair.x.daytype, pair.x.wagetype, pair.y.description, pair.x.minimum, pair.x.maximum, pair.x.intervallow, pair.x.intervalhigh, pair.y); }
        /// <summary>
        /// decimal.Parse uses the current culture and throws on a null or non-numeric minimum, so
        /// one bad bracket row stops the whole query.
        /// </summary>
        private static decimal BracketMinimum(OvertimeBracketRow<string, string, string, string, string, string, string, string, hr_cu0300> row) { return decimal.Parse(row.min); }
        private static string WageTypeCode(WageType wageType) { return wageType.Code; }
        /// <summary>
        /// Only Number and Amount are summed; every other field is taken from the first item of the
        /// group. For example, two items with code A, Number 1 and 2 and Amount 10 and 5 give
        /// Number 3 and Amount 15, with Rate taken from the first item. First never fails here
        /// because a GroupBy group always has at least one element.
        /// </summary>
        private static WageType SumWageTypeGroup(IGrouping<string, WageType> group) { return new WageType { Code = group.Key, StartDate = group.Select(item => item.StartDate).First(), EndDate = group.Select(item => item.EndDate).First(), Description = group.Select(item => item.Description).First(), Configuration = group.Select(item => item.Configuration).First(), Number = group.Sum(item => item.Number), Rate = group.Select(item => item.Rate).First(), Amount = group.Sum(item => item.Amount), }; }
        /// <summary>
        /// Both year and month must equal the forced values, so a period matching only the year is
        /// not treated as forced retro.
        /// </summary>
        private bool IsForcedRetroPeriod(hr_tr_payroll_period period) { return period.year == _forceRetroYear && period.month == _forceRetroMonth; }
        private static string PeriodEndKey(hr_tr_payroll_period period) { return period.end_date; }
        private static string PeriodStartKey(hr_tr_payroll_period period) { return period.start_date; }
        private static string PeriodStartOrder(hr_tr_payroll_period period) { return period.start_date; }
        private static string PeriodEndOrder(hr_tr_payroll_period period) { return period.end_date; }
        private static string ParameterValue(base_cust_parameter parameter) { return parameter.val1; }
        private static string ParameterValueKey(base_cust_parameter parameter) { return parameter.val1; }
        private static string Md0002StartDate(hr_md_emp_md0002 record) { return record.start_date; }
        private static string Md0002EndDate(hr_md_emp_md0002 record) { return record.end_date; }
        private static Pair<hr_md_emp_md0002, base_cust_ref_emp_status> PairEmployeeStatus(hr_md_emp_md0002 record, base_cust_ref_emp_status status) { return new Pair<hr_md_emp_md0002, base_cust_ref_emp_status>(record, status); }
        /// <summary>
        /// Three conditions must hold: the record and the status reference share a landscape, the
        /// status codes are equal, and the reference's payroll flag is exactly 1. Any other payroll
        /// value excludes the employee.
        /// </summary>
        private static bool IsPayrollStatus(Pair<hr_md_emp_md0002, base_cust_ref_emp_status> pair) { return pair.x.landscape == pair.y.landscape && pair.x.employee_status == pair.y.emp_status && pair.y.payroll == 1; }
        private static string StatusEmployeeId(Pair<hr_md_emp_md0002, base_cust_ref_emp_status> pair) { return pair.x.emp_id; }
        private static string Md0003StartDate(hr_md_emp_md0003 record) { return record.start_date; }
        private static string Md0003EndDate(hr_md_emp_md0003 record) { return record.end_date; }
        /// <summary>
        /// A null, empty or whitespace-only foreign wage type counts as absent. IsForeignWageType
        /// applies the same test.
        /// </summary>
        private static bool HasForeignWageType(WageType wageType) { return !string.IsNullOrWhiteSpace(wageType.Configuration.wt_foreign); }

        private static Pair<hr_md_emp_md0005, hr_cu0300> PairWageEntry(hr_md_emp_md0005 entry, hr_cu0300 config) { return new Pair<hr_md_emp_md0005, hr_cu0300>(entry, config); }
        private static string WageEntryStartDate(Pair<hr_md_emp_md0005, hr_cu0300> pair) { return pair.x.start_date; }
        private static string WageEntryEndDate(Pair<hr_md_emp_md0005, hr_cu0300> pair) { return pair.x.end_date; }
        private static WageTypeDecrypt ToDecryptedWageType(Pair<hr_md_emp_md0005, hr_cu0300> pair)
        {
            // Dates, code, number, amount and currency come from the employee entry (x), and
            // description and configuration come from the wage type configuration (y). Flag is the
            // first character of valuation, so an empty valuation throws
            // ArgumentOutOfRangeException and a null one throws NullReferenceException.
            return new WageTypeDecrypt()
            {
                StartDate = pair.x.start_date,
                EndDate = pair.x.end_date,
                Code = pair.x.wage_type,
                Description = pair.y.description,
                Number = pair.x.number,
                Amount = pair.x.amount,
                Curr = pair.x.currency,
                Flag = pair.y.valuation.Substring(0, 1),
                Configuration = pair.y
            };
        }
        private static string WageTypeCodeKey(WageType wageType) { return wageType.Code; }
        private static decimal WageTypeAmount(WageType wageType) { return wageType.Amount; }
        private static bool IsForeignWageType(WageType wageType) { return !string.IsNullOrWhiteSpace(wageType.Configuration.wt_foreign); }
        private static string Md0039StartDate(hr_md_emp_md0039 record) { return record.start_date; }
        private static string Md0039EndDate(hr_md_emp_md0039 record) { return record.end_date; }
        private static ConfigurationWageType<hr_cu0311, hr_cu0300> PairCu0311WithWageType(hr_cu0311 config, hr_cu0300 wageType) { return new ConfigurationWageType<hr_cu0311, hr_cu0300>(config, wageType); }
        private static string Md0025StartDate(hr_md_emp_md0025 record) { return record.start_date; }
        private static string Md0025EndDate(hr_md_emp_md0025 record) { return record.end_date; }
        private static string Md0025StartKey(hr_md_emp_md0025 record) { return record.start_date; }
        private static string Md0025EndKey(hr_md_emp_md0025 record) { return record.end_date; }
        private static Pair<hr_md_emp_md0125, hr_md_emp_md0025> PairDayTypeAssignment(hr_md_emp_md0125 dayType, hr_md_emp_md0025 schedule) { return new Pair<hr_md_emp_md0125, hr_md_emp_md0025>(dayType, schedule); }
        /// <summary>
        /// The pair argument is ignored and every configured day type is returned. A per-item
        /// selector of this shape combines each pair with all day types, which IsMatchingDayType
        /// can then narrow. AsParallel does not keep source order unless the query asks for it.
        /// </summary>
        private IEnumerable<hr_tm_day_type> DayTypesParallel(Pair<hr_md_emp_md0125, hr_md_emp_md0025> pair) { return dayTypeConf.AsParallel(); }
        private static Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> PairAssignmentDayType(Pair<hr_md_emp_md0125, hr_md_emp_md0025> pair, hr_tm_day_type dayType) { return new Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type>(pair, dayType); }
        /// <summary>
        /// item.x.x is the day-type assignment, item.x.y the schedule record and item.y the
        /// configured day type. It matches when the assignment's start lies inside the schedule's
        /// range, with both ends inclusive, and the day type codes are equal. An assignment
        /// starting exactly on the schedule's end date still matches.
        /// </summary>
        private static bool IsMatchingDayType(Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> item) { return item.x.y.start_date.CompareTo(item.x.x.start_date) <= 0 && item.x.y.end_date.CompareTo(item.x.x.start_date) >= 0 && item.x.x.day_type == item.y.day_type; }
        private PersonalWorkShedule ToPersonalWorkSchedule(Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> item)
        {
            // The filter object carries the item so that its IsOnDate predicate can be passed to
            // Where over pubHolidayConf.
            var holidayFilter = new DayTypeHolidayFilter { item = item };
            // The date comes from the assignment and the schedule type from the schedule record.
            // PublicHoliday is the first holiday the filter accepts, or the default value when
            // none is found.
            return new PersonalWorkShedule() { DateSpecified = holidayFilter.item.x.x.start_date, WorkSheduleType = holidayFilter.item.x.y.ws_type, DayType = holidayFilter.item.y, PublicHoliday = pubHolidayConf.Where(holidayFilter.IsOnDate).FirstOrDefault() };
        }
        /// <summary>
        /// The Alt members repeat their counterparts above line for line, and they must stay in
        /// step so both paths build the same schedule rows.
        /// </summary>
        private static Pair<hr_md_emp_md0125, hr_md_emp_md0025> PairDayTypeAssignmentAlt(hr_md_emp_md0125 dayType, hr_md_emp_md0025 schedule) { return new Pair<hr_md_emp_md0125, hr_md_emp_md0025>(dayType, schedule); }
        private IEnumerable<hr_tm_day_type> DayTypesParallelAlt(Pair<hr_md_emp_md0125, hr_md_emp_md0025> pair) { return dayTypeConf.AsParallel(); }
        private static Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> PairAssignmentDayTypeAlt(Pair<hr_md_emp_md0125, hr_md_emp_md0025> pair, hr_tm_day_type dayType) { return new Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type>(pair, dayType); }
        /// <summary>
        /// Same rule as IsMatchingDayType. The ranges and the day type code must match in the same
        /// way, or the two variants will build different schedules for one employee.
        /// </summary>
        private static bool IsMatchingDayTypeAlt(Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> item) { return item.x.y.start_date.CompareTo(item.x.x.start_date) <= 0 && item.x.y.end_date.CompareTo(item.x.x.start_date) >= 0 && item.x.x.day_type == item.y.day_type; }
        /// <summary>
        /// Same projection as ToPersonalWorkSchedule: the assignment date, the schedule's type, the
        /// matched day type and the first accepted holiday.
        /// </summary>
        private PersonalWorkShedule ToPersonalWorkScheduleAlt(Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> item)
        {
            var holidayFilter = new DayTypeHolidayFilter { item = item };
            return new PersonalWorkShedule() { DateSpecified = holidayFilter.item.x.x.start_date, WorkSheduleType = holidayFilter.item.x.y.ws_type, DayType = holidayFilter.item.y, PublicHoliday = pubHolidayConf.Where(holidayFilter.IsOnDate).FirstOrDefault() };
        }
        /// <summary>
        /// The calendar row is x and the employee schedule record is y.
        /// </summary>
        private static Pair<hr_tm_workschedule_calender, hr_md_emp_md0025> PairCalendarSchedule(hr_tm_workschedule_calender calendar, hr_md_emp_md0025 schedule) { return new Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>(calendar, schedule); }
        /// <summary>
        /// The pair is ignored and every configured day type is returned. Unlike the assignment
        /// path, there is no AsParallel, so the sequence keeps its configured order.
        /// </summary>
        private IEnumerable<hr_tm_day_type> CalendarDayTypes(Pair<hr_tm_workschedule_calender, hr_md_emp_md0025> pair) { return dayTypeConf; }
        private static Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> PairCalendarDayType(Pair<hr_tm_workschedule_calender, hr_md_emp_md0025> pair, hr_tm_day_type dayType) { return new Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type>(pair, dayType); }
        /// <summary>
        /// Unlike ToPersonalWorkSchedule, both the date and the schedule type come from the
        /// calendar row. The schedule record in item.x.y is carried along but not read here.
        /// </summary>
        private PersonalWorkShedule ToCalendarWorkSchedule(Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> item)
        {
            // CalendarHolidayFilter plays the same role for calendar items that
            // DayTypeHolidayFilter plays for assignments.
            var holidayFilter = new CalendarHolidayFilter { item = item };
            return new PersonalWorkShedule() { DateSpecified = holidayFilter.item.x.x.datespecified, WorkSheduleType = holidayFilter.item.x.x.workschedule_type, DayType = holidayFilter.item.y, PublicHoliday = pubHolidayConf.Where(holidayFilter.IsOnDate).FirstOrDefault() };
        }
        /// <summary>
        /// Identical copies of the calendar pairing, day-type source and projection above.
        /// </summary>
        private static Pair<hr_tm_workschedule_calender, hr_md_emp_md0025> PairCalendarScheduleAlt(hr_tm_workschedule_calender calendar, hr_md_emp_md0025 schedule) { return new Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>(calendar, schedule); }
        private IEnumerable<hr_tm_day_type> CalendarDayTypesAlt(Pair<hr_tm_workschedule_calender, hr_md_emp_md0025> pair) { return dayTypeConf; }
        private static Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> PairCalendarDayTypeAlt(Pair<hr_tm_workschedule_calender, hr_md_emp_md0025> pair, hr_tm_day_type dayType) { return new Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type>(pair, dayType); }
        private PersonalWorkShedule ToCalendarWorkScheduleAlt(Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> item)
        {
            var holidayFilter = new CalendarHolidayFilter { item = item };
            return new PersonalWorkShedule() { DateSpecified = holidayFilter.item.x.x.datespecified, WorkSheduleType = holidayFilter.item.x.x.workschedule_type, DayType = holidayFilter.item.y, PublicHoliday = pubHolidayConf.Where(holidayFilter.IsOnDate).FirstOrDefault() };
        }
        /// <summary>
        /// A further identical copy of the calendar pairing and of the ordered, non-parallel
        /// day-type source.
        /// </summary>
        private static Pair<hr_tm_workschedule_calender, hr_md_emp_md0025> PairCalendarScheduleExtra(hr_tm_workschedule_calender calendar, hr_md_emp_md0025 schedule) { return new Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>(calendar, schedule); }
        private IEnumerable<hr_tm_day_type> CalendarDayTypesExtra(Pair<hr_tm_workschedule_calender, hr_md_emp_md0025> pair) { return dayTypeConf; }
    }
}
