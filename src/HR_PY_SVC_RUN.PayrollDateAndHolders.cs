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

        private sealed partial class cv
        {
            public HR_PY_SVC_RUN apt;
            public PayrollDataUser payrollUser;
            public PayrollDataCache PYCACHE;
            public String periodPay;
        }

        private class e<A, B>
        {
            public A x;
            public B y;
            public e(A x, B y) { this.x = x; this.y = y; }
        }

        private class cf<A, B, C, D, E, F, G, H, I>
        {
            public A ws_type;
            public B day_type;
            public C wage_type;
            public D description;
            public E min;
            public F max;
            public G intervallow;
            public H intervalhigh;
            public I conf;
            public cf(A ws_type, B day_type, C wage_type, D description, E min, F max, G intervallow, H intervalhigh, I conf)
            {
                this.ws_type = ws_type; this.day_type = day_type; this.wage_type = wage_type; this.description = description;
                this.min = min; this.max = max; this.intervallow = intervallow; this.intervalhigh = intervalhigh; this.conf = conf;
            }
        }

        private class ci<A, B>
        {
            public A config;
            public B wageType;
            public ci(A config, B wageType) { this.config = config; this.wageType = wageType; }
        }

        private class ck<A, B>
        {
            public A bfa;
            public B z;
            public ck(A bfa, B z) { this.bfa = bfa; this.z = z; }
        }

        private class cl<A, B>
        {
            private readonly A a;
            public B z;
            public cl(A a, B z) { this.a = a; this.z = z; }
            public A aou() { return a; }
        }

        private class cm<A, B>
        {
            private readonly A a;
            public B z;
            public cm(A a, B z) { this.a = a; this.z = z; }
            public A aox() { return a; }
        }

        private class cn<A, B>
        {
            private readonly A a;
            public B z;
            public cn(A a, B z) { this.a = a; this.z = z; }
            public A apa() { return a; }
        }

        private class co<A, B>
        {
            private readonly A a;
            public B z;
            public co(A a, B z) { this.a = a; this.z = z; }
            public A apd() { return a; }
        }

        private class cp<A, B>
        {
            private readonly A a;
            public B z;
            public cp(A a, B z) { this.a = a; this.z = z; }
            public A apg() { return a; }
        }

        private class cr<A, B>
        {
            private readonly A a;
            public B z;
            public cr(A a, B z) { this.a = a; this.z = z; }
            public A apl() { return a; }
        }

        /// <summary> Public holiday filters: a holiday matches the date of the schedule row it holds. </summary>
        private class db
        {
            public ck<e<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> atd;
            public bool ate(hr_tm_public_holiday h) { return h.datespecified == atd.bfa.x.start_date; }
        }

        private class dc
        {
            public cl<e<hr_md_emp_md0125, hr_md_emp_md0025>, hr_tm_day_type> atf;
            public bool atg(hr_tm_public_holiday h) { return h.datespecified == atf.aou().x.start_date; }
        }

        private class dd
        {
            public cm<e<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> ath;
            public bool ati(hr_tm_public_holiday h) { return h.datespecified == ath.aox().x.datespecified; }
        }

        private class de
        {
            public cn<e<hr_tm_workschedule_calender, hr_md_emp_md0025>, hr_tm_day_type> atj;
            public bool atk(hr_tm_public_holiday h) { return h.datespecified == atj.apa().x.datespecified; }
        }
    }
}
