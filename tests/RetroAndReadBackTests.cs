/*
 * Runs landscape R7C once per test class through the web payroll service. January is paid first,
 * then the basic is raised and February is run with a forced retro for January. The tests then
 * read the stored pay and retro rows, the service's read-back jobs and the stored XML log. The
 * fixture's static helpers (Job, D and RunThroughTheStart) also serve PayrollRunTests. The last
 * test runs PayrollExecutionSVC directly against a filled PayrollDataCache for its own landscape,
 * R7B.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using Xunit;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    /// <summary>
    /// Landscape R7C through the web start (the read-back jobs read the files its run writes): January
    /// paid with basic 10,000,000 + allowance 1,000,000; then the basic raised to 12,000,000 from the
    /// hire on and February run with forced retro for January.
    /// </summary>
    public class RetroRunThroughTheStart
    {
        /// <summary>
        /// xUnit constructs this fixture once for RetroAndReadBackTests, and all its tests share
        /// the resulting rows.
        /// </summary>
        public RetroRunThroughTheStart()
        {
            PayrollLandscape.Seed("R7C", "202401");
            PayrollLandscape.Employee("R7C", "R7CE1", "20200101", "TK0", "10000000", "1000000", "202401");
            Assert.True((bool)RunThroughTheStart("R7C", "202401", "")["success"]);
            using (var db = new ZentaRaEntities())
            {
                // Single assumes R7C has exactly one basic salary row and one control row. Moving
                // the control row to 202402 is what lets the February run pass the period check.
                db.hr_md_emp_md0004.Single(x => x.landscape == "R7C").amount = "12000000";
                db.hr_tr_payroll_group_maintenance.Single(x => x.landscape == "R7C").periode = "202402";
                db.SaveChanges();
            }
            // The retro options are appended to the query unchanged.
            Assert.True((bool)RunThroughTheStart("R7C", "202402", "&forceRetro=true&forceRetroMonth=01&forceRetroYear=2024")["success"]);
        }

        /// <summary> PayrollExecution of group "G1" through the start, with the shared cache as it stands. </summary>
        public static Dictionary<string, object> RunThroughTheStart(string landscape, string period, string retro)
        {
            // The empty filter values and simulate=false mirror the arguments that
            // PayrollLandscape.Run passes directly.
            return D(Job("job=PayrollExecution&landscape=" + landscape + "&userId=tester&period=" + period + "&payGroup=G1&empArea=&empType=&empSubType=&empIDStart=&empIDEnd=&payrollStatus=&viewLog=&simulate=false" + retro));
        }

        public static object Job(string query)
        {
            using (var web = new WebClient())
            {
                // MaxJsonLength is raised so that large responses do not fail to deserialize.
                // JavaScriptSerializer returns a Dictionary<string, object> for JSON objects and
                // an object[] for arrays.
                return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(web.DownloadString("http://127.0.0.1:8080/PayrollService.ashx?" + query));
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException when the value is not a JSON object.
        /// </summary>
        public static Dictionary<string, object> D(object o) { return (Dictionary<string, object>)o; }
    }

    public class RetroAndReadBackTests : IClassFixture<RetroRunThroughTheStart>
    {
        // January again with basic 12,000,000: BPJS = 4% x 13,000,000 = 520,000; RG = 13,520,000; FCR = 500,000 (cap);
        // RTI = 13,020,000; ARI = x 12 = 156,240,000; - PTKP 54,000,000 = 102,240,000; ART = 3,000,000 + 42,240,000 x 15%
        // = 9,336,000; MRT = / 12 = 778,000; THP = 13,520,000 - 778,000 = 12,742,000. Against the January run
        // (PayrollRunTests: 440,000 / 466,000 / 10,974,000) the differences are basic +2,000,000, BPJS +80,000,
        // MRT +312,000, THP +1,768,000.
        [Fact]
        public void RetroRunRecalculatesTheForcedMonthAndStoresItsDifference()
        {
            using (var db = new ZentaRaEntities())
            {
                // Pay period January holds both the original run (run month 01) and the retro
                // recalculation (run month 02).
                var rows = db.hr_tr0301_new.Where(x => x.landscape == "R7C" && x.pay_period_month == "01").ToList();
                // Single requires exactly one row per run month and wage type.
                Func<string, string, decimal> amount = (run, wt) => rows.Where(x => x.run_period_month == run && x.wage_type == wt).Select(x => decimal.Parse(x.amount, CultureInfo.InvariantCulture)).Single();
                Assert.Equal(new[] { 10000000m, 440000m, 466000m, 10974000m }, new[] { "1000", "3100", "MRT", "THP" }.Select(w => amount("01", w)));
                Assert.Equal(new[] { 12000000m, 520000m, 778000m, 12742000m }, new[] { "1000", "3100", "MRT", "THP" }.Select(w => amount("02", w)));

                // the differences are paid in February: pay period = run period 2024/02
                var retro = db.hr_tr0301_retro_new.Where(x => x.landscape == "R7C").ToList();
                // Assert.All passes on an empty list, so the Single calls on the next line are
                // what prove the retro rows exist.
                Assert.All(retro, x => Assert.Equal("2024/02 2024/02", x.pay_period_year + "/" + x.pay_period_month + " " + x.run_period_year + "/" + x.run_period_month));
                Assert.Equal(new[] { 2000000m, 80000m, 312000m, 1768000m }, new[] { "1000", "3100", "MRT", "THP" }.Select(w => retro.Where(x => x.wage_type == w).Select(x => decimal.Parse(x.amount, CultureInfo.InvariantCulture)).Single()));
            }
        }

        [Fact]
        public void GetWageTypeListsTheLastRunWithItsRetroLines()
        {
            var result = RetroRunThroughTheStart.D(RetroRunThroughTheStart.Job("job=GetWageType&landscape=R7C&userId=tester&emp_id=R7CE1"));
            var lines = ((object[])result["data"]).Select(RetroRunThroughTheStart.D).Select(x => x["description"] + ": " + x["amount"]).ToList();

            // February: basic 12,000,000 and BPJS 4% = 480,000; January's differences as above
            Assert.Contains("Basic Salary: 12,000,000", lines);
            // February has no allowance, because md0005 covers January only, so the BPJS share is
            // 4% x 12,000,000 = 480,000.
            Assert.Contains("BPJS Employer: 480,000", lines);
            Assert.Contains("Basic Salary (Retro): 2,000,000", lines);
            Assert.Contains("BPJS Employer (Retro): 80,000", lines);
            Assert.Contains("TAKEHOMEPAY (Retro): 1,768,000", lines);
        }

        [Fact]
        public void GetLogListAndGetWageTypeSpecificReadTheRunLog()
        {
            var result = RetroRunThroughTheStart.D(RetroRunThroughTheStart.Job("job=GetLogList&landscape=R7C&userId=tester&emp_id=R7CE1"));
            var nodes = ((object[])result["data"]).Select(RetroRunThroughTheStart.D).ToList();
            // The nodes are the two pay periods and then the retro node. February 2024 ends on the
            // 29th.
            Assert.Equal(new[] { "Pay Period 202401 (20240101 - 20240131), Run Period 202402", "Pay Period 202402 (20240201 - 20240229), Run Period 202402", "Retro Difference" },
                nodes.Select(x => (string)x["text"]));

            // The wt_id of the retro node selects its lines.
            var retro = RetroRunThroughTheStart.D(RetroRunThroughTheStart.Job("job=GetWageTypeSpecific&landscape=R7C&userId=tester&wt_id=" + nodes[2]["wt_id"]));
            // ToDictionary throws if a code appears twice.
            var amounts = ((object[])retro["data"]).Select(RetroRunThroughTheStart.D).ToDictionary(x => (string)x["code"], x => (string)x["amount"]);
            Assert.Equal(new[] { "2,000,000", "80,000", "312,000", "1,768,000" }, new[] { "1000", "3100", "MRT", "THP" }.Select(w => amounts[w]));
        }

        [Fact]
        public void ReadXMLPayrollLogReadsTheStoredRunLog()
        {
            string file = Path.GetTempFileName();
            using (var db = new ZentaRaEntities())
            {
                // The log bytes come from the February run row, which is the one that carries the
                // retro node.
                File.WriteAllBytes(file, db.hr_tr0302.Single(x => x.landscape == "R7C" && x.run_period_month == "02").log_xml_file);
            }

            List<HR_PY_SVC_RUN.PayrollLog> log = new HR_PY_SVC_RUN("R7C", "tester").ReadXMLPayrollLog(file);
            File.Delete(file);

            Assert.Equal("R7CE1 - Employee R7CE1", log.Single().text);
            Assert.Equal("Retro Difference", log.Single().children.Last().text);
            // The THP line of the retro node shows 1,768,000, the difference worked out above.
            Assert.Contains(log.Single().children.Last().children, x => x.text.StartsWith("WT: THP - TAKEHOMEPAY - 1.0000 - 1,768,000.00 - 1,768,000.00"));
        }

        [Fact]
        public void PayrollExecutionSVCGivesTheGroupRunFiguresForOneCachedEmployee()
        {
            PayrollLandscape.Seed("R7B", "202401");
            PayrollLandscape.Employee("R7B", "E1", "20200101", "TK0", "10000000", "1000000", "202401");
            // The shared PayrollDataCache instance is filled with R7B's landscape data and with
            // employee E1 before the run.
            PayrollDataCache cache = PayrollDataCache.Instance;
            cache.GetDataCacheFromDB("R7B", "202401", "period_01", "tester");
            cache.GetPersonalDataCacheFromDB("R7B", "202401", new List<string> { "E1" }, "G1", "tester");

            var result = new SolreraResult { success = true };
            // The run is limited to E1 and takes its data from the cache passed in.
            new HR_PY_SVC_RUN("R7B", "tester").PayrollExecutionSVC("202401", "G1", "", "", "", "E1", "", false, "", "", false, "", ref result, cache);

            // as PayrollExecution in PayrollRunTests: BPJS 440,000, RG 11,440,000, MRT 466,000, THP 10,974,000
            using (var db = new ZentaRaEntities())
            {
                var rows = db.hr_tr0301_new.Where(x => x.landscape == "R7B" && x.employee_id == "E1" && x.pay_period_month == "01" && x.run_period_month == "01").ToList();
                Assert.Equal(new[] { 10000000m, 1000000m, 440000m, 11440000m, 466000m, 10974000m },
                    new[] { "1000", "2000", "3100", "RG", "MRT", "THP" }.Select(w => rows.Where(x => x.wage_type == w).Select(x => decimal.Parse(x.amount, CultureInfo.InvariantCulture)).Single()));
                Assert.Equal("S", db.hr_tr0302.Single(x => x.landscape == "R7B").run_status);
            }
            // a cache that holds no employees' part fails the run instead of reporting 0 / 0
            var failed = new SolreraResult { success = true };
            // A new, empty cache holds no employee data for this run.
            new HR_PY_SVC_RUN("R7B", "tester").PayrollExecutionSVC("202401", "G1", "", "", "", "E1", "", false, "", "", false, "", ref failed, new PayrollDataCache());
            Assert.False(failed.success);
        }
    }
}
