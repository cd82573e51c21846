using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Cumulation wage type codes that HitungPajak compares with hr_tr0301_cum_new.cum_wt_code.
        /// </summary>
        public string cumRegNetIncomeWTCode = "";
        public string cumIrregNetIncomeWTCode = "";
        public string cumBiayaJabRegWTCode = "";
        public string cumBiayaJabIrregWTCode = "";
        public string cumRegGrossIncomeWTCode = "";
        public string cumIrregGrossIncomeWTCode = "";
        public string cumRegTaxWTCode = "";
        public string cumIrregTaxWTCode = "";

        /// <summary>
        /// Start and end date (yyyyMMdd) of the payroll period's row for year and month in
        /// hr_tr_payroll_period, and the end date of that year's last period. The refs stay as they
        /// are when no row is found.
        /// </summary>
        public void getpayrolldate(string payrollPeriod, string year, string month, string option, ref string startDate, ref string endDate, ref string yearEndDate)
        {
            using (ZentaRaEntities db = new ZentaRaEntities())
            {
                var periods = db.hr_tr_payroll_period.Where(x => x.landscape == _landscape && x.payroll_period == payrollPeriod && x.year == year).ToList();
                var row = periods.FirstOrDefault(x => x.month == month);
                if (row == null) return;
                startDate = row.start_date;
                endDate = row.end_date;
                yearEndDate = periods.Max(x => x.end_date);
            }
        }

        /// <summary>
        /// One wage type of the configuration with the given amount as rate and amount.
        /// </summary>
        private static WageType ConvertHr_Cu0300ToWageType(hr_cu0300 conf, decimal amount)
        {
            return new WageType { Code = conf.code, Description = conf.description, Number = 1, Rate = amount, Amount = amount, Flag = "", Configuration = conf };
        }

        /// <summary> run_year, period_year and system_period_from of the employee's run. </summary>
        [Serializable]
        public class PayRun
        {
            public string run_year { get; set; }
            public string period_year { get; set; }
            public string system_period_from { get; set; }
        }

        private sealed partial class EmployeeRunScope
        {
            public HR_PY_SVC_RUN run;
            public PayrollDataUser payrollUser;
            public PayrollDataCache PYCACHE;
            public String periodPay;
        }

        private class OvertimeBracketRow<TWsType, TDayType, TWageType, TDescription, TMin, TMax, TIntervalLow, TIntervalHigh, TConf>
        {
            public TWsType ws_type;
            public TDayType day_type;
            public TWageType wage_type;
            public TDescription description;
            public TMin min;
            public TMax max;
            public TIntervalLow intervallow;
            public TIntervalHigh intervalhigh;
            public TConf conf;
            public OvertimeBracketRow(TWsType ws_type, TDayType day_type, TWageType wage_type, TDescription description, TMin min, TMax max, TIntervalLow intervallow, TIntervalHigh intervalhigh, TConf conf)
            {
                this.ws_type = ws_type; this.day_type = day_type; this.wage_type = wage_type; this.description = description;
                this.min = min; this.max = max; this.intervallow = intervallow; this.intervalhigh = intervalhigh; this.conf = conf;
            }
        }

        private class ConfigurationWageType<TConfig, TWageType>
        {
            public TConfig config;
            public TWageType wageType;
            public ConfigurationWageType(TConfig config, TWageType wageType) { this.config = config; this.wageType = wageType; }
        }

        /// <summary> Public holiday filters: a holiday matches the date of the schedule row it holds. </summary>
        private class DayTypeHolidayFilter
        {
            public Pair<Pair<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> item;
            public bool IsOnDate(hr_tm_public_holiday h) { return h.datespecified == item.x.x.start_date; }
        }

        private class CalendarHolidayFilter
        {
            public Pair<Pair<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> item;
            public bool IsOnDate(hr_tm_public_holiday h) { return h.datespecified == item.x.x.datespecified; }
        }
    }
}
