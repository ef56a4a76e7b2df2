-- Test data of the POS database, loaded after 003_VallaRixClasses/sql/BdPdv.sql.
INSERT INTO [PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre], [PdvPlu_Tip], [PdvPlu_Cat], [PdvPlu_Sub], [PdvPlu_Iva], [PdvPlu_Mod]) VALUES (N'100', N'Cafe', 25.5, 0, N'BEB', N'CAL', N'1', 0);
INSERT INTO [PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre], [PdvPlu_Tip], [PdvPlu_Cat], [PdvPlu_Sub], [PdvPlu_Iva], [PdvPlu_Mod]) VALUES (N'101', N'Pastel', 60, 0, N'POS', NULL, N'1', 0);
INSERT INTO [PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre], [PdvPlu_Tip], [PdvPlu_Cat], [PdvPlu_Sub], [PdvPlu_Iva], [PdvPlu_Mod]) VALUES (N'102', N'Leche extra', 5, 0, N'BEB', NULL, N'1', 1);
INSERT INTO [PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre], [PdvPlu_Tip], [PdvPlu_Act]) VALUES (N'103', N'Baja', 1, 0, 0);
INSERT INTO [PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Tip]) VALUES (N'BEB', N'Bebidas', 2);
INSERT INTO [PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Tip]) VALUES (N'CAL', N'Calientes', 1);
INSERT INTO [PdvPlu] ([PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre], [PdvPlu_Tip]) VALUES (N'900', N'Envio', 30, 3);
INSERT INTO [PdvEmp] ([PdvEmp_Cve], [PdvEmp_Nom], [PdvEmp_Pue]) VALUES (N'7', N'Ana', N'Mesera');
INSERT INTO [PdvEmp] ([PdvEmp_Cve], [PdvEmp_Nom], [PdvEmp_Act]) VALUES (N'8', N'Luis', 0);
INSERT INTO [PdvTab] ([PdvTab_Cve], [PdvTab_Des]) VALUES (N'T1', N'Desayunos');
INSERT INTO [PdvTabDet] ([PdvTab_Cve], [PdvTabDet_Pan], [PdvTabDet_Pos], [PdvPlu_Cve], [PdvTabDet_Col]) VALUES (N'T1', 1, 1, N'100', N'#FF0000');
INSERT INTO [PdvTabDet] ([PdvTab_Cve], [PdvTabDet_Pan], [PdvTabDet_Pos], [PdvPlu_Cve]) VALUES (N'T1', 2, 1, N'101');
-- A POS table that the orders database also has, with columns more; and one that it lacks.
CREATE TABLE [dbo].[ordertype] ([id] BIGINT NOT NULL, [description] NVARCHAR(255) NOT NULL, [printer] NVARCHAR(50) NULL, [notes] NVARCHAR(MAX) NULL, [price] DECIMAL(18,4) NULL);
CREATE TABLE [dbo].[PdvNot] ([PdvNot_Cve] CHAR(3) NOT NULL, [PdvNot_Txt] NVARCHAR(MAX) NULL, [PdvNot_Imp] DECIMAL(18,4) NULL, [PdvNot_Cod] NCHAR(2) NULL);
