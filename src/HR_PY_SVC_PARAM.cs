/*
 * Rebuilds the payroll calendar of one landscape for a payroll period code and a range of years.
 * It first deletes the stored period rows in that range, then inserts one row per month with start
 * and end dates as yyyyMMdd strings. The period's group record picks the scheme: calendar months
 * for "period_01", otherwise cutoff periods that end on day date_to. Each row is saved as it is
 * added and is returned in the result's data list. Any exception becomes a failed result carrying
 * the innermost message, up to two levels deep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;

// Utility
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    /// <summary>
    /// HR_PY_SVC_PARAM BC
    /// </summary>
    public class HR_PY_SVC_PARAM : Base
    {
        private int _baseValue;

        #region Properties
        private string _landscape { get; set; }
        private string UserId { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// The landscape limits which rows are deleted and is written onto every new row.
        /// </summary>
        public HR_PY_SVC_PARAM(string _landscape, string userId)
        {
            this._landscape = _landscape;
            this.UserId = userId;
        }
        #endregion

       public SolreraResult GeneratePayrollDate(String _payroll_period, string _year_from, string _year_to)
       {
           SolreraResult result = new SolreraResult();
           MessageResult messageResult = new MessageResult();

           List<hr_tr_payroll_period> list = new List<hr_tr_payroll_period>(); 


           result.success = true;

           // An empty year_to means a single year, so "2024" to "" covers only 2024.
           if(_year_to == "")
           {
               _year_to = _year_from;
           }
           try
           {
               // Delete Payroll Period
               base_cust_ref_payroll_group_period group_period = Db.base_cust_ref_payroll_group_period.Where(x => x.payroll_period ==_payroll_period ).FirstOrDefault();

               // Years are compared as strings, which matches numeric order for four-digit years.
               // These deletions are only marked here and are committed by the first SaveChanges
               // in the loops below.
               List<hr_tr_payroll_period> dataX = Db.hr_tr_payroll_period.Where(x => x.year.CompareTo(_year_from) >= 0 && x.year.CompareTo(_year_to) <= 0 && x.payroll_period == _payroll_period && x.landscape == _landscape).ToList();
               if (dataX.Count > 0)
               {
                   foreach (hr_tr_payroll_period data in dataX)
                   {
                       Db.hr_tr_payroll_period.DeleteObject(data);
                   }
               }
               // Add Payroll Date

               if (group_period.payroll_period == "period_01")
               {
                   String start_date = _year_from + "0101";
                   String year_now = _year_from;
                   
                   

                   // Start 20240101 gives end 20240131 (Feb 1 minus one day), and the next start
                   // is 20240201. year_now is read from that next start, so the loop stops after
                   // December of year_to, giving 12 rows per year.
                   while (year_now.CompareTo(_year_to) <= 0)
                   {
                       DateTime start_datetime = Converter.DateStrDB8ToDatetime(start_date);
                       DateTime end_datetime = start_datetime.AddMonths(1).AddDays(-1);

                       String start_date_str = Converter.DatetimeToDateStrDB8(start_datetime);
                       String end_date_str = Converter.DatetimeToDateStrDB8(end_datetime);

                       String month_now = start_date_str.Substring(4, 2);

                       

                       // ---------- Add -----------
                       hr_tr_payroll_period item = new hr_tr_payroll_period();
                       item.landscape = _landscape;
                       item.payroll_period = _payroll_period;
                       item.year = year_now;
                       item.month = month_now;
                       item.month_id = month_now;
                       item.start_date = start_date_str;
                       item.end_date = end_date_str;

                       Db.hr_tr_payroll_period.AddObject(item);
                       Db.SaveChanges();

                       start_date = Converter.DatetimeToDateStrDB8(end_datetime.AddDays(1));
                       year_now = start_date.Substring(0, 4);
                       list.Add(item);

                   }
               }
               else
               {

                   // Despite its name, start_date holds the first period's end date: day date_to
                   // of January in year_from.
                   String start_date = _year_from + "01" + group_period.date_to;
                   String year_now = _year_from;


                   while (year_now.CompareTo(_year_to) <= 0)
                   {
                       DateTime start_datetime = Converter.DateStrDB8ToDatetime(start_date);
                       DateTime end_datetime = start_datetime.AddMonths(-1);

                       // The start is the previous month's year and month with day date_from. With
                       // date_from "21" and date_to "20", the end 20240120 gives the start
                       // 20231221. The month comes from the end date.
                       String start_date_str = Converter.DatetimeToDateStrDB8(end_datetime).Substring(0,4) + Converter.DatetimeToDateStrDB8(end_datetime).Substring(4, 2) + group_period.date_from;
                       String end_date_str = Converter.DatetimeToDateStrDB8(start_datetime);

                       String month_now = end_date_str.Substring(4, 2);
                      

                       // ---------- Add -----------
                       hr_tr_payroll_period item = new hr_tr_payroll_period();
                       item.landscape = _landscape;
                       item.payroll_period = _payroll_period;
                       item.year = year_now;
                       item.month = month_now;
                       item.month_id = month_now;
                       item.start_date = start_date_str;
                       item.end_date = end_date_str;

                       Db.hr_tr_payroll_period.AddObject(item);
                       Db.SaveChanges();

                       // The next end date is day date_to of the next month, or that month's last
                       // day when date_to is past the end of a short month.
                       DateTime next_month = start_datetime.AddMonths(1);
                       // With date_to "31" in 2024, Jan 31 plus a month is Feb 29, and
                       // min(31,29)-29 = 0 keeps Feb 29. Then Feb 29 plus a month is Mar 29, and
                       // min(31,31)-29 = 2 gives Mar 31, so the day recovers after a short month.
                       start_date = Converter.DatetimeToDateStrDB8(next_month.AddDays(Math.Min(int.Parse(group_period.date_to), DateTime.DaysInMonth(next_month.Year, next_month.Month)) - next_month.Day));
                       // The loop stops once an end date falls in the year after year_to.
                       year_now = start_date.Substring(0, 4);
                       list.Add(item);


                   }
               }
              
               result.data = list;
               list = null;
           }
           catch (Exception e)
           {
               result.success = false;
               // The message is taken from the deepest inner exception present, up to two levels
               // down.
               messageResult.text = (e.InnerException == null) ?
                   e.Message : (e.InnerException.InnerException == null) ?
                   e.InnerException.Message : e.InnerException.InnerException.Message;
               result.message = messageResult;
           }
           return result;
       }

       /// <summary>
       /// _baseValue is never assigned in this class, so it keeps its default 0 and the result
       /// equals param.
       /// </summary>
       public int TestFunction(int param)
       {
           return this._baseValue  + param;
       }
    }
}
