/*
 * Plain data classes, one per table named in each summary, that the ZentaRaEntities object context
 * materializes, tracks and saves; they hold only auto-properties and no logic. Most carry a
 * landscape string next to their own columns, and many rows have a validity span in start_date and
 * end_date. Dates, periods and many amounts are strings, so the code that reads these rows must
 * parse them before doing date or numeric work. Entity Framework matches these classes and
 * properties to the model by name, so renaming or retyping one changes what the context can read
 * and save.
 */
namespace SoldeVex.ZentaRa.Product.Core.DataComponent
{
    /// <summary> Table base_cust_parameter </summary>
    public class base_cust_parameter
    {
        /// <summary>
        /// Each row holds a param name and its text value in val1, valid from start_date to
        /// end_date; the bounds are strings, so any range test depends on the text format stored in
        /// the database.
        /// </summary>
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string param { get; set; }
        public string start_date { get; set; }
        public string val1 { get; set; }
    }

    /// <summary> Table base_cust_ref_companycode </summary>
    public class base_cust_ref_companycode
    {
        /// <summary>
        /// Only description and landscape are mapped here, so code reading this type gets no other
        /// column of the row.
        /// </summary>
        public string description { get; set; }
        public string landscape { get; set; }
    }

    /// <summary> Table base_cust_ref_currency </summary>
    public class base_cust_ref_currency
    {
        /// <summary>
        /// Pairs a currency_id with its display currency_name within a landscape.
        /// </summary>
        public string currency_id { get; set; }
        public string currency_name { get; set; }
        public string landscape { get; set; }
    }

    /// <summary> Table base_cust_ref_currency_convert_type </summary>
    public class base_cust_ref_currency_convert_type
    {
        /// <summary>
        /// landscape is the only mapped property, so a row of this type carries nothing else.
        /// </summary>
        public string landscape { get; set; }
    }

    /// <summary> Table base_cust_ref_currency_rate </summary>
    public class base_cust_ref_currency_rate
    {
        /// <summary>
        /// Both amounts are nullable; C# arithmetic with a null decimal? yields null rather than
        /// throwing, so a rate built from a row with a missing amount silently becomes null.
        /// </summary>
        public decimal? amount1 { get; set; }
        public decimal? amount2 { get; set; }
        /// <summary>
        /// The spelling convertion_type is the mapped name and has to stay as written to keep
        /// matching the model.
        /// </summary>
        public string convertion_type { get; set; }
        public string curr1 { get; set; }
        public string curr2 { get; set; }
        /// <summary>
        /// The rate date is text, not DateTime, so picking the rate for a day needs parsing or a
        /// string comparison that relies on the stored format.
        /// </summary>
        public string date_rate { get; set; }
        public string landscape { get; set; }
    }

    /// <summary> Table base_cust_ref_emp_area </summary>
    public class base_cust_ref_emp_area
    {
        /// <summary>
        /// Maps an emp_area code to its description per landscape.
        /// </summary>
        public string description { get; set; }
        public string emp_area { get; set; }
        public string landscape { get; set; }
    }

    /// <summary> Table base_cust_ref_emp_office </summary>
    public class base_cust_ref_emp_office
    {
        /// <summary>
        /// xid and tax_office are both plain strings.
        /// </summary>
        public string landscape { get; set; }
        public string tax_office { get; set; }
        public string xid { get; set; }
    }

    /// <summary> Table base_cust_ref_emp_status </summary>
    public class base_cust_ref_emp_status
    {
        /// <summary>
        /// payroll is a nullable int, so a status row can exist with no payroll value set.
        /// </summary>
        public string emp_status { get; set; }
        public string landscape { get; set; }
        public int? payroll { get; set; }
    }

    /// <summary> Table base_cust_ref_emp_type </summary>
    public class base_cust_ref_emp_type
    {
        /// <summary>
        /// Every column here is a string, including status and reason.
        /// </summary>
        public string emp_type_final { get; set; }
        public string landscape { get; set; }
        public string reason { get; set; }
        public string status { get; set; }
    }

    /// <summary> Table base_cust_ref_jamsostek_pension </summary>
    public class base_cust_ref_jamsostek_pension
    {
        /// <summary>
        /// Both percentages are nullable, so a pension row can lack either share.
        /// </summary>
        public decimal? employee_percentage { get; set; }
        public decimal? employer_percentage { get; set; }
        public string employer_wt { get; set; }
        public string landscape { get; set; }
    }

    /// <summary> Table base_cust_ref_mov_reason </summary>
    public class base_cust_ref_mov_reason
    {
        /// <summary>
        /// final, status and type are strings.
        /// </summary>
        public string final { get; set; }
        public string landscape { get; set; }
        public string reason { get; set; }
        public string status { get; set; }
        public string type { get; set; }
    }

    /// <summary> Table base_cust_ref_overtimebracket </summary>
    public class base_cust_ref_overtimebracket
    {
        /// <summary>
        /// All bracket bounds are strings, so comparing them without parsing orders by text: "10"
        /// sorts before "9", and a value of 9 would wrongly fall outside a bracket from "10"
        /// upward.
        /// </summary>
        public string daytype { get; set; }
        public string intervalhigh { get; set; }
        public string intervallow { get; set; }
        public string landscape { get; set; }
        public string maximum { get; set; }
        public string minimum { get; set; }
        public string wagetype { get; set; }
        public string wstype { get; set; }
    }

    /// <summary> Table base_cust_ref_pay_grade </summary>
    public class base_cust_ref_pay_grade
    {
        /// <summary>
        /// Maps a pay_grade code to its description.
        /// </summary>
        public string description { get; set; }
        public string landscape { get; set; }
        public string pay_grade { get; set; }
    }

    /// <summary> Table base_cust_ref_payroll_group </summary>
    public class base_cust_ref_payroll_group
    {
        /// <summary>
        /// payroll_period carries the same column name as in base_cust_ref_payroll_group_period and
        /// hr_tr_payroll_period, and payroll_date is text.
        /// </summary>
        public string description { get; set; }
        public string landscape { get; set; }
        public string payroll_date { get; set; }
        public string payroll_group { get; set; }
        public string payroll_period { get; set; }
    }

    /// <summary> Table base_cust_ref_payroll_group_period </summary>
    public class base_cust_ref_payroll_group_period
    {
        /// <summary>
        /// This table has no landscape column, and its date_from and date_to bounds are strings.
        /// </summary>
        public string date_from { get; set; }
        public string date_to { get; set; }
        public string payroll_period { get; set; }
    }

    /// <summary> Table base_cust_ref_tax_status </summary>
    public class base_cust_ref_tax_status
    {
        /// <summary>
        /// Holds a code and description with no landscape; hr_cu0302 and hr_md_emp_md0003 also
        /// carry a tax_status column.
        /// </summary>
        public string code { get; set; }
        public string description { get; set; }
    }

    /// <summary> Table base_sys_filedata </summary>
    public class base_sys_filedata
    {
        /// <summary>
        /// file_data holds the whole content as a byte array and is loaded together with the row,
        /// with content_type stored alongside it.
        /// </summary>
        public string content_type { get; set; }
        public byte[] file_data { get; set; }
        public string file_name_id { get; set; }
        public string landscape { get; set; }
    }

    /// <summary> Table hr_cu0300 </summary>
    public class hr_cu0300
    {
        /// <summary>
        /// The @ makes the C# keyword usable as a name; the property is named base, and that is the
        /// name the model maps.
        /// </summary>
        public string @base { get; set; }
        public string calculation_description { get; set; }
        public string code { get; set; }
        public string credit_acc { get; set; }
        public string debit_acc { get; set; }
        public string description { get; set; }
        public string end_date { get; set; }
        public string grossup_seq { get; set; }
        public string is_pesangon { get; set; }
        public string landscape { get; set; }
        public string overwrite { get; set; }
        /// <summary>
        /// persen is a non-nullable decimal while seq is a nullable int, so a NULL percentage
        /// column cannot be materialized into this type.
        /// </summary>
        public decimal persen { get; set; }
        public string pretax { get; set; }
        public string regular { get; set; }
        public int? seq { get; set; }
        public string start_date { get; set; }
        public string tax_subsidy { get; set; }
        public string taxable { get; set; }
        public string type { get; set; }
        public string valuation { get; set; }
        public string wage_group { get; set; }
        public string wt_foreign { get; set; }
        public string wt_foreign_conv_type { get; set; }
    }

    /// <summary> Table hr_cu0301 </summary>
    public class hr_cu0301
    {
        /// <summary>
        /// bracket, bracket_rate and seq are all non-nullable, so each row must supply all three.
        /// </summary>
        public decimal bracket { get; set; }
        public decimal bracket_rate { get; set; }
        public string landscape { get; set; }
        public int seq { get; set; }
    }

    /// <summary> Table hr_cu0301_01 </summary>
    public class hr_cu0301_01
    {
        /// <summary>
        /// landscape is the only mapped property.
        /// </summary>
        public string landscape { get; set; }
    }

    /// <summary> Table hr_cu0302 </summary>
    public class hr_cu0302
    {
        /// <summary>
        /// ptkp is a non-nullable decimal stored per tax_status.
        /// </summary>
        public string landscape { get; set; }
        public decimal ptkp { get; set; }
        public string tax_status { get; set; }
    }

    /// <summary> Table hr_cu0303 </summary>
    public class hr_cu0303
    {
        /// <summary>
        /// amount is a decimal here, unlike the string amount of hr_md_emp_md0004, and it is paired
        /// with a currency and a validity span.
        /// </summary>
        public decimal amount { get; set; }
        public string currency { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_cu0304 </summary>
    public class hr_cu0304
    {
        /// <summary>
        /// The audit columns change_by, change_date, created_by and created_date are strings, and
        /// so is isactive.
        /// </summary>
        public decimal amount { get; set; }
        public string change_by { get; set; }
        public string change_date { get; set; }
        public string created_by { get; set; }
        public string created_date { get; set; }
        public string currency { get; set; }
        public string description { get; set; }
        public string end_date { get; set; }
        public string isactive { get; set; }
        public string landscape { get; set; }
        public string pay_area { get; set; }
        public string pay_class { get; set; }
        public string pay_grade { get; set; }
        public string pay_type { get; set; }
        public string promote_doc { get; set; }
        public string start_date { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_cu0304_summary </summary>
    public class hr_cu0304_summary
    {
        /// <summary>
        /// Instead of a single pay_grade this shape has pay_grade_from and pay_grade_to, and it has
        /// no audit columns.
        /// </summary>
        public decimal amount { get; set; }
        public string currency { get; set; }
        public string description { get; set; }
        public string end_date { get; set; }
        public string isactive { get; set; }
        public string landscape { get; set; }
        public string pay_area { get; set; }
        public string pay_class { get; set; }
        public string pay_grade_from { get; set; }
        public string pay_grade_to { get; set; }
        public string pay_type { get; set; }
        public string promote_doc { get; set; }
        public string start_date { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_cu0305 </summary>
    public class hr_cu0305
    {
        public string end_date { get; set; }
        public string landscape { get; set; }
        /// <summary>
        /// percentage is nullable; wage_type_cum is a second wage-type column next to wage_type.
        /// </summary>
        public decimal? percentage { get; set; }
        public string start_date { get; set; }
        public string wage_type { get; set; }
        public string wage_type_cum { get; set; }
    }

    /// <summary> Table hr_cu0307 </summary>
    public class hr_cu0307
    {
        public string end_date { get; set; }
        public string landscape { get; set; }
        /// <summary>
        /// value is free text, so its type depends on how each pay_param is read.
        /// </summary>
        public string pay_param { get; set; }
        public string start_date { get; set; }
        public string value { get; set; }
    }

    /// <summary> Table hr_cu0310 </summary>
    public class hr_cu0310
    {
        /// <summary>
        /// landscape is the only mapped property.
        /// </summary>
        public string landscape { get; set; }
    }

    /// <summary> Table hr_cu0311 </summary>
    public class hr_cu0311
    {
        /// <summary>
        /// landscape is the only mapped property.
        /// </summary>
        public string landscape { get; set; }
    }

    /// <summary> Table hr_cu0312 </summary>
    public class hr_cu0312
    {
        public string end_date { get; set; }
        public string landscape { get; set; }
        /// <summary>
        /// number_query_param is a string held per wage_type and validity span.
        /// </summary>
        public string number_query_param { get; set; }
        public string start_date { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_cust_bnft_loantype </summary>
    public class hr_cust_bnft_loantype
    {
        /// <summary>
        /// landscape is the only mapped property.
        /// </summary>
        public string landscape { get; set; }
    }

    /// <summary> Table hr_cust_md_conf_sub </summary>
    public class hr_cust_md_conf_sub
    {
        /// <summary>
        /// Pairs an md_type with an md_sub within a landscape.
        /// </summary>
        public string landscape { get; set; }
        public string md_sub { get; set; }
        public string md_type { get; set; }
    }

    /// <summary> Table hr_cust_py_custom_logic_running </summary>
    public class hr_cust_py_custom_logic_running
    {
    }

    /// <summary> Table hr_md_emp_md0001 </summary>
    public class hr_md_emp_md0001
    {
        /// <summary>
        /// A dated per-employee row keyed by emp_id, with full_name valid from start_date to
        /// end_date.
        /// </summary>
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string full_name { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_md_emp_md0002 </summary>
    public class hr_md_emp_md0002
    {
        /// <summary>
        /// Every assignment column here is a string, including payroll_group, level_id and
        /// tax_office.
        /// </summary>
        public string assignment_class { get; set; }
        public string assignment_type { get; set; }
        public string effective_status { get; set; }
        public string emp_id { get; set; }
        public string employee_area { get; set; }
        public string employee_status { get; set; }
        public string employee_subtype { get; set; }
        public string employee_type { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string level_id { get; set; }
        public string movement_type { get; set; }
        public string payroll_group { get; set; }
        public string start_date { get; set; }
        public string tax_office { get; set; }
    }

    /// <summary> Table hr_md_emp_md0003 </summary>
    public class hr_md_emp_md0003
    {
        /// <summary>
        /// A dated pay row per emp_id; npwp and tax_status are kept as strings.
        /// </summary>
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string npwp { get; set; }
        public string pay_area { get; set; }
        public string pay_class { get; set; }
        public string pay_grade { get; set; }
        public string pay_industry { get; set; }
        public string start_date { get; set; }
        public string tax_status { get; set; }
    }

    /// <summary> Table hr_md_emp_md0004 </summary>
    public class hr_md_emp_md0004
    {
        /// <summary>
        /// amount is a string but number is a decimal, so numeric work on amount needs parsing
        /// first, while number cannot be NULL.
        /// </summary>
        public string amount { get; set; }
        public string currency { get; set; }
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public decimal number { get; set; }
        public string start_date { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_md_emp_md0005 </summary>
    public class hr_md_emp_md0005
    {
        /// <summary>
        /// Same shape as hr_md_emp_md0004: a string amount next to a non-nullable decimal number.
        /// </summary>
        public string amount { get; set; }
        public string currency { get; set; }
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public decimal number { get; set; }
        public string start_date { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_md_emp_md0015 </summary>
    public class hr_md_emp_md0015
    {
        /// <summary>
        /// Unlike most per-employee rows this one has no start_date or end_date; payment_up_to and
        /// retro_date are strings.
        /// </summary>
        public string correction_status { get; set; }
        public string emp_id { get; set; }
        public string landscape { get; set; }
        public string payment_up_to { get; set; }
        public string retro_date { get; set; }
    }

    /// <summary> Table hr_md_emp_md0016 </summary>
    public class hr_md_emp_md0016
    {
        /// <summary>
        /// time_start and time_end are strings, so any duration has to be computed from parsed
        /// values.
        /// </summary>
        public string day_before_flag { get; set; }
        public string day_type { get; set; }
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string overtime_type { get; set; }
        public string start_date { get; set; }
        public string time_end { get; set; }
        public string time_start { get; set; }
    }

    /// <summary> Table hr_md_emp_md0017 </summary>
    public class hr_md_emp_md0017
    {
        /// <summary>
        /// Only emp_id, the validity span and landscape are mapped.
        /// </summary>
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_md_emp_md0018 </summary>
    public class hr_md_emp_md0018
    {
        /// <summary>
        /// Only emp_id, the validity span and landscape are mapped.
        /// </summary>
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_md_emp_md0019 </summary>
    public class hr_md_emp_md0019
    {
        /// <summary>
        /// Only emp_id, the validity span and landscape are mapped.
        /// </summary>
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_md_emp_md0025 </summary>
    public class hr_md_emp_md0025
    {
        /// <summary>
        /// ws_type is text, like wstype in base_cust_ref_overtimebracket.
        /// </summary>
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
        public string ws_type { get; set; }
    }

    /// <summary> Table hr_md_emp_md0033 </summary>
    public class hr_md_emp_md0033
    {
        /// <summary>
        /// Only emp_id, the validity span and landscape are mapped.
        /// </summary>
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_md_emp_md0035 </summary>
    public class hr_md_emp_md0035
    {
        /// <summary>
        /// Only emp_id, the validity span and landscape are mapped.
        /// </summary>
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_md_emp_md0039 </summary>
    public class hr_md_emp_md0039
    {
        /// <summary>
        /// Adds a date_type string to the per-employee validity span.
        /// </summary>
        public string date_type { get; set; }
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_md_emp_md0125 </summary>
    public class hr_md_emp_md0125
    {
        /// <summary>
        /// Adds a day_type string to the per-employee validity span.
        /// </summary>
        public string day_type { get; set; }
        public string emp_id { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_md_orm_object </summary>
    public class hr_md_orm_object
    {
        public string @class { get; set; }
        public string description { get; set; }
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string @object { get; set; }
        public string start_date { get; set; }
    }

    /// <summary> Table hr_tm_day_type </summary>
    public class hr_tm_day_type
    {
        /// <summary>
        /// Pairs a day_type with a flag string.
        /// </summary>
        public string day_type { get; set; }
        public string flag { get; set; }
        public string landscape { get; set; }
    }

    /// <summary> Table hr_tm_public_holiday </summary>
    public class hr_tm_public_holiday
    {
        /// <summary>
        /// datespecified is a string, so matching a holiday to a date means comparing text in the
        /// stored format.
        /// </summary>
        public string landscape { get; set; }
        public string datespecified { get; set; }
    }

    /// <summary> Table hr_tm_workschedule_calender </summary>
    public class hr_tm_workschedule_calender
    {
        /// <summary>
        /// The class name keeps the spelling calender to match the mapped name.
        /// </summary>
        public string datespecified { get; set; }
        public string day_type { get; set; }
        public string landscape { get; set; }
        public string workschedule_type { get; set; }
    }

    /// <summary> Table hr_tr0300_new </summary>
    public class hr_tr0300_new
    {
        /// <summary>
        /// The pay period and the run period are each split into month and year strings.
        /// </summary>
        public string employee_id { get; set; }
        public string landscape { get; set; }
        public string pay_period_month { get; set; }
        public string pay_period_year { get; set; }
        public string run_period_month { get; set; }
        public string run_period_year { get; set; }
    }

    /// <summary> Table hr_tr0301_cum_new </summary>
    public class hr_tr0301_cum_new
    {
        /// <summary>
        /// amount and rate are strings, and cum_wt_code sits next to wage_type.
        /// </summary>
        public string amount { get; set; }
        public string cum_wt_code { get; set; }
        public string employee_id { get; set; }
        public string landscape { get; set; }
        public string pay_period_month { get; set; }
        public string pay_period_year { get; set; }
        public string rate { get; set; }
        public string run_period_month { get; set; }
        public string run_period_year { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_tr0301_new </summary>
    public class hr_tr0301_new
    {
        /// <summary>
        /// amount and rate are strings, keyed by employee together with the pay and run periods.
        /// </summary>
        public string amount { get; set; }
        public string employee_id { get; set; }
        public string landscape { get; set; }
        public string pay_period_month { get; set; }
        public string pay_period_year { get; set; }
        public string rate { get; set; }
        public string run_period_month { get; set; }
        public string run_period_year { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_tr0301_retro_new </summary>
    public class hr_tr0301_retro_new
    {
        /// <summary>
        /// Same keys as hr_tr0301_new but with no rate column.
        /// </summary>
        public string amount { get; set; }
        public string employee_id { get; set; }
        public string landscape { get; set; }
        public string pay_period_month { get; set; }
        public string pay_period_year { get; set; }
        public string run_period_month { get; set; }
        public string run_period_year { get; set; }
        public string wage_type { get; set; }
    }

    /// <summary> Table hr_tr0302 </summary>
    public class hr_tr0302
    {
        /// <summary>
        /// log_xml_file is a byte[] column, the same type that SaveObjectListToXMLFileBinary
        /// returns.
        /// </summary>
        public string employee_id { get; set; }
        public string landscape { get; set; }
        public byte[] log_xml_file { get; set; }
        public string run_message { get; set; }
        public string run_period_month { get; set; }
        public string run_period_year { get; set; }
        public string run_status { get; set; }
    }

    /// <summary> Table hr_tr_payroll_group_maintenance </summary>
    public class hr_tr_payroll_group_maintenance
    {
        /// <summary>
        /// All columns are strings, including the periode and retro_limitation values.
        /// </summary>
        public string landscape { get; set; }
        public string last_change { get; set; }
        public string payroll_group { get; set; }
        public string periode { get; set; }
        public string retro_limitation { get; set; }
        public string status { get; set; }
        public string user_change { get; set; }
    }

    /// <summary> Table hr_tr_payroll_period </summary>
    public class hr_tr_payroll_period
    {
        /// <summary>
        /// month, month_id and year are strings next to the start_date and end_date text.
        /// </summary>
        public string end_date { get; set; }
        public string landscape { get; set; }
        public string month { get; set; }
        public string month_id { get; set; }
        public string payroll_period { get; set; }
        public string start_date { get; set; }
        public string year { get; set; }
    }
}
