/*
 * Reads, creates and checks the payroll control record for one pay group within the instance's
 * landscape, and reports each outcome through a caller-supplied result object. Each method opens
 * its own entity context and filters by `_landscape`. The read also joins the pay group reference
 * data to add a description. On failure a method sets success to false, message type "E" and a
 * text. Creation runs in an explicit read-committed transaction and refuses a duplicate.
 */
using System;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Data.Entity.Core.Objects;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using System.Data;
using System.Data.Entity.Core.Objects.DataClasses;
using EFExtensions;
using log4net;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent
{
	public partial class HR_PY_SVC_RUN
	{
		#region Payroll Control

		public void GetPayrollControl(string pay_group,
			ref SolreraResult result)
		{
			using (ZentaRaEntities ent = new ZentaRaEntities())
			{
				// The two sources are cross-joined and narrowed to matching landscape and pay
				// group, so a control row with no reference row also yields null.
				var data = (from x in ent.hr_tr_payroll_group_maintenance
							from y in ent.base_cust_ref_payroll_group
							where x.landscape == _landscape &&
							x.landscape == y.landscape &&
							x.payroll_group == pay_group &&
							x.payroll_group == y.payroll_group
							select new
							{
								pay_group_code = x.payroll_group,
								pay_group_desc = y.description,
								status = x.status,
								period = x.periode,
								retro_limitation = x.retro_limitation,
								last_change = x.last_change,
								user_change = x.user_change,
							}).FirstOrDefault();

				if (data == null)
				{
					result.success = false;
					result.message.type = "E";
					result.message.text = "Data Payroll Control status for pay group : " + pay_group +
											" does not exist";
				}
				// Assigned even when null, so any earlier data in the result is replaced.
				result.data = data;
			}
		}

		public void CreatePayrollControl(string pay_group,
											string status,
											string period,
											string retro_limitation,
											ref SolreraResult result)
		{
			using (ZentaRaEntities ent = new ZentaRaEntities())
			{
				string das = Converter.DatetimeToDateStrDB14(DateTime.Now);
				// Opening the connection explicitly lets the transaction begun next cover the
				// SaveChanges call.
				ent.Connection.Open();
				using (var trans = ent.Connection.BeginTransaction(IsolationLevel.ReadCommitted))
				{
					try
					{
						var xx = ent.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == pay_group).FirstOrDefault();

						if (xx != null)
						{
							// Thrown into the catch below so a duplicate is rolled back and
							// reported the same way as a save failure.
							throw new Exception("Data Payroll Control status for pay group : " + pay_group + " already exist");
						}
						else
						{
							var service = new hr_tr_payroll_group_maintenance();
							service.landscape = _landscape;
							service.payroll_group = pay_group;
							service.periode = period;
							service.status = status;
							service.retro_limitation = retro_limitation;
							service.user_change = this._userId;
							service.last_change = das;

							ent.hr_tr_payroll_group_maintenance.AddObject(service);
						}

						ent.SaveChanges();

						trans.Commit();
					}
					catch (Exception e)
					{
						trans.Rollback();
						result.success = false;
						result.message.type = "E";
						// Reports the deepest message at most two inner exceptions down, such as a
						// database error wrapped twice by the entity layer.
						result.message.text = e.InnerException == null ?
							e.Message :
							e.InnerException.InnerException == null ?
							e.InnerException.Message :
							e.InnerException.InnerException.Message;
					}
					finally
					{
						if (ent.Connection.State == System.Data.ConnectionState.Open)
						{
							ent.Connection.Close();
						}
					}
				}
			}
		}

		public void CheckPayrollControl(string pay_group, ref SolreraResult result)
		{
			using (ZentaRaEntities ent = new ZentaRaEntities())
			{
				// Only existence is tested; when a row is found the result is left unchanged.
				var services = ent.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == pay_group).FirstOrDefault();

				if (services == null)
				{
					result.success = false;
					result.message.type = "E";
					result.message.text = "Pay Group : " + pay_group + " does not exists in Payroll Control Data";
				}
			}
		}

		#endregion
	}
}
