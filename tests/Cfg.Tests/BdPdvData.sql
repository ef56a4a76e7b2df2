-- Test data of the configurator's tests, loaded after BdPdv.sql: a PLU, an employee and a sales type.
INSERT INTO [dbo].[PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre]) VALUES (N'1001', N'Cafe americano', 25.00);
INSERT INTO [dbo].[PdvEmp] ([PdvEmp_Cve], [PdvEmp_Nom]) VALUES (N'7', N'Ana Lopez');
INSERT INTO [dbo].[PdvTpo] ([PdvTpo_Cve], [PdvTpo_Des]) VALUES (N'LLEVAR', N'Para llevar');
