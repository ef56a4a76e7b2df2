-- POS database (PdvDbName, default BdPdv): the tables that the online-orders services and the
-- configurator read. Load it into an empty BdPdv database.
CREATE TABLE [dbo].[PdvPlu] (
    [PdvPlu_Cve] NVARCHAR(20) NOT NULL PRIMARY KEY,
    [PdvPlu_Des] NVARCHAR(100) NOT NULL,
    [PdvPlu_Pre] DECIMAL(18,4) NOT NULL DEFAULT 0,
    [PdvPlu_Tip] INT NOT NULL DEFAULT 0,       -- 0 product, 1 sub-category, 2 category, 3 extra charge
    [PdvPlu_Cat] NVARCHAR(20) NULL,            -- category of a product
    [PdvPlu_Sub] NVARCHAR(20) NULL,            -- sub-category of a product
    [PdvPlu_Iva] NVARCHAR(10) NULL,            -- tax table
    [PdvPlu_Mod] BIT NOT NULL DEFAULT 0,       -- modifier of another product
    [PdvPlu_Act] BIT NOT NULL DEFAULT 1
);

CREATE TABLE [dbo].[PdvEmp] (
    [PdvEmp_Cve] NVARCHAR(10) NOT NULL PRIMARY KEY,
    [PdvEmp_Nom] NVARCHAR(100) NOT NULL,
    [PdvEmp_Pue] NVARCHAR(50) NULL,            -- job title
    [PdvEmp_Act] BIT NOT NULL DEFAULT 1
);

CREATE TABLE [dbo].[PdvTpo] (
    [PdvTpo_Cve] NVARCHAR(10) NOT NULL PRIMARY KEY,
    [PdvTpo_Des] NVARCHAR(50) NOT NULL
);

-- Preset boards (menus) and the PLU on each key of their first and second board.
CREATE TABLE [dbo].[PdvTab] (
    [PdvTab_Cve] NVARCHAR(10) NOT NULL PRIMARY KEY,
    [PdvTab_Des] NVARCHAR(50) NOT NULL
);

CREATE TABLE [dbo].[PdvTabDet] (
    [PdvTab_Cve] NVARCHAR(10) NOT NULL,
    [PdvTabDet_Pan] INT NOT NULL DEFAULT 1,    -- board 1 or 2
    [PdvTabDet_Pos] INT NOT NULL,
    [PdvPlu_Cve] NVARCHAR(20) NOT NULL,
    [PdvTabDet_Col] NVARCHAR(7) NULL
);
