/*
 * Checks stored payroll results, tax e-filing data, per-employee result deletion and period
 * closing against real payroll runs. The JanuaryRun fixture seeds landscape R10A and runs January
 * once, and xUnit shares that one instance across the whole class. The tests that need failing
 * runs, a second month or another group seed their own landscapes (R10C, R10D, R10E), so they
 * don't disturb R10A. The Closing helper reads back the group's status and period and every
 * employee's payment_up_to in one pass, so each closing test can compare all of that state with a
 * single assertion.
 */
using System.Collections;
using System.Data;
using System.Linq;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using Xunit;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    /// <summary>
    /// Landscape R10A run once for 202401 by PayrollExecution (as in PayrollRunTests: R10E1 TK0 basic
    /// 10,000,000 + allowance 1,000,000; R10E2 K0 hired 17 January, 31,000,000 a month). The employee
    /// ids are unique because GetRunPeriodMonthMAX / GetRunPeriodYearMAX look at every landscape.
    /// </summary>
    public class JanuaryRun
    {
        public JanuaryRun()
        {
            PayrollLandscape.Seed("R10A", "202401");
            PayrollLandscape.Employee("R10A", "R10E1", "20200101", "TK0", "10000000", "1000000", "202401");
            PayrollLandscape.Employee("R10A", "R10E2", "20240117", "K0", "31000000", null, "202401");
            // Asserting here makes a failed January run fail every test in the class at setup,
            // instead of surfacing later as confusing result mismatches.
            Assert.True(PayrollLandscape.Run("R10A", "202401").success);
        }
    }

    /// <summary> Results, tax e-filing and closing a period on stored results of real runs. Landscapes R10A, R10C, R10D, R10E. </summary>
    public class ClosingAndResultTests : IClassFixture<JanuaryRun>
    {
        [Fact]
        public void ResultListGivesTheRunPeriodOnceNumberedFromOneAndTheLatestRunMonth()
        {
            var run = new HR_PY_SVC_RUN("R10A", "tester");
            var result = new SolreraResult { success = true };

            // The call fills result.data with an ArrayList of payroll_result entries for the
            // employee and reports problems through success and message.
            run.GetPayResultEmployee("R10E1", ref result);

            Assert.True(result.success, result.message.text);
            // one entry for all wage types of the run
            Assert.Equal(new[] { "1 01-2024 01-2024" }, ((ArrayList)result.data).Cast<HR_PY_SVC_RUN.payroll_result>().Select(r => r.no + " " + r.pay_period + " " + r.run_period));
            // The month and year come back as separate zero-padded strings, "01" and "2024", not
            // as one YYYYMM value.
            Assert.Equal("01", run.GetRunPeriodMonthMAX("R10E1"));
            Assert.Equal("2024", run.GetRunPeriodYearMAX("R10E1"));
        }

        [Fact]
        public void ESPTReportsGiveTheRunsGrossAndTax()
        {
            var run = new HR_PY_SVC_RUN("R10A", "tester");

            // The result is a DataTable with one row per employee, and the assertion below depends
            // on the row order R10E1, then R10E2.
            var annual = run.GetDataESPT2("R10A", "C1", "", "2024", "", "G1", "", "");

            // R10E1: RG = TGI 11,440,000; functional cost FCR 500,000; net 10,940,000; PTKP TK0 54,000,000;
            // ATIT 131,280,000 - 54,000,000 = 77,280,000; ATT 5,592,000; withheld MT 466,000; due 5,126,000.
            // R10E2: RG = TGI 15,600,000; FCR 500,000; net 15,100,000; PTKP K0 58,500,000; ATIT 181,200,000
            // - 58,500,000 = 122,700,000; ATT 12,405,000; MT 1,033,750; due 11,371,250.
            var columns = new[] { "Nama_Pegawai", "Status_PTKP", "Masa_Perolehan_1", "Masa_Perolehan_2", "A1", "A9", "A10", "A13", "A16", "A17", "A18", "A21", "A22" };
            // Assert.Equal compares the cells as objects, so the table must hold these exact
            // strings; a numeric cell with the same value would not match.
            Assert.Equal(new[]
            {
                new object[] { "Employee R10E1", "TK0", "01", "01", "11440000", "11440000", "500000", "10940000", "54000000", "77280000", "5592000", "466000", "5126000" },
                new object[] { "Employee R10E2", "K0", "01", "01", "15600000", "15600000", "500000", "15100000", "58500000", "122700000", "12405000", "1033750", "11371250" },
            }, annual.Rows.Cast<DataRow>().Select(r => columns.Select(c => r[c]).ToArray()));

            // The monthly report must agree with the annual one: Penghasilan_Bruto equals A1, and
            // PPh_Terutang equals the withheld A21 (466,000 and 1,033,750).
            var monthly = run.GetDataESPT1721II("R10A", "C1", "", "202401", "G1");

            columns = new[] { "Masa_Pajak", "Tahun_Pajak", "Nama_Pegawai", "Penghasilan_Bruto", "PPh_Terutang" };
            Assert.Equal(new[]
            {
                new object[] { "01", "2024", "Employee R10E1", "11440000", "466000" },
                new object[] { "01", "2024", "Employee R10E2", "15600000", "1033750" },
            }, monthly.Rows.Cast<DataRow>().Select(r => columns.Select(c => r[c]).ToArray()));
        }

        [Fact]
        public void DelPYResultPersonalRemovesOnlyThatPeriodOfTheEmployee()
        {
            // Two employees run for two months leave four result periods, so the deletion can be
            // shown to touch only one of them.
            PayrollLandscape.Seed("R10D", "202401");
            PayrollLandscape.Employee("R10D", "E1", "20200101", "TK0", "10000000", "1000000", "202401");
            PayrollLandscape.Employee("R10D", "E2", "20200101", "K0", "12000000", null, "202401");
            PayrollLandscape.Run("R10D", "202401");
            var start = new SolreraResult { success = true };
            // Status "S" with 202402 moves the group on to February, so the second run stores
            // results for run month 02.
            new HR_PY_SVC_RUN("R10D", "tester").UpdatePayrollControl("G1", "S", "202402", ref start);
            PayrollLandscape.Run("R10D", "202402");
            // The result starts without success = true, so the assertion below only passes if the
            // deletion sets success itself.
            var result = new SolreraResult();

            // Both month and year pairs name January 2024, so only E1's January rows should go and
            // E1's February rows should stay.
            new HR_PY_SVC_RUN("R10D", "tester").DelPYResultPersonal("E1", "01", "2024", "01", "2024", ref result);

            Assert.True(result.success, result.message.text);
            var left = new[] { "E1 02 02", "E2 01 01", "E2 02 02" };
            using (var db = new ZentaRaEntities())
            {
                // The three result tables hold one row per wage type, so Distinct reduces each
                // employee period to one key before the comparison.
                Assert.Equal(left, db.hr_tr0300_new.Where(x => x.landscape == "R10D").ToList().Select(x => x.employee_id + " " + x.pay_period_month + " " + x.run_period_month).Distinct().OrderBy(x => x));
                Assert.Equal(left, db.hr_tr0301_new.Where(x => x.landscape == "R10D").ToList().Select(x => x.employee_id + " " + x.pay_period_month + " " + x.run_period_month).Distinct().OrderBy(x => x));
                Assert.Equal(left, db.hr_tr0301_cum_new.Where(x => x.landscape == "R10D").ToList().Select(x => x.employee_id + " " + x.pay_period_month + " " + x.run_period_month).Distinct().OrderBy(x => x));
                // hr_tr0302 is compared without Distinct, so it must keep exactly one run-status
                // row per employee and run month.
                Assert.Equal(new[] { "E1 02", "E2 01", "E2 02" }, db.hr_tr0302.Where(x => x.landscape == "R10D").ToList().Select(x => x.employee_id + " " + x.run_period_month).OrderBy(x => x));
            }
        }

        [Fact]
        public void ClosingTheMonthSetsPaymentUpToOnlyWhenEveryEmployeeRanSuccessfully()
        {
            PayrollLandscape.Seed("R10C", "202401");
            PayrollLandscape.Employee("R10C", "E1", "20200101", "TK0", "10000000", "1000000", "202401");
            // The basic pay "ten million" is not a number, so E2's January run cannot succeed, and
            // that is what blocks the close below.
            PayrollLandscape.Employee("R10C", "E2", "20200101", "TK0", "ten million", null, "202401");
            PayrollLandscape.Run("R10C", "202401");
            var refused = new SolreraResult { success = true };

            // "F" with 202402 closes January
            new HR_PY_SVC_RUN("R10C", "tester").UpdatePayrollControl("G1", "F", "202402", ref refused);

            Assert.False(refused.success);
            Assert.StartsWith("You can not close the payroll for period: 202401", refused.message.text);
            // After the refusal the group stays at S 202401, and neither employee gets a
            // payment_up_to.
            Assert.Equal(new[] { "S 202401", "- -" }, Closing("R10C"));

            var closed = new SolreraResult { success = true };
            // R10A's two January runs both succeeded, so closing the same group there is accepted.
            new HR_PY_SVC_RUN("R10A", "tester").UpdatePayrollControl("G1", "F", "202402", ref closed);

            Assert.True(closed.success, closed.message.text);
            // the group's period until the close (202401) becomes the employees' payment_up_to
            Assert.Equal(new[] { "F 202402", "202401 202401" }, Closing("R10A"));
        }

        [Fact]
        public void ClosingAGroupCountsOnlyItsOwnEmployees()
        {
            PayrollLandscape.Seed("R10E", "202401");
            PayrollLandscape.Employee("R10E", "E1", "20200101", "TK0", "10000000", null, "202401");
            // E1 is the only G1 employee and ran successfully, so G1 has nothing blocking its
            // close.
            PayrollLandscape.Run("R10E", "202401");
            // an employee of group G2 with a pending correction and a run of its own
            TestDb.Add(new hr_md_emp_md0002 { landscape = "R10E", emp_id = "E2", start_date = "20200101", end_date = "99991231", assignment_class = "A", effective_status = "A", employee_status = "01", payroll_group = "G2" },
                new hr_md_emp_md0015 { landscape = "R10E", emp_id = "E2", correction_status = "F" },
                new hr_tr0302 { landscape = "R10E", employee_id = "E2", run_period_month = "01", run_period_year = "2024", run_status = "S" });
            var closed = new SolreraResult { success = true };

            new HR_PY_SVC_RUN("R10E", "tester").UpdatePayrollControl("G1", "F", "202402", ref closed);

            Assert.True(closed.success, closed.message.text);
            // E1 gets payment_up_to 202401, while E2, which belongs to G2, stays untouched at "-".
            Assert.Equal(new[] { "F 202402", "202401 -" }, Closing("R10E"));
        }

        /// <summary> The group's status and period, then the employees' payment_up_to ("-" when none). </summary>
        private static string[] Closing(string landscape)
        {
            using (var db = new ZentaRaEntities())
            {
                // Single throws if the landscape has no G1 maintenance row or has more than one.
                var group = db.hr_tr_payroll_group_maintenance.Single(x => x.landscape == landscape && x.payroll_group == "G1");
                // Sorting by emp_id fixes the order of the joined values, and an employee with a
                // null payment_up_to shows as "-".
                return new[] { group.status + " " + group.periode,
                    string.Join(" ", db.hr_md_emp_md0015.Where(x => x.landscape == landscape).OrderBy(x => x.emp_id).Select(x => x.payment_up_to ?? "-").ToList()) };
            }
        }
    }
}
