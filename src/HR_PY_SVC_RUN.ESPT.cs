/*
 * Reads tax report rows from two stored procedures into string-typed DataTables, and records a
 * closed payroll period on employee records. Both report methods build a fixed column schema,
 * create an entity context and a store command with named parameters, open a connection scope,
 * then copy each reader row into a new DataRow by column position. The closing helper works on a
 * context supplied by the caller and uses the class's _landscape value. It looks up the payroll
 * group's maintenance record and stamps that record's period onto each listed employee.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;

using SoldeVex.ZentaRa.Product.Core.DataComponent;

using log4net;
using SoldeVex.Core.Util;
using System.Data.Common;
using Microsoft.Data.Extensions;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
    public partial class HR_PY_SVC_RUN
    {
        /// <summary>
        /// Runs Rpt_HR_PY_eSPT with the filters passed straight through as procedure parameters,
        /// and returns one DataRow per result row.
        /// </summary>
        public DataTable GetDataESPT2(string _landscape, string _company_code, string _tax_office, 
            string _year, string _employee_status, string _payroll_group,
            string _emp_id_beg, string _emp_id_end)
        {
            // Values are copied by index, not by name, so the procedure's result columns must come
            // in this exact order of 46. If the result has more columns than this, the copy loop
            // throws; if it has fewer, the trailing columns stay DBNull.
            DataTable dt = new DataTable();
            dt.Columns.Add("Kode_Form", typeof(string));
            dt.Columns.Add("Tahun_Pajak", typeof(string));
            dt.Columns.Add("Pembetulan", typeof(string));
            dt.Columns.Add("Nomor_Urut", typeof(string));
            dt.Columns.Add("NPWP_Pegawai", typeof(string));
            dt.Columns.Add("Nama_Pegawai", typeof(string));
            dt.Columns.Add("Alamat_Pegawai", typeof(string));
            dt.Columns.Add("Jabatan_Pegawai", typeof(string));
            dt.Columns.Add("Jenis_Kelamin", typeof(string));
            dt.Columns.Add("Status_Pegawai", typeof(string));
            dt.Columns.Add("Status_Kawin", typeof(string));
            dt.Columns.Add("FLG_ASING", typeof(string));
            dt.Columns.Add("Status_PTKP", typeof(string));
            dt.Columns.Add("Jumlah_Tanggungan", typeof(string));
            dt.Columns.Add("Masa_Perolehan_1", typeof(string));
            dt.Columns.Add("Masa_Perolehan_2", typeof(string));
            dt.Columns.Add("FLAG_STATUS", typeof(string));
            dt.Columns.Add("A1", typeof(string));
            dt.Columns.Add("FLG_A2", typeof(string));
            dt.Columns.Add("A2", typeof(string));
            dt.Columns.Add("A3", typeof(string));
            dt.Columns.Add("A4", typeof(string));
            dt.Columns.Add("A5", typeof(string));
            dt.Columns.Add("A6", typeof(string));
            dt.Columns.Add("A7", typeof(string));
            dt.Columns.Add("A8", typeof(string));
            dt.Columns.Add("A9", typeof(string));
            dt.Columns.Add("A10", typeof(string));
            dt.Columns.Add("A11", typeof(string));
            dt.Columns.Add("A12", typeof(string));
            dt.Columns.Add("A13", typeof(string));
            dt.Columns.Add("A14", typeof(string));
            dt.Columns.Add("A15", typeof(string));
            dt.Columns.Add("A16", typeof(string));
            dt.Columns.Add("A17", typeof(string));
            dt.Columns.Add("A18", typeof(string));
            dt.Columns.Add("A19", typeof(string));
            dt.Columns.Add("A20", typeof(string));
            dt.Columns.Add("A21", typeof(string));
            dt.Columns.Add("A22", typeof(string));
            dt.Columns.Add("A22a", typeof(string));
            dt.Columns.Add("A22b", typeof(string));
            dt.Columns.Add("A23", typeof(string));
            dt.Columns.Add("A24", typeof(string));
            dt.Columns.Add("FLG_A24", typeof(string));
            dt.Columns.Add("BLN_A24", typeof(string));

            // The context is created outside the using block but is still disposed by the using
            // statement that follows.
            ZentaRaEntities ent = new ZentaRaEntities();

            SqlParameter[] parameters = {
                new SqlParameter("landscape", _landscape),
                    new SqlParameter("company_code", _company_code),
                    new SqlParameter("tax_office",_tax_office),
                    new SqlParameter("year", _year),
                    new SqlParameter("employee_status",_employee_status),
                    new SqlParameter("payroll_group",_payroll_group),
                    new SqlParameter("emp_id_beg",_emp_id_beg),
                    new SqlParameter("emp_id_end",_emp_id_end)
                                };
            // Parameter names are given without an @ prefix and are bound by name, so their order
            // in the array does not matter.
            DbCommand cmd = ent.CreateStoreCommand("Rpt_HR_PY_eSPT", System.Data.CommandType.StoredProcedure, parameters);

            // Allows up to 300 seconds for the procedure, in place of the 30-second default for
            // SQL commands.
            cmd.CommandTimeout = 300;



            // The three scopes are disposed in reverse order: the connection scope first, then the
            // command, then the context.
            using (ent)
            using (cmd)
            using (cmd.Connection.CreateConnectionScope())
            {
                DbDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    DataRow dr = dt.NewRow();
                    // For example, a result row with 11 fields fills columns 0 to 10, from
                    // Kode_Form through A7.
                    for (int idx_col = 0; idx_col < rdr.FieldCount; idx_col++)
                    {
                        dr[idx_col] = rdr[idx_col];
                    }

                    dt.Rows.Add(dr);
                }

            }

            return dt;

        }



        /// <summary>
        /// Works the same way as GetDataESPT2, but against Rpt_Product_HR_PY_eSPT_1721_II, with a
        /// single period filter instead of a year and an employee range.
        /// </summary>
        public DataTable GetDataESPT1721II(string _landscape, string _company_code, string _tax_office, string _period, string _payroll_group)
        {
            // Holds 11 columns that are filled by position, so the procedure's column order must
            // match this list.
            DataTable dt = new DataTable();
            dt.Columns.Add("Masa_Pajak", typeof(string));
            dt.Columns.Add("Tahun_Pajak", typeof(string));
            dt.Columns.Add("Pembetulan", typeof(string));
            dt.Columns.Add("NPWP_Pegawai", typeof(string));
            dt.Columns.Add("Nama_Pegawai", typeof(string));
            dt.Columns.Add("Jenis_Pegawai", typeof(string));
            dt.Columns.Add("Kode_Status", typeof(string));
            dt.Columns.Add("Jumlah_Tanggungan", typeof(string));
            dt.Columns.Add("Tanggal_Terdaftar", typeof(string));
            dt.Columns.Add("Penghasilan_Bruto", typeof(string));
            dt.Columns.Add("PPh_Terutang", typeof(string));



            ZentaRaEntities ent = new ZentaRaEntities();

            // These parameter names differ from GetDataESPT2's: companycode, paygroup and
            // taxoffice have no underscores.
            SqlParameter[] parameters = {
                new SqlParameter("landscape", _landscape),
                    new SqlParameter("companycode", _company_code),
                    new SqlParameter("paygroup",_payroll_group),
                    new SqlParameter("period", _period),
                    new SqlParameter("taxoffice",_tax_office)

                                };
            DbCommand cmd = ent.CreateStoreCommand("Rpt_Product_HR_PY_eSPT_1721_II", System.Data.CommandType.StoredProcedure, parameters);

            cmd.CommandTimeout = 300;



            using (ent)
            using (cmd)
            using (cmd.Connection.CreateConnectionScope())
            {
                DbDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    DataRow dr = dt.NewRow();
                    for (int idx_col = 0; idx_col < rdr.FieldCount; idx_col++)
                    {
                        dr[idx_col] = rdr[idx_col];
                    }

                    dt.Rows.Add(dr);
                }

            }

            return dt;

        }

        /// <summary>
        /// If the landscape and pay_group have no maintenance record, the method returns without
        /// changing or logging anything.
        /// </summary>
        private void UpdateEmployeePaymentUpToInClosingPayroll(ZentaRaEntities ent, string pay_group, List<string> employeeRunningPayroll)
        {
            hr_tr_payroll_group_maintenance payGroupMaintenance = ent.hr_tr_payroll_group_maintenance
                .FirstOrDefault(x => x.landscape == _landscape && x.payroll_group == pay_group);
            if (payGroupMaintenance != null)
            {
                foreach (string empId in employeeRunningPayroll)
                {
                    // Runs one query per employee, so the number of round trips grows with the
                    // size of the list.
                    hr_md_emp_md0015 emp = ent.hr_md_emp_md0015
                        .FirstOrDefault(x => x.landscape == _landscape && x.emp_id == empId);
                    if (emp != null)
                    {
                        // The employee's payment_up_to is set to the group's periode, and
                        // retro_date is cleared to an empty string.
                        emp.payment_up_to = payGroupMaintenance.periode;
                        emp.retro_date = "";
                        // Saves after each employee, so employees already updated stay saved if a
                        // later save fails. This also commits any other changes pending in the
                        // caller's context.
                        ent.SaveChanges();
                    }
                    else
                    {
                        // An unknown ID is only logged and skipped. A duplicate ID in the list is
                        // simply updated again with the same values.
                        Log.Warn("emp_id run payroll : " + empId + ", does not exist in md15 table.");
                    }
                }
            }
        }
    }
}
