/*
 * Makes sure a SQL Server database for orders and its four tables exist, and creates whatever is
 * missing. CheckCreateBdOrdersAsync first connects to master and runs a conditional CREATE
 * DATABASE. Only when that batch reports a fresh creation does it apply a fixed list of database
 * options over a second connection. It then connects to the orders database itself and walks
 * tableNames, creating each absent table with its indexes and, for two of them, seed rows. Every
 * exception along the way is logged and turned into a false result.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Threading.Tasks;
using VallaRix.Services;
using Microsoft.Extensions.Logging;
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using VallaRix.Interfaces;
using Microsoft.VisualBasic;

namespace VallaRix.Classes
{
    /// <summary>
    /// Keeps no state beyond the injected logger, configuration and PublicVariables; each call
    /// opens and disposes its own connections.
    /// </summary>
    public class DbOrdersOperations: IDbOrdersOperations
    {
        /// <summary>
        /// Drives the table loop in CheckCreateBdOrdersAsync. A name is only created when the
        /// switch there has a matching case, so a name added here without a case leaves that table
        /// uncreated and raises no error.
        /// </summary>
        public static readonly string[] tableNames = {
            "localorders",
            "orderlog",
            "ordertype",
            "delaytrafficlight"
        };

        private readonly ILogger<OrdersOnlineOrders> _logger;
        private readonly IConfiguration _configuration;
        private readonly PublicVariables _publicVariables;
        public DbOrdersOperations(ILogger<OrdersOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables)
        {
            _logger = logger;
            _configuration = configuration;
            _publicVariables = publicVariables;
        }
        /// <summary>
        /// Returns true when the database and all listed tables exist or were created, and false
        /// when the name check fails or any step throws. Tables that already exist are left
        /// untouched, including their columns and seed rows.
        /// </summary>
        public async Task<bool> CheckCreateBdOrdersAsync()
        {
            // path, ip and guid are fixed values passed only into the log messages, so every
            // critical entry from this method carries the same session, ip and path text.
            string path = "";
            var ip = "127.0.0.1";
            string guid = Guid.Empty.ToString();

            try
            {
                // Falls back to BDOrders_Pdv when the OrdersDbName key is absent. The name is
                // spliced directly into the SQL text and file paths below.
                string databaseName = _configuration["OrdersDbName"] ?? "BDOrders_Pdv";

                // Accepts only letters, digits, underscore, hyphen, space and dot. Any other
                // character logs and returns false before a connection is opened.
                if (!databaseName.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == ' ' || c == '.'))
                {
                    _logger.LogCritical("CheckCreateBdOrdersAsync - invalid database name -- SessionID: {guid} ip: {ip} path: {path}",
                                           guid, ip, path);
                    return false;
                }

                // Uses the database name as the file stem under a fixed folder. For BDOrders_Pdv
                // this gives C:\RetailBD\Pdv\BDOrders_Pdv_Data.mdf and
                // C:\RetailBD\Pdv\BDOrders_Pdv_Log.ldf, and the folder has to exist on the server
                // host.
                var folderData = "C:\\RetailBD\\Pdv\\" + databaseName;
                //Verificar y creal base de datos si no existe
                string createDatabaseSql = "IF NOT EXISTS (SELECT * FROM sys.databases WHERE name = '" + databaseName + "') BEGIN " +
                                          "CREATE DATABASE [" + databaseName + "] " +
                                        $" ON  PRIMARY ( NAME = N'{databaseName}_Data', FILENAME = N'{folderData}_Data.mdf' , SIZE = 8192KB , MAXSIZE = UNLIMITED, FILEGROWTH = 65536KB ) " +
                                        $" LOG ON ( NAME = N'{databaseName}_Log', FILENAME = N'{folderData}_Log.ldf' , SIZE = 1024KB , MAXSIZE = 2048GB , FILEGROWTH = 65536KB ); " +
                                        " SELECT 1;" +
                                        "END;";


                // Applied only right after creation, as decided by the result check below. It
                // enables full-text when the instance has it installed, turns ANSI and related
                // settings off, sets SIMPLE recovery, and leaves the database multi-user and
                // read-write. A database that already exists keeps whatever options it has.
                string databaseOptionsSql = "IF (1 = FULLTEXTSERVICEPROPERTY('IsFullTextInstalled')) begin " + "EXEC [" + databaseName + "].[dbo].[sp_fulltext_database] @action = 'enable' end; ALTER DATABASE [" + databaseName + "] SET ANSI_NULL_DEFAULT OFF; ALTER DATABASE [" + databaseName + "] SET ANSI_NULLS OFF;  ALTER DATABASE [" + databaseName + "] SET ANSI_PADDING OFF;  ALTER DATABASE [" + databaseName + "] SET ANSI_WARNINGS OFF;  ALTER DATABASE [" + databaseName + "] SET ARITHABORT OFF;  ALTER DATABASE [" + databaseName + "] SET AUTO_CLOSE OFF;  ALTER DATABASE [" + databaseName + "] SET AUTO_SHRINK OFF;  ALTER DATABASE [" + databaseName + "] SET AUTO_UPDATE_STATISTICS ON; ALTER DATABASE [" + databaseName + "] SET CURSOR_CLOSE_ON_COMMIT OFF; ALTER DATABASE [" + databaseName + "] SET CURSOR_DEFAULT  GLOBAL;  ALTER DATABASE [" + databaseName + "] SET CONCAT_NULL_YIELDS_NULL OFF;  ALTER DATABASE [" + databaseName + "] SET NUMERIC_ROUNDABORT OFF;  ALTER DATABASE [" + databaseName + "] SET QUOTED_IDENTIFIER OFF;  ALTER DATABASE [" + databaseName + "] SET RECURSIVE_TRIGGERS OFF;  ALTER DATABASE [" + databaseName + "] SET DISABLE_BROKER;  ALTER DATABASE [" + databaseName + "] SET AUTO_UPDATE_STATISTICS_ASYNC OFF;  ALTER DATABASE [" + databaseName + "] SET DATE_CORRELATION_OPTIMIZATION OFF;  ALTER DATABASE [" + databaseName + "] SET TRUSTWORTHY OFF;  ALTER DATABASE [" + databaseName + "] SET ALLOW_SNAPSHOT_ISOLATION OFF;  ALTER DATABASE [" + databaseName + "] SET PARAMETERIZATION SIMPLE;  ALTER DATABASE [" + databaseName + "] SET READ_COMMITTED_SNAPSHOT OFF;  ALTER DATABASE [" + databaseName + "] SET HONOR_BROKER_PRIORITY OFF;  ALTER DATABASE [" + databaseName + "] SET RECOVERY SIMPLE;  ALTER DATABASE [" + databaseName + "] SET MULTI_USER; ALTER DATABASE [" + databaseName + "] SET PAGE_VERIFY CHECKSUM; ALTER DATABASE [" + databaseName + "] SET DB_CHAINING OFF; ALTER DATABASE [" + databaseName + "] SET READ_WRITE;  ";

                // Trimming trailing semicolons and appending exactly one keeps a single separator:
                // "Server=.;Trusted_Connection=True;;" becomes
                // "Server=.;Trusted_Connection=True;Database=master". The connection goes to
                // master because the target database may not exist yet. If the
                // ConnectionStrings:MSSqlConnection key is missing, TrimEnd throws on null and the
                // catch returns false.
                var connectionString = _configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";";
                connectionString += "Database=master";

                using (var connection = new SqlConnection(connectionString))
                {
                    using (var command = new SqlCommand(createDatabaseSql, connection))
                    {
                        await connection.OpenAsync();
                        // SELECT 1 runs only inside the IF NOT EXISTS block, so a new database
                        // yields 1. When the database already exists the batch returns no rows,
                        // ExecuteScalarAsync gives null, and Convert.ToInt32(null) yields 0, which
                        // skips the options step.
                        int result = Convert.ToInt32(await command.ExecuteScalarAsync());

                        if (result == 1)
                        {
                            // Sends the options over a separate connection while the first one is
                            // still open. Both point at master, and each ALTER DATABASE statement
                            // names the new database explicitly.
                            using (var optionsConnection = new SqlConnection(connectionString))
                            {
                                await optionsConnection.OpenAsync();
                                using (var optionsCommand = new SqlCommand(databaseOptionsSql, optionsConnection))
                                {
                                    await optionsCommand.ExecuteNonQueryAsync();
                                }

                                optionsConnection.Close();
                            }
                        }

                        await connection.CloseAsync();
                    }
                }

                //Verificar y crear tabla si no existe
                connectionString = _configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";";
                // Rebuilds the connection string for the second phase from the same setting and
                // default, so it targets the database validated above as long as the configuration
                // is unchanged in between.
                connectionString += $"Database={_configuration["OrdersDbName"] ?? "BDOrders_Pdv"};";

                using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync();
                    // Reuses one command object for every statement, replacing CommandText before
                    // each ExecuteNonQuery; these calls run synchronously on the already open
                    // connection.
                    using (var command = new SqlCommand())
                    {
                        command.Connection = connection;

                        // For each name, GetSchema("Columns") is fetched anew and filtered with a
                        // DataTable expression on TABLE_NAME. A table counts as present when it
                        // has at least one column row. Present tables are skipped entirely, with
                        // no column or index reconciliation.
                        foreach (var tableName in tableNames)
                        {
                            //Verificar y creal tabla si no existe
                            if (connection.GetSchema("Columns").Select("TABLE_NAME = '" + tableName + "'").Length == 0)
                                switch (tableName)
                                {
                                    case "localorders":
                                        {
                                            // Fills id, uniqueid and requestdate through identity
                                            // and defaults (NEWID, UTC time). Inserts must supply
                                            // at least order and requestid, the NOT NULL columns
                                            // that have no default.
                                            command.CommandText = "CREATE TABLE [localorders] (" +
                                                                  "[id] BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, " +
                                                                  "[uniqueid] UNIQUEIDENTIFIER DEFAULT NEWID() NOT NULL, " +
                                                                  "[production] INT DEFAULT 0, " +
                                                                  "[order] NVARCHAR(255) NOT NULL, " +
                                                                  "[requestdate] DATETIME2(3) DEFAULT GETUTCDATE() NOT NULL, " +
                                                                  "[requestid] UNIQUEIDENTIFIER NOT NULL, " +
                                                                  "[orderstatus] INT DEFAULT 0, " +
                                                                  "[total] DECIMAL(18,4), " +
                                                                  "[clientid] NVARCHAR(50), " +
                                                                  "[server] NVARCHAR(10) DEFAULT NULL, " +
                                                                  "[accepteddate] DATETIME2(3) DEFAULT NULL, " +
                                                                  "[requestbody] NVARCHAR(max), " +
                                                                  "[newrequestbody] NVARCHAR(max) " +
                                                                  ");";
                                            // Table and index creation are separate statements. If
                                            // an index statement fails, the table remains, and
                                            // later calls skip the whole case because the table
                                            // now exists.
                                            command.ExecuteNonQuery();

                                            // Composite index on id, order, requestdate and
                                            // orderstatus in that order; id leads, so it serves
                                            // lookups that filter by id first.
                                            command.CommandText = "CREATE INDEX [IX_localorders_id_order_requestdate_status] ON [dbo].[localorders] ([id] ASC, [order] ASC, [requestdate] ASC, [orderstatus] ASC);";
                                            command.ExecuteNonQuery();
                                            break;
                                        }

                                    case "orderlog":
                                        {
                                            // timestamp defaults to the UTC insert time while
                                            // responsetimestamp starts NULL. order, ordertype,
                                            // endpoint and requestid are required and have no
                                            // defaults.
                                            command.CommandText = "CREATE TABLE [orderlog] (" +
                                                                  "[id] BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, " +
                                                                  "[timestamp] DATETIME2(3) DEFAULT GETUTCDATE() NOT NULL, " +
                                                                  "[production] INT DEFAULT 0, " +
                                                                  "[order] NVARCHAR(255) NOT NULL, " +
                                                                  "[ordertype] NVARCHAR(255) NOT NULL, " +
                                                                  "[folio] NVARCHAR(255) DEFAULT NULL, " +
                                                                  "[endpoint] NVARCHAR(255) NOT NULL, " +
                                                                  "[requestid] UNIQUEIDENTIFIER NOT NULL, " +
                                                                  "[clientip] NVARCHAR(50) NULL, " +
                                                                  "[requestbody] NVARCHAR(max) NULL, " +
                                                                  "[statuscode] INT NULL, " +
                                                                  "[responsebody] NVARCHAR(max) NULL," +
                                                                  "[responsetimestamp] DATETIME2(3) DEFAULT NULL" +
                                                                  ");";
                                            command.ExecuteNonQuery();

                                            // Five indexes follow, all created in the same pass as
                                            // the table: timestamp alone, production, timestamp
                                            // plus order, statuscode, and endpoint plus timestamp.
                                            command.CommandText = "CREATE INDEX [IX_orderlog_timestamp] ON [orderlog] ([timestamp] ASC);";
                                            command.ExecuteNonQuery();

                                            command.CommandText = "CREATE INDEX [IX_orderlog_production] ON [orderlog] ([production] ASC);";
                                            command.ExecuteNonQuery();

                                            command.CommandText = "CREATE INDEX [IX_orderlog_timestamp_order] ON [orderlog] ([timestamp] ASC, [order] ASC);";
                                            command.ExecuteNonQuery();

                                            command.CommandText = "CREATE INDEX [IX_orderlog_statuscode] ON [orderlog] ([statuscode] ASC);";
                                            command.ExecuteNonQuery();

                                            command.CommandText = "CREATE INDEX [IX_orderlog_Endpoint_Timestamp] ON [orderlog] ([endpoint], [timestamp]);";
                                            command.ExecuteNonQuery();
                                            break;
                                        }

                                    case "ordertype":
                                        {
                                            command.CommandText = "CREATE TABLE [ordertype] (" +
                                                                  "[id] BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, " +
                                                                  "[description] NVARCHAR(255) NOT NULL " +
                                                                  ");";
                                            command.ExecuteNonQuery();

                                            command.CommandText = "CREATE INDEX [IX_ordertype_id_des] ON [dbo].[ordertype] ([description] ASC);";
                                            command.ExecuteNonQuery();

                                            // Sends both inserts as one batch. On a freshly
                                            // created IDENTITY(1,1) table they get ids 1 and 2 in
                                            // insertion order.
                                            command.CommandText = "INSERT INTO [ordertype] ([description]) VALUES (N'ORDEN WEB ONLINE');" +
                                                "INSERT INTO [ordertype] ([description]) VALUES (N'ORDEN WEB LOCAL');";
                                            command.ExecuteNonQuery();
                                            break;
                                        }

                                    case "delaytrafficlight":
                                        {
                                            command.CommandText = "CREATE TABLE [delaytrafficlight] (" +
                                                                  "[id] BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY, " +
                                                                  "[state] INT, " +
                                                                  "[state_description] NVARCHAR(255), " +
                                                                  "[range_min] NVARCHAR(255), " +
                                                                  "[range_max] NVARCHAR(255), " +
                                                                  "[color] NVARCHAR(7) " +
                                                                  ");";
                                            command.ExecuteNonQuery();

                                            // The UNIQUE constraint allows each state value only
                                            // once, so inserting a second row with state 1, 2 or 3
                                            // fails.
                                            command.CommandText = "ALTER TABLE delaytrafficlight " +
                                                                  "ADD CONSTRAINT unique_state UNIQUE (state);";
                                            command.ExecuteNonQuery();

                                            command.CommandText = "CREATE INDEX [IX_delaytrafficlight_id_state] ON [delaytrafficlight] ([state] ASC);";
                                            command.ExecuteNonQuery();

                                            // Seeds three rows whose bounds are stored as text:
                                            // 0.00–5.00, 5.01–8.00 and 8.01–9999.99, each with a
                                            // hex colour. Because range_min and range_max are
                                            // NVARCHAR, comparing them as strings orders "10.00"
                                            // before "5.00", so readers have to convert them to
                                            // numbers before comparing.
                                            command.CommandText = "INSERT INTO [delaytrafficlight] ([state],[state_description],[range_min],[range_max],[color]) VALUES (1, N'A tiempo', N'0.00', N'5.00', N'#008000');" +
                                                "INSERT INTO [delaytrafficlight] ([state],[state_description],[range_min],[range_max],[color]) VALUES (2, N'Pendiente', N'5.01', N'8.00', N'#FFFF00');" +
                                                "INSERT INTO [delaytrafficlight] ([state],[state_description],[range_min],[range_max],[color]) VALUES (3, N'Demorado', N'8.01', N'9999.99', N'#FF0000');";
                                            command.ExecuteNonQuery();
                                            break;
                                        }
                                }
                        }
                    }
                }

                // Reached only after both phases finish. true does not distinguish between
                // creating objects and finding them already present.
                return true;
            }
            catch (Exception ex)
            {
                // Logs any exception as critical with its message, including SQL errors from the
                // CREATE statements and a missing connection-string key, and reports false.
                // Objects created before the failure remain, and the next call resumes because
                // existing tables are skipped.
                _logger.LogCritical(ex, "CheckCreateBdOrdersAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}",
                                       ex.Message, guid, ip, path);
                return false;
            }
        }
    }
}
