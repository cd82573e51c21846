<%@ WebHandler Language="C#" Class="PayrollService" %>
// The start of the payroll component: runs the job named by job= through the real classes, with that
// method's parameters by their own names from the query string (landscape and userId for the
// constructors; lists and records as JSON), and writes the result as JSON.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using WT = SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent.HR_PY_SVC_RUN.WageType;
using PayrollLog = SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent.HR_PY_SVC_RUN.PayrollLog;
using PayrollDataUser = SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent.HR_PY_SVC_RUN.PayrollDataUser;
using WS = System.Collections.Generic.List<SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent.HR_PY_SVC_RUN.PersonalWorkShedule>;

public class PayrollService : IHttpHandler
{
    JavaScriptSerializer js = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
    HttpRequest q;

    public bool IsReusable { get { return false; } }

    string P(string name) { return q.QueryString[name]; }
    bool B(string name) { return P(name) == "true" || P(name) == "1"; }
    T J<T>(string name) { return P(name) == null ? default(T) : js.Deserialize<T>(P(name)); }
    List<WT> L(string name) { return J<List<WT>>(name) ?? new List<WT>(); }
    SystUtility.InfotypeMode Mode() { return (SystUtility.InfotypeMode)Enum.Parse(typeof(SystUtility.InfotypeMode), P("infoTypeMode")); }
    static object Rows(DataTable t) { return t.Rows.Cast<DataRow>().Select(row => t.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c] == DBNull.Value ? null : row[c])).ToList(); }
    static object Lists(PayrollDataCache c) { var d = c.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name != "Db").ToDictionary(p => p.Name, p => p.GetValue(c, null)); d["CustomVariable"] = c.CustomVariable; return d; }

    public void ProcessRequest(HttpContext context)
    {
        q = context.Request;
        var run = new HR_PY_SVC_RUN(P("landscape"), P("userId"));
        var cache = PayrollDataCache.Instance;
        var r = new SolreraResult { success = true };
        var m = new MessageResult();
        var w = new List<WT>();
        var log = J<PayrollLog>("log") ?? new PayrollLog { children = new List<PayrollLog>() };
        var user = J<PayrollDataUser>("item");
        object o = r;
        switch (P("job"))
        {
            case "GeneratePayrollDate": o = new HR_PY_SVC_PARAM(P("landscape"), P("userId")).GeneratePayrollDate(P("_payroll_period"), P("_year_from"), P("_year_to")); break;
            case "TestFunction": o = new HR_PY_SVC_PARAM(P("landscape"), P("userId")).TestFunction(int.Parse(P("param"))); break;
            case "CreatePayrollControl": run.CreatePayrollControl(P("pay_group"), P("status"), P("period"), P("retro_limitation"), ref r); break;
            case "GetPayrollControl": run.GetPayrollControl(P("pay_group"), ref r); break;
            case "CheckPayrollControl": run.CheckPayrollControl(P("pay_group"), ref r); break;
            case "UpdatePayrollControl": run.UpdatePayrollControl(P("pay_group"), P("status"), P("period"), ref r); break;
            case "GetPayrollParam": o = P("sPeriod") == null ? run.GetPayrollParam(P("payParam")) : run.GetPayrollParam(P("sPeriod"), P("ePeriod"), P("payParam")); break;
            case "GetPayrollParamStat": o = P("sPeriod") == null ? run.GetPayrollParamStat(P("landscape"), P("payParam")) : run.GetPayrollParamStat(P("landscape"), P("sPeriod"), P("ePeriod"), P("payParam")); break;
            case "GetPayrollParamDirect": o = run.GetPayrollParamDirect(P("payParam")); break;
            case "SetPayrollParamDirect": run.SetPayrollParamDirect(P("payParam"), P("value")); break;
            case "GetDataCacheFromDB": cache.GetDataCacheFromDB(P("landscape"), P("period"), P("period_type"), P("_userId")); o = Lists(cache); break;
            case "GetPersonalDataCacheFromDB": cache.GetPersonalDataCacheFromDB(P("landscape"), P("period"), J<List<string>>("empIDList"), P("period_type"), P("_userId")); o = Lists(cache); break;
            case "ClearCache": cache.ClearCache(); o = Lists(cache); break;
            case "PersonalClearCache": cache.PersonalClearCache(); o = Lists(cache); break;
            case "PayrollExecution": run.PayrollExecution(P("period"), P("payGroup"), P("empArea"), P("empType"), P("empSubType"), P("empIDStart"), P("empIDEnd"), P("payrollStatus"), B("forceRetro"), P("forceRetroMonth"), P("forceRetroYear"), B("simulate"), P("viewLog"), cache, ref r); break;
            case "PayrollExecutionSVC": run.PayrollExecutionSVC(P("period"), P("payGroup"), P("empArea"), P("empType"), P("empSubType"), P("empID"), P("payrollStatus"), B("forceRetro"), P("forceRetroMonth"), P("forceRetroYear"), B("simulate"), P("viewLog"), ref r, cache); break;
            case "LoadDataExecution": o = run.LoadDataExecution(); break;
            case "LoadDataExecutionBefore": run.LoadDataExecutionBefore(ref r); break;
            case "PayrollProgress": o = new { PayrollDataCache.CounterRunning, PayrollDataCache.TotalRunning, PayrollDataCache.TimeSpent, PayrollDataCache.IsRunningPayroll, PayrollDataCache.StopRunning }; break;
            case "ReadXMLPayrollLog": o = run.ReadXMLPayrollLog(P("filename")); break;
            case "GetLogList": run.GetLogList(P("emp_id"), ref r); break;
            case "GetPayrollDataUser": o = P("emp_id") == null ? run.GetPayrollDataUser() : run.GetPayrollDataUser(P("emp_id")); break;
            case "SavePayDataUserList": run.SavePayDataUserList(J<List<PayrollDataUser>>("payDataUserList")); break;
            case "GetWageType": run.GetWageType(P("emp_id"), ref r); break;
            case "GetWageTypeSpecific": run.GetWageTypeSpecific(P("wt_id"), ref r); break;
            case "GetWageTypeCache": o = run.GetWageTypeCache(P("wt_id")); break;
            case "GetPayResultEmployee": run.GetPayResultEmployee(P("emp_id"), ref r); break;
            case "GetRunPeriodMonthMAX": o = run.GetRunPeriodMonthMAX(P("emp_id")); break;
            case "GetRunPeriodYearMAX": o = run.GetRunPeriodYearMAX(P("emp_id")); break;
            case "DelPYResultPersonal": run.DelPYResultPersonal(P("emp_id"), P("runmonth"), P("runyear"), P("paymonth"), P("payyear"), ref r); break;
            case "ExtractPScaleSummary": run.ExtractPScaleSummary(ref r); break;
            case "GetDataESPT2": o = Rows(run.GetDataESPT2(P("_landscape"), P("_company_code"), P("_tax_office"), P("_year"), P("_employee_status"), P("_payroll_group"), P("_emp_id_beg"), P("_emp_id_end"))); break;
            case "GetDataESPT1721II": o = Rows(run.GetDataESPT1721II(P("_landscape"), P("_company_code"), P("_tax_office"), P("_period"), P("_payroll_group"))); break;
            case "ValidateInputData": run.ValidateInputData(P("md_type"), Mode(), J<Dictionary<string, object>>("keys"), J<Dictionary<string, object>>("data"), ref m); o = m; break;
            case "CheckWarning_0003_0004_0005": o = run.CheckWarning_0003_0004_0005(Mode(), P("md_type"), J<Dictionary<string, object>>("keys"), J<Dictionary<string, object>>("data")); break;
            case "SendPaySlipMail": o = run.SendPaySlipMail(P("empid"), P("emailAddress"), P("monthParam"), P("yearParam"), P("emailFrom"), P("password"), P("branchCode"), P("positionCode"), P("gradeCode"), P("orgCode")); break;
            case "SaveFileData": run.SaveFileData(P("name_id"), P("content_type"), Convert.FromBase64String(P("filedata"))); break;
            case "GetFileData": o = Convert.ToBase64String(run.GetFileData(P("name_id"))); break;
            case "InitPayroll": run.InitPayroll(); break;
            case "SetParamsValue": run.SetParamsValue(P("sPeriod"), P("ePeriod")); break;
            case "DisposeData": run.DisposeData(); break;
            case "GetCustomLogic": o = HR_PY_SVC_RUN.GetCustomLogic(P("logic_group")); break;
            case "WageTypeInRegularMD": o = run.WageTypeInRegularMD(P("landscape"), P("wage_type")); break;
            case "GetRegularPayMD": o = run.GetRegularPayMD(P("emp_id"), P("landscape"), P("startPeriod"), P("endPeriod"), P("period_type"), P("userId"), cache); break;
            case "GetCumulationWT": run.InitPayroll(); o = run.GetCumulationWT(L("wtList"), P("startPeriod"), P("endPeriod")); break;
            case "GetCumulationWT_Ext": o = run.GetCumulationWT_Ext(P("landscape"), J<List<hr_cu0300>>("wageTypesConf"), J<List<hr_cu0305>>("cumulationConf"), L("wtList")); break;
            case "BacaTarifWageTypeI1": run.InitPayroll(); w = L("wtData"); run.BacaTarifWageTypeI1(P("stDate"), P("eDate"), ref w, ref log, cache); o = new { wtData = w, log }; break;
            case "BacaTarifWageTypeI2": run.InitPayroll(); w = L("wtData"); run.BacaTarifWageTypeI2(P("stDate"), P("eDate"), J<List<hr_md_emp_md0003>>("payBasic"), ref w, ref log, cache); o = new { wtData = w, log }; break;
            case "BacaTarifWageTypeI3": run.InitPayroll(); run.SetParamsValue(P("sPeriod"), P("ePeriod")); w = L("wtData"); run.BacaTarifWageTypeI3(L("cumulationWT"), ref w, ref log); o = new { wtData = w, log }; break;
            case "BacaTarifWageTypeI1_Ext": w = L("wtData"); run.BacaTarifWageTypeI1_Ext(P("landscape"), J<List<hr_cu0303>>("payConstValConf"), ref w); o = w; break;
            case "BacaTarifWageTypeI2_Ext": w = L("wtData"); run.BacaTarifWageTypeI2_Ext(P("landscape"), J<List<hr_cu0304>>("payScaleConstValConf"), J<List<hr_md_emp_md0003>>("payBasic"), ref w); o = w; break;
            case "BacaTarifWageTypeI3_Ext": w = L("wtData"); HR_PY_SVC_RUN.BacaTarifWageTypeI3_Ext(L("cumulationWT"), ref w); o = w; break;
            case "GenerateForeignWT": run.InitPayroll(); w = L("sourceWT"); run.GenerateForeignWT(ref w, B("copySourceToDestAndConvertInSource"), P("defConvType"), P("dateRate"), P("defCurr"), P("destCurr"), cache); o = w; break;
            case "GenerateNumberDynamic": w = L("wtSource"); log = J<PayrollLog>("logList") ?? log; o = new { result = run.GenerateNumberDynamic(ref w, ref log, P("keydate"), P("emp_id"), cache), wtSource = w, logList = log }; break;
            case "VerifyAndRoundingWT": w = L("wt"); HR_PY_SVC_RUN.VerifyAndRoundingWT(ref w); o = w; break;
            case "SolreraRound": o = HR_PY_SVC_RUN.SolreraRound(decimal.Parse(P("Amount")), int.Parse(P("RoundingDecimal")), P("RoundingDirection")); break;
            case "GetBaseProrate": o = run.GetBaseProrate(J<WS>("persWS"), P("method"), P("base"), P("stDate"), P("eDate")); break;
            case "GetBaseProrateResign": o = run.GetBaseProrateResign(J<WS>("persWS"), J<WS>("WS"), P("method"), P("base"), P("stDate"), P("eDate")); break;
            case "GetBaseProrateHiring": o = run.GetBaseProrateHiring(J<WS>("persWS"), J<WS>("WS"), J<WS>("basepro"), P("method"), P("base"), P("stDate"), P("eDate")); break;
            case "GetWorkingDay": o = run.GetWorkingDay(J<WS>("persWS"), P("stDate"), P("eDate"), P("method")); break;
            case "GetWorkingDayHiring": o = run.GetWorkingDayHiring(J<WS>("persWS"), J<WS>("WS"), P("stDate"), P("eDate"), P("method")); break;
            case "GetWorkingDayResign": o = run.GetWorkingDayResign(J<WS>("persWS"), P("stDate"), P("eDate"), P("stPeriodPY"), P("method")); break;
            case "GetWorkingDayHiringResign": o = run.GetWorkingDayHiringResign(J<WS>("persWS"), P("stDate"), P("eDate"), P("stPeriodPY"), P("stmd02"), P("method")); break;
            case "GetHistPayrollEmployee": run.GetHistPayrollEmployee(user, P("periodRetro"), P("period"), cache); o = user; break;
            case "GetHistCummPayrollWT": o = run.GetHistCummPayrollWT(new ZentaRaEntities(), user, P("period"), P("WtCode")); break;
            case "GetHistCummPayrollPeriod": o = run.GetHistCummPayrollPeriod(new ZentaRaEntities(), user, P("period"), P("periodRun")); break;
            default: o = new MessageResult { type = "E", text = "Unknown job: " + P("job") }; break;
        }
        context.Response.ContentType = "application/json";
        context.Response.Write(js.Serialize(o));
    }
}
