/*
 * Checks pay scale extraction and the master data warnings against rows seeded directly, without a
 * payroll run. ExtractPScaleSummary is run twice on one HR_PY_SVC_RUN: first on valid summaries,
 * then after a summary with an invalid grade is added, and the test requires the stored scale to
 * stay as the first call left it. AssertChecks runs ValidateInputData and
 * CheckWarning_0003_0004_0005 on the same input and requires both to agree. Keys builds the key
 * set these checks receive.
 */
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using Xunit;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    /// <summary>
    /// Pay scale and master data checks on stored rows (no payroll run); results and tax e-filing on
    /// a real run are in ClosingAndResultTests. Landscapes R8S, R8M.
    /// </summary>
    public class ResultJobTests
    {
        [Fact]
        public void ExtractPScaleSummarySpreadsSummariesOverTheGradesAndRollsBackOnABadGrade()
        {
            // The landscape has grades "1", "2", "3" and "12". The existing hr_cu0304 row for
            // grade "9" with wage type "OLD" must be gone after extraction.
            TestDb.Add(new base_cust_ref_pay_grade { landscape = "R8S", pay_grade = "1" }, new base_cust_ref_pay_grade { landscape = "R8S", pay_grade = "2" },
                new base_cust_ref_pay_grade { landscape = "R8S", pay_grade = "3" }, new base_cust_ref_pay_grade { landscape = "R8S", pay_grade = "12" },
                new hr_cu0307 { landscape = "R8S", pay_param = "DEFCURRPAYROLL", start_date = "20000101", end_date = "99991231", value = "IDR" },
                new hr_cu0304 { landscape = "R8S", pay_type = "P", pay_area = "A", pay_class = "C", pay_grade = "9", wage_type = "OLD", start_date = "20200101", amount = 1 },
                new hr_cu0304_summary { landscape = "R8S", pay_type = "P", pay_area = "A", pay_class = "C", pay_grade_from = "*", pay_grade_to = "2", wage_type = "1000", start_date = "20240101", end_date = "99991231", amount = 5000000 },
                new hr_cu0304_summary { landscape = "R8S", pay_type = "P", pay_area = "A", pay_class = "C", pay_grade_from = "3", pay_grade_to = "*", wage_type = "1000", start_date = "20240101", end_date = "99991231", amount = 7000000, currency = "USD" });
            // The same instance serves both extraction calls, so the second call runs under the
            // same landscape and user as the first.
            var run = new HR_PY_SVC_RUN("R8S", "tester");
            // Grades 4 to 11 do not exist, "*" reaches grade 12 by number, the old row goes, a blank
            // currency takes the default.
            var expected = new[] { "1 IDR 5000000", "12 USD 7000000", "2 IDR 5000000", "3 USD 7000000" };

            var result = new SolreraResult();
            run.ExtractPScaleSummary(ref result);
            Assert.True(result.success);
            // The expected rows are in string order, so "12" comes between "1" and "2".
            Assert.Equal(expected, ScaleRows());

            // A grade_from of "X" is not one of the landscape's grades.
            TestDb.Add(new hr_cu0304_summary { landscape = "R8S", pay_type = "P", pay_area = "A", pay_class = "C", pay_grade_from = "X", pay_grade_to = "3", wage_type = "2000", start_date = "20240101", end_date = "99991231", amount = 1 });
            var failed = new SolreraResult();
            run.ExtractPScaleSummary(ref failed);
            Assert.False(failed.success);
            Assert.Equal("E", failed.message.type);
            // The scale must still match the first extraction, so the failing call may not leave
            // partial changes behind.
            Assert.Equal(expected, ScaleRows());
        }

        static string[] ScaleRows()
        {
            using (var db = new ZentaRaEntities())
            {
                // ToList loads the rows first, so the sort runs in memory. The cast to long prints
                // amounts as whole numbers, which is the form the expected strings use.
                return db.hr_cu0304.Where(x => x.landscape == "R8S").ToList().OrderBy(x => x.pay_grade)
                    .Select(x => x.pay_grade + " " + x.currency + " " + (long)x.amount).ToArray();
            }
        }

        // Both checks (ValidateInputData and CheckWarning_0003_0004_0005) must give the same answer:
        // "S", or "W" with action "1" and a text holding the warning.
        static void AssertChecks(string warning, string mdType, SystUtility.InfotypeMode mode, Dictionary<string, object> keys, Dictionary<string, object> data)
        {
            var run = new HR_PY_SVC_RUN("R8M", "tester");
            var validated = new MessageResult();
            run.ValidateInputData(mdType, mode, keys, data, ref validated);
            // ValidateInputData reports through its ref argument, while
            // CheckWarning_0003_0004_0005 returns its message. Both go through the same asserts.
            foreach (var message in new[] { validated, run.CheckWarning_0003_0004_0005(mode, mdType, keys, data) })
            {
                Assert.Equal(warning == null ? "S" : "W", message.type);
                if (warning != null)
                {
                    Assert.Equal("1", message.action);
                    Assert.Contains(warning, message.text);
                }
            }
        }

        static Dictionary<string, object> Keys(string wageType = null)
        {
            // The start date lies after the seeded rows begin, and wage_type defaults to null for
            // md0003.
            return new Dictionary<string, object> { { "landscape", "R8M" }, { "emp_id", "E1" }, { "start_date", "20240301" }, { "end_date", "99991231" }, { "wage_type", wageType } };
        }

        [Fact]
        public void GradeChecksWarnOnADropAndATwoGradeJumpAndPassAOneGradeRaise()
        {
            // The current grade is 5.
            TestDb.Add(new hr_md_emp_md0003 { landscape = "R8M", emp_id = "E1", start_date = "20240101", end_date = "99991231", pay_grade = "5" });

            var created = Keys();
            created["pay_grade"] = "4";
            // In Create mode no keys are passed, so the key fields travel inside the data
            // dictionary with the new grade "4".
            AssertChecks("less than", "empmd0003", SystUtility.InfotypeMode.Create, null, created);
            AssertChecks("more than 1 level", "empmd0003", SystUtility.InfotypeMode.Change, Keys(), new Dictionary<string, object> { { "pay_grade", "7" } });
            // Going from 5 to 7 warns, while going from 5 to 6 passes without a warning.
            AssertChecks(null, "empmd0003", SystUtility.InfotypeMode.Change, Keys(), new Dictionary<string, object> { { "pay_grade", "6" } });
        }

        [Fact]
        public void AmountChecksWarnWhenTheAmountDoubles()
        {
            TestDb.Add(new hr_md_emp_md0004 { landscape = "R8M", emp_id = "E1", wage_type = "1000", start_date = "20240101", end_date = "99991231", amount = "1000", number = 1 },
                new hr_md_emp_md0005 { landscape = "R8M", emp_id = "E1", wage_type = "2000", start_date = "20240101", end_date = "99991231", amount = "1000", number = 1 });

            // The amount 2000 is exactly twice the stored 1000 and already warns, while 1999 does
            // not.
            AssertChecks("greater than 2x", "empmd0004", SystUtility.InfotypeMode.Change, Keys("1000"), new Dictionary<string, object> { { "amount", "2000" } });
            AssertChecks(null, "empmd0004", SystUtility.InfotypeMode.Change, Keys("1000"), new Dictionary<string, object> { { "amount", "1999" } });
            var created = Keys("2000");
            created["amount"] = "2000";
            // For md0005 the warning is checked in Create mode, with the keys merged into the
            // data.
            AssertChecks("greater than 2x", "empmd0005", SystUtility.InfotypeMode.Create, null, created);
        }
    }
}
