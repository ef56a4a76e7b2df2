-- Test data of the test client's tests, loaded after BdPdv.sql: two active products and an employee.
INSERT INTO [dbo].[PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre], [PdvPlu_Tip], [PdvPlu_Iva], [PdvPlu_Act]) VALUES (N'1001', N'Cafe americano', 25.00, 0, N'1', 1);
INSERT INTO [dbo].[PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre], [PdvPlu_Tip], [PdvPlu_Iva], [PdvPlu_Act]) VALUES (N'1002', N'Pan dulce', 15.00, 0, N'1', 1);
INSERT INTO [dbo].[PdvEmp] ([PdvEmp_Cve], [PdvEmp_Nom], [PdvEmp_Pue], [PdvEmp_Act]) VALUES (N'7', N'Ana Lopez', N'Mesera', 1);
