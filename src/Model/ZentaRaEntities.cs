/*
 * An Entity Framework ObjectContext over the ZentaRa model that exposes one ObjectSet per entity
 * class plus a single function import. A caller creates a context, queries or changes rows through
 * the set properties, and then persists tracked changes through the context's SaveChanges. The
 * properties share this one context's state, so entities loaded through any set are tracked
 * together until the context is disposed.
 */
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;

namespace SoldeVex.ZentaRa.Product.Core.DataComponent
{
    /// <summary> The EF object context over the ZentaRa model (Model/ZentaRa.csdl/.ssdl/.msl). </summary>
    public class ZentaRaEntities : ObjectContext
    {
        /// <summary>
        /// "name=ZentaRaEntities" makes EF read the connection string of that name from the
        /// application configuration, and it must be an EntityClient string that points to the
        /// model metadata. The second argument sets the default container name, which
        /// CreateObjectSet&lt;T&gt;() uses to find entity sets.
        /// </summary>
        public ZentaRaEntities() : base("name=ZentaRaEntities", "ZentaRaEntities") { }

        /// <summary> Function import ExecuteSQL: runs the given SQL text in the database. </summary>
        public int ExecuteSQL(string sql)
        {
            // The text is passed unchanged as the value of the SQL parameter. ExecuteFunction
            // without a result type returns the number of rows affected as reported by the store,
            // and it throws if the container has no function import named ExecuteSQL.
            return ExecuteFunction("ExecuteSQL", new ObjectParameter("SQL", sql));
        }

        /// <summary>
        /// Each getter calls CreateObjectSet&lt;T&gt;() again and returns a fresh ObjectSet bound
        /// to this same context. It throws unless the default container has exactly one entity set
        /// of type T.
        /// </summary>
        public ObjectSet<base_cust_parameter> base_cust_parameter { get { return CreateObjectSet<base_cust_parameter>(); } }
        public ObjectSet<base_cust_ref_companycode> base_cust_ref_companycode { get { return CreateObjectSet<base_cust_ref_companycode>(); } }
        public ObjectSet<base_cust_ref_currency> base_cust_ref_currency { get { return CreateObjectSet<base_cust_ref_currency>(); } }
        public ObjectSet<base_cust_ref_currency_convert_type> base_cust_ref_currency_convert_type { get { return CreateObjectSet<base_cust_ref_currency_convert_type>(); } }
        public ObjectSet<base_cust_ref_currency_rate> base_cust_ref_currency_rate { get { return CreateObjectSet<base_cust_ref_currency_rate>(); } }
        public ObjectSet<base_cust_ref_emp_area> base_cust_ref_emp_area { get { return CreateObjectSet<base_cust_ref_emp_area>(); } }
        public ObjectSet<base_cust_ref_emp_office> base_cust_ref_emp_office { get { return CreateObjectSet<base_cust_ref_emp_office>(); } }
        public ObjectSet<base_cust_ref_emp_status> base_cust_ref_emp_status { get { return CreateObjectSet<base_cust_ref_emp_status>(); } }
        public ObjectSet<base_cust_ref_emp_type> base_cust_ref_emp_type { get { return CreateObjectSet<base_cust_ref_emp_type>(); } }
        public ObjectSet<base_cust_ref_jamsostek_pension> base_cust_ref_jamsostek_pension { get { return CreateObjectSet<base_cust_ref_jamsostek_pension>(); } }
        public ObjectSet<base_cust_ref_mov_reason> base_cust_ref_mov_reason { get { return CreateObjectSet<base_cust_ref_mov_reason>(); } }
        public ObjectSet<base_cust_ref_overtimebracket> base_cust_ref_overtimebracket { get { return CreateObjectSet<base_cust_ref_overtimebracket>(); } }
        public ObjectSet<base_cust_ref_pay_grade> base_cust_ref_pay_grade { get { return CreateObjectSet<base_cust_ref_pay_grade>(); } }
        public ObjectSet<base_cust_ref_payroll_group> base_cust_ref_payroll_group { get { return CreateObjectSet<base_cust_ref_payroll_group>(); } }
        public ObjectSet<base_cust_ref_payroll_group_period> base_cust_ref_payroll_group_period { get { return CreateObjectSet<base_cust_ref_payroll_group_period>(); } }
        public ObjectSet<base_cust_ref_tax_status> base_cust_ref_tax_status { get { return CreateObjectSet<base_cust_ref_tax_status>(); } }
        /// <summary>
        /// Querying this set materializes the full file_data byte array of every row returned.
        /// </summary>
        public ObjectSet<base_sys_filedata> base_sys_filedata { get { return CreateObjectSet<base_sys_filedata>(); } }
        /// <summary>
        /// The hr_cu sets follow the same pattern: each getter builds a new ObjectSet over this
        /// context, sharing its change tracking.
        /// </summary>
        public ObjectSet<hr_cu0300> hr_cu0300 { get { return CreateObjectSet<hr_cu0300>(); } }
        public ObjectSet<hr_cu0301> hr_cu0301 { get { return CreateObjectSet<hr_cu0301>(); } }
        public ObjectSet<hr_cu0301_01> hr_cu0301_01 { get { return CreateObjectSet<hr_cu0301_01>(); } }
        public ObjectSet<hr_cu0302> hr_cu0302 { get { return CreateObjectSet<hr_cu0302>(); } }
        public ObjectSet<hr_cu0303> hr_cu0303 { get { return CreateObjectSet<hr_cu0303>(); } }
        /// <summary>
        /// hr_cu0304 and hr_cu0304_summary are separate entity types with separate sets, so a
        /// change to one is not reflected in the other.
        /// </summary>
        public ObjectSet<hr_cu0304> hr_cu0304 { get { return CreateObjectSet<hr_cu0304>(); } }
        public ObjectSet<hr_cu0304_summary> hr_cu0304_summary { get { return CreateObjectSet<hr_cu0304_summary>(); } }
        public ObjectSet<hr_cu0305> hr_cu0305 { get { return CreateObjectSet<hr_cu0305>(); } }
        public ObjectSet<hr_cu0307> hr_cu0307 { get { return CreateObjectSet<hr_cu0307>(); } }
        public ObjectSet<hr_cu0310> hr_cu0310 { get { return CreateObjectSet<hr_cu0310>(); } }
        public ObjectSet<hr_cu0311> hr_cu0311 { get { return CreateObjectSet<hr_cu0311>(); } }
        public ObjectSet<hr_cu0312> hr_cu0312 { get { return CreateObjectSet<hr_cu0312>(); } }
        public ObjectSet<hr_cust_bnft_loantype> hr_cust_bnft_loantype { get { return CreateObjectSet<hr_cust_bnft_loantype>(); } }
        public ObjectSet<hr_cust_md_conf_sub> hr_cust_md_conf_sub { get { return CreateObjectSet<hr_cust_md_conf_sub>(); } }
        /// <summary>
        /// The per-employee hr_md_emp sets all carry emp_id and landscape, so they can be joined on
        /// those two columns in a LINQ query against this context.
        /// </summary>
        public ObjectSet<hr_md_emp_md0001> hr_md_emp_md0001 { get { return CreateObjectSet<hr_md_emp_md0001>(); } }
        public ObjectSet<hr_md_emp_md0002> hr_md_emp_md0002 { get { return CreateObjectSet<hr_md_emp_md0002>(); } }
        public ObjectSet<hr_md_emp_md0003> hr_md_emp_md0003 { get { return CreateObjectSet<hr_md_emp_md0003>(); } }
        public ObjectSet<hr_md_emp_md0004> hr_md_emp_md0004 { get { return CreateObjectSet<hr_md_emp_md0004>(); } }
        public ObjectSet<hr_md_emp_md0005> hr_md_emp_md0005 { get { return CreateObjectSet<hr_md_emp_md0005>(); } }
        public ObjectSet<hr_md_emp_md0015> hr_md_emp_md0015 { get { return CreateObjectSet<hr_md_emp_md0015>(); } }
        public ObjectSet<hr_md_emp_md0016> hr_md_emp_md0016 { get { return CreateObjectSet<hr_md_emp_md0016>(); } }
        public ObjectSet<hr_md_emp_md0017> hr_md_emp_md0017 { get { return CreateObjectSet<hr_md_emp_md0017>(); } }
        public ObjectSet<hr_md_emp_md0018> hr_md_emp_md0018 { get { return CreateObjectSet<hr_md_emp_md0018>(); } }
        public ObjectSet<hr_md_emp_md0019> hr_md_emp_md0019 { get { return CreateObjectSet<hr_md_emp_md0019>(); } }
        public ObjectSet<hr_md_emp_md0025> hr_md_emp_md0025 { get { return CreateObjectSet<hr_md_emp_md0025>(); } }
        public ObjectSet<hr_md_emp_md0033> hr_md_emp_md0033 { get { return CreateObjectSet<hr_md_emp_md0033>(); } }
        public ObjectSet<hr_md_emp_md0035> hr_md_emp_md0035 { get { return CreateObjectSet<hr_md_emp_md0035>(); } }
        public ObjectSet<hr_md_emp_md0039> hr_md_emp_md0039 { get { return CreateObjectSet<hr_md_emp_md0039>(); } }
        public ObjectSet<hr_md_emp_md0125> hr_md_emp_md0125 { get { return CreateObjectSet<hr_md_emp_md0125>(); } }
        public ObjectSet<hr_md_orm_object> hr_md_orm_object { get { return CreateObjectSet<hr_md_orm_object>(); } }
        /// <summary>
        /// The time-management sets hold day types and dates as strings, so any date filtering in
        /// LINQ compares text.
        /// </summary>
        public ObjectSet<hr_tm_day_type> hr_tm_day_type { get { return CreateObjectSet<hr_tm_day_type>(); } }
        public ObjectSet<hr_tm_public_holiday> hr_tm_public_holiday { get { return CreateObjectSet<hr_tm_public_holiday>(); } }
        public ObjectSet<hr_tm_workschedule_calender> hr_tm_workschedule_calender { get { return CreateObjectSet<hr_tm_workschedule_calender>(); } }
        /// <summary>
        /// The hr_tr sets store period months, years and amounts as strings, so sums over amount
        /// cannot be pushed to the database without a conversion.
        /// </summary>
        public ObjectSet<hr_tr0300_new> hr_tr0300_new { get { return CreateObjectSet<hr_tr0300_new>(); } }
        public ObjectSet<hr_tr0301_cum_new> hr_tr0301_cum_new { get { return CreateObjectSet<hr_tr0301_cum_new>(); } }
        public ObjectSet<hr_tr0301_new> hr_tr0301_new { get { return CreateObjectSet<hr_tr0301_new>(); } }
        public ObjectSet<hr_tr0301_retro_new> hr_tr0301_retro_new { get { return CreateObjectSet<hr_tr0301_retro_new>(); } }
        public ObjectSet<hr_tr0302> hr_tr0302 { get { return CreateObjectSet<hr_tr0302>(); } }
        public ObjectSet<hr_tr_payroll_group_maintenance> hr_tr_payroll_group_maintenance { get { return CreateObjectSet<hr_tr_payroll_group_maintenance>(); } }
        /// <summary>
        /// Because every property returns a set on this one context, an entity added through any of
        /// them is inserted by the context's next SaveChanges.
        /// </summary>
        public ObjectSet<hr_tr_payroll_period> hr_tr_payroll_period { get { return CreateObjectSet<hr_tr_payroll_period>(); } }
    }
}
