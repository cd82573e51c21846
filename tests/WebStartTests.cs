/*
 * Runs payroll jobs end to end over HTTP against the handler listening locally, and decodes each
 * JSON reply into dictionaries and arrays. Some tests chain two jobs: a refused payroll run is
 * read back through LoadDataExecution, and a saved user list through GetPayrollDataUser. The
 * cut-off test seeds a period row with TestDb and checks the generated months straight from the
 * database. All requests use landscape W5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using Xunit;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    /// <summary> Jobs through the started web app (web/PayrollService.ashx behind nginx, started by start.sh). </summary>
    public class WebStartTests
    {
        static object Job(string query)
        {
            using (var web = new WebClient())
            {
                // JavaScriptSerializer yields Dictionary<string, object> for JSON objects and
                // object[] for arrays, which is what the tests cast to.
                return new JavaScriptSerializer().DeserializeObject(web.DownloadString("http://127.0.0.1:8080/PayrollService.ashx?" + query));
            }
        }

        [Fact]
        public void RefusedPayrollRunIsRecordedForLoadDataExecution()
        {
            var run = (Dictionary<string, object>)Job("job=PayrollExecution&landscape=W5&userId=tester&period=202403&payGroup=W5G1&simulate=false");
            Assert.False((bool)run["success"]);
            // The reply's message is itself an object, and the wording sits in its text field.
            Assert.Contains("Payroll Control Data should be exist", (string)((Dictionary<string, object>)run["message"])["text"]);

            // This passes only if the refused run was still recorded with its period and pay
            // group.
            var execution = (Dictionary<string, object>)Job("job=LoadDataExecution&landscape=W5");
            Assert.Equal("202403", execution["period"]);
            Assert.Equal("W5G1", execution["payGroup"]);
        }

        [Fact]
        public void SavedPayDataUserListIsReadBack()
        {
            // The reply is ignored; only the read-back below is checked.
            Job("job=SavePayDataUserList&landscape=W5&payDataUserList=" + Uri.EscapeDataString("[{\"EmpID\":\"W5E1\"},{\"EmpID\":\"W5E2\"}]"));

            var users = (object[])Job("job=GetPayrollDataUser&landscape=W5");
            Assert.Equal(new[] { "W5E1", "W5E2" }, users.Select(u => ((Dictionary<string, object>)u)["EmpID"]));
        }

        [Fact]
        public void GeneratePayrollDateStoresTheCutOffPeriods()
        {
            TestDb.Add(new base_cust_ref_payroll_group_period { payroll_period = "W5_cut16", date_from = "16", date_to = "15" });

            var result = (Dictionary<string, object>)Job("job=GeneratePayrollDate&landscape=W5&userId=tester&_payroll_period=W5_cut16&_year_from=2025&_year_to=");
            Assert.True((bool)result["success"]);

            using (var db = new ZentaRaEntities())
            {
                var months = db.hr_tr_payroll_period.Where(x => x.landscape == "W5" && x.payroll_period == "W5_cut16").OrderBy(x => x.month).ToList();
                Assert.Equal(12, months.Count);
                // A 16-to-15 cut-off makes the first month of 2025 start in December 2024 and the
                // twelfth end on 15 December 2025.
                Assert.Equal(new[] { "20241216", "20250115" }, new[] { months[0].start_date, months[0].end_date });
                Assert.Equal(new[] { "20251116", "20251215" }, new[] { months[11].start_date, months[11].end_date });
            }
        }
    }
}
