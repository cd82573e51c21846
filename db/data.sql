-- The calendar-month payroll period type that GeneratePayrollDate builds periods for (README example).
INSERT INTO dbo.base_cust_ref_payroll_group_period (payroll_period) VALUES ('period_01');
