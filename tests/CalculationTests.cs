/*
 * Unit tests for the HR_PY_SVC_RUN calculations: rounding, cumulation sums, rate lookup for I1, I2
 * and I3 valuations, working-day counts, prorate bases and foreign-currency conversion. Each test
 * builds its wage types, schedule days and configuration rows in memory with the helpers below,
 * calls one routine and compares the fields it sets with hand-worked numbers. Routines that change
 * a list take it by ref, so each test reads the same variable after the call.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using Xunit;
using WageType = SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent.HR_PY_SVC_RUN.WageType;
using Day = SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent.HR_PY_SVC_RUN.PersonalWorkShedule;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    /// <summary>
    /// Calculation jobs of HR_PY_SVC_RUN that need no database. Expected values are worked out by
    /// hand from the rules in src/.
    /// </summary>
    public class CalculationTests
    {
        /// <summary>
        /// Attribute arguments cannot be decimal, so theory data carries amounts as strings, and
        /// this parses them with the invariant culture so that "37501.2" reads the same under any
        /// machine locale.
        /// </summary>
        static decimal D(string s) { return decimal.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>
        /// Builds a schedule day from only its yyyyMMdd date and its day-type flag; the counts
        /// below show that WORK days are counted as working days and OFF days are not.
        /// </summary>
        static Day WsDay(string date, string flag)
        {
            return new Day { DateSpecified = date, DayType = new hr_tm_day_type { flag = flag } };
        }

        // Range 20240201..20240205 holds 3 working days: the 1st and 5th (both bounds) and the 2nd.
        // The weekend inside and the working days just outside must not count.
        static List<Day> February()
        {
            return new List<Day>
            {
                WsDay("20240131", "WORK"), WsDay("20240201", "WORK"), WsDay("20240202", "WORK"),
                WsDay("20240203", "OFF"), WsDay("20240204", "OFF"), WsDay("20240205", "WORK"),
                WsDay("20240206", "WORK"),
            };
        }

        /// <summary>
        /// Builds a January 2024 wage type whose Amount starts as Number times Rate, with a
        /// configuration row holding the valuation, the overwrite flag and, for I3, the base code
        /// and percentage.
        /// </summary>
        static WageType Wt(string code, string valuation, decimal number, decimal rate,
            string overwrite = "N", string @base = null, decimal persen = 0)
        {
            return new WageType
            {
                Code = code, StartDate = "20240101", EndDate = "20240131", Number = number, Rate = rate,
                Amount = number * rate,
                Configuration = new hr_cu0300 { code = code, valuation = valuation, overwrite = overwrite, @base = @base, persen = persen },
            };
        }

        // ---- SolreraRound / VerifyAndRoundingWT ----

        [Theory]
        [InlineData("37501.2", 0, "D", "37501")] // down to whole units
        [InlineData("1201", 2, "u", "1300")]     // up to the next 100; direction is case-insensitive
        [InlineData("1200", 2, "U", "1200")]     // an exact multiple is never moved
        [InlineData("1250", 2, "N", "1200")]     // normal rounding: a tie goes down
        [InlineData("1251", 2, "N", "1300")]     // normal rounding: above half goes up
        public void SolreraRound_RoundsToTheStepInTheGivenDirection(string amount, int decimals, string direction, string expected)
        {
            // The step is ten to the power of decimals: 0 gives whole units and 2 gives hundreds,
            // so 1201 rounded up becomes 1300, and 1250 sits exactly halfway between 1200 and
            // 1300.
            Assert.Equal(D(expected), HR_PY_SVC_RUN.SolreraRound(D(amount), decimals, direction));
        }

        [Fact]
        public void VerifyAndRoundingWT_RoundsRateDownAndRecomputesAmount()
        {
            // The starting Amount of 1 fits neither rate, so the check on 3085 shows that Amount
            // is computed again from Number and the rounded Rate, not adjusted from its old value.
            var list = new List<WageType> { new WageType { Number = 2.5m, Rate = 1234.56m, Amount = 1m } };

            HR_PY_SVC_RUN.VerifyAndRoundingWT(ref list);

            Assert.Equal(1234m, list[0].Rate);
            Assert.Equal(3085m, list[0].Amount); // 2.5 x 1234
        }

        // ---- GetCumulationWT_Ext ----

        [Fact]
        public void GetCumulationWT_Ext_SumsSourcesPerConfiguredCumulation()
        {
            var wageTypesConf = new List<hr_cu0300> { new hr_cu0300 { code = "CUM1", description = "Cum one" }, new hr_cu0300 { code = "CUM2" } };
            var cumulationConf = new List<hr_cu0305>
            {
                new hr_cu0305 { wage_type = "A", wage_type_cum = "CUM1" },
                new hr_cu0305 { wage_type = "B", wage_type_cum = "CUM1" },
                new hr_cu0305 { wage_type = "A", wage_type_cum = "CUM2" },
                new hr_cu0305 { wage_type = "B", wage_type_cum = "CUM3" }, // CUM3 has no configuration: dropped
            };
            var wtList = new List<WageType>
            {
                new WageType { Code = "A", Amount = 100.50m },
                new WageType { Code = "B", Amount = 200.25m },
                new WageType { Code = "C", Amount = 999m },                // feeds no cumulation
            };

            // Only cumulations listed in wageTypesConf come back, and each is checked as one unit
            // whose Rate equals its summed Amount and whose description comes from that
            // configuration row.
            var result = new HR_PY_SVC_RUN().GetCumulationWT_Ext("100", wageTypesConf, cumulationConf, wtList);

            // The test does not rely on result order, so the codes are sorted before they are
            // compared.
            Assert.Equal(new[] { "CUM1", "CUM2" }, result.Select(x => x.Code).OrderBy(x => x));
            var cum1 = result.Single(x => x.Code == "CUM1");
            Assert.Equal(300.75m, cum1.Amount);   // A + B
            Assert.Equal(300.75m, cum1.Rate);
            Assert.Equal(1m, cum1.Number);
            Assert.Equal("Cum one", cum1.Description);
            Assert.Equal(100.50m, result.Single(x => x.Code == "CUM2").Amount); // A only
        }

        // ---- BacaTarifWageTypeI1_Ext / I2_Ext / I3_Ext ----

        [Fact]
        public void BacaTarifWageTypeI1_Ext_PricesI1FromOverlappingRateAndClipsPeriod()
        {
            var wtData = new List<WageType> { Wt("2000", "D", 1m, 77m), Wt("1001", "I1", 2m, 0m) };
            var rates = new List<hr_cu0303>
            {
                new hr_cu0303 { wage_type = "1001", start_date = "20230101", end_date = "20231231", amount = 9m }, // before the period
                new hr_cu0303 { wage_type = "1001", start_date = "20240115", end_date = "99991231", amount = 1500.5m },
            };

            // The 2023 row ends before the January period of the I1 entry and is passed over,
            // while the row from 20240115 overlaps that period and supplies the rate.
            new HR_PY_SVC_RUN().BacaTarifWageTypeI1_Ext("100", rates, ref wtData);

            Assert.Equal(new[] { "2000", "1001" }, wtData.Select(x => x.Code));
            Assert.Equal(77m, wtData[0].Amount);           // non-I1 passes through
            var i1 = wtData[1];
            Assert.Equal(1500.5m, i1.Rate);
            Assert.Equal(3001m, i1.Amount);                // 2 x 1500.5, not rounded
            Assert.Equal("20240115", i1.StartDate);        // later of the two starts
            Assert.Equal("20240131", i1.EndDate);          // earlier of the two ends
        }

        [Fact]
        public void BacaTarifWageTypeI1_Ext_OverwriteKeepsOwnRate_AndNoMatchKeepsEntry()
        {
            var overwritten = new List<WageType> { Wt("1001", "I1", 3m, 250m, overwrite: "Y") };
            var unmatched = new List<WageType> { Wt("1001", "I1", 3m, 250m) };
            var rates = new List<hr_cu0303> { new hr_cu0303 { wage_type = "1001", start_date = "20240101", end_date = "20240131", amount = 1000m } };
            // One run object serves both calls; the second passes an empty rate list, so no row
            // can match.
            var run = new HR_PY_SVC_RUN();

            run.BacaTarifWageTypeI1_Ext("100", rates, ref overwritten);
            run.BacaTarifWageTypeI1_Ext("100", new List<hr_cu0303>(), ref unmatched);

            Assert.Equal(750m, overwritten.Single().Amount); // 3 x own 250, rate row's 1000 ignored
            Assert.Equal(250m, unmatched.Single().Rate);     // no rate row: the I1 entry is kept as it was
        }

        [Fact]
        public void BacaTarifWageTypeI2_Ext_MatchesPayScaleKeysWithWildcard()
        {
            var wtData = new List<WageType> { Wt("3000", "I2", 1.5m, 0m) };
            var payBasic = new List<hr_md_emp_md0003>
            {
                new hr_md_emp_md0003 { pay_area = "JKT", pay_class = "A", pay_grade = "05", pay_industry = "X", start_date = "20200101", end_date = "99991231" },
            };
            var scale = new List<hr_cu0304>
            {
                new hr_cu0304 { wage_type = "3000", pay_area = "*", pay_class = "A", pay_grade = "05", pay_type = "X", start_date = "20240101", end_date = "20241231", amount = 2000000m },
                new hr_cu0304 { wage_type = "3000", pay_area = "*", pay_class = "A", pay_grade = "06", pay_type = "X", start_date = "20240101", end_date = "20241231", amount = 9000000m },
            };

            // The "*" pay area of the scale rows stands for any area, so JKT matches, and of the
            // two rows only the grade 05 one agrees with the employee's grade.
            new HR_PY_SVC_RUN().BacaTarifWageTypeI2_Ext("100", scale, payBasic, ref wtData);

            var i2 = Assert.Single(wtData);           // grade 06 row does not match grade 05
            Assert.Equal(2000000m, i2.Rate);
            Assert.Equal(3000000m, i2.Amount);         // 1.5 x 2,000,000
        }

        [Fact]
        public void BacaTarifWageTypeI3_Ext_TakesPercentOfBaseCumulationOrOfOwnRate()
        {
            var cumulation = new List<WageType> { new WageType { Code = "CUM1", Amount = 1234567m } };
            var wtData = new List<WageType>
            {
                Wt("4000", "I3", 2m, 0m, @base: "CUM1", persen: 10m),
                Wt("4001", "I3", 2m, 300m, overwrite: "Y", @base: "CUM1", persen: 50m),
            };

            // 4000 takes 10% of CUM1: 1,234,567 x 0.10 = 123,456.7. 4001 has overwrite set, so its
            // base is not used, and its 50% is taken of its own rate of 300.
            HR_PY_SVC_RUN.BacaTarifWageTypeI3_Ext(cumulation, ref wtData);

            var fromBase = wtData.Single(x => x.Code == "4000");
            Assert.Equal(123456.7m, fromBase.Rate);    // 10% of 1,234,567
            Assert.Equal(246913.4m, fromBase.Amount);  // 2 x rate, not rounded
            var fromOwn = wtData.Single(x => x.Code == "4001");
            Assert.Equal(150m, fromOwn.Rate);          // 50% of its own 300
            Assert.Equal(300m, fromOwn.Amount);
        }

        [Fact]
        public void BacaTarifWageTypeI3_KeepsEveryComputedEntryOfACode()
        {
            var cumulation = new List<WageType> { new WageType { Code = "CUM1", Amount = 1000m } };
            var wtData = new List<WageType> { Wt("4000", "I3", 1m, 0m, @base: "CUM1", persen: 10m), Wt("4000", "I3", 2m, 0m, @base: "CUM1", persen: 10m) };
            // The log starts with an empty children list; only wtData is checked afterwards.
            var log = new HR_PY_SVC_RUN.PayrollLog { children = new List<HR_PY_SVC_RUN.PayrollLog>() };

            // Both entries have code 4000 and a rate of 10% of 1,000 = 100, so Numbers 1 and 2
            // give 100 and 200; finding both amounts shows that neither entry replaced the other.
            new HR_PY_SVC_RUN().BacaTarifWageTypeI3(cumulation, ref wtData, ref log);

            // two split periods of 4000, each 10% of 1,000 a unit
            Assert.Equal(new[] { 100m, 200m }, wtData.Select(x => x.Amount).OrderBy(x => x));
        }

        // ---- GetWorkingDay* ----

        [Theory]
        [InlineData("CD", "20240201", "20240229", 29)] // calendar days, both ends counted (leap February)
        [InlineData("WD", "20240201", "20240205", 3)]  // working days in the schedule, both ends counted
        [InlineData("XX", "20240201", "20240229", 1)]  // unknown method
        public void GetWorkingDay_CountsByMethod(string method, string st, string end, int expected)
        {
            // With February(), CD counts 1 to 29 February 2024, a leap month; WD counts the WORK
            // days 1, 2 and 5, leaving out the OFF days 3 and 4 and the WORK days 31 January and 6
            // February, which lie outside the range.
            Assert.Equal(expected, new HR_PY_SVC_RUN().GetWorkingDay(February(), st, end, method));
        }

        [Fact]
        public void GetWorkingDayHiring_CountsWorkingDaysFromWS()
        {
            var persWS = new List<Day> { WsDay("20240201", "WORK") };

            // The one-day persWS list cannot yield 3, so the expected value matches the WORK days
            // 1, 2 and 5 of the February() list.
            Assert.Equal(3, new HR_PY_SVC_RUN().GetWorkingDayHiring(persWS, February(), "20240201", "20240205", "WD"));
        }

        [Fact]
        public void GetWorkingDayResign_CountsWorkingDaysFromPersonalSchedule()
        {
            // The 20240101 argument lies before the range, and the result is still the three WORK
            // days.
            Assert.Equal(3, new HR_PY_SVC_RUN().GetWorkingDayResign(February(), "20240201", "20240205", "20240101", "WD"));
        }

        [Fact]
        public void GetWorkingDayHiringResign_CdIsDaysSinceAssignmentStart_WdCountsSchedule()
        {
            // In the CD case the date subtracted is the fifth argument, 20240205: 20 February
            // minus 5 February is 15 days.
            var run = new HR_PY_SVC_RUN();

            // CD: stDate minus stmd02 with no added day; eDate plays no part.
            Assert.Equal(15, run.GetWorkingDayHiringResign(February(), "20240220", "20240229", "20240201", "20240205", "CD"));
            // WD returns the three WORK days from 20240201 to 20240205, with the last two dates
            // set to 20240201 and 20240101.
            Assert.Equal(3, run.GetWorkingDayHiringResign(February(), "20240201", "20240205", "20240201", "20240101", "WD"));
        }

        // ---- GetBaseProrate, actual base "A" (base "C" reads a payroll parameter from the database) ----

        [Theory]
        [InlineData("CD", "20240201", "20240229", 29)]
        [InlineData("WD", "20240201", "20240205", 3)]
        public void GetBaseProrate_ActualBaseCountsThePeriod(string method, string st, string end, int expected)
        {
            // With base A the counts equal those of GetWorkingDay for the same method and range:
            // 29 calendar days or 3 WORK days.
            Assert.Equal(expected, new HR_PY_SVC_RUN().GetBaseProrate(February(), method, "A", st, end));
        }

        [Fact]
        public void GenerateForeignWT_ConvertsForeignCurrencyAndKeepsTheOriginalUnderItsForeignCode()
        {
            // This run is built with arguments, and the F1000 row added to its wageTypesConf
            // supplies the description that the new foreign entry carries.
            var run = new HR_PY_SVC_RUN("100", "tester");
            run.wageTypesConf.Add(new hr_cu0300 { code = "F1000", description = "Basic (USD)" });
            // A single rate row, 1 USD = 15,000 IDR on 20240131 under conversion type 01, matching
            // the type and date passed to GenerateForeignWT below.
            var cache = new PayrollDataCache { base_cust_ref_currency_rate = new List<base_cust_ref_currency_rate> { new base_cust_ref_currency_rate { convertion_type = "01", curr1 = "USD", curr2 = "IDR", date_rate = "20240131", amount1 = 1, amount2 = 15000 } } };
            var wageTypes = new List<WageType>
            {
                new WageType { Code = "1000", Number = 2, Rate = 100, Amount = 200, Curr = "USD", Configuration = new hr_cu0300 { code = "1000", wt_foreign = "F1000" } },
                new WageType { Code = "2000", Number = 1, Rate = 500, Amount = 500, Curr = "IDR", Configuration = new hr_cu0300 { code = "2000", wt_foreign = "F1000" } },
            };

            run.GenerateForeignWT(ref wageTypes, true, "01", "20240131", "IDR", "IDR", cache);

            // 1000 is converted at 15,000 IDR per USD; its USD original stays as F1000; 2000 is already in IDR
            Assert.Equal(new[] { "1000", "2000", "F1000" }, wageTypes.Select(x => x.Code));
            // 200 USD x 15,000 / 1 = 3,000,000 IDR. F1000 appears only once, after the existing
            // entries, although both wage types name it, because only 1000 was in a foreign
            // currency.
            Assert.Equal(3000000m, wageTypes[0].Amount);
            Assert.Equal(500m, wageTypes[1].Amount);
            Assert.Equal(200m, wageTypes[2].Amount);
            Assert.Equal("USD", wageTypes[2].Curr);
            Assert.Equal("Basic (USD)", wageTypes[2].Description);
        }
    }
}
