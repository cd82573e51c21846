/*
 * Exercises the database-backed helpers of the payroll service: custom-logic lookup, payroll
 * calendar generation, payroll control rows, dated and direct parameters, stored files, the
 * payroll data cache with its plug-ins, and query-driven wage-type numbers. Each test writes rows
 * under its own landscape code (P1 to P7, plus "100" for shared rows), so tests don't see each
 * other's data. Rows are added through TestDb, either as entities or as raw SQL, before the method
 * under test runs. Results are then checked either through the returned values or by reading the
 * tables back through ZentaRaEntities.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using Xunit;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    public class DatabaseJobTests
    {
        [Fact]
        public void GetCustomLogicReturnsTheGroupsRowsBySeq()
        {
            // Rows go in out of seq order, and one belongs to another group, so the test shows
            // that the lookup filters by group and sorts by seq.
            foreach (var row in new[] { new object[] { "LOGIC_TEST", 2, true, "b.dll" }, new object[] { "LOGIC_TEST", 1, false, "a.dll" }, new object[] { "OTHER_TEST", 1, true, "c.dll" } })
            {
                TestDb.Sql("INSERT INTO hr_cust_py_custom_logic_running (landscape, logic_group, seq, executed, dll_name, class_name, method_name, method_desc) VALUES ('100', @group, @seq, @executed, @dll, 'C', 'M', 'D')",
                    new SqlParameter("@group", row[0]), new SqlParameter("@seq", row[1]), new SqlParameter("@executed", row[2]), new SqlParameter("@dll", row[3]));
            }

            var rows = HR_PY_SVC_RUN.GetCustomLogic("LOGIC_TEST");

            Assert.Equal(new[] { "a.dll", "b.dll" }, rows.Select(r => r["dll_name"].ToString()));
            // The executed column comes back as a boolean, so ToString gives "False" and "True".
            Assert.Equal(new[] { "False", "True" }, rows.Select(r => r["executed"].ToString()));
            // An unknown group gives an empty collection rather than null, because Assert.Empty
            // would throw on null.
            Assert.Empty(HR_PY_SVC_RUN.GetCustomLogic("NO_SUCH_GROUP"));
        }

        [Fact]
        public void GeneratePayrollDateBuildsCalendarAndCutOffPeriods()
        {
            // period_01 ships with the database (db/data.sql)
            TestDb.Add(new base_cust_ref_payroll_group_period { payroll_period = "cutoff_26", date_from = "26", date_to = "25" },
                new base_cust_ref_payroll_group_period { payroll_period = "cutoff_30", date_from = "30", date_to = "29" });
            var param = new HR_PY_SVC_PARAM("P1", "tester");
            // P1B is generated first, so the check further down can show that regenerating P1
            // leaves another landscape's rows with the same period code in place.
            Assert.True(new HR_PY_SVC_PARAM("P1B", "tester").GeneratePayrollDate("period_01", "2024", "").success);

            Assert.True(param.GeneratePayrollDate("period_01", "2024", "").success);
            // Generating the same period and year a second time must still leave exactly twelve
            // month rows, with no duplicates.
            Assert.True(param.GeneratePayrollDate("period_01", "2024", "").success);
            // cutoff_26 runs from the 26th to the 25th, so each month's period starts in the
            // previous month.
            Assert.True(param.GeneratePayrollDate("cutoff_26", "2024", "2024").success);
            Assert.True(param.GeneratePayrollDate("cutoff_30", "2025", "2025").success);

            using (var db = new ZentaRaEntities())
            {
                var months = db.hr_tr_payroll_period.Where(x => x.landscape == "P1" && x.payroll_period == "period_01").OrderBy(x => x.month).ToList();
                Assert.Equal(12, months.Count);
                // 2024 is a leap year, so February of the calendar period runs from 20240201 to
                // 20240229.
                Assert.Equal("20240201", months[1].start_date);
                Assert.Equal("20240229", months[1].end_date);
                var january = db.hr_tr_payroll_period.Single(x => x.landscape == "P1" && x.payroll_period == "cutoff_26" && x.month == "01");
                // January's cut-off period starts on the 26th of the month before, so it crosses
                // into 2023.
                Assert.Equal("20231226", january.start_date);
                Assert.Equal("20240125", january.end_date);
                // another landscape's periods of the same code stay
                Assert.Equal(12, db.hr_tr_payroll_period.Count(x => x.landscape == "P1B"));
                // day 29 after February's clamped 28th
                Assert.Equal(new[] { "20250129", "20250228", "20250329" }, db.hr_tr_payroll_period.Where(x => x.landscape == "P1" && x.payroll_period == "cutoff_30" && x.month.CompareTo("03") <= 0).OrderBy(x => x.month).Select(x => x.end_date).ToArray());
            }
            // An unknown period code returns a failed result with a message instead of throwing.
            var unknown = param.GeneratePayrollDate("no_such_period", "2024", "2024");
            Assert.False(unknown.success);
            Assert.False(string.IsNullOrEmpty(unknown.message.text));
        }

        [Fact]
        public void PayrollControlIsCreatedOnceReadCheckedAndUpdated()
        {
            TestDb.Add(new base_cust_ref_payroll_group { landscape = "P2", payroll_group = "G1", description = "Group One", payroll_period = "period_01" });
            var run = new HR_PY_SVC_RUN("P2", "tester");

            var created = new SolreraResult { success = true };
            // The arguments are the group, status "S", the period 202401 and a second period,
            // 202301.
            run.CreatePayrollControl("G1", "S", "202401", "202301", ref created);
            Assert.True(created.success);
            var duplicate = new SolreraResult { success = true };
            // Creating the control row a second time for the same group is refused with an
            // "already exist" message.
            run.CreatePayrollControl("G1", "S", "202401", "202301", ref duplicate);
            Assert.False(duplicate.success);
            Assert.Contains("already exist", duplicate.message.text);

            var read = new SolreraResult { success = true };
            run.GetPayrollControl("G1", ref read);
            // The returned data type is only known at run time, so the test reads pay_group_desc
            // by reflection. Its value comes from the group's description, "Group One".
            Assert.Equal("Group One", read.data.GetType().GetProperty("pay_group_desc").GetValue(read.data));
            var missing = new SolreraResult { success = true };
            run.GetPayrollControl("G9", ref missing);
            Assert.False(missing.success);
            var check = new SolreraResult { success = true };
            // Both the read and the check fail for a group that has no control row.
            run.CheckPayrollControl("G9", ref check);
            Assert.False(check.success);

            var update = new SolreraResult { success = true };
            run.UpdatePayrollControl("G1", "S", "202402", ref update);
            Assert.True(update.success);
            using (var db = new ZentaRaEntities())
            {
                // The update overwrites periode in the existing maintenance row.
                Assert.Equal("202402", db.hr_tr_payroll_group_maintenance.Single(x => x.landscape == "P2" && x.payroll_group == "G1").periode);
            }
        }

        [Fact]
        public void PayrollParametersAreSetAndReadByDate()
        {
            var run = new HR_PY_SVC_RUN("100", "tester");
            run.SetPayrollParamDirect("TEST_DIRECT", "A");
            // A second set for the same parameter replaces the value, so reading it back returns
            // "B".
            run.SetPayrollParamDirect("TEST_DIRECT", "B");
            Assert.Equal("B", run.GetPayrollParamDirect("TEST_DIRECT"));
            // A parameter that isn't stored reads back as an empty string, not null.
            Assert.Equal("", run.GetPayrollParamDirect("TEST_MISSING"));

            TestDb.Add(new hr_cu0307 { landscape = "P3", pay_param = "TEST_DATED", start_date = "20200101", end_date = "20231231", value = "old" },
                new hr_cu0307 { landscape = "P3", pay_param = "TEST_DATED", start_date = "20240101", end_date = "99991231", value = "new" });
            // June 2023 falls inside the first row's range, 20200101 to 20231231, so the "old"
            // value is returned.
            Assert.Equal("old", new HR_PY_SVC_RUN("P3", "tester").GetPayrollParam("20230601", "20230630", "TEST_DATED"));
            // This span crosses both rows, and the test expects the later row's value, "new".
            Assert.Equal("new", new HR_PY_SVC_RUN("P3", "tester").GetPayrollParam("20231215", "20240115", "TEST_DATED"));
            // The landscape argument, "100", selects the row, not the instance's own landscape P3.
            Assert.Equal("B", new HR_PY_SVC_RUN("P3", "tester").GetPayrollParamStat("100", "TEST_DIRECT"));
        }

        [Fact]
        public void FileDataIsInsertedThenReplaced()
        {
            var run = new HR_PY_SVC_RUN("P4", "tester");
            run.SaveFileData("logo", "image/png", new byte[] { 1, 2 });
            // Saving under the same name again replaces both the content type and the bytes
            // instead of adding a second row.
            run.SaveFileData("logo", "image/gif", new byte[] { 3 });
            Assert.Equal(new byte[] { 3 }, run.GetFileData("logo"));
            // A missing file returns an empty byte array rather than null.
            Assert.Empty(run.GetFileData("missing"));
        }

        [Fact]
        public void PayrollCacheLoadsPeriodRulesEmployeesAndPlugins()
        {
            TestDb.Add(new hr_tr_payroll_period { landscape = "P5", payroll_period = "period_01", year = "2024", month = "03", month_id = "03", start_date = "20240301", end_date = "20240331" },
                new hr_tr_payroll_period { landscape = "P5", payroll_period = "period_01", year = "2024", month = "12", month_id = "12", start_date = "20241201", end_date = "20241231" },
                new base_cust_ref_payroll_group { landscape = "P5", payroll_group = "G5", payroll_period = "period_01", description = "Group Five" },
                new base_cust_ref_emp_status { landscape = "P5", emp_status = "01", payroll = 1 },
                new hr_cu0300 { landscape = "P5", code = "1000", start_date = "20240101", end_date = "99991231", valuation = "D" },
                new hr_cu0300 { landscape = "P5", code = "OLD", start_date = "20200101", end_date = "20231231", valuation = "D" },
                new hr_md_emp_md0001 { landscape = "P5", emp_id = "E1", start_date = "20200101", end_date = "99991231", full_name = "Ani" },
                new hr_md_emp_md0002 { landscape = "P5", emp_id = "E1", start_date = "20241101", end_date = "99991231", assignment_class = "A", payroll_group = "G5" },
                new hr_md_emp_md0004 { landscape = "P5", emp_id = "E1", wage_type = "1000", start_date = "20240401", end_date = "99991231", amount = "1", number = 1 },
                new hr_md_emp_md0017 { landscape = "P5", emp_id = "E1", start_date = "20200101", end_date = "99991231" });
            // The plug-in row is stored under landscape "100" in group
            // CUSTOM_VARIABLE_GLOBAL_CACHE. Its dll and class names come from this test assembly,
            // so the cache can call CachePlugin.CountEmployees.
            TestDb.Sql("INSERT INTO hr_cust_py_custom_logic_running (landscape, logic_group, seq, executed, dll_name, class_name, method_name, method_desc) VALUES ('100', 'CUSTOM_VARIABLE_GLOBAL_CACHE', 1, @executed, @dll, @class, 'CountEmployees', 'test plug-in')",
                new SqlParameter("@executed", true), new SqlParameter("@dll", typeof(CachePlugin).Assembly.GetName().Name + ".dll"), new SqlParameter("@class", typeof(CachePlugin).FullName));
            var cache = new PayrollDataCache();

            cache.GetDataCacheFromDB("P5", "202403", "period_01", "tester");
            cache.GetPersonalDataCacheFromDB("P5", "202403", new List<string> { "E1" }, "G5", "tester");
            // Loading the personal data twice must not duplicate the rows, as the Single checks
            // below show.
            cache.GetPersonalDataCacheFromDB("P5", "202403", new List<string> { "E1" }, "G5", "tester");

            // OLD ended on 20231231, so only wage type 1000 is valid in 2024 and loaded.
            Assert.Equal(new[] { "1000" }, cache.hr_cu0300.Select(x => x.code));
            Assert.Single(cache.hr_md_emp_md0017);
            Assert.Single(cache.base_cust_ref_emp_status);
            Assert.Single(cache.hr_md_emp_md0001);
            Assert.Single(cache.hr_md_emp_md0002);
            // The md0004 row starting on 20240401 is not loaded for period 202403.
            Assert.Empty(cache.hr_md_emp_md0004);
            // The plug-in received one employee id, so it stored 1.
            Assert.Equal(1, cache.CustomVariable["EMPLOYEES"]);

            // a period without its month, and a pay group that does not exist, reach the caller
            Assert.ThrowsAny<Exception>(() => cache.GetDataCacheFromDB("P5", "2024", "period_01", "tester"));
            Assert.ThrowsAny<Exception>(() => cache.GetPersonalDataCacheFromDB("P5", "202403", new List<string> { "E1" }, "G9", "tester"));
        }

        [Fact]
        public void GetRegularPayMDReloadsTheCacheForAnotherLandscapeOfTheSameYear()
        {
            TestDb.Add(new hr_cu0300 { landscape = "P7A", code = "A7", start_date = "20240101", end_date = "99991231", valuation = "D" },
                new hr_cu0300 { landscape = "P7B", code = "B7", start_date = "20240101", end_date = "99991231", valuation = "D" });
            var cache = new PayrollDataCache();
            cache.GetDataCacheFromDB("P7A", "202403", "period_01", "tester");

            // The cache still holds P7A's 2024 data, and the call for P7B in the same year must
            // replace it rather than reuse it.
            new HR_PY_SVC_RUN("P7B", "tester").GetRegularPayMD("E1", "P7B", "20240301", "20240331", "period_01", "tester", cache);

            Assert.Equal(new[] { "B7" }, cache.hr_cu0300.Select(x => x.code));
        }

        [Fact]
        public void GenerateNumberDynamicTakesTheNumberFromTheWageTypesQuery()
        {
            // The function returns 3.5 only for landscape P6, key date 20240331 and employee E6,
            // and null for any other input.
            TestDb.Sql("CREATE OR REPLACE FUNCTION dbo.p6_overtime_hours(landscape text, keydate text, emp_id text) RETURNS numeric LANGUAGE sql AS 'SELECT CASE WHEN landscape = ''P6'' AND keydate = ''20240331'' AND emp_id = ''E6'' THEN 3.5 END'");
            // The wage type OT is linked to the function by its name in number_query_param.
            TestDb.Add(new hr_cu0312 { landscape = "P6", wage_type = "OT", start_date = "20240101", end_date = "99991231", number_query_param = "dbo.p6_overtime_hours" });
            var cache = new PayrollDataCache();
            cache.GetDataCacheFromDB("P6", "202403", "period_01", "tester");
            var wageTypes = new List<HR_PY_SVC_RUN.WageType> { new HR_PY_SVC_RUN.WageType { Code = "OT", Number = 1, Rate = 100001 }, new HR_PY_SVC_RUN.WageType { Code = "BASIC", Number = 1, Rate = 5000, Amount = 5000 } };
            var log = new HR_PY_SVC_RUN.PayrollLog { children = new List<HR_PY_SVC_RUN.PayrollLog>() };

            // The return value holds only the wage types the query changed, so it has a single
            // entry.
            var dynamic = new HR_PY_SVC_RUN("P6", "tester").GenerateNumberDynamic(ref wageTypes, ref log, "20240331", "E6", cache);

            // OT: 3.5 hours x 100,001 = 350,003.5, rounded down; BASIC has no query and stays as it was
            Assert.Equal(350003m, dynamic.Single().Amount);
            // The queried 3.5 replaces OT's Number of 1 in the caller's list.
            Assert.Equal(3.5m, wageTypes[0].Number);
            Assert.Equal(5000m, wageTypes[1].Amount);
        }
    }

    /// <summary> A CUSTOM_VARIABLE_GLOBAL_CACHE plug-in: stores the number of employees loaded. </summary>
    public class CachePlugin
    {
        public void CountEmployees(object db, string landscape, string period, List<string> empIDs, Dictionary<string, object> variables)
        {
            // The count goes into the shared variables dictionary, which the test reads back as
            // cache.CustomVariable["EMPLOYEES"].
            variables["EMPLOYEES"] = empIDs.Count;
        }
    }
}
