/*
 * Sets a payroll group's status and current period in one read-committed database transaction, and
 * blocks closing (status "F") unless the previous month's payroll is complete for the group. For a
 * close, it finds the group's payroll-eligible employees during the previous payroll period. It
 * then counts their pending corrections and their failed and successful run results. If any check
 * fails it throws, and the catch rolls the transaction back and reports the error through the ref
 * result. Otherwise it updates employee payment data, stamps the group row and commits. `result`
 * is only changed on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Data;
using SoldeVex.ZentaRa.Product.HR.SysData;
using System.Data.Common;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using System.Xml.Serialization;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using System.Text.RegularExpressions;
using EFExtensions;
using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {

        public void UpdatePayrollControl(string pay_group, string status, string period, ref SolreraResult result)
        {
            DateTime StartProcessTime = DateTime.Now;
            // Previous month as yyyyMM: for period "202403", "20240301" minus one month is
            // "20240201", which gives "202402".
            string periodBefore = Converter.DatetimeToDateStrDB8((Converter.DateStrDB8ToDatetime(period + "01")).AddMonths(-1)).Substring(0, 6);
            // These two date strings are reassigned inside the try from the payroll period table,
            // so the offsets computed here do not reach the queries.
            string periodBeforeDateAwal = Converter.DatetimeToDateStrDB8((Converter.DateStrDB8ToDatetime(period + "21")).AddMonths(-2));
            string periodBeforeDateAkhir = Converter.DatetimeToDateStrDB8((Converter.DateStrDB8ToDatetime(period + "21")).AddDays(-2));
            // The connection is opened by hand so a transaction can be started on it and committed
            // or rolled back around all the reads and the save below.
            ZentaRaEntities ent = new ZentaRaEntities();
            ent.Connection.Open();
            using (DbTransaction transaction = ent.Connection.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    // Payroll period code of the group, used to choose which period calendar
                    // supplies the previous month's start and end dates.
                    string _payroll_period = ent.base_cust_ref_payroll_group.Where(x => x.payroll_group == pay_group && x.landscape == _landscape).Select(x => x.payroll_period).FirstOrDefault();
                    periodBeforeDateAkhir = ent.hr_tr_payroll_period.Where(x => x.landscape == _landscape && x.payroll_period == _payroll_period && x.year == periodBefore.Substring(0, 4) && x.month == periodBefore.Substring(4, 2)).Select(x => x.end_date).FirstOrDefault();
                    periodBeforeDateAwal = ent.hr_tr_payroll_period.Where(x => x.landscape == _landscape && x.payroll_period == _payroll_period && x.year == periodBefore.Substring(0, 4) && x.month == periodBefore.Substring(4, 2)).Select(x => x.start_date).FirstOrDefault();

                    // If the group has no maintenance row, nothing is checked or saved, but the
                    // transaction still commits and `result` is left unchanged.
                    hr_tr_payroll_group_maintenance payrollGroup = ent.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == pay_group).FirstOrDefault();
                    if (payrollGroup != null)
                    {
                        if (status == "F")
                        {

                            string run_period_month = periodBefore.Substring(4, 2);
                            string run_period_year = periodBefore.Substring(0, 4);

                            // These corrections and the run results below are read for the
                            // landscape and month, and counted only for the group's employees.
                            var employeeCorrections = ent.hr_md_emp_md0015.Where(x => x.landscape == _landscape).Select(x => new { x.emp_id, x.correction_status }).ToList();
                            // Employees in the group whose employment status is flagged for
                            // payroll and whose record covers the previous period's start date or
                            // end date. Dates are compared as strings, which orders correctly only
                            // for fixed-width yyyyMMdd values.
                            List<string> employeeRunningPayroll = (from x in ent.hr_md_emp_md0002
                                                                   from aa in ent.base_cust_ref_emp_status
                                                                   where x.landscape == _landscape && x.landscape == aa.landscape && x.employee_status == aa.emp_status && x.payroll_group == pay_group && aa.payroll == 1
                                                                   && (x.start_date.CompareTo(periodBeforeDateAwal) <= 0 && x.end_date.CompareTo(periodBeforeDateAwal) >= 0
                                                                   || x.start_date.CompareTo(periodBeforeDateAkhir) <= 0 && x.end_date.CompareTo(periodBeforeDateAkhir) >= 0)
                                                                   select (x.emp_id)).Distinct().ToList();
                            // All run results for the previous month in the landscape; filtering
                            // to the group happens in memory in the counts below.
                            var payrollResults = (from x in ent.hr_tr0302
                                                  where x.landscape == _landscape && x.run_period_month == run_period_month && x.run_period_year == run_period_year
                                                  select new { x.employee_id, x.run_status }).ToList();



                            // These counts are taken over rows, not distinct employees.
                            int countRunningEmployeeCorrection = (from x in employeeCorrections.AsParallel() where x.correction_status == "F" && employeeRunningPayroll.Contains(x.emp_id) select x.emp_id).Count();
                            int countRunningEmpPayrollResultSuccess = (from x in payrollResults.AsParallel() where x.run_status == "S" && employeeRunningPayroll.Contains(x.employee_id) select x.employee_id).Count();
                            int countRunningEmpPayrollResultFailed = (from x in payrollResults.AsParallel() where x.run_status == "F" && employeeRunningPayroll.Contains(x.employee_id) select x.employee_id).Count();

                            // Closing passes only with no "F" correction, no failed run, and as
                            // many successful rows as employees. For example, 10 employees with 10
                            // "S" rows and no "F" rows pass, while 9 "S" rows fail.
                            if (countRunningEmployeeCorrection != 0 || countRunningEmpPayrollResultFailed != 0 || countRunningEmpPayrollResultSuccess != employeeRunningPayroll.Count())
                            {
                                // The throw goes to the catch below, which rolls back and returns
                                // this text as the result message.
                                throw new Exception("You can not close the payroll for period: " + periodBefore + ", since, 1. There is a correction to one of MD type data of employee in specified Pay Group OR " +
                                     " 2. There is some employee payroll which is not succeeded running / not running. "
                                  + " You should running Payroll again to ensure consistency payroll result based on MD type data OR "
                                  + " Make sure all Employee payroll in specified Payroll Group success in running / being running. "
                                );
                            }

                            // Gets the same context and employee list, so its work shares the open
                            // connection and transaction with the status update that follows.
                            UpdateEmployeePaymentUpToInClosingPayroll(ent, pay_group, employeeRunningPayroll);

                        }

                        // Any status other than "F" skips the checks and is stored directly
                        // together with the new period.
                        payrollGroup.status = status;
                        payrollGroup.periode = period;
                        string now = Converter.DatetimeToDateStrDB14(DateTime.Now);
                        payrollGroup.user_change = _userId;
                        payrollGroup.last_change = now;
                        // The save happens before the commit, so an exception here still reaches
                        // the rollback.
                        ent.SaveChanges();
                    }

                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    result.success = false;
                    result.message.text = "E";
                    // Uses the deepest message up to two inner levels, so a database error wrapped
                    // by Entity Framework exceptions reports the database's own text.
                    result.message.text = ex.InnerException == null ? ex.Message : (ex.InnerException.InnerException == null ? ex.InnerException.Message : ex.InnerException.InnerException.Message);
                    Log.Error(ex.Message, ex);
                }
                finally
                {
                    // The state check stops a second close if the connection is no longer open
                    // when the finally runs.
                    if (ent.Connection.State == ConnectionState.Open)
                    {
                        ent.Connection.Close();
                    }
                }
            }
            DateTime EndProsesTime = DateTime.Now;
            TimeSpan UsedTime = EndProsesTime.Subtract(StartProcessTime);
        }
    }
}
