/*
 * Checks a master-data record being created or changed against the same employee's latest record
 * that starts on or before the new start date, and reports a confirmation warning through the ref
 * message instead of throwing. For one record type it compares pay grades, and for two others it
 * compares amounts of the same wage type, decoding stored amounts with SQLUtil.SDE when a flag is
 * "1". The method returns on the first warning, so at most one warning text is set per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Web.Security;
using System.Runtime.Serialization.Json;

using System.Web.Configuration;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.SysData;
using System.Dynamic;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using log4net;
using System.Data.Entity.Core.Objects;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.Security.user;
using EFExtensions;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Validate grade and amount changes against the period before
        /// </summary>
        public void ValidateInputData(string md_type, SystUtility.InfotypeMode infoTypeMode, Dictionary<string, object> keys, Dictionary<string, object> data,
         ref MessageResult message)
        {
            // A fresh context is opened on each call and is not disposed here.
            ZentaRaEntities dbCon = null;
            dbCon = new ZentaRaEntities();
            // The result starts as "S" and becomes "W" with action "1" only when a check trips, so
            // callers can tell a plain pass from a case that needs user confirmation.
            message.type = "S";


            if (infoTypeMode == SystUtility.InfotypeMode.Create)
            {
                // On create, the caller's keys are replaced by keys taken from the submitted data,
                // so the lookups below read the new record's own key values.
                keys = SystUtility.ExtractKeyFromDataMType(md_type, data);
            }

            // The indexer throws if a key is missing entirely; only a key that is present with a
            // null value falls back to an empty string.
            var landscape = keys["landscape"] == null ? "" : keys["landscape"].ToString();
            var emp_id = keys["emp_id"] == null ? "" : keys["emp_id"].ToString();
            var start_date = keys["start_date"] == null ? "" : keys["start_date"].ToString();
            var end_date = keys["end_date"] == null ? "" : keys["end_date"].ToString();
            // The flag is looked up for the landscape and the record's date range, and in the
            // empmd0005 check it decides whether stored amounts go through SQLUtil.SDE before
            // parsing.
            var ecn = GetPayrollParamStat(landscape, start_date, end_date, "ENCRYPTPAYROLL");
            // Any other mode leaves the message as "S" and runs no checks.
            if (infoTypeMode == SystUtility.InfotypeMode.Create || infoTypeMode == SystUtility.InfotypeMode.Change)
            {
                // Only the first matching description is used; if none matches, companycode is
                // null and the grade check still runs.
                var companycode = dbCon.base_cust_ref_companycode.Where(x => x.landscape == landscape).Select(x => x.description).FirstOrDefault();
                if (md_type == "empmd0003")
                {
                    // Records are sorted newest start date first, so FirstOrDefault below yields
                    // the latest earlier record.
                    var _tR = dbCon.hr_md_emp_md0003
                       .Where(x => x.landscape == landscape && x.emp_id == emp_id)
                       .OrderByDescending(x => x.start_date);

                    // Records for the one company description named here skip the grade check
                    // entirely.
                    if (companycode != "CALDANO Brividor HRMF")
                    {
                        // Throws if the submitted grade is missing or not an integer.
                        int newGrade = int.Parse(data["pay_grade"].ToString());


                        // Start dates are compared as strings, so "on or before" means ordinally
                        // smaller or equal. A record with the same start date is included, which
                        // on change is the stored version of the record being edited.
                        var d = _tR
                            .Where(x => x.start_date.CompareTo(start_date) <= 0)
                                .FirstOrDefault();

                        if (d != null)
                        {
                            int currGrade = int.Parse(d.pay_grade);
                            // Example: with a stored grade of 5, a new grade of 4 warns as a drop,
                            // 7 warns as a jump of 2, and 5 or 6 pass.
                            if (currGrade > newGrade)
                            {
                                message.type = "W";
                                message.action = "1";
                                message.text = "The Grade specified in the specified Time Period is less than The Grade Period Before.\nAre you sure to save changes to the Server?";
                                return;
                            }
                            else if ((newGrade - currGrade) > 1)
                            {
                                message.type = "W";
                                message.action = "1";
                                message.text = "The Grade specified in the specified Time Period is raised up more than 1 level from The Grade Period Before.\nAre you sure to save changes to the Server?";
                                return;
                            }

                        }
                    }
                }
                else if (md_type == "empmd0004")
                {
                    var _tR = dbCon.hr_md_emp_md0004
                       .Where(x => x.landscape == landscape && x.emp_id == emp_id)
                       .OrderByDescending(x => x.start_date);

                    var wage_type = keys["wage_type"] == null ? "" : keys["wage_type"].ToString();
                    // A null amount becomes 0, which the check below never warns on; a non-numeric
                    // amount throws.
                    var amount = data["amount"] == null ? decimal.Parse("0.00") : decimal.Parse(data["amount"].ToString());

                    // Only the latest earlier record with the same wage type is compared.
                    var d = _tR
                        .Where(x => x.start_date.CompareTo(start_date) <= 0 && x.wage_type == wage_type)
                            .FirstOrDefault();

                    if (d != null)
                    {
                        decimal currAmount = isEncrypted == "1" ? decimal.Parse(SQLUtil.SDE(d.amount, "ENCRYPTION_KEY_PLACEHOLDER")) : decimal.Parse(d.amount);

                        // Example: with a stored amount of 100, a new 200 warns because 2 × 100 ≤
                        // 200, while 199 passes. A stored 0 warns for any nonzero new amount.
                        if (2 * currAmount <= amount && amount != 0)
                        {
                            message.type = "W";
                            message.action = "1";
                            message.text = "The Amount specified in the specified Time Period is greater than 2x amount Period Before.\nAre you sure to save changes to the Server?";
                            return;
                        }
                    }
                }
                else if (md_type == "empmd0005")
                {
                    var _tR = dbCon.hr_md_emp_md0005
                       .Where(x => x.landscape == landscape && x.emp_id == emp_id)
                       .OrderByDescending(x => x.start_date);

                    var wage_type = keys["wage_type"] == null ? "" : keys["wage_type"].ToString();
                    var amount = data["amount"] == null ? decimal.Parse("0.00") : decimal.Parse(data["amount"].ToString());

                    var d = _tR
                        .Where(x => x.start_date.CompareTo(start_date) <= 0 && x.wage_type == wage_type)
                            .FirstOrDefault();

                    if (d != null)
                    {
                        // The stored amount is decoded with SQLUtil.SDE before parsing only when
                        // the flag from GetPayrollParamStat is "1".
                        decimal currAmount = ecn == "1" ? decimal.Parse(SQLUtil.SDE(d.amount, "ENCRYPTION_KEY_PLACEHOLDER")) : decimal.Parse(d.amount);

                        if (2 * currAmount <= amount && amount != 0)
                        {
                            message.type = "W";
                            message.action = "1";
                            // No return is needed here because this is the last check in the
                            // method.
                            message.text = "The Amount specified in the specified Time Period is greater than 2x amount Period Before.\nAre you sure to save changes to the Server?";
                        }
                    }
                }
            }
        }




    }

}
