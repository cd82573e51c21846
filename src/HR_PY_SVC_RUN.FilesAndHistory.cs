/*
 * Stores and reloads payroll run data. Payroll user lists and execution data are written as XML
 * under the site's /Uploads/PayrollLog folder, and raw file bytes are stored per landscape in
 * base_sys_filedata. XmlSerializers are built once per type and kept in the shared
 * ReflectionUtil.CacheXmlSerializer, so the save and load methods for a type reuse one instance.
 * GetHistPayrollEmployee loads an employee's earlier header, monthly and cumulative payroll rows
 * for the run year and appends them to that PayrollDataUser, while GetLogList reads a log file
 * back and returns its LogList. The XML methods use HttpContext.Current and log any failure
 * instead of throwing.
 */
using EFExtensions;
using log4net;
using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Xml.Serialization;

    /// <summary>
    /// New class for only pay run daily project to setup xml file of PayrollLog after pay run compltete processed
    /// </summary>

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Walks the PayrollLog tree depth-first, clearing each node's children and wtData only
        /// after all its descendants are cleared. A node whose children is already null keeps its
        /// wtData.
        /// </summary>
        public void ClearLogData(PayrollLog logData)
        {
            if (logData.children != null)
            {
                foreach (PayrollLog item in logData.children)
                {
                    ClearLogData(item);
                }
                logData.children = null;
                logData.wtData = null;
            }
            logData = null;
        }

        public void SaveFileData(string name_id, string content_type, byte[] filedata)
        {
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                // The lookup matches on both name and landscape, so each name_id has at most one
                // row per landscape, and saving an existing name updates that row instead of
                // adding a second one.
                base_sys_filedata hasil = ent.base_sys_filedata.FirstOrDefault(x => x.file_name_id == name_id && x.landscape == _landscape);
                if (hasil != null)
                {
                    hasil.content_type = content_type;
                    hasil.file_data = filedata;
                }
                else
                {
                    hasil = new base_sys_filedata();
                    hasil.landscape = _landscape;
                    hasil.file_name_id = name_id;
                    hasil.content_type = content_type;
                    hasil.file_data = filedata;
                    ent.base_sys_filedata.AddObject(hasil);
                }
                // One SaveChanges commits either the update or the insert.
                ent.SaveChanges();
            }
        }

        /// <summary>
        /// Returns an empty array, not null, when no row matches for this landscape; otherwise it
        /// returns the stored file_data as it is.
        /// </summary>
        public byte[] GetFileData(string name_id)
        {
            byte[] buffer = new byte[0];
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                base_sys_filedata hasil = ent.base_sys_filedata.FirstOrDefault(x => x.file_name_id == name_id && x.landscape == _landscape);
                if (hasil != null)
                {
                    buffer = hasil.file_data;
                }
            }
            return buffer;
        }

        public void SavePayDataUserList(List<PayrollDataUser> payDataUserList)
        {

            DateTime start = DateTime.Now;
            try
            {
                string folder = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string xmlFilePath = Path.Combine(folder, "Payroll_Data_Complete.xml");

                // WageType is passed as an extra type so the serializer can handle WageType
                // instances where the declared member type doesn't name them. GetPayrollDataUser
                // builds the serializer the same way under the same key, so either method may
                // create it first.
                if (ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(List<PayrollDataUser>)) == false)
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(List<PayrollDataUser>)] = new XmlSerializer(typeof(List<PayrollDataUser>), new Type[] { typeof(WageType) });
                }
                // Writes to Payroll_Data_Complete.xml, the same path GetPayrollDataUser reads when
                // no employee id is given.
                ReflectionUtil.Instance.SaveObjectListToXMLFile(ReflectionUtil.CacheXmlSerializer[typeof(List<PayrollDataUser>)], payDataUserList, xmlFilePath);
            }
            catch (Exception e)
            {
                // Errors, including a missing HttpContext, are logged and swallowed, so the caller
                // gets no sign that the file wasn't written.
                Log.Error(e.Message, e);
            }

            double span = DateTime.Now.Subtract(start).TotalSeconds;
        }

        public void SavePayrollExecutionData(PayrollExecutionData _payrollExecutionData)
        {
            DateTime start = DateTime.Now;
            try
            {
                // Written where LoadDataExecution and LoadDataExecutionBefore read it, with their serializer.
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollExecutionData)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)] = new XmlSerializer(typeof(PayrollExecutionData), new Type[] { });
                }
                ReflectionUtil.Instance.SaveObjectListToXMLFile(ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)], _payrollExecutionData, Path.Combine(HttpContext.Current.Server.MapPath("/Uploads/PayrollLog"), "Payroll_Execution.xml"));
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
            double span = DateTime.Now.Subtract(start).TotalSeconds;
        }

        public List<hr_tr0301_cum_new> GetHistCummPayrollWT(ZentaRaEntities ent, PayrollDataUser item, string period, string WtCode)
        {
            // period is read as "yyyyMM". For example, "202405" gives year "2024" and month "05",
            // so only rows for WtCode paid in 2024 from runs in months before "05" of run year
            // 2024 are kept. The string comparison works because the months are zero-padded to two
            // digits.
            string year = period.Substring(0, 4);

            var hasil = ent.hr_tr0301_cum_new.Where(x => x.landscape == _landscape && x.employee_id == item.EmpID && x.wage_type == WtCode && x.pay_period_year == year && string.Compare(x.run_period_month, period.Substring(4, 2)) < 0 && x.run_period_year == year).ToList();

            return hasil;
        }

        public List<hr_tr0301_cum_new> GetHistCummPayrollPeriod(ZentaRaEntities ent, PayrollDataUser item, string period, string periodRun)
        {
            string year = periodRun.Substring(0, 4);

            // period supplies the pay month, and periodRun supplies both the year and the
            // run-month cutoff. For period "202403" and periodRun "202406", it returns rows for
            // pay month 03 of 2024 from runs in months 01 to 05 of 2024.
            var hasil = ent.hr_tr0301_cum_new.Where(x => x.landscape == _landscape && x.employee_id == item.EmpID && x.pay_period_month == period.Substring(4, 2) && x.pay_period_year == year && string.Compare(x.run_period_month, periodRun.Substring(4, 2)) < 0 && x.run_period_year == year).ToList();

            return hasil;
        }


        public void GetHistPayrollEmployee(PayrollDataUser item, string periodRetro, string period, PayrollDataCache PYCACHE)
        {
            DateTime start = DateTime.Now;
            ZentaRaEntities ent = new ZentaRaEntities();
            string year = period.Substring(0, 4);

            // For periodRetro "202402" and period "202406", this keeps header rows with pay month
            // 02 or later from runs in months 01 to 05, all in 2024. hasil1 applies the same
            // filter to the monthly rows.
            var hasil = ent.hr_tr0300_new.Where(x => x.landscape == _landscape && x.employee_id == item.EmpID && x.pay_period_year == year && string.Compare(x.pay_period_month, periodRetro.Substring(4, 2)) >= 0 && string.Compare(x.run_period_month, period.Substring(4, 2)) < 0 && x.run_period_year == year).ToList();

            var hasil1 = ent.hr_tr0301_new.Where(x => x.landscape == _landscape && x.employee_id == item.EmpID && x.pay_period_year == year && string.Compare(x.pay_period_month, periodRetro.Substring(4, 2)) >= 0 && string.Compare(x.run_period_month, period.Substring(4, 2)) < 0 && x.run_period_year == year).ToList();

            List<hr_tr0301_cum_new> hasil2 = new List<hr_tr0301_cum_new>();

            // These three values go by ref to GetVariablePenyetahunan. monthperiod must come back
            // at least six characters long, or the Substring calls below throw.
            int payPeriodMonth = 12;

            string monthperiod = "";
            string monthPeriodStart = "";
            GetVariablePenyetahunan(ent, item, periodRetro, period, ref payPeriodMonth, ref monthperiod, ref monthPeriodStart, PYCACHE);

            // Prefixes the year from monthperiod, which turns the month value into a "yyyyMM"
            // start period.
            monthPeriodStart = monthperiod.Substring(0, 4) + monthPeriodStart;

            // When monthperiod's month is January, the start becomes the month before periodRetro,
            // so "202404" gives "202403". If periodRetro is itself January, the start is
            // periodRetro, so the loop doesn't begin in the previous year.
            if (monthperiod.Substring(4, 2) == "01")
            {
                DateTime dt1 = Converter.DateStrDB8ToDatetime(periodRetro + "01");
                monthPeriodStart = Converter.DatetimeToDateStrDB8(dt1.AddMonths(-1)).Substring(0, 6);
                if (periodRetro.Substring(4, 2) == "01")
                {
                    monthPeriodStart = periodRetro;
                }
            }

            // Collects cumulative rows one pay month at a time, from monthPeriodStart up to but
            // not including period. For a start of "202403" and a period of "202406", it queries
            // months 03, 04 and 05. If the start isn't before period, nothing is added.
            while (string.Compare(monthPeriodStart, period) < 0)
            {
                hasil2.AddRange(GetHistCummPayrollPeriod(ent, item, monthPeriodStart, period));
                DateTime dt = Converter.DateStrDB8ToDatetime(monthPeriodStart + "01");
                monthPeriodStart = Converter.DatetimeToDateStrDB8(dt.AddMonths(1)).Substring(0, 6);
            }
            // Only when the run period's ENCRYPTPAYROLL parameter is "1" do the rate and amount of
            // the monthly and cumulative rows go through SQLUtil.SDE. Header rows are left
            // unchanged.
            if (GetPayrollParam(item.PeriodRun, item.PeriodRun, "ENCRYPTPAYROLL") == "1")
            {
                foreach (var ab in hasil1)
                {
                    ab.rate = SQLUtil.SDE(ab.rate, "<payroll-encryption-key>");
                    ab.amount = SQLUtil.SDE(ab.amount, "<payroll-encryption-key>");
                }

                foreach (var ab in hasil2)
                {
                    ab.rate = SQLUtil.SDE(ab.rate, "<payroll-encryption-key>");
                    ab.amount = SQLUtil.SDE(ab.amount, "<payroll-encryption-key>");
                }
            }

            // Rows are appended to the item's existing lists, so a second call for the same item
            // adds the same rows again.
            item.payHeaderData.AddRange(hasil);
            item.monthlyPayroll.AddRange(hasil1);
            item.cumPayroll.AddRange(hasil2);
            double span = DateTime.Now.Subtract(start).TotalSeconds;
        }

        public bool WageTypeInRegularMD(string landscape, string wage_type)
        {
            // A wage type counts as regular when the landscape passed in lists it as an md_sub
            // under this md_type. Unlike the other queries here, this one does not use _landscape.
            string mdTypeReg = "empmd0004";
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                var query = ent.hr_cust_md_conf_sub.Where(x => x.landscape == landscape && x.md_sub == wage_type && x.md_type == mdTypeReg).Select(x => x.md_sub);
                string val = query.FirstOrDefault();
                if (val != null)
                {
                    return true;
                }
            }
            return false;
        }

        public List<PayrollDataUser> GetPayrollDataUser()
        {
            // An empty id selects the combined Payroll_Data_Complete.xml file.
            return GetPayrollDataUser("");
        }
        public List<PayrollDataUser> GetPayrollDataUser(string emp_id)
        {

            List<PayrollDataUser> payDataUserList = new List<PayrollDataUser>();

            DateTime start = DateTime.Now;
            try
            {

                string folder = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string xmlFilePath = Path.Combine(folder, "Payroll_Data_Complete.xml");

                // A blank or whitespace id reads the whole list. Otherwise the method reads
                // Payroll_Log_{emp_id}.xml as one PayrollDataUser and wraps it in a one-item list,
                // or returns an empty list if nothing was read.
                if (string.IsNullOrWhiteSpace(emp_id))
                {
                    if (ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(List<PayrollDataUser>)) == false)
                    {
                        ReflectionUtil.CacheXmlSerializer[typeof(List<PayrollDataUser>)] = new XmlSerializer(typeof(List<PayrollDataUser>), new Type[] { typeof(WageType) });
                    }
                    payDataUserList = ReflectionUtil.Instance.GetObjectListFromXMLFile<List<PayrollDataUser>>(ReflectionUtil.CacheXmlSerializer[typeof(List<PayrollDataUser>)], xmlFilePath);
                }
                else
                {
                    if (ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollDataUser)) == false)
                    {
                        ReflectionUtil.CacheXmlSerializer[typeof(PayrollDataUser)] = new XmlSerializer(typeof(PayrollDataUser), new Type[] { typeof(WageType) });
                    }
                    xmlFilePath = Path.Combine(folder, string.Format("Payroll_Log_{0}.xml", emp_id));
                    PayrollDataUser ret = ReflectionUtil.Instance.GetObjectListFromXMLFile<PayrollDataUser>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollDataUser)], xmlFilePath);
                    if (ret != null)
                    {
                        payDataUserList.Add(ret);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                // On any error it returns an empty list, so callers can't tell a failed read from
                // a file with no entries.
                payDataUserList = new List<PayrollDataUser>();
            }

            double span = DateTime.Now.Subtract(start).TotalSeconds;

            return payDataUserList;
        }

        public void GetLogList(string emp_id, ref SolreraResult result)
        {
            // With an empty emp_id the whole list is loaded, but the filter below still matches
            // EmpID against that empty value.
            List<PayrollDataUser> payDataUserList = GetPayrollDataUser(emp_id);
            ArrayList arrResult = new ArrayList();

            if (payDataUserList == null)
            {
                return;
            }

            // Takes the first entry whose EmpID equals emp_id. result.data is set only when a
            // match exists; otherwise result keeps whatever data it already had.
            var ret = payDataUserList.AsParallel().Where(x => x.EmpID == emp_id).FirstOrDefault();
            if (ret != null)
            {
                arrResult.AddRange(ret.LogList);
                result.data = arrResult;
            }
        }

    }

}
