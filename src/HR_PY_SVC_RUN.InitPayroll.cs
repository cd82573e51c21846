/*
 * Loads payroll configuration for the current landscape into the class's cached list fields, so
 * later payroll steps can read it without more queries. Each table is read with a query on one
 * shared context, and every result is materialized before that context is disposed. Wage type
 * taxable flags are then normalized to two values. These fields hold the loaded data only after
 * InitPayroll has run.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using log4net;
using log4net.Config;
using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Assigns a fresh list to each cached field, so calling it again replaces earlier
        /// configuration instead of adding to it.
        /// </summary>
        public void InitPayroll()
        {
            DateTime start = DateTime.Now;
            using (ZentaRaEntities context = new ZentaRaEntities())
            {
                // ToList runs the query at once; a deferred query would fail once the context is
                // disposed at the end of the using block.
                wageTypesConf = context.hr_cu0300.Where(x => x.landscape == _landscape)
                    .ToList<hr_cu0300>();

                taxBracketConf = context.hr_cu0301.Where(x => x.landscape == _landscape)
                    .ToList<hr_cu0301>();

                taxBracketPesangonConf = context.hr_cu0301_01.Where(x => x.landscape == _landscape)
                    .ToList<hr_cu0301_01>();

                ptkpConf = context.hr_cu0302.Where(x => x.landscape == _landscape)
                    .ToList<hr_cu0302>();

                payConstValConf = context.hr_cu0303.Where(x => x.landscape == _landscape)
                    .ToList<hr_cu0303>();

                payScaleConstValConf = context.hr_cu0304.Where(x => x.landscape == _landscape)
                    .ToList<hr_cu0304>();

                cumulationConf = context.hr_cu0305.Where(x => x.landscape == _landscape)
                    .ToList<hr_cu0305>();
                dayTypeConf = context.hr_tm_day_type.Where(x => x.landscape == _landscape)
                    .ToList<hr_tm_day_type>();

                pubHolidayConf = context.hr_tm_public_holiday.Where(x => x.landscape == _landscape)
                    .ToList<hr_tm_public_holiday>();

                wsCalConf = context.hr_tm_workschedule_calender.Where(x => x.landscape == _landscape)
                    .ToList<hr_tm_workschedule_calender>();

                overtimeBracketConf = context.base_cust_ref_overtimebracket.Where(x => x.landscape == _landscape)
                    .ToList<base_cust_ref_overtimebracket>();

                jamsPensConf = context.base_cust_ref_jamsostek_pension.Where(x => x.landscape == _landscape)
                    .ToList<base_cust_ref_jamsostek_pension>();

                // Loan types are the one table loaded for all landscapes rather than filtered to
                // _landscape.
                loanTypeConf = context.hr_cust_bnft_loantype.ToList<hr_cust_bnft_loantype>();

                PayrollParamConf = context.hr_cu0307.Where(x => x.landscape == _landscape)
                    .ToList<hr_cu0307>();

                SystemParamConf = context.base_cust_parameter.Where(x => x.landscape == _landscape)
                    .ToList<base_cust_parameter>();

                foreach (hr_cu0300 _hr_cu0300 in wageTypesConf)
                {
                    // Any value other than exactly "Y" becomes "N", including null, empty or
                    // lowercase "y", so later checks only see two values. Only the loaded entities
                    // change, since this code never saves the context.
                    if (_hr_cu0300.taxable != "Y") _hr_cu0300.taxable = "N";

                }
                currency = context.base_cust_ref_currency.Where(x => x.landscape == _landscape)
                    .ToList<base_cust_ref_currency>(); ;
                currency_convert_types = context.base_cust_ref_currency_convert_type.Where(x => x.landscape == _landscape).ToList<base_cust_ref_currency_convert_type>(); 
            }


            double elapsed = DateTime.Now.Subtract(start).TotalSeconds;
        }  
    }
}
