/*
 * Works out the annualisation figures for one employee's payroll run and returns them through the
 * ref parameters: the number of months to annualise, the annualisation start date as yyyyMMdd, and
 * the two-digit month before that start. It takes the cached assignments up to the end of the pay
 * month and finds how far back the tax office in force on 1 January of the run year has stayed the
 * same. It then takes the start from the payroll group's retro limitation, or from 1 January. The
 * month count ends before a service record's start date, unless a final move-out applies.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Collections.Concurrent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.SrcUtil.ERPUtil;
using SoldeVex.ZentaRa.Sysdata.Product.Logger;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util.Workflow;
using System.Transactions;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using System.Data.Common;
using System.Data;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.Core.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
#endregion

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Check variable penyetahunan
        /// </summary>
        private void GetVariablePenyetahunan(ZentaRaEntities ent, PayrollDataUser payUser,
            string periodPay, string periodRun, ref int varPenyetahunan,
            ref string awalPenyetahunan, ref string monthBeforeAwalPenyetahunan, PayrollDataCache PYCACHE)
        {
            #region variables
            // periodPay is yyyyMM, so appending "01" gives the first day of the month, and
            // AddMonths(1).AddDays(-1) gives the last day; for example, 202402 gives 20240229.
            DateTime dtAwalMonthPay = Converter.DateStrDB8ToDatetime(periodPay + "01");
            DateTime dtEndMonthPay = dtAwalMonthPay.AddMonths(1).AddDays(-1);
            string stAwalPeriodPay = Converter.DatetimeToDateStrDB8(dtAwalMonthPay);
            string stEndPeriodPay = Converter.DatetimeToDateStrDB8(dtEndMonthPay);
            DateTime dtAwalMonthRun = Converter.DateStrDB8ToDatetime(periodRun + "01");
            DateTime dtEndMonthRun = dtAwalMonthRun.AddMonths(1).AddDays(-1);
            string stAwalPeriodRun = Converter.DatetimeToDateStrDB8(dtAwalMonthRun);
            string stEndPeriodRun = Converter.DatetimeToDateStrDB8(dtEndMonthRun);
            List<hr_md_emp_md0002> dataAssignmentReverseAwalToPeriod = new List<hr_md_emp_md0002>();
            hr_md_emp_md0002 masaKerja = null;
            List<base_cust_ref_emp_office> officeRefs;
            string lastTaxOffice;
            string currentTaxOffice;
            hr_md_emp_md0002 currentAssignment;
            string awalTahun;
            #endregion

            #region gathering data

            // The dates are yyyyMMdd strings, so an ordinal CompareTo orders them the same way as
            // the dates; this keeps assignments that started on or before the last day of the pay
            // month.
            dataAssignmentReverseAwalToPeriod = PYCACHE.hr_md_emp_md0002.AsParallel().Where(x => x.emp_id == payUser.EmpID && x.start_date.CompareTo(stEndPeriodPay) <= 0).ToList();
            // The start date of this service record later fixes the last month that is counted.
            masaKerja = dataAssignmentReverseAwalToPeriod.AsParallel().Where(x => x.assignment_class == "MSK").FirstOrDefault();
            // For example, a periodRun of 202405 gives 20240101.
            awalTahun = periodRun.Substring(0, 4) + "0101";

            // Keeps only assignments that started on or before 1 January and sorts them newest
            // first, so index 0 is the assignment in force at the start of the year.
            dataAssignmentReverseAwalToPeriod = dataAssignmentReverseAwalToPeriod.AsParallel().Where(x => x.start_date.CompareTo(awalTahun) <= 0)
                .OrderByDescending(x => x.start_date).ToList();

            // An employee hired after 1 January of the run year takes the first assignment of the year.
            hr_md_emp_md0002 dataAssignmentLastStartTaxOffice = dataAssignmentReverseAwalToPeriod.FirstOrDefault() ?? PYCACHE.hr_md_emp_md0002.Where(x => x.emp_id == payUser.EmpID && x.start_date.CompareTo(stEndPeriodPay) <= 0).OrderBy(x => x.start_date).First();

            // The office references are loaded once for the landscape and matched by level_id; an
            // assignment's own non-blank tax_office replaces the office looked up this way.
            officeRefs = ent.base_cust_ref_emp_office.Where(x => x.landscape == _landscape).ToList();
            lastTaxOffice = officeRefs.AsParallel().Where(x => x.xid == dataAssignmentLastStartTaxOffice.level_id).Select(x => x.tax_office).FirstOrDefault();

            if (!string.IsNullOrWhiteSpace(dataAssignmentLastStartTaxOffice.tax_office))
            {
                lastTaxOffice = dataAssignmentLastStartTaxOffice.tax_office;
            }

            // Walks back from the newest assignment and extends the tax-office start while the
            // office stays the same, stopping at the first change. A missing office equals only
            // another missing office.
            for (int i = 1; i < dataAssignmentReverseAwalToPeriod.Count; i++)
            {
                // The tax office of each older assignment is resolved the same way as for the
                // starting assignment, with the assignment's own value taking precedence.
                currentTaxOffice = officeRefs.AsParallel().Where(x => x.xid == dataAssignmentReverseAwalToPeriod.ElementAt(i).level_id).Select(x => x.tax_office).FirstOrDefault();

                if (!string.IsNullOrWhiteSpace(dataAssignmentReverseAwalToPeriod.ElementAt(i).tax_office))
                {
                    currentTaxOffice = dataAssignmentReverseAwalToPeriod.ElementAt(i).tax_office;
                }

                if (string.Compare(currentTaxOffice, lastTaxOffice) == 0)
                {
                    dataAssignmentLastStartTaxOffice = dataAssignmentReverseAwalToPeriod.ElementAt(i);
                }
                else
                {
                    break;
                }
            }
            #endregion

            #region penyetahunan

            // retro_limitation is a yyyyMM value: "202404" becomes "20240401", and a missing row
            // or a null value falls back to 1 January of the run year.
            awalPenyetahunan = ent.hr_tr_payroll_group_maintenance.Where(x => x.landscape ==
                _landscape && x.payroll_group == payUser.PayGroup).Select(x => x.retro_limitation).FirstOrDefault();
            awalPenyetahunan = awalPenyetahunan == null ? awalTahun : awalPenyetahunan + "01";

            #endregion

            #region variable penyetahunan
            // The current assignment is taken as the first effective ("A") one among the
            // assignments that started by 1 January.
            currentAssignment = dataAssignmentReverseAwalToPeriod.AsParallel().Where(x => x.effective_status == "A").FirstOrDefault();
            string endMonthPenyetahunan = "12";
            bool moveOutFinal = false;
            bool penyetahunanOtomatis = false;

            if (currentAssignment != null)
            {
                // A final employee status both marks a move-out and forces the count to 12,
                // whatever the start and end months are.
                if (empType.Where(x => x.emp_type_final == "Y" && x.reason == currentAssignment.employee_status && x.status == "T").FirstOrDefault() != null)
                {
                    moveOutFinal = true;
                    penyetahunanOtomatis = true;
                }
            }

            // Without a current assignment there is no final move-out to match.
            if (masaKerja != null && currentAssignment != null && movementReason.Where(x => x.type == "OUT" && x.final == "Y" && x.reason == currentAssignment.assignment_type && x.status == "T").FirstOrDefault() != null)
            {
                // A final OUT movement only keeps the end month at December; the count still
                // depends on the start month.
                moveOutFinal = true;
            }

            if (!moveOutFinal && masaKerja != null)
            {
                // The month of the day before the service start is the end month: 20240715 gives
                // 20240714 and "07", while 20240701 gives 20240630 and "06".
                DateTime endDateMasaKerja = Converter.DateStrDB8ToDatetime(masaKerja.start_date);
                endMonthPenyetahunan = Converter.DatetimeToDateStrDB8(endDateMasaKerja.AddDays(-1)).Substring(4, 2);
            }
            //Count Variabel Penyetahunan

            varPenyetahunan = penyetahunanOtomatis ? 12 : (1 + int.Parse(endMonthPenyetahunan)) - int.Parse(awalPenyetahunan.Substring(4, 2));

            // When the unchanged tax-office span starts after the annualisation start, the count
            // begins at that span's month. For example, with an end month of 07 the count is
            // 1+7-1=7 from 20240101, but an office start of 20240315 gives 1+7-3=5 and moves the
            // start to 20240301.
            if (dataAssignmentLastStartTaxOffice.start_date.CompareTo(awalPenyetahunan) > 0)
            {
                varPenyetahunan = penyetahunanOtomatis ? 12 : (1 + int.Parse(endMonthPenyetahunan)) - int.Parse(dataAssignmentLastStartTaxOffice.start_date.Substring(4, 2));
                awalPenyetahunan = dataAssignmentLastStartTaxOffice.start_date.Substring(0, 6) + "01";
            }

            // This is the month before the start; for example, 20240101 gives 20231201 and "12".
            monthBeforeAwalPenyetahunan =
                Converter.DatetimeToDateStrDB8(
                Converter.DateStrDB8ToDatetime(awalPenyetahunan).AddMonths(-1)).Substring(4, 2);
            #endregion
        }
    }
}
