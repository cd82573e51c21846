/*
 * Sends pay slips by email through SendPaySlipMail and inspects the messages that the SMTP server
 * writes as files into MailDir. Each test lists the directory before sending and takes only the
 * new files, then picks messages by recipient or sender, because other tests may write to the same
 * directory. One test checks the whole slip body built from a real run, one checks that a slip
 * goes out with no run and no branch, and one checks that a malformed recipient stops the send.
 */
using System;
using System.IO;
using System.Linq;
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using Xunit;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    public class PaySlipMailTests
    {
        // where the SMTP stand-in (stubs/Smtp) saves each message it receives
        private static readonly string MailDir = Environment.GetEnvironmentVariable("SMTP_MAIL_DIR") ?? "/tmp/smtp-mail";

        [Fact]
        public void PaySlipOfAStoredRunIsMailedWithIncomeDeductionsAndTakeHome()
        {
            PayrollLandscape.Seed("R9", "202401");
            PayrollLandscape.Employee("R9", "E1", "20200101", "TK0", "10000000", "1000000", "202401");
            PayrollLandscape.Run("R9", "202401");
            // the landscape keeps the monthly tax MRT in group "S"; from January it is listed as a deduction
            TestDb.Add(new hr_cu0300 { landscape = "R9", code = "MRT", description = "PPh 21", start_date = "20240101", end_date = "99991231", wage_group = "D" },
                new base_cust_ref_emp_area { landscape = "R9", emp_area = "JKT", description = "Jakarta" });
            var before = Mails();

            Assert.True(new HR_PY_SVC_RUN("R9", "tester").SendPaySlipMail("E1", "e1.r9@example.test", "01", "2024", "payroll.r9@example.test", "secret", "JKT", "", "", "").success);

            // Single also fails if the new files hold more than one message to this recipient.
            var mail = Mails().Except(before).Select(File.ReadAllText).Single(m => m.Contains("To: e1.r9@example.test"));
            // The subject is expected with two spaces between the month and the year.
            Assert.Contains("Subject: Pay Slip Periode January  2024", mail);
            // as in PayrollRunTests' E1: basic 10,000,000, allowance 1,000,000, BPJS 4% x 11,000,000 = 440,000,
            // income 11,440,000; tax MRT 466,000; take-home 11,440,000 - 466,000 = 10,974,000
            foreach (var part in new[] { "<td width = \"30%\">Employee E1</td>", "<td>Period</td><td>January 2024</td>", "<td>Branch         :</td> <td>Jakarta</td>",
                "<tr><td>Basic Salary</td> <td align=\"right\">10,000,000</td></tr>", "<tr><td>Fixed Allowance</td> <td align=\"right\">1,000,000</td></tr>",
                "<tr><td>BPJS Employer</td> <td align=\"right\">440,000</td></tr>", "Total Pemasukan</strong></td><td align=\"right\"> <strong>11,440,000<",
                "<td width=\"60%\">PPh 21</td> <td align=\"right\">466,000</td>", "Total Potongan </strong></td ><td align=\"right\"><strong>466,000<",
                "Yang di Terima</strong> </td><td align=\"right\" ><strong>10,974,000<" })
            {
                Assert.Contains(part, mail);
            }
            // The TAKEHOMEPAY token must not be left in the body, because the take-home figure has
            // to appear in its place.
            Assert.DoesNotContain("TAKEHOMEPAY", mail);
        }

        [Fact]
        public void PaySlipOfTheHiringMonthWithoutABranchIsSent()
        {
            // This employee has only a name record starting on 15 January, with no run results and
            // no area, and the send must still succeed.
            TestDb.Add(new hr_md_emp_md0001 { landscape = "R9C", emp_id = "E1", start_date = "20240115", end_date = "99991231", full_name = "Employee E1" });
            var before = Mails();

            Assert.True(new HR_PY_SVC_RUN("R9C", "tester").SendPaySlipMail("E1", "e1.r9c@example.test", "01", "2024", "payroll.r9c@example.test", "secret", "", "", "", "").success);

            Assert.Single(Mails().Except(before), f => File.ReadAllText(f).Contains("To: e1.r9c@example.test"));
        }

        [Fact]
        public void MalformedRecipientIsRefusedBeforeSending()
        {
            TestDb.Add(new hr_md_emp_md0001 { landscape = "R9B", emp_id = "E1", start_date = "20200101", end_date = "99991231", full_name = "Employee E1" },
                new base_cust_ref_emp_area { landscape = "R9B", emp_area = "JKT", description = "Jakarta" });
            var before = Mails();

            // The recipient has no "@", so building the mail address throws FormatException before
            // anything is sent.
            Assert.Throws<FormatException>(() => new HR_PY_SVC_RUN("R9B", "tester").SendPaySlipMail("E1", "e1.r9b.example.test", "01", "2024", "payroll.r9b@example.test", "secret", "JKT", "", "", ""));

            // No new file may mention this test's sender address.
            Assert.DoesNotContain(Mails().Except(before), f => File.ReadAllText(f).Contains("payroll.r9b@example.test"));
        }

        private static string[] Mails()
        {
            // If the directory doesn't exist yet, an empty array lets the first test compare
            // against "no earlier mails".
            return Directory.Exists(MailDir) ? Directory.GetFiles(MailDir) : new string[0];
        }
    }
}
