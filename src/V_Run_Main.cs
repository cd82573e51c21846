using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    /// <summary> V_Run_Main </summary>
    public class V_Run_Main
    {
        /// <summary> ID </summary>
        public decimal? id { get; set; }
        /// <summary> USER </summary>
        public string user { get; set; }
        /// <summary> DATE </summary>
        public string date { get; set; }
        /// <summary> PAY_GROUP </summary>
        public string payroll_group { get; set; }
        /// <summary> STATUS </summary>
        public string status { get; set; }
        /// <summary> TOTAL_EMP </summary>
        public decimal? total_emp { get; set; }
        /// <summary> TOTAL_EMP_A </summary>
        public decimal? total_emp_a { get; set; }          
        /// <summary> TOTAL_EMP_E </summary>
        public decimal? total_emp_e { get; set; }
        /// <summary> TOTAL_EMP_S </summary>
        public decimal? total_emp_s { get; set; }
        /// <summary> TOTAL_EMP_D </summary>
        public string total_emp_d { get; set; }
    }


    /// <summary> V_Run_Detail </summary>
    public class V_Run_Detail
    {
        /// <summary> ID </summary>
        public decimal? id { get; set; }
        /// <summary> EMP_ID </summary>
        public string emp_id { get; set; }
        /// <summary> NAME </summary>
        public string name { get; set; }
        /// <summary> NOTE </summary>
        public string note { get; set; }
        /// <summary> STATUS </summary>
        public string status { get; set; }
        /// <summary> START_TIME </summary>
        public string time_start { get; set; }
        /// <summary> END_TIME </summary>
        public string time_end { get; set; }
        /// <summary> DURATION </summary>
        public decimal? duration { get; set; }

    }
}
