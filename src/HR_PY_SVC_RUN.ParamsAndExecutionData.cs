/*
 * Sets up payroll configuration for a run and reads saved payroll XML data. SetParamsValue fills
 * the class's code fields by looking up named payroll parameters for a period range. It then
 * copies the object's public members into a variable dictionary and passes that dictionary through
 * custom methods that are configured and called by reflection. The three readers turn XML files
 * into objects using serializers kept in the shared ReflectionUtil.CacheXmlSerializer, logging and
 * falling back when a read fails. LoadDataExecutionBefore and LoadDataExecution read the same
 * execution file: the first stores the result in a SolreraResult, the second returns it.
 */
using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using System.Xml.Serialization;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Every lookup uses the same sPeriod/ePeriod pair. The lookups come before GetVariable so
        /// that any of these members that are public are copied into variablePayroll with their new
        /// values.
        /// </summary>
        public void SetParamsValue(string sPeriod, string ePeriod)
        {
            employee_status_code_termination = GetPayrollParam(sPeriod, ePeriod, "EMPSTATTERMINATECODE");
            workDayFlag = GetPayrollParam(sPeriod, ePeriod, "WDAYFLAG");

            regGrossWTCode = GetPayrollParam(sPeriod, ePeriod, "REGGRS");
            regNetWTCode = GetPayrollParam(sPeriod, ePeriod, "REGNET");
            irregGrossWTCode = GetPayrollParam(sPeriod, ePeriod, "IREGGRS");
            irregNetWTCode = GetPayrollParam(sPeriod, ePeriod, "IREGNET");
            totGrossInWTCode = GetPayrollParam(sPeriod, ePeriod, "TOTGRSINCOME");
            totInWTCode = GetPayrollParam(sPeriod, ePeriod, "TOTINCOME");
            nonTaxableIncomeWTCode = GetPayrollParam(sPeriod, ePeriod, "NONTAXABLEINCOME");
           

            taxAllowanceIrregularForce = GetPayrollParam(sPeriod, ePeriod, "TAXALLOWANCEIRREGFORCE");
            // A null, empty or whitespace-only parameter falls back to the fixed code "5001".
            // Other parameters get no default and keep whatever GetPayrollParam returns.
            taxAllowanceIrregularForce = string.IsNullOrWhiteSpace(taxAllowanceIrregularForce) ? "5001": taxAllowanceIrregularForce;

            regGrossInWTCode = GetPayrollParam(sPeriod, ePeriod, "REGGRSINCOME");
            irregGrossInWTCode = GetPayrollParam(sPeriod, ePeriod, "IREGGRSINCOME");
            regTaxInWTCode = GetPayrollParam(sPeriod, ePeriod, "REGTAXABLEINCOME");
            irregTaxInWTCode = GetPayrollParam(sPeriod, ePeriod, "IRREGTAXABLEINCOME");
            biayaJabRegWTCode = GetPayrollParam(sPeriod, ePeriod, "BIAYAJABATANREG");
            biayaJabIrregWTCode = GetPayrollParam(sPeriod, ePeriod, "BIAYAJABATANIRREG");
            ptkpWTCode = GetPayrollParam(sPeriod, ePeriod, "PTKP");
            annualRegInWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNREGINCOME");
            annualGrossInWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNTOTINCOME");
            prevAwalTahunRegInWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVAWALTHNREGULARINCOME");
            prevAwalTahunIrregInWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVAWALTHNIRREGULARINCOME");
            prevRegInWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVIOUSREGULARINCOME");
            prevIrregInWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVIOUSIRREGULARINCOME");
            annualTaxInTotWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNTAXABLENCOMETOT");
            annualTaxInRegWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNTAXABLEINCOMEREG");
            prevAwalTahunRegTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVAWALTHNREGULARTAX");
            prevAwalTahunIrregTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVAWALTHNIRREGULARTAX");
            prevRegTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVIOUSREGULARTAX");
            prevIrregTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "PREVIOUSIRREGULARTAX");
            annualTotTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNTOTTAX");
            annualRegTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "ANNREGTAX");
            monthIrregTaxCode = GetPayrollParam(sPeriod, ePeriod, "MONTHIREGTAX");
            monthRegTaxCode = GetPayrollParam(sPeriod, ePeriod, "MONTHREGTAX");
            monthTaxCode = GetPayrollParam(sPeriod, ePeriod, "MONTHTAX");
            cumRegNetIncomeWTCode = GetPayrollParam(sPeriod, ePeriod, "CUMREGNETINCOME");
            cumIrregNetIncomeWTCode = GetPayrollParam(sPeriod, ePeriod, "CUMIRREGNETINCOME");
            cumBiayaJabRegWTCode = GetPayrollParam(sPeriod, ePeriod, "CUMBIAYAJABATANREG");
            cumBiayaJabIrregWTCode = GetPayrollParam(sPeriod, ePeriod, "CUMBIAYAJABATANIRREG");
            cumRegGrossIncomeWTCode = GetPayrollParam(sPeriod, ePeriod, "CUMREGGRSINCOME");
            cumIrregGrossIncomeWTCode = GetPayrollParam(sPeriod, ePeriod, "CUMIREGGRSINCOME");
            cumRegTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "CUMREGTAX");
            cumIrregTaxWTCode = GetPayrollParam(sPeriod, ePeriod, "CUMIREGTAX");

            netInWTCode = GetPayrollParam(sPeriod, ePeriod, "NETINCOME");
            othDeductWTCode = GetPayrollParam(sPeriod, ePeriod, "OTHDEDUCTTOT");
            thpWTCode = GetPayrollParam(sPeriod, ePeriod, "TAKEHOMEPAY");

            loanBalanceAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOBALCUMWT");
            loanPaymentAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOPAYCUMWT");
            loanRepaymentInterestAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOINTREPCUMWT");
            loanRepaymentPrincipalAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOPRINREPCUMWT");
            loanSpecialRepaymentAccumWTCode = GetPayrollParam(sPeriod, ePeriod, "LOSPECREPCUMWT");


            payrollLoanBalanceAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOBALACT");
            payrollLoanPaymentAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOPAYACT");
            payrollLoanRepayInterestAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOINTREPACT");
            payrollLoanRepayPrincipalAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOPRINREPACT");
            payrollLoanSpecialRepayAktif = GetPayrollParam(sPeriod, ePeriod, "PAYRLOSPECREPACT");



            taxAllowancePesangonWTCode = GetPayrollParam(sPeriod, ePeriod, "TAXALLOWANCEPESANGON");
            taxPesangonWTCode = GetPayrollParam(sPeriod, ePeriod, "TAXPESANGON");

            isEncrypted = GetPayrollParam(sPeriod, ePeriod, "ENCRYPTPAYROLL");
            convTypeCurrHRPayroll = GetPayrollParam(sPeriod, ePeriod, "CONVTYPECURRHRPAY");
            defaultCurrPayroll = GetPayrollParam(sPeriod, ePeriod, "DEFCURRPAYROLL");

            // The dictionary is filled by indexer assignment, so variablePayroll must already
            // refer to a dictionary before this call.
            GetVariable(ref variablePayroll);
            // These keys are written after the snapshot, so they replace any public member that
            // happens to have the same name.
            variablePayroll["sPeriod"] = sPeriod;
            variablePayroll["ePeriod"] = ePeriod;
            // Each entry is read below by the keys executed, dll_name, class_name, method_name and
            // method_desc.
            List<Dictionary<string, object>> listConfigClass = GetCustomLogic("CUSTOM_VARIABLE_PERIOD");
            foreach (var dataConfig in listConfigClass)
            {
                // The check compares strings against bool.TrueString ("True"). A stored bool true
                // gives "True" and runs, but a string "true" in lower case does not match and the
                // entry is skipped.
                bool executed = dataConfig["executed"].ToString() == bool.TrueString;
                if (executed)
                {
                    string dllName = dataConfig["dll_name"].ToString();
                    string className = dataConfig["class_name"].ToString();
                    string methodName = dataConfig["method_name"].ToString();
                    string methodDesc = dataConfig["method_desc"].ToString();
                    try
                    {
                        ReflectionUtil util = new ReflectionUtil();
                        // The dictionary goes in as the only element of the argument array, passed
                        // by ref, so the invoked method can hand back a different object. Entries
                        // run in list order, and each one gets the dictionary left by the one
                        // before it.
                        Object[] paramss = { variablePayroll };
                        Util.InvokeMethod(dllName, className, methodName, 1, ref paramss);
                        // The cast uses as, so if the method put back something that is not a
                        // Dictionary<string, object>, variablePayroll becomes null.
                        variablePayroll = paramss[0] as Dictionary<string, object>;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message, ex);
                    }

                }
            }

        }

        /// <summary>
        /// Called with no binding flags, GetProperties and GetFields return only public members.
        /// Keys are written in order: "self", then properties, then fields. A later name overwrites
        /// an earlier one, so a field wins over a property of the same name, and a public member
        /// named "self" replaces the instance reference.
        /// </summary>
        private void GetVariable(ref Dictionary<string, object> _var)
        {
            _var["self"] = this;
            PropertyInfo[] listProp = this.GetType().GetProperties();
            FieldInfo[] listField = this.GetType().GetFields();
            foreach (var prop in listProp)
            {
                object val = prop.GetValue(this, null);
                _var[prop.Name] = val;
            }
            foreach (var prop in listField)
            {
                object val = prop.GetValue(this);
                _var[prop.Name] = val;
            }
        }

        /// <summary>
        /// Returns a list holding exactly one deserialized PayrollLog. On any failure it returns
        /// null, not an empty list, so callers must check for null.
        /// </summary>
        public List<PayrollLog> ReadXMLPayrollLog(string filename)
        {
            List<PayrollLog> listObject = null;
            try
            {
                // A serializer is built only the first time a type is seen, then reused from the
                // shared cache. WageType is given as an extra type so the serializer can handle
                // WageType objects found inside PayrollLog.
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollLog)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)] = new XmlSerializer(typeof(PayrollLog), new Type[] { typeof(WageType) });
                }
                var listMyObj = ReflectionUtil.Instance.GetObjectListFromXMLFile<PayrollLog>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)], filename);
                listObject = new List<PayrollLog>();
                listObject.Add(listMyObj);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                // The list is set to null even when the exception happened after the list was
                // created, so a failed read never returns a half-filled list.
                listObject = null;
            }

            return listObject;

        }

        /// <summary>
        /// Does the same read as LoadDataExecution but puts the object into result.data and changes
        /// no other member of result. If the read throws, data gets a fresh, empty
        /// PayrollExecutionData.
        /// </summary>
        public void LoadDataExecutionBefore(ref SolreraResult result)
        {
            PayrollExecutionData param = new PayrollExecutionData();
            try
            {
                // The leading "/" makes MapPath resolve from the application root. When there is
                // no current HTTP request, HttpContext.Current is null; the exception this throws
                // is caught, and an empty PayrollExecutionData is stored instead.
                string filePath = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string filenames = System.IO.Path.Combine(filePath, "Payroll_Execution.xml");
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollExecutionData)))
                {
                    // An empty extra-type array means only the types that PayrollExecutionData
                    // itself declares can be deserialized.
                    ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)] = new XmlSerializer(typeof(PayrollExecutionData), new Type[] { });
                }
                param = ReflectionUtil.Instance.GetObjectListFromXMLFile<PayrollExecutionData>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)], filenames);

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                param = new PayrollExecutionData();
            }
            result.data = param;
        }

        /// <summary>
        /// Reads the same Payroll_Execution.xml as LoadDataExecutionBefore, with the same caching
        /// and fallback, but returns the object instead of writing it into a result.
        /// </summary>
        public PayrollExecutionData LoadDataExecution()
        {
            PayrollExecutionData param = new PayrollExecutionData();
            try
            {
                string filePath = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string filenames = System.IO.Path.Combine(filePath, "Payroll_Execution.xml");
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollExecutionData)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)] = new XmlSerializer(typeof(PayrollExecutionData), new Type[] { });
                }
                param = ReflectionUtil.Instance.GetObjectListFromXMLFile<PayrollExecutionData>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)], filenames);

            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file, bad XML or no current request, is logged
                // and turned into a new empty PayrollExecutionData.
                Log.Error(ex.Message, ex);
                param = new PayrollExecutionData();
            }

            return param;
        }


    }
}
