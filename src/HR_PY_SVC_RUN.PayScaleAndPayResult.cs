/*
 * Rebuilds the per-grade wage scale table for the current landscape from summary rows that cover
 * ranges of pay grades, and lists an employee's distinct pay and run periods. ExtractPScaleSummary
 * deletes the landscape's hr_cu0304 rows, then expands each hr_cu0304_summary row into one row per
 * matching pay grade, all inside one read-committed transaction on an explicitly opened
 * connection. GetPayResultEmployee reads one employee's hr_tr0301_new rows newest first, drops
 * repeated period pairs and numbers what remains from 1. Both report through the ref
 * SolreraResult, taking the message from up to two inner exceptions down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Data;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        public void ExtractPScaleSummary(ref SolreraResult result)
        {
            // One timestamp is taken up front so every row created in this rebuild carries the
            // same created and change time.
            string strtime = Converter.DatetimeToDateStrDB14(DateTime.Now);
            ZentaRaEntities ent = new ZentaRaEntities();

            // The connection must be open before BeginTransaction, and each SaveChanges below then
            // runs inside that transaction.
            ent.Connection.Open();
            using (ent)
            using (var transaction = ent.Connection.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    // Old rows are deleted and saved one by one; the deletes stay pending until
                    // Commit, so a later failure restores them through Rollback.
                    List<hr_cu0304> deleteWageScaleTable = ent.hr_cu0304.Where(x => x.landscape == _landscape).ToList();
                    foreach (hr_cu0304 h in deleteWageScaleTable)
                    {
                        ent.DeleteObject(h);
                        ent.SaveChanges();
                    }
                    string now8 = Converter.DatetimeToDateStrDB8(DateTime.Today);
                   
                    // Takes the DEFCURRPAYROLL value whose start and end bounds enclose today,
                    // compared as strings; it is null when none matches and is used only for
                    // summaries without a currency.
                    string defaultcurr = ent.hr_cu0307
                        .Where(x => x.landscape == _landscape && x.pay_param == "DEFCURRPAYROLL" && x.start_date.CompareTo(now8) <= 0 && x.end_date.CompareTo(now8) >= 0)
                        .Select(x => x.value)
                        .FirstOrDefault();

                    // Grades are sorted as text, so numeric order is found separately below; every
                    // grade must parse as an integer or the rebuild rolls back.
                    List<string> pgs = ent.base_cust_ref_pay_grade
                         .Where(x => x.landscape == _landscape)
                         .OrderBy(x => x.pay_grade)
                         .Select(x => x.pay_grade)
                        .ToList();

                    List<hr_cu0304_summary> summaries = ent.hr_cu0304_summary
                         .Where(x => x.landscape == _landscape)
                        .ToList();

                    // With no grades both bounds are 0, but then the expansion loop below is
                    // skipped anyway.
                    int minpg = pgs.Count != 0 ? pgs.Min(x => int.Parse(x)) : 0;
                    int maxpg = pgs.Count != 0 ? pgs.Max(x => int.Parse(x)) : 0;

                    foreach (hr_cu0304_summary s in summaries)
                    {
                        // A "*" bound resolves to the lowest or highest grade by number;
                        // other bounds must parse as integers, or the whole rebuild rolls back.
                        int pgf = s.pay_grade_from == "*" ? minpg : int.Parse(s.pay_grade_from);
                        int pgt = s.pay_grade_to == "*" ? maxpg : int.Parse(s.pay_grade_to);
                        if (pgs.Count != 0)
                        {

                            // Example: grades "1", "2" and "5" with a summary from "*" to "3" give
                            // pgf 1 and pgt 3; rows are made for 1 and 2, while 3 has no grade and
                            // is skipped. If pgf exceeds pgt, the summary yields nothing.
                            for (int i = pgf; i <= pgt; i++)
                            {
                                // Matches by numeric value, so a stored "05" matches i of 5 and
                                // the new row keeps the text "05".
                                string pg = pgs.AsParallel().Where(x => int.Parse(x) == i).FirstOrDefault();
                                if (pg != null)
                                {
                                    hr_cu0304 wageScaleTable = new hr_cu0304();
                                    wageScaleTable.landscape = _landscape;          
	                                wageScaleTable.start_date = s.start_date ;
	                                wageScaleTable.end_date = s.end_date;
	                                wageScaleTable.pay_type = s.pay_type ;
	                                wageScaleTable.pay_area = s.pay_area ;
	                                wageScaleTable.pay_class = s.pay_class ;
                                    wageScaleTable.pay_grade = pg;
	                                wageScaleTable.wage_type = s.wage_type ;
	                                // A null, empty or blank summary currency falls back to the
	                                // default found above.
	                                wageScaleTable.currency = !string.IsNullOrWhiteSpace(s.currency) ? s.currency : defaultcurr;
	                                wageScaleTable.amount = s.amount;
	                                wageScaleTable.description = s.description;
	                                wageScaleTable.isactive = s.isactive ;	
	                                wageScaleTable.promote_doc = s.promote_doc;			
                                    wageScaleTable.created_by = _userId;
                                    wageScaleTable.created_date = strtime;
                                    wageScaleTable.change_by = _userId;
                                    wageScaleTable.change_date = strtime;
                                    ent.hr_cu0304.AddObject(wageScaleTable);
                                    ent.SaveChanges();
                                }
                            }
                        }
                    }
                    // Commit happens only after every summary has been expanded, so the table is
                    // never left half rebuilt.
                    transaction.Commit();
                    result.message.type = "S";
                    result.success = true;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    result.message.type = "E";
                    // Reports the innermost of up to two nested exceptions, where the database
                    // error text usually sits.
                    result.message.text = ex.InnerException == null ? ex.Message :
                        ex.InnerException.InnerException == null ? ex.InnerException.Message :
                        ex.InnerException.InnerException.Message;
                    result.success = false;
                }
                finally
                {
                    // Closing here runs on success and failure alike; the using block then
                    // disposes the entities.
                    if (ent.Connection.State == System.Data.ConnectionState.Open)
                    {
                        ent.Connection.Close();
                    }
                }
            }           
        }

        public void GetPayResultEmployee(string emp_id, ref SolreraResult result)
        {
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                try
                {
                    int no = 1;
                    // Newest pay period comes first, and within one pay period the newest run
                    // period, so the numbering below follows that order.
                    var resultpayroll = ent.hr_tr0301_new
                        .Where(x => x.landscape == _landscape && x.employee_id == emp_id)
                        .OrderByDescending(x => x.pay_period_year)
                        .ThenByDescending(x => x.pay_period_month)
                        .ThenByDescending(x => x.run_period_year)
                        .ThenByDescending(x => x.run_period_month)
                        .Select(x => new payroll_result
                        {
                            no = 0,
                            pay_period = x.pay_period_month + "-" + x.pay_period_year,
                            run_period = x.run_period_month + "-" + x.run_period_year
                        })
                        .AsEnumerable();
                    // Duplicates come from several rows sharing one pay and run period; Distinct
                    // keeps the first occurrence of each, so the descending order survives.
                    resultpayroll = resultpayroll.Distinct(new ObjectDistinct<payroll_result>(new[] { "pay_period", "run_period" })).AsEnumerable();
                    System.Collections.ArrayList payrollResult = new System.Collections.ArrayList();
                    foreach (payroll_result r in resultpayroll)
                    {
                        // Numbers are given after removing duplicates so they run 1, 2, 3 without
                        // gaps.
                        r.no = no;
                        no = no + 1;
                        payrollResult.Add(r);
                    }
                    result.data = payrollResult;
                }
                catch (Exception ex)
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = ex.InnerException == null ? ex.Message :
                        ex.InnerException.InnerException == null ? ex.InnerException.Message :
                        ex.InnerException.InnerException.Message;
                }
            }
        }

    }
}
