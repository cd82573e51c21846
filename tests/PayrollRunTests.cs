/*
 * Tests run payroll for January 2024 and check what it returns and stores. Each test seeds its own
 * landscape and employees through PayrollLandscape, then runs either directly or through the web
 * start. The checks read the PayrollLog nodes in the result and the rows in hr_tr0301_new,
 * hr_tr0302 and hr_md_emp_md0015. The tests cover a normal run, a simulation, a failing employee,
 * a history row that cannot be stored, refusals by the control row, and cache use through the
 * start. Node, Amounts and StartRun turn results and stored rows into plain values for the
 * asserts.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using Xunit;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    public class PayrollRunTests
    {
        [Fact]
        public void PayrollExecutionStoresPayTaxAndRunLogOfEachEmployee()
        {
            PayrollLandscape.Seed("R6A", "202401");
            PayrollLandscape.Employee("R6A", "E1", "20200101", "TK0", "10000000", "1000000", "202401");
            PayrollLandscape.Employee("R6A", "E2", "20240117", "K0", "31000000", null, "202401");

            SolreraResult result = PayrollLandscape.Run("R6A", "202401", false);

            // Node 0 of the result is the success count over all selected employees.
            Assert.Equal("Success Data ( 2 / 2 )", Node(result, 0));
            // E1: BPJS = 4% x (10,000,000 + 1,000,000) = 440,000; gross RG = 11,000,000 + 440,000 = 11,440,000;
            // FCR = 5% x 11,440,000 = 572,000, capped 500,000; RTI = 10,940,000; ARI = x 12 = 131,280,000;
            // - PTKP TK0 54,000,000 = 77,280,000; ART = 60,000,000 x 5% + 17,280,000 x 15% = 5,592,000;
            // MRT = 5,592,000 / 12 = 466,000; THP = 11,440,000 - 466,000 = 10,974,000
            Assert.Equal(new[] { 10000000m, 1000000m, 440000m, 11440000m, 466000m, 10974000m }, Amounts("R6A", "E1", "1000", "2000", "3100", "RG", "MRT", "THP"));
            // E2 hired 17 January: basic = 31,000,000 x 15 / 31 days = 15,000,000; BPJS = 4% = 600,000; RG = 15,600,000;
            // FCR = 500,000 (cap); RTI = 15,100,000; ARI = x 12 = 181,200,000; - PTKP K0 58,500,000 = 122,700,000;
            // ART = 3,000,000 + 62,700,000 x 15% = 12,405,000; MRT = / 12 = 1,033,750; THP = 15,600,000 - 1,033,750 = 14,566,250
            Assert.Equal(new[] { 15000000m, 600000m, 15600000m, 1033750m, 14566250m }, Amounts("R6A", "E2", "1000", "3100", "RG", "MRT", "THP"));
            using (var db = new ZentaRaEntities())
            {
                // hr_tr0302 is expected to hold one run row per employee, and ordering by employee
                // id puts E1 before E2.
                Assert.Equal(new[] { "S", "S" }, db.hr_tr0302.Where(x => x.landscape == "R6A" && x.run_period_year == "2024" && x.run_period_month == "01").OrderBy(x => x.employee_id).Select(x => x.run_status).ToArray());
                // The "C" correction status that Employee seeds is expected to be blank after a
                // stored run, unlike the simulation test, where it stays "C".
                Assert.Equal(new[] { "", "" }, db.hr_md_emp_md0015.Where(x => x.landscape == "R6A").Select(x => x.correction_status).ToArray());
            }
        }

        [Fact]
        public void SimulationCalculatesButStoresNothing()
        {
            PayrollLandscape.Seed("R6B", "202401");
            PayrollLandscape.Employee("R6B", "E1", "20200101", "TK0", "10000000", "1000000", "202401");

            // With simulate set to true, the same calculation must report success, but nothing may
            // be written.
            SolreraResult result = PayrollLandscape.Run("R6B", "202401", true);

            Assert.Equal("Success Data ( 1 / 1 )", Node(result, 0));
            using (var db = new ZentaRaEntities())
            {
                // Pay rows, the hr_tr0300_new rows and the run history must all be absent for this
                // landscape, and the correction status must be left untouched.
                Assert.False(db.hr_tr0301_new.Any(x => x.landscape == "R6B"));
                Assert.False(db.hr_tr0300_new.Any(x => x.landscape == "R6B"));
                Assert.False(db.hr_tr0302.Any(x => x.landscape == "R6B"));
                Assert.Equal("C", db.hr_md_emp_md0015.Single(x => x.landscape == "R6B").correction_status);
            }
        }

        [Fact]
        public void AFailingEmployeeIsCountedAndLoggedWhileTheOtherIsPaid()
        {
            PayrollLandscape.Seed("R6C", "202401");
            PayrollLandscape.Employee("R6C", "E1", "20200101", "TK0", "10000000", "1000000", "202401");
            // The basic amount is not a number, so E2 can only fail. The assert on "format" below
            // expects the stored message to reflect that.
            PayrollLandscape.Employee("R6C", "E2", "20200101", "TK0", "ten million", null, "202401");

            SolreraResult result = PayrollLandscape.Run("R6C", "202401", false);

            // Node 0 counts successes and node 1 counts errors, both out of the two selected
            // employees.
            Assert.Equal("Success Data ( 1 / 2 )", Node(result, 0));
            Assert.Equal("Error Data ( 1 / 2 )", Node(result, 1));
            // as in the first test: THP = 11,440,000 - 466,000
            Assert.Equal(new[] { 10974000m }, Amounts("R6C", "E1", "THP"));
            using (var db = new ZentaRaEntities())
            {
                var failed = db.hr_tr0302.Single(x => x.landscape == "R6C" && x.employee_id == "E2");
                Assert.Equal("E", failed.run_status);
                Assert.Contains("format", failed.run_message);
                Assert.Equal("S", db.hr_tr0302.Single(x => x.landscape == "R6C" && x.employee_id == "E1").run_status);
                // The failed employee keeps an error row in hr_tr0302 but gets no pay rows.
                Assert.False(db.hr_tr0301_new.Any(x => x.landscape == "R6C" && x.employee_id == "E2"));
            }
        }

        [Fact]
        public void AHistoryRowThatCannotBeStoredLosesOnlyThatEmployeesHistory()
        {
            PayrollLandscape.Seed("R6E", "202401");
            PayrollLandscape.Employee("R6E", "E1", "20200101", "TK0", "10000000", null, "202401");
            PayrollLandscape.Employee("R6E", "E2", "20200101", "TK0", "10000000", null, "202401");
            // The check constraint rejects any hr_tr0302 row for E1 in R6E only. Writing E1's
            // history fails while every other landscape is unaffected.
            TestDb.Sql("ALTER TABLE hr_tr0302 ADD CONSTRAINT r6e_no_history_for_e1 CHECK (landscape <> 'R6E' OR employee_id <> 'E1')");

            // The run still counts both employees as successful.
            Assert.Equal("Success Data ( 2 / 2 )", Node(PayrollLandscape.Run("R6E", "202401"), 0));
            using (var db = new ZentaRaEntities())
            {
                // Only E2's history is stored.
                Assert.Equal(new[] { "E2" }, db.hr_tr0302.Where(x => x.landscape == "R6E").Select(x => x.employee_id).ToArray());
            }
        }

        [Fact]
        public void EmployeesWithAnEarlierAssignmentOrAServiceEndInTheirFirstYearArePaid()
        {
            PayrollLandscape.Seed("R6F", "202401");
            PayrollLandscape.Employee("R6F", "E1", "20230101", "TK0", "10000000", null, "202401");
            PayrollLandscape.Employee("R6F", "E2", "20240110", "TK0", "10000000", null, "202401");
            // E1's earlier, still running assignment has no tax office; E2's service ends on 25 January,
            // and the landscape has a final move-out reason
            TestDb.Add(new hr_md_emp_md0002 { landscape = "R6F", emp_id = "E1", start_date = "20200101", end_date = "99991231", assignment_class = "A", movement_type = "01", effective_status = "A", employee_status = "01", payroll_group = "G1" },
                new hr_md_emp_md0002 { landscape = "R6F", emp_id = "E2", start_date = "20240125", end_date = "99991231", assignment_class = "MSK", movement_type = "02", effective_status = "A", employee_status = "01", payroll_group = "G1" },
                new base_cust_ref_mov_reason { landscape = "R6F", type = "OUT", final = "Y", reason = "02", status = "T" });

            SolreraResult result = PayrollLandscape.Run("R6F", "202401");

            Assert.Equal("Success Data ( 2 / 2 )", Node(result, 0));
        }

        [Fact]
        public void PayrollExecutionRefusesWithoutStartedControlOfThePeriod()
        {
            // The landscape is not seeded. G1 has a control row that is not in status "S", G2 is
            // started for 202401, and G9 has no control row at all.
            TestDb.Add(new hr_tr_payroll_group_maintenance { landscape = "R6D", payroll_group = "G1", status = "F", periode = "202401", retro_limitation = "202401" },
                new hr_tr_payroll_group_maintenance { landscape = "R6D", payroll_group = "G2", status = "S", periode = "202401", retro_limitation = "202401" });

            Assert.Contains("should be exist", PayrollLandscape.Run("R6D", "202401", false, "G9").message.text);
            Assert.Contains("not in Start Mode", PayrollLandscape.Run("R6D", "202401", false, "G1").message.text);
            // G2 is started, but for 202401, so a run for 202402 must fail on the period
            // comparison.
            SolreraResult otherPeriod = PayrollLandscape.Run("R6D", "202402", false, "G2");
            Assert.False(otherPeriod.success);
            Assert.Contains("should be same as the period", otherPeriod.message.text);
        }

        [Fact]
        public void PayrollExecutionThroughTheStartComputesFromItsOwnLandscapeWhateverTheCacheHeld()
        {
            PayrollLandscape.Seed("R12A", "202401");
            PayrollLandscape.Seed("R12B", "202401");
            PayrollLandscape.Employee("R12A", "K01", "20200101", "TK0", "10000000", "1000000", "202401");
            PayrollLandscape.Employee("R12B", "K01", "20200101", "TK0", "20000000", null, "202401");
            // Both jobs fill the service's cache with R12B's landscape data and its K01 employee.
            // Both landscapes use the same employee id, so a run that read the cache would pick up
            // R12B's basic of 20,000,000.
            RetroRunThroughTheStart.Job("job=GetDataCacheFromDB&landscape=R12B&period=202401&period_type=period_01&_userId=tester");
            RetroRunThroughTheStart.Job("job=GetPersonalDataCacheFromDB&landscape=R12B&period=202401&empIDList=[\"K01\"]&period_type=G1&_userId=tester");

            Assert.Equal("Success Data ( 1 / 1 )", StartRun("R12A"));
            // R12A's own figures, as E1 in the first test
            Assert.Equal(new[] { 10000000m, 1000000m, 10974000m }, Amounts("R12A", "K01", "1000", "2000", "THP"));
        }

        [Fact]
        public void ASecondRunThroughTheStartPaysWhatWasEnteredAfterTheFirst()
        {
            PayrollLandscape.Seed("R12C", "202401");
            PayrollLandscape.Employee("R12C", "K01", "20200101", "TK0", "10000000", null, "202401");
            // The first run stores January without an allowance. The second run must read the
            // allowance row added after it.
            StartRun("R12C");
            TestDb.Add(new hr_md_emp_md0005 { landscape = "R12C", emp_id = "K01", wage_type = "2000", start_date = "20240101", end_date = "20240131", amount = "800000", number = 1, currency = "IDR" });

            Assert.Equal("Success Data ( 1 / 1 )", StartRun("R12C"));
            Assert.Equal(new[] { 10000000m, 800000m }, Amounts("R12C", "K01", "1000", "2000"));
        }

        private static string StartRun(string landscape)
        {
            // RunThroughTheStart returns the deserialized JSON. Its "data" array holds the log
            // nodes, and the first node's text is the success count. The period is always 202401
            // and no retro options are passed.
            return (string)RetroRunThroughTheStart.D(((object[])RetroRunThroughTheStart.RunThroughTheStart(landscape, "202401", "")["data"])[0])["text"];
        }

        private static string Node(SolreraResult result, int index)
        {
            // result.data must be an ArrayList of PayrollLog; otherwise the casts throw.
            return ((HR_PY_SVC_RUN.PayrollLog)((ArrayList)result.data)[index]).text;
        }

        private static decimal[] Amounts(string landscape, string employee, params string[] wageTypes)
        {
            using (var db = new ZentaRaEntities())
            {
                // Only pay period 2024/01 is read, for any run period. The landscapes in this
                // class run once, so there is one row per wage type.
                var rows = db.hr_tr0301_new.Where(x => x.landscape == landscape && x.employee_id == employee && x.pay_period_year == "2024" && x.pay_period_month == "01").ToList();
                // The output follows the order of the wage type arguments. A missing wage type
                // gives 0 through SingleOrDefault, and two rows for one wage type throw. Amounts
                // are parsed in invariant culture.
                return wageTypes.Select(w => rows.Where(x => x.wage_type == w).Select(x => decimal.Parse(x.amount, CultureInfo.InvariantCulture)).SingleOrDefault()).ToArray();
            }
        }
    }
}
