using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;

namespace VallaRix.Classes;

public class TableSynchronizer
{
    private readonly string _sourceConnectionString;
    private readonly string _destinationConnectionString;

    private readonly ILogger<TableSynchronizer> _logger;

    private readonly IConfiguration _configuration;
    private readonly PublicVariables _publicVariables;
    private readonly IContextService _contextService;

    public TableSynchronizer(ILogger<TableSynchronizer> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService)
    {
        _logger = logger;
        _configuration = configuration;
        _publicVariables = publicVariables;
        _contextService = contextService;
        // Asignación de las cadenas de conexión usando la configuración

        var sourceConnectionString = _configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";";
        // The fallback names apply only when the key is absent. A missing MSSqlConnection key
        // makes TrimEnd throw here, in the constructor.
        var sourceDbName = _configuration["PdvDbName"] ?? "BdPdv";
        sourceConnectionString += $"Database={sourceDbName}";

        var destinationConnectionString = _configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";";
        var destinationDbName = _configuration["OrdersDbName"] ?? "BDOrders_Pdv";
        destinationConnectionString += $"Database={destinationDbName}";

        _sourceConnectionString = sourceConnectionString;
        _destinationConnectionString = destinationConnectionString;
    }

    public async Task EnsureTableStructureAsync(string tableName)
    {
        // Verificar si la tabla existe en la base de datos de destino
        var tableExists = await TableExistsInDestinationAsync(tableName);

        // Si la tabla no existe, la creamos en la base de datos de destino
        if (!tableExists)
        {
            // Creation failures are swallowed below. An empty script is skipped, so a table the
            // source lacks produces a warning, not an exception.
            await CreateTableInDestinationAsync(tableName);
        }
        else
        {

             // Si la tabla existe, verificamos si la estructura es la misma
            await SynchronizeTableStructureAsync(tableName);

        }
    }

    private async Task<bool> TableExistsInDestinationAsync(string tableName)
    {
        var path = _contextService.Path;
        var guid = _contextService.Guid;
        var ip = _contextService.Ip;

        // Verifica si la tabla existe en la base de datos de destino
        try
        {
            await using var connection = new SqlConnection(_destinationConnectionString);
            {

                await using var command = new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TableName AND TABLE_SCHEMA = 'dbo'", connection);
                {

                    command.Parameters.AddWithValue("@TableName", tableName);
                    await connection.OpenAsync();
                    var result = await command.ExecuteScalarAsync();
                    // COUNT(*) always returns an int, so the cast holds on success. Any failure,
                    // including a lost connection, is logged and treated as "missing", which sends
                    // the caller down the create path.
                    return (int)(result ?? false) > 0; // Retornar verdadero si existe
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "TableExistsInDestinationAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return false; // Retornar false en caso de error
        }
    }



    private async Task CreateTableInDestinationAsync(string tableName)
    {
        // Obtener la estructura de la tabla en la base de datos de origen
        var createScript = await GenerateCreateTableScriptAsync(tableName);

        // Ejecutar la sentencia de creación de la tabla en la base de datos de destino
        await ExecuteCommandInDestinationAsync(createScript);
    }

    private async Task SynchronizeTableStructureAsync(string tableName)
    {
        // Obtener las columnas faltantes
        var missingColumns = await GetMissingColumnsAsync(tableName);

        // Si faltan columnas, generar la sentencia ALTER TABLE
        foreach (var column in missingColumns)
        {
            // Each missing column is added in its own command and transaction. A failure on one is
            // logged and the rest still run, so the table can end up partly synchronized.
            var alterTableQuery = $"ALTER TABLE [{tableName.Replace("]", "]]")}] ADD {column}";
            await ExecuteCommandInDestinationAsync(alterTableQuery);
        }
    }



    /// <summary>
    /// The script is built on the server as one string: "CREATE TABLE [dbo].[T] (" plus each column
    /// joined with ", ", with STUFF cutting the leading two characters, then ")". For example,
    /// columns Id int NOT NULL and Name varchar(50) give "CREATE TABLE [dbo].[T] ([Id] int NOT
    /// NULL, [Name] varchar(50))".
    /// </summary>
    private async Task<string> GenerateCreateTableScriptAsync(string tableName)
    {
        var path = _contextService.Path;
        var guid = _contextService.Guid;
        var ip = _contextService.Ip;

        // Aquí puedes usar `INFORMATION_SCHEMA` para obtener la estructura de la tabla en origen
        const string query = @"SELECT
    'CREATE TABLE [' + TABLE_SCHEMA + '].[' + TABLE_NAME + '] (' +
    STUFF((
        SELECT
            ', [' + COLUMN_NAME + '] ' +
            CASE
                WHEN DATA_TYPE IN ('text', 'ntext') THEN
                    -- Reemplazamos 'text' y 'ntext' por 'varchar(max)' o 'nvarchar(max)'
                    CASE
                        WHEN DATA_TYPE = 'text' THEN 'varchar(max)'
                        WHEN DATA_TYPE = 'ntext' THEN 'nvarchar(max)'
                    END
                WHEN DATA_TYPE IN ('char', 'nchar', 'binary') THEN
                    -- Los tipos de tamaño fijo conservan su tamaño
                    DATA_TYPE + '(' + CAST(CHARACTER_MAXIMUM_LENGTH AS VARCHAR) + ')'
                WHEN DATA_TYPE IN ('varchar', 'varbinary') THEN
                    -- Si el tipo es 'varchar' o 'varbinary', tratamos el tamaño correctamente
                    DATA_TYPE + '(' +
                    CASE
                        WHEN CHARACTER_MAXIMUM_LENGTH = -1 THEN 'max'
                        WHEN CHARACTER_MAXIMUM_LENGTH IS NOT NULL THEN CAST(CHARACTER_MAXIMUM_LENGTH AS VARCHAR)
                        ELSE '255'  -- Si no tiene tamaño definido, asignamos un tamaño por defecto
                    END + ')'
                WHEN DATA_TYPE = 'nvarchar' THEN
                    'nvarchar(' +
                    CASE
                        WHEN CHARACTER_MAXIMUM_LENGTH = -1 THEN 'max'
                        WHEN CHARACTER_MAXIMUM_LENGTH IS NOT NULL THEN CAST(CHARACTER_MAXIMUM_LENGTH AS VARCHAR)
                        ELSE '255'  -- Si no tiene tamaño definido, asignamos un tamaño por defecto
                    END + ')'
                WHEN DATA_TYPE IN ('decimal', 'numeric') THEN
                    DATA_TYPE + '(' + CAST(NUMERIC_PRECISION AS VARCHAR) + ',' + CAST(NUMERIC_SCALE AS VARCHAR) + ')'
                ELSE DATA_TYPE
            END +
            CASE
                WHEN IS_NULLABLE = 'NO' THEN ' NOT NULL'
                ELSE ''
            END
        FROM INFORMATION_SCHEMA.COLUMNS C
        WHERE C.TABLE_NAME = T.TABLE_NAME AND C.TABLE_SCHEMA = T.TABLE_SCHEMA
        FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 2, '') + ')'
FROM INFORMATION_SCHEMA.TABLES T
WHERE TABLE_NAME = @TableName;";

        try
        {
            await using var connection = new SqlConnection(_sourceConnectionString);
            {

                await using var command = new SqlCommand(query, connection);
                {

                    command.Parameters.AddWithValue("@TableName", tableName);
                    await connection.OpenAsync();
                    var result = await command.ExecuteScalarAsync();
                    // If the source has no such table the scalar is null, and the cast yields a
                    // null script, which the execute step skips as blank. Unlike the other
                    // queries, this lookup has no schema filter, so a name present in several
                    // schemas yields the first row found.
                    return (string)result;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "GenerateCreateTableScriptAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return string.Empty;
        }
    }

    private async Task<List<string>> GetMissingColumnsAsync(string tableName)
    {
        var path = _contextService.Path;
        var guid = _contextService.Guid;
        var ip = _contextService.Ip;

        var missingColumns = new List<string>();

        try
        {
            // Obtener estructura de tablas en origen
            var sourceColumns = new List<string>();
            var sourceColumnNames = new List<string>();
            var destinationColumns = new List<string>();

            await using var sourceConnection = new SqlConnection(_sourceConnectionString);
            {

                await using var sourceCommand = new SqlCommand(@"
            SELECT COLUMN_NAME, DATA_TYPE,
                   IS_NULLABLE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE
            FROM INFORMATION_SCHEMA.COLUMNS
            WHERE TABLE_NAME = @TableName AND TABLE_SCHEMA = 'dbo'", sourceConnection);
                {

                    sourceCommand.Parameters.AddWithValue("@TableName", tableName);
                    await sourceConnection.OpenAsync();
                    await using var reader = await sourceCommand.ExecuteReaderAsync();
                    {

                        while (await reader.ReadAsync())
                        {
                            sourceColumnNames.Add(reader["COLUMN_NAME"].ToString());
                            sourceColumns.Add(GenerateColumnDefinition(reader));
                        }
                    }
                }
            }

            // Obtener estructura de tablas en destino
            await using var destinationConnection = new SqlConnection(_destinationConnectionString);
            {

                await using var destinationCommand = new SqlCommand(@"
            SELECT COLUMN_NAME, DATA_TYPE,
                   IS_NULLABLE, CHARACTER_MAXIMUM_LENGTH
            FROM INFORMATION_SCHEMA.COLUMNS
            WHERE TABLE_NAME = @TableName AND TABLE_SCHEMA = 'dbo'", destinationConnection);
                {

                    destinationCommand.Parameters.AddWithValue("@TableName", tableName);
                    await destinationConnection.OpenAsync();
                    await using var reader = await destinationCommand.ExecuteReaderAsync();
                    {

                        while (await reader.ReadAsync())
                        {
                            destinationColumns.Add(reader["COLUMN_NAME"].ToString());
                        }
                    }
                }
            }

            // Comparar columnas y generar definiciones faltantes
            for (var i = 0; i < sourceColumns.Count; i++)
            {
                // Names are compared with List.Contains, which is ordinal and case-sensitive. A
                // column that differs only in letter case is treated as missing and an ADD is
                // attempted.
                if (!destinationColumns.Contains(sourceColumnNames[i]))
                {
                    missingColumns.Add(sourceColumns[i]);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "GetMissingColumnsAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            // Any error in reading either side yields an empty list, so the caller makes no
            // changes rather than partial ones.
            return [];
        }

        return missingColumns;
    }


    /// <summary>
    /// This builds the ALTER TABLE column text, which differs from the create script: length is
    /// copied as read, and text and ntext stay as they are. For example, Name nvarchar length 50
    /// nullable gives "[Name] nvarchar(50)".
    /// </summary>
    private string GenerateColumnDefinition(SqlDataReader reader)
    {
        var columnName = reader["COLUMN_NAME"].ToString();
        var dataType = reader["DATA_TYPE"].ToString();
        var isNullable = reader["IS_NULLABLE"].ToString();
        // A missing length comes back as DBNull, whose ToString is empty, so no size is appended.
        // A length of -1 (the MAX types) is emitted as "(max)".
        var maxLength = reader["CHARACTER_MAXIMUM_LENGTH"]?.ToString();

        // Asegurarse de que el tipo no sea 'text' o 'ntext', si es así, no se debe especificar tamaño
        var columnDefinition = $"[{columnName.Replace("]", "]]")}] {dataType}";

        // Si no es 'text' o 'ntext', y el tamaño está definido, agregar el tamaño
        if (!string.IsNullOrEmpty(maxLength) && !new[] { "text", "ntext" }.Contains(dataType))
        {
            columnDefinition += maxLength == "-1" ? "(max)" : $"({maxLength})";
        }

        // decimal y numeric conservan su precisión y escala
        if (dataType is "decimal" or "numeric")
        {
            columnDefinition += $"({reader["NUMERIC_PRECISION"]},{reader["NUMERIC_SCALE"]})";
        }

        // Agregar 'NOT NULL' si no es nullable
        if (isNullable == "NO")
        {
            columnDefinition += " NOT NULL";
        }

        return columnDefinition;
    }

    private async Task ExecuteCommandInDestinationAsync(string commandText)
    {
        if (string.IsNullOrWhiteSpace(commandText))
        {
            _logger.LogWarning("Command text is null or empty. Skipping execution.");
            return; // Salir si el texto del comando es inválido
        }

        var path = _contextService.Path;
        var guid = _contextService.Guid;
        var ip = _contextService.Ip;

        // This is declared outside the try so the catch can see whether the transaction was
        // started before the failure.
        SqlTransaction transaction = null;

        try
        {
            await using var connection = new SqlConnection(_destinationConnectionString);

            await connection.OpenAsync();

            // The transaction wraps a single statement. Rollback in the catch only matters when
            // ExecuteNonQuery fails after BeginTransaction succeeded.
            transaction = (SqlTransaction)await connection.BeginTransactionAsync();

            await using var command = new SqlCommand(commandText, connection, transaction);

            await command.ExecuteNonQueryAsync();

            // Errors are logged but not rethrown, so callers cannot tell a failed DDL statement
            // from a successful one.
            await transaction.CommitAsync();
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "ExecuteCommandInDestinationAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);

            // Intentar hacer rollback si ocurre un error
            if (transaction != null)
            {
                try
                {
                    await transaction.RollbackAsync();
                }
                catch (Exception rollbackEx)
                {
                    _logger.LogError(rollbackEx, "Error al revertir la transacción: {rollbackEx} -- SessionID: {guid} ip: {ip} path: {path}", rollbackEx.Message, guid, ip, path);
                }
            }
        }
    }

    private async Task<bool> IsConnectionValidAsync(string connectionString)
    {
        // Verifica si la conexión es válida
        try
        {
            await using var connection = new SqlConnection(connectionString);

            await connection.OpenAsync();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to validate connection.");
            return false;
        }
    }



    public async Task SyncStoredProceduresAsync(string procName)
    {
        // Obtener el procedimiento de la base de datos
        await SyncProcedureAsync(_sourceConnectionString, _destinationConnectionString, procName);
    }


    // Método para obtener el código fuente del procedimiento
    private async Task<string> GetProcedureDefinitionAsync(string connectionString, string procName)
    {
        // Only sys.objects of type 'P' are matched, and the lookup is by name alone, not schema.
        // The first row returned by ExecuteScalar wins if several schemas hold the same name.
        const string query = @"
        SELECT sm.definition
        FROM sys.objects o
        INNER JOIN sys.sql_modules sm ON o.object_id = sm.object_id
        WHERE o.type = 'P' AND o.name = @ProcName";

        await using var connection = new SqlConnection(connectionString);
        {
            await using var command = new SqlCommand(query, connection);
            {
                command.Parameters.AddWithValue("@ProcName", procName);
                await connection.OpenAsync();
                var result = await command.ExecuteScalarAsync();
                return result?.ToString() ?? string.Empty;
            }
        }
    }

    // Método para eliminar y recrear el procedimiento almacenado
    private async Task SyncProcedureAsync(string sourceConnectionString, string destinationConnectionString, string procName)
    {
        var procedureDefinition = await GetProcedureDefinitionAsync(sourceConnectionString, procName);

        // An empty definition means the source has no procedure of type 'P' by that name.
        // Returning here leaves any existing copy in the destination untouched.
        if (string.IsNullOrEmpty(procedureDefinition))
        {
            Console.WriteLine($"El procedimiento {procName} no existe en la base de datos.");
            return;
        }

        // Eliminar el procedimiento en la base de datos de destino si ya existe
        var dropProcQuery =
            "IF EXISTS (SELECT * FROM sys.objects WHERE type = 'P' AND name = @ProcName) BEGIN DECLARE @DropSql nvarchar(max) = N'DROP PROCEDURE ' + QUOTENAME(@ProcName); EXEC sp_executesql @DropSql; END;";

        // Drop and create share one connection and one transaction, so if the definition fails to
        // run after the drop, the drop is rolled back and the destination keeps its copy.
        await using var connection = new SqlConnection(destinationConnectionString);
        {

            await connection.OpenAsync();
            await using var transaction = (SqlTransaction)await connection.BeginTransactionAsync();

            await using (var command = new SqlCommand(dropProcQuery, connection, transaction))
            {
                command.Parameters.AddWithValue("@ProcName", procName);
                await command.ExecuteNonQueryAsync();
            }

            // Crear el procedimiento en la base de datos de destino
            await using (var command = new SqlCommand(procedureDefinition, connection, transaction))
            {
                await command.ExecuteNonQueryAsync();
            }

            await transaction.CommitAsync();

            Console.WriteLine($"Procedimiento almacenado {procName} sincronizado en la base de datos de destino.");
        }
    }
}
