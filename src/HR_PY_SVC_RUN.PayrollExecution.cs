/*
 * Runs payroll for one payroll group and period. It checks the group's control record, selects the
 * qualifying employees into a queue, then calculates each employee in its own transaction and,
 * unless simulating, saves a run history row per employee. Two root log nodes, Success Data and
 * Error Data, are shared by result.data and by the execution record written through
 * SavePayrollExecutionData, so each save also captures the current progress tree. Static
 * PayrollDataCache members carry the total, the running counter, the elapsed time and a stop
 * request, which any code holding that class can read or set during the run.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using log4net;

using Microsoft.SqlServer.Server;

using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Xml;

using System.Data.Entity.Core.EntityClient;
using System.Xml.Serialization;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Period is expected as six characters, year then month: the first four are read as the
        /// year and characters five and six as the month. A shorter period makes Substring throw.
        /// The method reports failure by filling result and returning early, and it reports success
        /// only at its end. It does not throw for validation problems.
        /// </summary>
        public void PayrollExecution(string period, string payGroup, string empArea, string empType, string empSubType, string empIDStart, string empIDEnd, string payrollStatus,
                                    bool forceRetro, string forceRetroMonth, string forceRetroYear, bool simulate, string viewLog, PayrollDataCache PYCACHE, ref SolreraResult result)
        {
            // Reference time for every TimeSpent value written to PayrollDataCache during and
            // after the loop.
            DateTime StartTime = DateTime.Now;
            ArrayList arrayOutput = new ArrayList();
            MessageResult msg = new MessageResult();
            // The retro settings are stored on the instance before any validation, so they are set
            // even when the run is rejected below.
            _forceRetro = forceRetro;
            _forceRetroMonth = forceRetroMonth;
            _forceRetroYear = forceRetroYear;
            string _payroll_period = "";
            // The same two node objects are placed in result.data and in myExecData.resultData.
            // Later changes to their text and children therefore show up in both places and in
            // every later SavePayrollExecutionData call.
            PayrollLog myLogDataSuccess = new PayrollLog
            {
                text = "Success Data",
                iconCls = "icon-book_go",
                children = new List<PayrollLog>()
            };
            PayrollLog myLogDataError = new PayrollLog
            {
                text = "Error Data",
                iconCls = "icon-book_go",
                children = new List<PayrollLog>()
            };
            arrayOutput.Add(myLogDataSuccess);
            arrayOutput.Add(myLogDataError);
            result.data = arrayOutput;

            //A. SAVE EXECUTED PAYROLL DATA BEFORE RUNNING PAYROLL
            PayrollExecutionData myExecData = new PayrollExecutionData();

            myExecData.period = period;
            myExecData.payGroup = payGroup;
            myExecData.empArea = empArea;
            myExecData.empType = empType;
            myExecData.empSubType = empSubType;
            myExecData.empIDStart = empIDStart;
            myExecData.empIDEnd = empIDEnd;
            myExecData.payrollStatus = payrollStatus;
            myExecData.forceRetro = forceRetro;
            myExecData.forceRetroMonth = forceRetroMonth;
            myExecData.forceRetroYear = forceRetroYear;
            myExecData.simulate = simulate;
            myExecData.resultData = new List<PayrollLog>();
            myExecData.resultData.Add(myLogDataSuccess);
            myExecData.resultData.Add(myLogDataError);

            // The request is saved before any check runs, so a rejected run is also recorded.
            SavePayrollExecutionData(myExecData);

            bool hasil = false;
            string Today = Converter.DatetimeToDateStrDB8(DateTime.Today);

            string periodRunAkhir = "";
            string periodRunAwal = "";

            hr_tr_payroll_group_maintenance pgroup = null;
            Queue<PayrollDataUser> queue = new Queue<PayrollDataUser>();

            using (ZentaRaEntities db = new ZentaRaEntities())
            {
                // Looks up the control record for this group. In simulate mode a missing record is
                // allowed and leads to a separate check.
                pgroup = db.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == payGroup).FirstOrDefault();
                if (!simulate)
                {
                    // A real run needs a control record whose status is "S", whose periode equals
                    // the requested period, and, when forceRetro is set, a retro_limitation that
                    // does not sort after the requested retro period.
                    if (pgroup == null)
                    {

                        result.success = false;
                        result.message.type = "E";
                        result.message.text = "Payroll Control Data should be exist in Payroll Running";
                        return;

                    }
                    else if (pgroup.status != "S")
                    {
                        result.success = false;
                        result.message.type = "E";
                        result.message.text = "Payroll Control Data is not in Start Mode Payroll. To run Payroll, please set the payroll control to Start Mode";
                        return;
                    }
                    else if (period.CompareTo(pgroup.periode) != 0)
                    {

                        result.success = false;
                        result.message.type = "E";
                        result.message.text = "Running Payroll Period should be same as the period in Payroll Control Status.";
                        return;

                    }
                    else if (forceRetro == true)
                    {
                        // The retro period is built as year followed by month, so the month must
                        // be two characters to compare correctly with retro_limitation. These are
                        // string comparisons, which order correctly only when both sides have the
                        // same fixed width.
                        string a = forceRetroYear + forceRetroMonth;
                        if (pgroup.retro_limitation.CompareTo(a) > 0)
                        {
                            result.success = false;
                            result.message.type = "E";
                            result.message.text = "Retro Period should be more or same as the period in Payroll Control Status.";
                            return;
                        }
                    }


                }
                else
                {
                    if (pgroup == null)
                    {
                        // Without a control record, a simulation may not go earlier than the first
                        // month of the current year, built as the current year followed by "01".
                        string y = System.DateTime.Today.Year.ToString() + "01";
                        if (period.CompareTo(y) < 0)
                        {
                            result.success = false;
                            result.message.type = "E";
                            result.message.text = "Since, no payroll control group, the period should be greater than or equal first period in this year.";
                            return;
                        }
                    }
                    else if (period.CompareTo(pgroup.retro_limitation) < 0)
                    {

                        result.success = false;
                        result.message.type = "E";
                        result.message.text = "Execution Payroll should be greater than or equal the retro limitation period.";
                        return;
                    }
                }




                // The payroll group gives a payroll period code, and that code selects the
                // calendar rows whose month_id entries define the start and end dates of each
                // month.
                _payroll_period = db.base_cust_ref_payroll_group.Where(x => x.payroll_group == payGroup && x.landscape == _landscape).Select(x => x.payroll_period).FirstOrDefault();
                _payroll_date_list = db.hr_tr_payroll_period.Where(a => a.payroll_period == _payroll_period && a.landscape == _landscape).ToList();
                string forLog = _payroll_date_list.Count().ToString();
                Log.Info("_payroll_date_list");
                Log.Info(forLog);
                if (_payroll_date_list.Count() <= 0)
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Payroll Period not found.";
                    return;
                }

                // The month characters of period pick the calendar row. If month_id has no match,
                // FirstOrDefault gives null and the empty-value check below rejects the run.
                periodRunAwal = _payroll_date_list.Where(a => a.month_id == period.Substring(4, 2)).Select(a => a.start_date).FirstOrDefault();
                periodRunAkhir = _payroll_date_list.Where(a => a.month_id == period.Substring(4, 2)).Select(a => a.end_date).FirstOrDefault();

                if (string.IsNullOrEmpty(periodRunAwal) || string.IsNullOrEmpty(periodRunAkhir))
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Payroll Period not found.";
                    return;
                }

                // These lookup lists and _payroll_date_list are stored on the instance. They are
                // not read again in this method.
                this.empType = db.base_cust_ref_emp_type.Where(x => x.landscape == _landscape).ToList();
                movementReason = db.base_cust_ref_mov_reason.Where(x => x.landscape == _landscape).ToList();

                DateTime start = DateTime.Now;

                try
                {
                    // Keeps md0001 rows that overlap the payroll window, meaning they start on or
                    // before its end and end on or after its start. An empty empIDStart or
                    // empIDEnd leaves that side of the ID range open. The dates are compared as
                    // strings, so they must share one sortable format.
                    var allEmp = db.hr_md_emp_md0001.Where(x => x.landscape == _landscape && x.start_date.CompareTo(periodRunAkhir) <= 0
                && x.end_date.CompareTo(periodRunAwal) >= 0 && (empIDStart.CompareTo("") == 0 || x.emp_id.CompareTo(empIDStart) >= 0) &&
                (empIDEnd.CompareTo("") == 0 || x.emp_id.CompareTo(empIDEnd) <= 0)).Select(x => new { x.landscape, x.emp_id, x.full_name }).ToList();

                    // Applies the same window and ID range to md0002 and adds the payroll group
                    // filter. Each of the area, type and subtype filters is skipped when its
                    // argument is null or empty.
                    var allEmp2 = db.hr_md_emp_md0002.Where(x => x.landscape == _landscape && x.start_date.CompareTo(periodRunAkhir) <= 0 &&
                    x.end_date.CompareTo(periodRunAwal) >= 0 && x.payroll_group == payGroup &&
                    (string.IsNullOrEmpty(empArea) || x.employee_area == empArea) && (string.IsNullOrEmpty(empType) || x.employee_type == empType) &&
                    (string.IsNullOrEmpty(empSubType) || x.employee_subtype == empSubType) &&
                    (empIDStart.CompareTo("") == 0 || x.emp_id.CompareTo(empIDStart) >= 0) && (empIDEnd.CompareTo("") == 0 || x.emp_id.CompareTo(empIDEnd) <= 0))
                    .Select(x => new { x.landscape, x.emp_id, x.start_date, x.payroll_group, x.employee_type, x.employee_subtype, x.employee_status }).ToList();

                    // md0015 drives the selection. An empty payrollStatus accepts every
                    // correction_status. Otherwise only rows with that exact status are taken.
                    var allEmp3 = db.hr_md_emp_md0015.Where(x => x.landscape == _landscape && (x.correction_status == payrollStatus || payrollStatus == "") &&
                                                                                        (empIDStart.CompareTo("") == 0 || x.emp_id.CompareTo(empIDStart) >= 0) &&
                                                                                        (empIDEnd.CompareTo("") == 0 || x.emp_id.CompareTo(empIDEnd) <= 0)).Select(x => x.emp_id).ToList();

                    // Only employee statuses whose payroll flag equals 1 may be paid.
                    var emp_statusList = db.base_cust_ref_emp_status.Where(x => x.landscape == _landscape && x.payroll == 1).Select(x => x.emp_status).ToList();

                    // An ID is queued only when it has a row in both md0001 and md0002 and its
                    // md0002 status is payable. If several rows match, FirstOrDefault takes the
                    // first one. An ID that appears twice in allEmp3 is queued twice.
                    foreach (var emp_id in allEmp3)
                    {
                        var x = allEmp.AsParallel().Where(k => k.emp_id == emp_id).FirstOrDefault();
                        var y = allEmp2.AsParallel().Where(k => k.emp_id == emp_id).FirstOrDefault();
                        if (x != null && y != null && emp_statusList.Contains(y.employee_status))
                        {
                            PayrollDataUser a = new PayrollDataUser
                            {
                                EmpID = x.emp_id,
                                EmpName = x.full_name,
                                PayGroup = y.payroll_group,
                                EmpType = y.employee_type,
                                EmpSubType = y.employee_subtype,
                                PeriodRun = period,
                                PeriodType = _payroll_period,
                                IndividuPayLog = new List<hr_tr0302>(),
                                payHeaderData = new List<hr_tr0300_new>(),
                                monthlyPayroll = new List<hr_tr0301_new>(),
                                cumPayroll = new List<hr_tr0301_cum_new>(),
                                WTData = new List<WageType>(),
                                WTDeltaRetro = new List<WageType>()
                            };
                            // Each queued entry starts with empty result lists, which the
                            // calculation step fills.
                            queue.Enqueue(a);
                        }
                    }
                    allEmp.Clear();
                    allEmp2.Clear();
                    allEmp3.Clear();
                    emp_statusList.Clear();
                    allEmp = null;
                    allEmp2 = null;
                    allEmp3 = null;
                    emp_statusList = null;
                }
                catch (Exception ex)
                {
                    // Any failure while loading employees stops the whole run with a generic
                    // message. The details go only to the log.
                    Log.Error(ex.Message, ex);
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Error in Running Payroll. Please contact System Administrator soon.";
                    return;
                }
                double before = DateTime.Now.Subtract(start).TotalSeconds;

                List<string> lstEmpID = new List<string>();
                // An empty queue means no employee passed all of the filters, so nothing runs and
                // nothing is counted.
                if (queue.Count == 0)
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "User specified does not exist in Payroll Group specified.";
                    return;
                }
                lstEmpID.AddRange(queue.OrderBy(x => x.EmpID).Select(x => x.EmpID).ToList());

                DateTime start1 = DateTime.Now;
                double after = DateTime.Now.Subtract(start1).TotalSeconds;
                // pyDate is stored on the instance for use outside this block.
                pyDate = db.base_cust_ref_payroll_group.Where(x => x.payroll_group == payGroup && x.landscape == _landscape).Select(x => x.payroll_date).FirstOrDefault();
                if (db.Connection.State == System.Data.ConnectionState.Open)
                    db.Connection.Close();
                db.Dispose();
            }

            // The total is fixed here. Later node texts show counts against it, for example
            // "Success Data ( 3 / 10 )".
            int QueueTotalRunning = queue.Count();
            int QueueCounterSuccess = 0;
            int QueueCounterError = 0;
            int QueueCounterRunning = 0;
            PayrollDataCache.TotalRunning = QueueTotalRunning;
            StringBuilder sb = new StringBuilder();
            using (ZentaRaEntities db = new ZentaRaEntities())
            {
                // The timeout is set to its maximum so that long per-employee statements are not
                // cut off. The connection is opened explicitly because transactions are begun on
                // it directly.
                db.CommandTimeout = int.MaxValue;
                if (db.Connection.State == System.Data.ConnectionState.Closed || db.Connection.State == System.Data.ConnectionState.Broken)
                {
                    db.Connection.Open();
                }

                // Employees are processed one at a time in the order they were queued.
                while (queue.Count > 0)
                {
                    // A stop request ends the loop before the next employee starts. The flag is
                    // cleared first so that a later run does not stop at once. Employees still in
                    // the queue are left uncounted.
                    if (PayrollDataCache.StopRunning)
                    {
                        PayrollDataCache.StopRunning = false;
                        break;
                    }

                    DateTime Inner_Start = DateTime.Now;
                    PayrollDataUser user = queue.Dequeue();
                    QueueCounterRunning++;
                    PayrollDataCache.CounterRunning = QueueCounterRunning;
                    double tSpent = DateTime.Now.Subtract(StartTime).TotalSeconds;
                    // Produces text such as " 150 sec(s) (2.5 minute(s)) " for 150 elapsed
                    // seconds.
                    PayrollDataCache.TimeSpent = string.Format(" {0} sec(s) ({1} minute(s)) ", Math.Round(tSpent, 2).ToString(), Math.Round((tSpent / 60D), 2).ToString());
                    PayrollLog myData = new PayrollLog();
                    String msgRes = "";

                    if (db.Connection.State == System.Data.ConnectionState.Closed || db.Connection.State == System.Data.ConnectionState.Broken)
                    {
                        db.Connection.Open();
                    }
                    // Each employee gets its own transaction. A failure rolls back only that
                    // employee, and the loop continues with the next one.
                    System.Data.Common.DbTransaction trans = db.Connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

                    try
                    {
                        // RunningPayroll receives the open transaction and fills myData with this
                        // employee's log tree.
                        RunningPayroll(db, trans, user, simulate, PYCACHE, ref myData);

                        //UPDATE WAGE TYPE
                        user.WTData = user.WTData.OrderBy(x => x.Configuration.seq).ToList();

                        trans.Commit();

                        hasil = true;
                        QueueCounterSuccess++;
                    }
                    catch (Exception exec2)
                    {
                        // result.message is replaced by msg, so after the run it holds the text of
                        // the most recent failed employee.
                        Log.Error(exec2.Message, exec2);
                        msgRes = exec2.Message;
                        try
                        {
                            trans.Rollback();
                        }
                        catch (Exception exec3)
                        {
                            Log.Error(exec3.Message, exec3);
                        }
                        hasil = false;
                        msg.text = msgRes;
                        result.message = msg;
                        QueueCounterError++;

                    }
                    finally
                    {
                        trans.Dispose();
                        db.ExecuteSQL("DBCC FREEPROCCACHE;");
                        db.ExecuteSQL("DBCC DROPCLEANBUFFERS;");
                    }

                    DateTime inner_start = DateTime.Now;
                    byte[] myXmlData = null;
                    // user.LogList keeps the child list that was just produced. myData.children is
                    // replaced below, so LogList still points to the earlier list.
                    user.LogList = myData.children;
                    // Successful employees are added to the success node, failed ones to the
                    // error node.
                    if (hasil)
                    {
                        myData.err = false;
                        myLogDataSuccess.children.Add(myData);
                    }
                    else
                    {
                        myData.err = true;
                        myLogDataError.children.Add(myData);
                    }

                    // The serializer is built once and kept in a shared cache keyed by type.
                    // WageType is passed as an extra known type so that wage type entries inside
                    // the log can be serialized.
                    if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollLog)))
                    {
                        ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)] = new System.Xml.Serialization.XmlSerializer(typeof(PayrollLog), new Type[] { typeof(WageType) });
                    }
                    // The employee's full log tree becomes a byte array for storage. After this,
                    // the in-memory node keeps no children, so the shared result tree holds only
                    // one summary entry per employee.
                    myXmlData = ReflectionUtil.Instance.SaveObjectListToXMLFileBinary<PayrollLog>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)], myData);
                    double inner_after = DateTime.Now.Subtract(inner_start).TotalSeconds;

                    myData.children = new List<PayrollLog>();
                    // The history row is keyed by landscape, employee, run month and run year, all
                    // taken from period.
                    hr_tr0302 payHistory = new hr_tr0302
                    {
                        landscape = _landscape,
                        employee_id = user.EmpID,
                        run_period_month = period.Substring(4, 2),
                        run_period_year = period.Substring(0, 4)
                    };
                    // The XML bytes are stored only when serialization produced some output.
                    if (myXmlData != null && myXmlData.Length > 0)
                    {
                        payHistory.log_xml_file = myXmlData;
                    }

                    // The run status is "S" or "E", taken from the calculation result. The history
                    // step below does not change it.
                    if (hasil)
                    {
                        payHistory.run_status = "S";
                    }
                    else
                    {
                        payHistory.run_status = "E";
                        payHistory.run_message = msgRes;
                    }

                    DateTime inner_start3 = DateTime.Now;
                    // A simulation writes no history and leaves correction_status unchanged.
                    if (simulate == false)
                    {
                        if (db.Connection.State == System.Data.ConnectionState.Closed || db.Connection.State == System.Data.ConnectionState.Broken)
                        {
                            db.Connection.Open();
                        }
                        System.Data.Common.DbTransaction trans1 = db.Connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                        EntityCommand myCmd = null;
                        try
                        {
                            myCmd = (EntityCommand)db.Connection.CreateCommand();
                            myCmd.CommandType = CommandType.StoredProcedure;
                            // Each statement is sent as text through the ExecuteSQL stored
                            // procedure. The one parameter object is reused, so the parameter list
                            // is cleared before each add.
                            myCmd.CommandText = "ZentaRaEntities.ExecuteSQL";
                            EntityParameter myParam = new EntityParameter();

                            myParam.ParameterName = "SQL";

                            sb.Clear();
                            // Deleting the existing row for the same employee and month means a
                            // rerun replaces the earlier history instead of adding a second row.
                            sb.AppendFormat("DELETE FROM hr_tr0302 where landscape = '{0}' ", EscapeSqlText(_landscape));
                            sb.AppendFormat(" AND employee_id = '{0}' ", EscapeSqlText(user.EmpID));
                            sb.AppendFormat(" AND run_period_month = '{0}' ", EscapeSqlText(period.Substring(4, 2)));
                            sb.AppendFormat(" AND run_period_year = '{0}' ", EscapeSqlText(period.Substring(0, 4)));

                            myCmd.Parameters.Clear();
                            myParam.Value = sb.ToString();
                            myCmd.Parameters.Add(myParam);
                            myCmd.ExecuteNonQuery();

                            // The new history row is inserted between the delete and the status
                            // reset.
                            db.hr_tr0302.AddObject(payHistory);
                            db.SaveChanges();

                            sb.Clear();
                            // Clearing correction_status means a later run filtered by a non-empty
                            // payrollStatus will not select this employee again.
                            sb.Append("UPDATE hr_md_emp_md0015 SET correction_status = '' ");
                            sb.AppendFormat(" WHERE landscape = '{0}' AND emp_id = '{1}' ", EscapeSqlText(_landscape), EscapeSqlText(user.EmpID));

                            myCmd.Parameters.Clear();
                            myParam.Value = sb.ToString();
                            myCmd.Parameters.Add(myParam);
                            myCmd.ExecuteNonQuery();

                            trans1.Commit();

                            myCmd.Dispose();
                            myCmd = null;
                        }
                        catch (Exception exec2)
                        {
                            Log.Error(exec2.Message, exec2);
                            try
                            {
                                // A failure while saving history is logged only. The employee
                                // keeps its success or error count from the calculation step, and
                                // its unsaved row leaves the context so later employees still save.
                                System.Data.Entity.Core.Objects.ObjectStateEntry unsaved;
                                if (db.ObjectStateManager.TryGetObjectStateEntry(payHistory, out unsaved)) db.Detach(payHistory);
                                trans1.Rollback();
                            }
                            catch (Exception exec3)
                            {
                                Log.Error(exec3.Message, exec3);
                            }
                        }
                        finally
                        {
                            if (myCmd != null) myCmd.Dispose();
                            trans1.Dispose();
                            db.ExecuteSQL("DBCC FREEPROCCACHE;");
                            db.ExecuteSQL("DBCC DROPCLEANBUFFERS;");
                        }
                        //Save Running History of Employee

                    }
                    double inner_after3 = DateTime.Now.Subtract(inner_start3).TotalSeconds;

                    double after5 = DateTime.Now.Subtract(Inner_Start).TotalSeconds;
                    after5 = DateTime.Now.Subtract(StartTime).TotalSeconds;
                    // Elapsed time is measured from the start of the whole run, not from the start
                    // of this employee.
                    PayrollDataCache.TimeSpent = string.Format(" {0} sec(s) ({1} minute(s)) ", Math.Round(after5, 2), Math.Round(after5 / 60d, 2));

                    // The counts are refreshed and saved after every employee, so the stored
                    // execution record shows progress while the run continues.
                    myLogDataSuccess.text = string.Format("Success Data ( {0} / {1} )", QueueCounterSuccess, QueueTotalRunning);
                    myLogDataError.text = string.Format("Error Data ( {0} / {1} )", QueueCounterError, QueueTotalRunning);
                    SavePayrollExecutionData(myExecData);

                    // The references are dropped and a generation-0 collection is forced to limit
                    // memory between employees. The 500 ms sleep adds half a second per employee,
                    // so 200 employees add at least 100 seconds.
                    user.payHeaderData = null;
                    user.monthlyPayroll = null;
                    user.cumPayroll = null;
                    user.IndividuPayLog = null;
                    user.LogList = null;
                    user.WTData = null;
                    user.WTDeltaRetro = null;
                    user = null;

                    payHistory = null;
                    myXmlData = null;

                    GC.Collect(0, GCCollectionMode.Forced);
                    GC.WaitForPendingFinalizers();
                    System.Threading.Thread.Sleep(500);
                }

                if (db.Connection.State == System.Data.ConnectionState.Open)
                    db.Connection.Close();
                db.Dispose();
            }

            // A root node is marked as a leaf when no employee ended up under it.
            myLogDataSuccess.leaf = myLogDataSuccess.children.Count == 0;
            myLogDataError.leaf = myLogDataError.children.Count == 0;

            myLogDataSuccess.text = string.Format("Success Data ( {0} / {1} )", QueueCounterSuccess, QueueTotalRunning);
            myLogDataError.text = string.Format("Error Data ( {0} / {1} )", QueueCounterError, QueueTotalRunning);

            // The wage type cache is saved before the final execution record, and then WTCacheList
            // is cleared on the instance.
            SaveWageTypeCacheToFile();
            SavePayrollExecutionData(myExecData);

            WTCacheList = null;
            myExecData.resultData = null;
            myExecData = null;
            queue = null;

            myLogDataSuccess = null;
            myLogDataError = null;

            // Success is reported whenever the loop finishes, even when some employees failed or a
            // stop was requested. Failures show only in the error count and in
            // result.message.text, which may still hold the last error.
            result.success = true;
            result.message.type = "S";

            double after1 = DateTime.Now.Subtract(StartTime).TotalSeconds;
            PayrollDataCache.TimeSpent = string.Format(" {0} sec(s) ({1} minute(s)) ", Math.Round(after1, 2), Math.Round((after1 / 60D), 2));
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal. For example,
        /// "ab'c" becomes "ab''c". Null is returned as null, and AppendFormat then inserts an empty
        /// string.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
