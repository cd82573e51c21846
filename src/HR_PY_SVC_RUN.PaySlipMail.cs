/*
 * Builds an HTML payslip for one employee and one pay month and emails it through SMTP.
 * Descriptive header fields are looked up first: name, branch, organization unit, position, grade
 * and tax-status description. Then the month's payroll rows are joined to wage-type definitions in
 * group "I" (income) and group "D" (deduction), any retro amount for the same wage type is added,
 * and each group is totalled. Take-home is the income total minus the deduction total. The header
 * and the two tables are joined into one body, sent over SSL on port 587 with the caller's
 * credentials, and the outcome is returned in a SolreraResult.
 */
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using System;
using System.Linq;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Net.Mail;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Send Payslip
        /// </summary>
        public SolreraResult SendPaySlipMail(string empid,string emailAddress, string monthParam, string yearParam, string emailFrom, string password,string branchCode,string positionCode,string gradeCode,string orgCode)
        {
            ZentaRaEntities ent = new ZentaRaEntities();
            // The sender address and password passed in are used as the SMTP login. With EnableSsl
            // on port 587, System.Net.Mail uses STARTTLS.
            System.Net.Mail.SmtpClient SmtpServer = new System.Net.Mail.SmtpClient();
            SmtpServer.Credentials = new System.Net.NetworkCredential(emailFrom, password);
            SmtpServer.Host = "smtp.gmail.com";
            SmtpServer.Port = 587;
            SmtpServer.EnableSsl = true;
            System.Net.Mail.MailMessage email = new System.Net.Mail.MailMessage();
            SolreraResult _result = new SolreraResult();
           
            // Today's date as yyyymmdd. Only the organization-unit and position lookups use it, so
            // those show today's descriptions even for a past payslip month.
            string now8 = Converter.DatetimeToDateStrDB8(DateTime.Today);
            // The key date is built by plain concatenation, so monthParam must already be two
            // digits. A month of "3" would give a seven-character string, which no longer compares
            // correctly with the eight-character stored dates.
            string datePSlip = yearParam + monthParam + "01";
            
            DateTime pSlip = Converter.DateStrDB8ToDatetime(datePSlip);
            string monthName = "";
            // The "MMMM" format takes the full month name from the current thread culture.
            monthName = pSlip.ToString("MMMM");

            // Dates are fixed-width yyyymmdd strings, so CompareTo orders them like dates. The
            // name comes from the record whose validity range covers the first of the payslip
            // month, and is empty when there is none.
            string empName_ = System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.Select(System.Linq.Queryable.Where(ent.hr_md_emp_md0001, x => x.landscape == _landscape && x.emp_id == empid && x.start_date.CompareTo(datePSlip) <= 0 && x.end_date.CompareTo(datePSlip) >= 0), x => x.full_name)) ?? "";
            // The branch description is matched by code alone, with no date range. A missing code
            // yields an empty string.
            string branch = System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.Select(System.Linq.Queryable.Where(ent.base_cust_ref_emp_area, x => x.landscape == _landscape && x.emp_area == branchCode), x => x.description)) ?? "";
            // Class "O" rows of hr_md_orm_object hold the organization unit valid today. A null
            // result is turned into an empty string just below.
            string orgUnit_ =  System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.Select(System.Linq.Queryable.Where(ent.hr_md_orm_object, x => x.landscape == _landscape && x.@class == "O" && x.start_date.CompareTo(now8) <= 0 && x.end_date.CompareTo(now8) >= 0 && x.@object == orgCode), x => x.description));
            string orgUnit = "";
            if (orgUnit_ != null)
            {
                orgUnit = orgUnit_.ToString();
            }
            // Same lookup as the organization unit, but with class "P" for the position.
            string position_ = System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.Select(System.Linq.Queryable.Where(ent.hr_md_orm_object, x => x.landscape == _landscape && x.@class == "P" && x.start_date.CompareTo(now8) <= 0 && x.end_date.CompareTo(now8) >= 0 && x.@object == positionCode), x => x.description));
            string position = "";
            if (position_ != null)
            {
                position = position_.ToString();
            }
            string wageGrade_ = System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.Select(System.Linq.Queryable.Where(ent.base_cust_ref_pay_grade, y => y.landscape == _landscape && y.pay_grade == gradeCode), y => y.description));
            string grade = "";
            if (wageGrade_ != null)
            {
                grade = wageGrade_.ToString();
            }
            // The cross join, filtered on code == tax_status, works as an inner join. It takes the
            // tax-status description from the employee record valid on the first of the payslip
            // month.
            string maritalStatus = System.Linq.Queryable.FirstOrDefault(System.Linq.Queryable.SelectMany(ent.hr_md_emp_md0003, x => ent.base_cust_ref_tax_status, (x, y) => new { x = x, y = y }).Where(pair => pair.x.landscape == _landscape && pair.x.emp_id == empid && pair.x.start_date.CompareTo(datePSlip) <= 0 && pair.x.end_date.CompareTo(datePSlip) >= 0 && pair.y.code == pair.x.tax_status).Select(pair => pair.y.description));
            string marStatus = "";
            if (maritalStatus != null)
            {
                marStatus = maritalStatus.ToString();
            }

            // Wage-type definitions in group "I", valid on the first of the month, supply the
            // income lines and their display names.
            var depositoryI =
                    from x in ent.hr_cu0300
                    where x.landscape == _landscape && x.wage_group == "I" && x.start_date.CompareTo(datePSlip) <= 0 && x.end_date.CompareTo(datePSlip) >= 0
                    select new { x.code, name = x.description };

            // Group "D" definitions, valid on the same date, supply the deduction lines.
            var depositoryD =
                    from x in ent.hr_cu0300
                    where x.landscape == _landscape && x.wage_group == "D" && x.start_date.CompareTo(datePSlip) <= 0 && x.end_date.CompareTo(datePSlip) >= 0
                    select new { x.code, name = x.description };

            // Only rows whose pay period equals the run period are kept. Rows in this run that
            // belong to another pay period are left out.
            var dataPayroll =
                (from x in ent.hr_tr0301_new
                 where x.landscape == _landscape
                 && x.employee_id == empid
                 && x.run_period_month == monthParam
                 && x.run_period_year == yearParam
                 && x.run_period_month == x.pay_period_month
                 && x.run_period_year == x.pay_period_year
                 select x);

            // Retro rows use the same filter on the retro table. They are matched to the main rows
            // by wage type inside the loops.
            var dataRetro =
               from x in ent.hr_tr0301_retro_new
               where x.landscape == _landscape
               && x.employee_id == empid
               && x.run_period_month == monthParam
               && x.run_period_year == yearParam
               && x.run_period_month == x.pay_period_month
               && x.run_period_year == x.pay_period_year
               select x;
            string useEncrypPayroll = "0";
            // This flag decides how retro amounts are read. The main amounts in both loops read
            // the parameter again for each row.
            if (GetPayrollParam(datePSlip, datePSlip, "ENCRYPTPAYROLL") == "1") useEncrypPayroll = "1"; else useEncrypPayroll = "0";

            // A payroll row appears on a table only when its wage type exactly equals a group "I"
            // code here or a group "D" code below. A wage type in neither group is not shown and
            // not totalled.
            var qry =
               (from x in depositoryI
                from y in dataPayroll
                where y.wage_type.CompareTo(x.code) == 0
                select new { wtName = x.name, y.amount, y.wage_type });

            var qry2 =
               (from x in depositoryD
                from y in dataPayroll
                where y.wage_type.CompareTo(x.code) == 0
                select new { wtName = x.name, y.amount, y.wage_type });

            var v3 = qry.Count();
            var v4 = qry2.Count();


            string startTable = "<h2 align=\"center\">PaySlip @monthName  @yearParam</h2>" +
                                              "<p><hr></hr></p>" +
                                              "<table border=\"0\" width=\"800\" cellpadding=\"3\" cellspacing=\"3\"><tr>"+
                                              "<td width = \"20%\" >Employee Name  :</td>" +
                                              "\t<td width = \"30%\">@empName</td>"+
                                             "<td width = \"20%\">Organization Unit  :</td>" +
                              "<td width = \"30%\">@orgUnit</td>" +
                              "\t</tr>" +
                              "<tr>" +
                              "<td>Employee ID:</td><td>@empid</td>" +
                              "<td>Position:</td>" +
                              "\t<td>@position</td>" +
                              "</tr>" +
                              "<tr>" +
                              "\t<td>Period</td><td>@monthName @yearParam</td>" +
                              "\t<td>Grade:</td>" +
                              "\t<td>@grade</td>" +
                              "</tr>" +

                              " <tr><td>Branch         :</td> <td>@branch</td>"+
	                          "\t<td>Marital Status :</td><td>@marStatus</td>"+
                              "</tr></table>";

            // Replace swaps every occurrence, so month name and year each fill both the heading
            // and the Period row.
            startTable = startTable.Replace("@monthName", monthName);
            startTable = startTable.Replace("@yearParam", yearParam);
            startTable = startTable.Replace("@empName", empName_);
            startTable = startTable.Replace("@orgUnit", orgUnit);
            startTable = startTable.Replace("@empid", empid);
            startTable = startTable.Replace("@position", position);
            startTable = startTable.Replace("@branch", branch);
            startTable = startTable.Replace("@marStatus", marStatus);
            startTable = startTable.Replace("@grade", grade);

            string income = "<table width=\"600\" border =\"0\">@Income</table>";
            string tblIncome = "";
            decimal totalIncome = Convert.ToDecimal("0.0");
            decimal totalDeduc = Convert.ToDecimal("0.0");
            decimal takeHome = Convert.ToDecimal("0.0");
              // For each income line, the amount is the payroll amount plus the first retro row
              // with the same wage type, or plus zero if there is none.
              foreach (var item in qry.ToList()) {
                 decimal RetroAmount =Convert.ToDecimal("0");
                 // The retro count runs as a query on every iteration. When it is zero,
                 // RetroAmount stays 0.
                 if (dataRetro.Count() > 0)
                {
                    var dataRetroByCode = (from x in dataRetro
                                          where x.wage_type == item.wage_type
                                          select x).FirstOrDefault();
                    if (dataRetroByCode != null)
                    {
                        if (useEncrypPayroll == "1")
                            RetroAmount = Convert.ToDecimal(SQLUtil.SDE(dataRetroByCode.amount, "PAYROLL_ENCRYPTION_KEY"));
                        else
                            RetroAmount = Convert.ToDecimal(dataRetroByCode.amount.ToString());
                    }
                }
                 decimal Amountx =Convert.ToDecimal("0.00");
                 string Amounty = "";
                 // When the parameter is "1", the stored amount goes through SQLUtil.SDE with the
                 // key name before conversion. Otherwise its string form is converted directly.
                 if (GetPayrollParam(datePSlip, datePSlip, "ENCRYPTPAYROLL") == "1")
                 {
                     Amounty = SQLUtil.SDE(item.amount, "PAYROLL_ENCRYPTION_KEY");
                     Amountx = Convert.ToDecimal(Amounty) + RetroAmount;
                 }
		        else
                {
                     Amounty = item.amount.ToString();
                     Amountx = Convert.ToDecimal(item.amount.ToString()) + RetroAmount;
                }
                // Math.Round uses banker's rounding by default, so 10.125 becomes 10.12 and 10.135
                // becomes 10.14.
                Amountx = Math.Round(Amountx, 2);

             // The "{0:0,0}" format shows group separators and no decimals, so 1234.56 is shown as
             // "1,235". It also always shows at least two digits, so 5 appears as "05". The
             // separator follows the current culture.
             tblIncome = tblIncome + "<tr><td>" + item.wtName + "</td> <td align=\"right\">" + string.Format("{0:0,0}", Amountx) + "</td></tr>";
            
             totalIncome = totalIncome + Amountx;
        }
        // The total is the sum of the already rounded line amounts, so it matches the lines as
        // summed before display rounding.
        totalIncome = Math.Round(totalIncome, 2);
        // The total row is always added. With no income rows, the table holds only a total of 0,
        // shown as "00".
        tblIncome = tblIncome + "<tr><td width=\"60%\"><strong> Total Pemasukan</strong></td><td align=\"right\"> <strong>" + string.Format("{0:0,0}", totalIncome) + "</strong></td></tr>";
             income=income.Replace("@Income",tblIncome);

        string deduction = "<table width=\"600\" border =\"0\">@Deduc</table>";
        string tblDeduction = "";
        decimal totalDeduction = Convert.ToDecimal("0.00");
        // The deduction loop repeats the income steps for group "D" rows, including the retro
        // lookup and the per-row parameter check.
        foreach (var item in qry2.ToList()) {
                decimal RetroAmount = Convert.ToDecimal("0");
                if (dataRetro.Count() > 0)
                {
                    var dataRetroByCode = (from x in dataRetro
                                          where x.wage_type == item.wage_type
                                          select x).FirstOrDefault();
                    if (dataRetroByCode != null)
                    {
                        if (useEncrypPayroll == "1")
                            RetroAmount = Convert.ToDecimal(SQLUtil.SDE(dataRetroByCode.amount, "PAYROLL_ENCRYPTION_KEY"));
                        else
                            RetroAmount = Convert.ToDecimal(dataRetroByCode.amount.ToString());
                    }
                }
                decimal Amountx = Convert.ToDecimal("0.00");
                string Amounty = "";
                if (GetPayrollParam(datePSlip, datePSlip, "ENCRYPTPAYROLL") == "1")
                {
                    Amounty = SQLUtil.SDE(item.amount, "PAYROLL_ENCRYPTION_KEY");
                    Amountx = Convert.ToDecimal(Amounty) + RetroAmount;
                }
                else
                {
                    Amounty = item.amount.ToString();
                    Amountx = Convert.ToDecimal(item.amount.ToString()) + RetroAmount;
                }
                Amountx = Math.Round(Amountx, 2);

                tblDeduction = tblDeduction + "<tr><td width=\"60%\">" + item.wtName + "</td> <td align=\"right\">" + string.Format("{0:0,0}", Amountx) + "</td></tr>";
               
             totalDeduction = totalDeduction + Amountx;
        }
        totalDeduction = Math.Round(totalDeduction, 2);

        // The deduction total row is always appended, even when there are no deduction lines.
        tblDeduction = tblDeduction + "<tr><td><strong> Total Potongan </strong></td >" +
                       "<td align=\"right\"><strong>" + string.Format("{0:0,0}", totalDeduction) + "</strong></td></tr>";

        deduction = deduction.Replace("@Deduc", tblDeduction);

        // For example, 5,000,000 income and 750,000 deductions give 4,250,000. The result is
        // negative when deductions exceed income.
        takeHome = totalIncome - totalDeduction;
        takeHome = Math.Round(takeHome, 2);    
        // The income and deduction tables are nested inside cells of an outer table, followed by
        // the take-home row.
        string PayrollHTML = "<table width=\"600\" border =\"0\">" +
            " <tr><td colspan=\"2\">" + income + "</td></tr>" +
            " <tr><td colspan=\"2\">" + deduction + "</td></tr>" +
            " <tr>" +
            "<td><tr>" +
            "<td width=\"60%\"><strong> Yang di Terima</strong> </td>" +
            "<td align=\"right\" ><strong>" + string.Format("{0:0,0}", takeHome) + "</strong></td></tr>" +    
            "</table>";

        var body = "";
        // The header table comes first, then a blank paragraph, then the payroll tables.
        body = body + startTable  + "<p></p>" + PayrollHTML;
        // The MailAddress constructor throws on a malformed address. These lines are outside the
        // try block, so such an error reaches the caller instead of being stored in _result.
        System.Net.Mail.MailAddress fromEmail = new System.Net.Mail.MailAddress(emailFrom);
        email.From = fromEmail;
        System.Net.Mail.MailAddress toEmail = new System.Net.Mail.MailAddress(emailAddress);
        email.To.Add(toEmail);
        email.Subject = "Pay Slip Periode " + monthName + "  " + yearParam;
        email.Body = body;
        email.IsBodyHtml = true;
        // Send is synchronous, so success is set only after the server has accepted the message.
        try {
            SmtpServer.Send(email);
            _result.success = true;
        }
        catch(Exception e) {
            _result.message.type = "E";
            // The message is taken from at most two levels down. If an SmtpException wraps an
            // IOException that wraps a SocketException, the SocketException's message is reported.
            _result.message.text = e.InnerException == null ? e.Message : e.InnerException.InnerException == null? e.InnerException.Message : e.InnerException.InnerException.Message;
            _result.success = false;
        }
        finally {
            // The message and the client are disposed whether sending succeeded or threw.
            email.Dispose();
            SmtpServer.Dispose();
        }
        return _result;
    }
    }

}
