/*
 * Checks pay grade and wage-type amount changes against the employee's latest earlier record and
 * returns a success or warning message. It also clears one employee's payroll result for a given
 * run and pay period through a stored procedure, reads the highest run period month and year
 * stored for an employee, and rounds amounts to a power-of-ten step in a chosen direction. Each
 * database method opens its own ZentaRaEntities context. The checks and the delete report back
 * through MessageResult with type "S", "W" or "E", and the delete also sets success on the
 * caller's SolreraResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.SysData;
using log4net;
using System.IO;
using MonthlyClosing.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using System.Data.Entity;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using Microsoft.Data.Extensions;


namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {

        /// <summary>
        /// Returns type "S" unless a Create or Change on empmd0003, empmd0004 or empmd0005 breaks a
        /// plausibility rule against the employee's prior record, in which case it returns "W" with
        /// action "1" and a confirmation question. Other modes and md_type values fall through to
        /// "S".
        /// </summary>
        public MessageResult CheckWarning_0003_0004_0005(SystUtility.InfotypeMode infoTypeMode, string md_type, Dictionary<string, object> keys, Dictionary<string, object> data)
        {
            SoldeVex.ZentaRa.Product.Core.DataComponent.ZentaRaEntities entitiesPersonel = new ZentaRaEntities();

            MessageResult messageResult = new MessageResult();

            //"S" - success
            //"E" - error
            //"W" - warning

            messageResult.type = "S";

            // In Create mode the caller's keys are replaced by keys extracted from the record
            // data. In every other mode the passed keys dictionary must already hold landscape,
            // emp_id, start_date and end_date, or the indexing below throws.
            if (infoTypeMode == SystUtility.InfotypeMode.Create)
            {
                keys = SystUtility.ExtractKeyFromDataMType(md_type, data);
            }

            string landscape = keys["landscape"] == null ? "" : keys["landscape"].ToString();
            string emp_id = keys["emp_id"] == null ? "" : keys["emp_id"].ToString();
            string start_date = keys["start_date"] == null ? "" : keys["start_date"].ToString();
            string end_date = keys["end_date"] == null ? "" : keys["end_date"].ToString();

            // The returned flag is compared with "1" further down to choose whether stored amounts
            // go through SQLUtil.SDE before parsing. It is read in every mode, even when no check
            // runs.
            string applyRecalculatePayrollPastPeriodAgainstAnyChanges = GetPayrollParamStat(landscape, start_date, end_date, "ENCRYPTPAYROLL");

            if ((infoTypeMode == SystUtility.InfotypeMode.Create || infoTypeMode == SystUtility.InfotypeMode.Change))
            {
                if (md_type == "empmd0003")
                {
                    // Ordering by start_date descending and then taking the first row whose
                    // start_date is not after the new one picks the most recent grade record in
                    // effect at the new start. Dates are compared as strings, so this relies on
                    // their text order matching date order.
                    var getAllGrade = entitiesPersonel.hr_md_emp_md0003.Where(x => x.landscape == landscape && x.emp_id == emp_id).OrderByDescending(x => x.start_date);
                    // pay_grade must be present and parse as an integer, or int.Parse throws
                    // before any comparison.
                    int grade = int.Parse(data["pay_grade"].ToString());
                    var getgrades = getAllGrade.Where(x => x.start_date.CompareTo(start_date) <= 0).FirstOrDefault();

                    if (getgrades != null)
                    {
                        // With a prior grade of 5, a new grade of 4 warns as a decrease, 7 warns
                        // because 7 - 5 = 2 is more than one level, and 5 or 6 passes. The first
                        // failing rule returns at once.
                        int grades = int.Parse(getgrades.pay_grade);
                        if (grades > grade)
                        {
                            messageResult.type = "W";
                            messageResult.action = "1";
                            messageResult.text = "The Grade specified in the specified Time Period is less than The Grade Period Before.\nAre you sure to save changes to the Server?";
                            return messageResult;
                        }
                        else if (grade - grades > 1)
                        {
                            messageResult.type = "W";
                            messageResult.action = "1";
                            messageResult.text = "The Grade specified in the specified Time Period is raised up more than 1 level from The Grade Period Before.\nAre you sure to save changes to the Server?";
                            return messageResult;
                        }
                    }
                }
                else if (md_type == "empmd0004")
                {
                    var dataTR0004 = entitiesPersonel.hr_md_emp_md0004.Where(x => x.landscape == landscape && x.emp_id == emp_id).OrderByDescending(x => x.start_date);
                    string wage_type = keys["wage_type"] == null ? "" : keys["wage_type"].ToString();
                    // A null amount counts as 0, which never warns because of the amount != 0 test
                    // below.
                    decimal amount = data["amount"] == null ? decimal.Parse("0.00") : decimal.Parse(data["amount"].ToString());
                    // Only the same wage_type is compared, using the latest record that starts on
                    // or before the new start date.
                    var lastAmount = dataTR0004.Where(x => x.start_date.CompareTo(start_date) <= 0 && x.wage_type == wage_type).FirstOrDefault();
                    if (lastAmount != null)
                    {
                        decimal lastAmountDecrypt = applyRecalculatePayrollPastPeriodAgainstAnyChanges == "1" ? decimal.Parse(SQLUtil.SDE(lastAmount.amount, "PAYROLL_ENCRYPTION_KEY_PLACEHOLDER")) : decimal.Parse(lastAmount.amount);
                        // Warns when the new amount is at least double the prior one. With a prior
                        // amount of 1000, 2000 warns and 1999 does not. A prior amount of 0 makes
                        // any nonzero amount of 0 or more warn.
                        if ((2 * lastAmountDecrypt) <= amount && amount != 0)
                        {
                            messageResult.type = "W";
                            messageResult.action = "1";
                            messageResult.text = "The Amount specified in the specified Time Period is greater than 2x amount Period Before.\nAre you sure to save changes to the Server?";
                        }
                    }
                }
                else if (md_type == "empmd0005")
                {
                    // Applies the same doubling rule as empmd0004, but to the hr_md_emp_md0005
                    // rows.
                    var getsOTandAllow = entitiesPersonel.hr_md_emp_md0005.Where(x => x.landscape == landscape && x.emp_id == emp_id).OrderByDescending(x => x.start_date);
                    string wage_type = keys["wage_type"] == null ? "" : keys["wage_type"].ToString();
                    decimal amount = data["amount"] == null ? decimal.Parse("0.00") : decimal.Parse(data["amount"].ToString());
                    var lastAmount = getsOTandAllow.Where(x => x.start_date.CompareTo(start_date) <= 0 && x.wage_type == wage_type).FirstOrDefault();
                    if (lastAmount != null)
                    {
                        decimal lastAmountDecrypt = applyRecalculatePayrollPastPeriodAgainstAnyChanges == "1" ? decimal.Parse(SQLUtil.SDE(lastAmount.amount, "PAYROLL_ENCRYPTION_KEY_PLACEHOLDER")) : decimal.Parse(lastAmount.amount);
                        if ((2 * lastAmountDecrypt) <= amount && amount != 0)
                        {
                            messageResult.type = "W";
                            messageResult.action = "1";
                            messageResult.text = "The Amount specified in the specified Time Period is greater than 2x amount Period Before.\nAre you sure to save changes to the Server?";
                        }
                    }
                }


            }


            // Reached with "S" when no rule fired, or with the "W" set in the empmd0004 or
            // empmd0005 branch, since those branches do not return early.
            return messageResult;
        }

        #region delete payroll result personal
        /// <summary>
        /// Runs the ClearPayrollResultSpecific stored procedure for one employee, pay period and
        /// run period. It reports through the ref result instead of throwing: success true with an
        /// "S" message, or success false with an "E" message.
        /// </summary>
        public void DelPYResultPersonal(string emp_id, string runmonth, string runyear, string paymonth, string payyear, ref SolreraResult result)
        {
            MessageResult messageResult = new MessageResult();
            using (SoldeVex.ZentaRa.Product.Core.DataComponent.ZentaRaEntities entity = new ZentaRaEntities())
            {
                try
                {
                    // The landscape comes from the instance field _landscape, not from a
                    // parameter, so it must be set before this is called.
                    System.Data.SqlClient.SqlParameter q1 = new System.Data.SqlClient.SqlParameter("@landscape", _landscape);
                    System.Data.SqlClient.SqlParameter q = new System.Data.SqlClient.SqlParameter("@emp_id", emp_id);
                    System.Data.SqlClient.SqlParameter w = new System.Data.SqlClient.SqlParameter("@pay_period_month", paymonth);
                    System.Data.SqlClient.SqlParameter e = new System.Data.SqlClient.SqlParameter("@pay_period_year", payyear);
                    System.Data.SqlClient.SqlParameter r = new System.Data.SqlClient.SqlParameter("@run_period_month", runmonth);
                    System.Data.SqlClient.SqlParameter t = new System.Data.SqlClient.SqlParameter("@run_period_year", runyear);

                    System.Data.SqlClient.SqlParameter[] param = new System.Data.SqlClient.SqlParameter[] { q1, q, w, e, r, t };
                    var cmd = entity.CreateStoreCommand("ClearPayrollResultSpecific", System.Data.CommandType.StoredProcedure, param);

                    // The connection scope keeps the store connection open for the duration of
                    // ExecuteNonQuery.
                    using (cmd.Connection.CreateConnectionScope())
                    {
                        cmd.ExecuteNonQuery();
                    }

                    messageResult.type = "S";
                    messageResult.text = "You have successfully delete payroll result";

                    result.success = true;
                    result.message = messageResult;
                }
                catch (Exception ex)
                {
                    messageResult.type = "E";
                    // The message is taken from at most two levels of inner exception, preferring
                    // the deepest one, which usually carries the database error rather than the
                    // wrapper's text.
                    messageResult.text = ex.InnerException == null ? ex.Message : (ex.InnerException.InnerException == null ? ex.InnerException.Message : ex.InnerException.InnerException.Message);
                    result.message = messageResult;
                    result.success = false;
                }


            }
        }
        #endregion
        public string GetRunPeriodMonthMAX(string emp_id)
        {
            using (SoldeVex.ZentaRa.Product.Core.DataComponent.ZentaRaEntities entitiesPersonel = new ZentaRaEntities())
            {
                MessageResult messageResult = new MessageResult();
                string abc;
                // Max over run_period_month compares the values as strings, so the result is the
                // largest in text order among this employee's hr_tr0301_new rows.
                string bcd = (from x in entitiesPersonel.hr_tr0301_new
                              where x.employee_id == emp_id
                              select x.run_period_month).Max();

                abc = bcd.ToString();

                return abc;
            }
        }

        public string GetRunPeriodYearMAX(string emp_id)
        {
            using (SoldeVex.ZentaRa.Product.Core.DataComponent.ZentaRaEntities entitiesPersonel = new ZentaRaEntities())
            {
                string abc;
                // Same lookup as GetRunPeriodMonthMAX, but over run_period_year. The string
                // comparison orders four-digit years correctly.
                string bcd = (from x in entitiesPersonel.hr_tr0301_new
                              where x.employee_id == emp_id
                              select x.run_period_year).Max();

                abc = bcd.ToString();

                return abc;
            }
        }

        /// <summary>
        /// Rounds Amount to a multiple of 10^RoundingDecimal. "U" rounds up, "N" rounds to the
        /// nearest multiple with exact halves going down, and any other direction rounds down. The
        /// direction is matched case-insensitively.
        /// </summary>
        public static decimal SolreraRound(decimal Amount, int RoundingDecimal, string RoundingDirection)
        {
            decimal ReturnAmount = 0;

            // RoundingDecimal 2 gives a step of 100, 0 a step of 1, and -2 a step of 0.01.
            decimal RoundingDecimal10 = Convert.ToDecimal(Math.Pow(10, Convert.ToDouble(RoundingDecimal)));
            decimal RoundingDecimalHalf = RoundingDecimal10 / 2;
            RoundingDirection = RoundingDirection.ToString().ToUpper();

            // Floor moves toward negative infinity, so with a step of 100, 1234 becomes 1200 and
            // -1234 becomes -1300.
            ReturnAmount = Math.Floor(Amount / RoundingDecimal10) * RoundingDecimal10;

            // An amount already on a step boundary is returned unchanged in every direction.
            if (ReturnAmount != Amount) //if not whole valid RoundingDecimal
            {
                if (RoundingDirection == "U")   //RoundingDirection = "U"  == > round up
                {
                    ReturnAmount = ReturnAmount + RoundingDecimal10;
                }
                else if (RoundingDirection == "N")  //RoundingDirection = "N"  == > round normally
                {
                    // With a step of 100 and an amount of 1234, the remainder is 34, which is not
                    // over 50, so the result stays 1200. For 1251 the remainder is 51, giving
                    // 1300. For 1250 the remainder is exactly 50, which stays at 1200.
                    if ((Amount - ReturnAmount) > RoundingDecimalHalf)
                        ReturnAmount = ReturnAmount + RoundingDecimal10;
                }
            }

            return ReturnAmount;
        }
    }
}
