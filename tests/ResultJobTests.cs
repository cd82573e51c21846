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
    /// Results, pay scale, tax e-filing and master data checks on stored rows (no payroll run).
    /// Landscapes R8S, R8M, R8D, R8E.
    /// </summary>
    public class ResultJobTests
    {
        static hr_tr0301_new Result(string landscape, string emp, string payMonth, string runMonth, string wageType, string amount)
        {
            return new hr_tr0301_new { landscape = landscape, employee_id = emp, pay_period_year = "2024", pay_period_month = payMonth, run_period_year = "2024", run_period_month = runMonth, wage_type = wageType, amount = amount, rate = amount };
        }

        [Fact]
        public void ExtractPScaleSummarySpreadsSummariesOverTheGradesAndRollsBackOnABadGrade()
        {
            TestDb.Add(new base_cust_ref_pay_grade { landscape = "R8S", pay_grade = "1" }, new base_cust_ref_pay_grade { landscape = "R8S", pay_grade = "2" },
                new base_cust_ref_pay_grade { landscape = "R8S", pay_grade = "3" }, new base_cust_ref_pay_grade { landscape = "R8S", pay_grade = "5" },
                new hr_cu0307 { landscape = "R8S", pay_param = "DEFCURRPAYROLL", start_date = "20000101", end_date = "99991231", value = "IDR" },
                new hr_cu0304 { landscape = "R8S", pay_type = "P", pay_area = "A", pay_class = "C", pay_grade = "9", wage_type = "OLD", start_date = "20200101", amount = 1 },
                new hr_cu0304_summary { landscape = "R8S", pay_type = "P", pay_area = "A", pay_class = "C", pay_grade_from = "*", pay_grade_to = "2", wage_type = "1000", start_date = "20240101", end_date = "99991231", amount = 5000000 },
                new hr_cu0304_summary { landscape = "R8S", pay_type = "P", pay_area = "A", pay_class = "C", pay_grade_from = "3", pay_grade_to = "*", wage_type = "1000", start_date = "20240101", end_date = "99991231", amount = 7000000, currency = "USD" });
            var run = new HR_PY_SVC_RUN("R8S", "tester");
            // Grade 4 does not exist, the old row goes, a blank currency takes the default.
            var expected = new[] { "1 IDR 5000000", "2 IDR 5000000", "3 USD 7000000", "5 USD 7000000" };

            var result = new SolreraResult();
            run.ExtractPScaleSummary(ref result);
            Assert.True(result.success);
            Assert.Equal(expected, ScaleRows());

            TestDb.Add(new hr_cu0304_summary { landscape = "R8S", pay_type = "P", pay_area = "A", pay_class = "C", pay_grade_from = "X", pay_grade_to = "3", wage_type = "2000", start_date = "20240101", end_date = "99991231", amount = 1 });
            var failed = new SolreraResult();
            run.ExtractPScaleSummary(ref failed);
            Assert.False(failed.success);
            Assert.Equal("E", failed.message.type);
            Assert.Equal(expected, ScaleRows());
        }

        static string[] ScaleRows()
        {
            using (var db = new ZentaRaEntities())
            {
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
            return new Dictionary<string, object> { { "landscape", "R8M" }, { "emp_id", "E1" }, { "start_date", "20240301" }, { "end_date", "99991231" }, { "wage_type", wageType } };
        }

        [Fact]
        public void GradeChecksWarnOnADropAndATwoGradeJumpAndPassAOneGradeRaise()
        {
            TestDb.Add(new hr_md_emp_md0003 { landscape = "R8M", emp_id = "E1", start_date = "20240101", end_date = "99991231", pay_grade = "5" });

            var created = Keys();
            created["pay_grade"] = "4";
            AssertChecks("less than", "empmd0003", SystUtility.InfotypeMode.Create, null, created);
            AssertChecks("more than 1 level", "empmd0003", SystUtility.InfotypeMode.Change, Keys(), new Dictionary<string, object> { { "pay_grade", "7" } });
            AssertChecks(null, "empmd0003", SystUtility.InfotypeMode.Change, Keys(), new Dictionary<string, object> { { "pay_grade", "6" } });
        }

        [Fact]
        public void AmountChecksWarnWhenTheAmountDoubles()
        {
            TestDb.Add(new hr_md_emp_md0004 { landscape = "R8M", emp_id = "E1", wage_type = "1000", start_date = "20240101", end_date = "99991231", amount = "1000", number = 1 },
                new hr_md_emp_md0005 { landscape = "R8M", emp_id = "E1", wage_type = "2000", start_date = "20240101", end_date = "99991231", amount = "1000", number = 1 });

            AssertChecks("greater than 2x", "empmd0004", SystUtility.InfotypeMode.Change, Keys("1000"), new Dictionary<string, object> { { "amount", "2000" } });
            AssertChecks(null, "empmd0004", SystUtility.InfotypeMode.Change, Keys("1000"), new Dictionary<string, object> { { "amount", "1999" } });
            var created = Keys("2000");
            created["amount"] = "2000";
            AssertChecks("greater than 2x", "empmd0005", SystUtility.InfotypeMode.Create, null, created);
        }

        [Fact]
        public void DelPYResultPersonalRemovesOnlyThatPeriodsResults()
        {
            foreach (var row in new[] { new[] { "E1", "01" }, new[] { "E1", "02" }, new[] { "E2", "01" } })
            {
                TestDb.Add(new hr_tr0300_new { landscape = "R8D", employee_id = row[0], pay_period_year = "2024", pay_period_month = row[1], run_period_year = "2024", run_period_month = row[1] },
                    Result("R8D", row[0], row[1], row[1], "1000", "1"),
                    new hr_tr0301_cum_new { landscape = "R8D", employee_id = row[0], pay_period_year = "2024", pay_period_month = row[1], run_period_year = "2024", run_period_month = row[1], cum_wt_code = "C1", wage_type = "1000", amount = "1" },
                    new hr_tr0301_retro_new { landscape = "R8D", employee_id = row[0], pay_period_year = "2024", pay_period_month = row[1], run_period_year = "2024", run_period_month = row[1], wage_type = "1000", amount = "1" },
                    new hr_tr0302 { landscape = "R8D", employee_id = row[0], run_period_year = "2024", run_period_month = row[1], run_status = "S" });
            }
            var result = new SolreraResult();

            new HR_PY_SVC_RUN("R8D", "tester").DelPYResultPersonal("E1", "01", "2024", "01", "2024", ref result);

            Assert.True(result.success);
            var left = new[] { "E1 02", "E2 01" };
            using (var db = new ZentaRaEntities())
            {
                Assert.Equal(left, db.hr_tr0300_new.Where(x => x.landscape == "R8D").ToList().Select(x => x.employee_id + " " + x.pay_period_month).OrderBy(x => x));
                Assert.Equal(left, db.hr_tr0301_new.Where(x => x.landscape == "R8D").ToList().Select(x => x.employee_id + " " + x.pay_period_month).OrderBy(x => x));
                Assert.Equal(left, db.hr_tr0301_cum_new.Where(x => x.landscape == "R8D").ToList().Select(x => x.employee_id + " " + x.pay_period_month).OrderBy(x => x));
                Assert.Equal(left, db.hr_tr0301_retro_new.Where(x => x.landscape == "R8D").ToList().Select(x => x.employee_id + " " + x.pay_period_month).OrderBy(x => x));
                Assert.Equal(left, db.hr_tr0302.Where(x => x.landscape == "R8D").ToList().Select(x => x.employee_id + " " + x.run_period_month).OrderBy(x => x));
            }
        }

        [Fact]
        public void ESPTReportsTakeGrossAndTaxFromTheLatestRunOfEachPayPeriod()
        {
            var codes = new[] { "REGGRS RG", "IREGGRS IG", "TOTGRSINCOME TG", "BIAYAJABATANREG FR", "BIAYAJABATANIRREG FI", "PTKP PT", "ANNTAXABLENCOMETOT AT", "ANNTOTTAX TT", "MONTHTAX MT" };
            TestDb.Add(codes.Select(c => (object)new hr_cu0307 { landscape = "R8E", pay_param = c.Split(' ')[0], start_date = "20240101", end_date = "99991231", value = c.Split(' ')[1] }).ToArray());
            TestDb.Add(new hr_md_emp_md0001 { landscape = "R8E", emp_id = "E1", start_date = "20200101", end_date = "99991231", full_name = "Budi" },
                new hr_md_emp_md0002 { landscape = "R8E", emp_id = "E1", start_date = "20200101", end_date = "99991231", assignment_class = "A", payroll_group = "G1", tax_office = "T1", employee_status = "01" },
                new hr_md_emp_md0002 { landscape = "R8E", emp_id = "E2", start_date = "20200101", end_date = "99991231", assignment_class = "A", payroll_group = "G2", tax_office = "T1", employee_status = "01" },
                new hr_md_emp_md0003 { landscape = "R8E", emp_id = "E1", start_date = "20200101", end_date = "99991231", npwp = "012345678901000", tax_status = "K/1" },
                // January's first run is replaced by its recalculation in February's run.
                Result("R8E", "E1", "01", "01", "RG", "9000000.00"), Result("R8E", "E1", "01", "01", "TG", "9000000.00"), Result("R8E", "E1", "01", "01", "MT", "200000.00"),
                Result("R8E", "E1", "01", "02", "RG", "10000000.00"), Result("R8E", "E1", "01", "02", "TG", "10000000.00"), Result("R8E", "E1", "01", "02", "FR", "500000.00"),
                Result("R8E", "E1", "01", "02", "PT", "58500000.00"), Result("R8E", "E1", "01", "02", "AT", "61500000.00"), Result("R8E", "E1", "01", "02", "TT", "3075000.00"),
                Result("R8E", "E1", "01", "02", "MT", "250000.00"),
                Result("R8E", "E1", "02", "02", "RG", "10000000.00"), Result("R8E", "E1", "02", "02", "IG", "5000000.00"), Result("R8E", "E1", "02", "02", "TG", "15000000.00"),
                Result("R8E", "E1", "02", "02", "FR", "500000.00"), Result("R8E", "E1", "02", "02", "FI", "250000.00"), Result("R8E", "E1", "02", "02", "PT", "58500000.00"),
                Result("R8E", "E1", "02", "02", "AT", "126000000.00"), Result("R8E", "E1", "02", "02", "TT", "13900000.00"), Result("R8E", "E1", "02", "02", "MT", "400000.00"),
                Result("R8E", "E2", "01", "01", "TG", "8000000.00"), Result("R8E", "E2", "01", "01", "MT", "100000.00"));
            var run = new HR_PY_SVC_RUN("R8E", "tester");

            var annual = run.GetDataESPT2("R8E", "C1", "T1", "2024", "01", "G1", "E1", "E9");

            var row = annual.Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(new object[] { "012345678901000", "Budi", "K", "K/1", "1", "01", "02" },
                new[] { "NPWP_Pegawai", "Nama_Pegawai", "Status_Kawin", "Status_PTKP", "Jumlah_Tanggungan", "Masa_Perolehan_1", "Masa_Perolehan_2" }.Select(c => row[c]));
            // Salary 2 x 10,000,000; bonus 5,000,000; gross 10,000,000 + 15,000,000; functional cost
            // 500,000 + 500,000 + 250,000; net 25,000,000 - 1,250,000; PTKP, taxable income and annual tax
            // of the last period; withheld 250,000 + 400,000; still due 13,900,000 - 650,000.
            Assert.Equal(new object[] { "20000000", "5000000", "25000000", "1250000", "23750000", "58500000", "126000000", "13900000", "650000", "13250000" },
                new[] { "A1", "A8", "A9", "A10", "A13", "A16", "A17", "A18", "A21", "A22" }.Select(c => row[c]));

            var monthly = run.GetDataESPT1721II("R8E", "C1", "T1", "202401", "G1");

            row = monthly.Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(new object[] { "01", "2024", "Budi", "10000000", "250000" },
                new[] { "Masa_Pajak", "Tahun_Pajak", "Nama_Pegawai", "Penghasilan_Bruto", "PPh_Terutang" }.Select(c => row[c]));
        }
    }
}
