/*
 * Runs payroll for one period and pay group and records per-employee outcomes in a two-node
 * success/error log tree. A first database context turns the pay group into run dates, loads
 * reference lists and queues at most one employee, built from the first cached records for the
 * landscape, when that employee's status is flagged for payroll. A second context dequeues each
 * employee and calls RunningPayroll inside its own transaction. It then serializes the employee's
 * log to XML and, unless simulating, replaces that employee's hr_tr0302 row and clears
 * correction_status in a second transaction. Progress and stop requests go through static
 * PayrollDataCache members, and SavePayrollExecutionData(ped) persists the tree after setup, after
 * each employee and at the end.
 */
using System;
using System.Collections.Generic;
 
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.OleDb;
using dt = System.Data;
using System.Xml.Xsl;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.HelperComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using log4net;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using System.Collections;
using System.Threading;
using System.Collections.Concurrent;
using System.Web;
using System.Data.SqlClient;
using System.Data.Entity.Core.Objects;
using System.Xml.Serialization;
using eFEXT = EFExtensions;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// period is read as year then month, so "202403" gives year "2024" and month "03"; a
        /// string shorter than six characters makes Substring throw. result must already have a
        /// non-null message, because the failure paths assign message fields directly.
        /// </summary>
        public void PayrollExecutionSVC(string period, string payGroup, string empArea, string empType, string empSubType, string empID, string payrollStatus, bool forceRetro, string forceRetroMonth, string forceRetroYear, bool simulate, string viewLog,
               ref SolreraResult result,
               PayrollDataCache PYCACHE)
        {
            ArrayList data = new ArrayList();
            // The retro settings are kept on the instance as well as in ped, so other members of
            // this partial class can read them during the run.
            _forceRetro = forceRetro;
            _forceRetroMonth = forceRetroMonth;
            _forceRetroYear = forceRetroYear;
            
            // PeriodType is never assigned after this, so every queued employee gets an empty
            // PeriodType.
            string PeriodType = "";

            // The same two root nodes are referenced from result.data and from ped.resultData.
            // Adding children or retitling them later therefore updates both without reassigning
            // anything.
            PayrollLog sukses = new PayrollLog()
            {
                text = "Success Data",
                iconCls = "icon-book_go",
                children = new List<PayrollLog>()
            };
            PayrollLog error = new PayrollLog()
            {
                text = "Error Data",
                iconCls = "icon-book_go",
                children = new List<PayrollLog>()
            };
            data.Add(sukses);
            data.Add(error);
            result.data = data;
                  
            Log.Info("PayrollExecutionSVC");
            PayrollExecutionData ped = new PayrollExecutionData();
            ped.period = period;
            ped.payGroup = payGroup;
            ped.empArea = empArea;
            ped.empType = empType;
            ped.empSubType = empSubType;
            ped.empIDStart = empID;
            ped.empIDEnd = empID;
            ped.payrollStatus = payrollStatus;
            ped.forceRetro = forceRetro;
            ped.forceRetroMonth = forceRetroMonth;
            ped.forceRetroYear = forceRetroYear;
            ped.simulate = simulate;
            ped.resultData = new List<PayrollLog>();
            ped.resultData.Add(sukses);
            ped.resultData.Add(error);
            // Saved before any lookup, so a stored state with two empty roots exists even when the
            // run returns early below.
            SavePayrollExecutionData(ped);
            Log.Info("SavePayrollExecutionData");

            bool isSuccess = false;
         
            Converter.DatetimeToDateStrDB8(DateTime.Today);
            // getpayrolldate fills these by ref; if either is still empty afterwards, the period
            // is treated as not found.
            string periodRunAkhir = "";
            string periodRunAwal = "";
            string payPeriodType = "";

            Queue<PayrollDataUser> payDataUserList = new Queue<PayrollDataUser>();

            using (ZentaRaEntities con = new ZentaRaEntities())
            {
                #region get pay date
                Log.Info(payGroup.ToString());
                // FirstOrDefault yields null when the pay group has no row for this landscape, and
                // that null still goes to getpayrolldate and the period query below.
                string _pay_period = con.base_cust_ref_payroll_group.Where(x => x.payroll_group == payGroup && x.landscape == _landscape).Select(x => x.payroll_period).FirstOrDefault();
                Log.Info(_pay_period);
                getpayrolldate(_pay_period, period.Substring(0, 4), period.Substring(4, 2), "", ref periodRunAwal, ref periodRunAkhir, ref payPeriodType);
                _payroll_date_list = con.hr_tr_payroll_period.Where(a => a.payroll_period == _pay_period && a.landscape == _landscape).ToList();
                Log.Info("_payroll_date_list");
                Log.Info(_payroll_date_list.Count().ToString());
                // Both early returns leave result.data holding the two empty roots and
                // result.success false; the loop below is never reached.
                if (_payroll_date_list.Count() <= 0)
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Payroll Period not found.";
                    return;
                }
                if (periodRunAwal == "" || periodRunAkhir == "")
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Payroll Period not found.";
                    return;
                }
                Log.Info(periodRunAwal);
                Log.Info(periodRunAkhir);

                try
                {
                    this.empType = con.base_cust_ref_emp_type.Where(x => x.landscape == _landscape).ToList();
                    Log.Info(this.empType.Count().ToString());
                    movementReason = con.base_cust_ref_mov_reason.Where(x => x.landscape == _landscape).ToList();
                    Log.Info(movementReason.Count().ToString());
                    // The statement-bodied lambda cannot become an expression tree, so this Select
                    // runs in memory over the cached rows. It takes the first record for the
                    // landscape without filtering on empID and keeps only the fields used below.
                    var data_md01 = PYCACHE.hr_md_emp_md0001.Where(x => x.landscape == _landscape).Select(x => { return new { x.landscape, x.emp_id, x.full_name }; }).FirstOrDefault();
                    Log.Info("data md01");
                    var data_md02 = PYCACHE.hr_md_emp_md0002.Where(x => x.landscape == _landscape).Select(x => { return new { x.landscape, x.emp_id, x.start_date, x.payroll_group, x.employee_type, x.employee_subtype, x.employee_status }; }).FirstOrDefault();
                    Log.Info(data_md02 == null ? "" : data_md02.emp_id);
                    // Only statuses whose payroll flag equals 1 allow an employee to be queued.
                    var status_data = con.base_cust_ref_emp_status.Where(x => x.landscape == _landscape && x.payroll == 1).Select(x => x.emp_status).ToList();
                    Log.Info(status_data.Count().ToString());
                    // An employee is queued only if the cached records exist and the employee
                    // status is in the list of statuses flagged for payroll. Otherwise the queue
                    // stays empty and the run finishes with totals 0 / 0. An exception in this
                    // block ends the run with result.success false.
                    if (PYCACHE.hr_md_emp_md0015 != null && data_md01 != null && data_md02 != null && status_data.Contains(data_md02.employee_status))
                    {
                        Log.Info("PayrollDataUser");
                        // The result lists start empty so the payroll run has somewhere to append;
                        // they are set to null again once the employee is finished.
                        PayrollDataUser user = new PayrollDataUser()
                        {
                            EmpID = data_md01.emp_id,
                            EmpName = data_md01.full_name,
                            PayGroup = data_md02.payroll_group,
                            EmpType = data_md02.employee_type,
                            EmpSubType = data_md02.employee_subtype,
                            PeriodRun = period,
                            PeriodType = PeriodType,
                            IndividuPayLog = new List<hr_tr0302>(),
                            payHeaderData = new List<hr_tr0300_new>(),
                            monthlyPayroll = new List<hr_tr0301_new>(),
                            cumPayroll = new List<hr_tr0301_cum_new>(),
                            WTData = new List<WageType>(),
                            WTDeltaRetro = new List<WageType>()
                        };
                        payDataUserList.Enqueue(user);
                        Log.Info("PayrollDataUser");
                        Log.Info( payDataUserList.Count().ToString());
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message, e);
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = e.Message;
                    return;
                }

                // pyDate is read while this first context is still open and kept on the instance
                // for the rest of the run.
                pyDate = con.base_cust_ref_payroll_group.Where(x => x.payroll_group == payGroup && x.landscape == _landscape).Select(x => x.payroll_date).FirstOrDefault();
                // The connection is closed before the long second phase so this context does not
                // hold it during payroll processing.
                if (con.Connection.State == ConnectionState.Open)
                    con.Connection.Close();
                con.Dispose();
                #endregion get pay date
            }

            // Given the single conditional enqueue above, totalRunning is 0 or 1, and it is the
            // denominator in every node title.
            int totalRunning = payDataUserList.Count();
            int countSuccess = 0;
            int countError = 0;
            int totalData = 0;
            Log.Info(totalRunning.ToString());
            // Published on the static cache so another caller can read the run's size while it
            // progresses.
            PayrollDataCache.TotalRunning = totalRunning;
            #region Run Payroll

            StringBuilder strSQL = new StringBuilder();

            using (ZentaRaEntities con = new ZentaRaEntities())
            {
                // int.MaxValue effectively removes the command timeout, because a single
                // employee's payroll work can run far longer than the default.
                con.CommandTimeout = int.MaxValue;
                if ((con.Connection.State == ConnectionState.Closed) || (con.Connection.State == ConnectionState.Broken))
                    con.Connection.Open();

                while (payDataUserList.Count > 0)
                {
                    Log.Info("payDataUserList1");

                    // The flag is reset before breaking so the next run is not cancelled at once.
                    // Employees still queued are neither processed nor counted as errors.
                    if (PayrollDataCache.StopRunning) { PayrollDataCache.StopRunning = false; break; }

                    DateTime timespent = DateTime.Now;

                    // totalData is a 1-based counter of the employees started, copied to the
                    // static cache for progress display.
                    totalData++;
                    PayrollDataUser user = payDataUserList.Dequeue();
                    PayrollDataCache.CounterRunning = totalData;

                    PayrollLog logtree = new PayrollLog();
                    string errmsg = "";
                    // Reopened on each pass because an earlier iteration's error may have left the
                    // connection closed or broken.
                    if ((con.Connection.State == ConnectionState.Closed) || (con.Connection.State == ConnectionState.Broken))
                        con.Connection.Open();

                    // Each employee gets its own transaction, so a failure rolls back only that
                    // employee's payroll writes.
                    DbTransaction tr = con.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
                    try
                    {
                        Log.Info("RunningPayroll");
                        RunningPayroll(con, tr, user, simulate, PYCACHE, ref logtree);
                        // The sort runs before the commit, so if it throws the employee is rolled
                        // back and counted as an error only.
                        user.WTData = user.WTData.OrderBy(x => x.Configuration.seq).ToList();
                        tr.Commit();
                        isSuccess = true;
                        countSuccess++;

                    }
                    catch (Exception e)
                    {
                        // errmsg is kept for the error node inserted below and for run_message on
                        // the hr_tr0302 row.
                        Log.Error(e.Message, e);
                        errmsg = e.Message;
                        // The rollback has its own guard, so a failing rollback is only logged and
                        // the employee is still recorded and counted as an error.
                        try
                        {
                            tr.Rollback();
                        }
                        catch (Exception tre)
                        {
                            Log.Error(tre.Message, tre);
                        }
                        isSuccess = false;
                        countError++;
                    }
                    finally
                    {
                        tr.Dispose();
                        // Both DBCC commands run after every employee, whether it succeeded or
                        // failed, and act on the whole SQL Server instance rather than this
                        // connection. If either throws, the exception leaves the method.
                        con.ExecuteSQL("DBCC FREEPROCCACHE;");
                        con.ExecuteSQL("DBCC DROPCLEANBUFFERS;");
                    }

                    DateTime compTime = DateTime.Now;
                    byte[] btXml = null;

                    // LogList takes the current children list before logtree.children is replaced
                    // below, so the user object still references the full detail.
                    user.LogList = logtree.children;
                    // isSuccess is set on both paths of the try above, so it always reflects the
                    // current employee.
                    if (isSuccess)
                    {
                        logtree.err = false;
                        sukses.children.Add(logtree);
                    }
                    else
                    {
                        logtree.err = true;
                        error.children.Add(logtree);
                        // Inserted at index 0 so the error text is the first child shown under
                        // that employee.
                        PayrollLog info = CreateLog(String.Format("error : {0}", errmsg), "icon-cancel");
                        logtree.children.Insert(0, info);
                    }

                    // An XmlSerializer built with extra types generates a new assembly each time
                    // it is constructed. It is therefore cached per type, and WageType is passed
                    // so wage types inside the tree can be serialized.
                    if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollLog)))
                        ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)] = new XmlSerializer(typeof(PayrollLog), new Type[] { typeof(WageType) });
                    btXml = ReflectionUtil.Instance.SaveObjectListToXMLFileBinary<PayrollLog>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)], logtree);
                    var aXML = DateTime.Now.Subtract(compTime).TotalSeconds;

                    // After serialization the node keeps only its own fields, and the detail lives
                    // in the XML bytes. This keeps the tree saved by SavePayrollExecutionData
                    // small.
                    logtree.children = new List<PayrollLog>();

                    // One hr_tr0302 row per employee and run month/year. The XML is attached only
                    // when serialization produced bytes.
                    hr_tr0302 rpy = new hr_tr0302();
                    rpy.landscape = _landscape;
                    rpy.employee_id = user.EmpID;
                    rpy.run_period_month = period.Substring(4, 2);
                    rpy.run_period_year = period.Substring(0, 4);
                    if (btXml != null && btXml.Length > 0)
                    {
                        rpy.log_xml_file = btXml;
                    }
                    if (isSuccess)
                    {
                        rpy.run_status = "S";
                    }
                    else
                    {
                        rpy.run_status = "E";
                        rpy.run_message = errmsg;
                    }


                    DateTime logTime = DateTime.Now;
                    // A simulated run still builds the log tree but writes no hr_tr0302 row and
                    // leaves correction_status unchanged.
                    if (!simulate)
                    {
                        if ((con.Connection.State == ConnectionState.Closed) || (con.Connection.State == ConnectionState.Broken))
                            con.Connection.Open();
                        // This transaction is separate from the payroll one. A failure here is
                        // only logged and does not change countSuccess, countError or the node's
                        // placement.
                        DbTransaction trlog = con.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
                        EntityCommand CommandText = null;
                        try
                        {
                            CommandText = (EntityCommand)con.Connection.CreateCommand();
                            CommandText.CommandType = System.Data.CommandType.StoredProcedure;
                            // The SQL text is passed as the single "SQL" parameter to the model's
                            // ExecuteSQL function import.
                            CommandText.CommandText = "ZentaRaEntities.ExecuteSQL";
                            EntityParameter ep = new EntityParameter();
                            ep.ParameterName = "SQL";
                            strSQL.Clear();
                            // Quotes are doubled, so an ID such as O'Neil becomes O''Neil and
                            // stays one literal. Deleting first leaves exactly one row per
                            // employee, month and year after the insert below.
                            strSQL.AppendFormat("DELETE FROM hr_tr0302 where landscape = '{0}' ", (_landscape ?? "").Replace("'", "''"));
                            strSQL.AppendFormat(" AND employee_id = '{0}' ", (user.EmpID ?? "").Replace("'", "''"));
                            strSQL.AppendFormat(" AND run_period_month = '{0}' ", period.Substring(4, 2).Replace("'", "''"));
                            strSQL.AppendFormat(" AND run_period_year = '{0}' ", period.Substring(0, 4).Replace("'", "''"));
                            CommandText.Parameters.Clear();
                            ep.Value = strSQL.ToString();
                            CommandText.Parameters.Add(ep);
                            CommandText.ExecuteNonQuery();

                            // The insert runs on the same open connection, between the delete and
                            // the correction_status update.
                            con.hr_tr0302.AddObject(rpy);
                            con.SaveChanges();

                            strSQL.Clear();
                            strSQL.Append("UPDATE hr_md_emp_md0015 SET correction_status = '' ");
                            strSQL.AppendFormat(" WHERE landscape = '{0}' AND emp_id = '{1}' ", (_landscape ?? "").Replace("'", "''"), (user.EmpID ?? "").Replace("'", "''"));
                            CommandText.Parameters.Clear();
                            ep.Value = strSQL.ToString();
                            CommandText.Parameters.Add(ep);
                            CommandText.ExecuteNonQuery();

                            // The command is disposed and set to null after the commit so the
                            // finally block does not dispose it a second time.
                            trlog.Commit();
                            CommandText.Dispose();
                            CommandText = null;

                        }
                        catch (Exception e)
                        {
                            Log.Error(e.Message, e);
                            try
                            {
                                trlog.Rollback();
                            }
                            catch (Exception tre)
                            {
                                Log.Error(tre.Message, tre);
                            }
                        }
                        finally
                        {
                            if (CommandText != null) CommandText.Dispose();
                            trlog.Dispose();
                            con.ExecuteSQL("DBCC FREEPROCCACHE;");
                            con.ExecuteSQL("DBCC DROPCLEANBUFFERS;");
                        }
                    }
                    var aLog = DateTime.Now.Subtract(logTime).TotalSeconds;
                    var bWTCache = DateTime.Now.Subtract(timespent).TotalSeconds;
                    // Measured from the start of this employee. For example, 95.5 seconds shows as
                    // " 95.5 sec(s) (1.59 minute(s)) ", because 95.5 / 60 rounds to 1.59.
                    PayrollDataCache.TimeSpent = String.Format(" {0} sec(s) ({1} minute(s)) ", Math.Round(bWTCache, 2), Math.Round((bWTCache / 60), 2));

                    // Titles are refreshed per employee, for example "Success Data ( 1 / 1 )", so
                    // the save below shows live counts.
                    sukses.text = String.Format("Success Data ( {0} / {1} )", countSuccess, totalRunning);
                    error.text = String.Format("Error Data ( {0} / {1} )", countError, totalRunning);
                    // Persisting after each employee lets a viewer follow progress before the run
                    // ends.
                    SavePayrollExecutionData(ped);

                    // The per-employee lists are released, a generation-0 collection is forced and
                    // the loop pauses 500 ms before the next employee.
                    user.payHeaderData = null;
                    user.monthlyPayroll = null;
                    user.cumPayroll = null;
                    user.IndividuPayLog = null;
                    user.LogList = null;
                    user.WTData = null;
                    user.WTDeltaRetro = null;
                    user = null;
                    rpy = null;
                    btXml = null;
                    GC.Collect(0, GCCollectionMode.Forced);
                    GC.WaitForPendingFinalizers();
                    Thread.Sleep(500);
                }

                if (con.Connection.State == ConnectionState.Open)
                    con.Connection.Close();
                con.Dispose();
            }

            // A root that received no employee nodes is marked as a leaf.
            sukses.leaf = sukses.children.Count == 0;
            error.leaf = error.children.Count == 0;

            // Set again because the loop may never run. With an empty queue, the titles read "( 0
            // / 0 )".
            sukses.text = String.Format("Success Data ( {0} / {1} )", countSuccess, totalRunning);
            error.text = String.Format("Error Data ( {0} / {1} )", countError, totalRunning);

            // The wage-type cache is written to file before the final save and before WTCacheList
            // is cleared below.
            SaveWageTypeCacheToFile();
            SavePayrollExecutionData(ped);

            WTCacheList = null;
            ped.resultData = null;
            ped = null;
            payDataUserList = null;
            sukses = null;
            error = null;
            // success is true once the loop ends, even if every employee failed or a stop was
            // requested; per-employee outcomes are only in the node counts and hr_tr0302 rows.
            result.success = true;
            result.message.type = "S";
            #endregion

        }
    }
}
