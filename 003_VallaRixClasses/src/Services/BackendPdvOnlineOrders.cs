/*
 * Reads PLUs, preset boards and board names from the POS database. Each method runs one
 * parameterized query through the base class's ReadAsync, with a new POS connection and a row
 * mapper. A failed read comes back as null.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using VallaRix.Interfaces;
using VallaRix.Models;

namespace VallaRix.Services;

public class BackendPdvOnlineOrders : OnlineOrdersService, IBackendPdvOnlineOrders
{
    private const string PluColumns = "SELECT [PdvPlu_Cve], [PdvPlu_Des], [PdvPlu_Pre], [PdvPlu_Tip], [PdvPlu_Cat], [PdvPlu_Sub], [PdvPlu_Iva], [PdvPlu_Mod] FROM [dbo].[PdvPlu] ";

    public BackendPdvOnlineOrders(ILogger<BackendPdvOnlineOrders> logger, IConfiguration configuration) : base(logger, configuration)
    {
    }

    /// <summary>
    /// The category and price filters apply to whichever type is asked, and type 3 is read as type
    /// 0, so it lists products. An empty plu becomes %, and a null category becomes "". An amount
    /// that does not parse leaves maxPrice 0, so "abc" sets no price limit.
    /// </summary>
    public Task<List<PLUVista>> ReadPlusAsync(string plu, int type, string category, string amount, string mods)
    {
        decimal.TryParse(amount, out var maxPrice);
        // Mods "1" lets [PdvPlu_Mod] be up to 1, so modifiers are included, while any other value
        // allows only 0. plu goes to LIKE as given, so any wildcards in it apply.
        return ReadAsync(PdvConnection(),
            PluColumns + "WHERE [PdvPlu_Act] = 1 AND [PdvPlu_Tip] = @Tip AND [PdvPlu_Cve] LIKE @Plu AND [PdvPlu_Mod] <= @Mods " +
            "AND (@Category = '' OR [PdvPlu_Cat] = @Category) AND (@MaxPrice = 0 OR [PdvPlu_Pre] <= @MaxPrice) ORDER BY [PdvPlu_Cve];",
            ReadPlu,
            ("@Tip", type == 3 ? 0 : type), ("@Plu", string.IsNullOrEmpty(plu) ? "%" : plu), ("@Mods", mods == "1" ? 1 : 0),
            ("@Category", category ?? ""), ("@MaxPrice", maxPrice));
    }

    public Task<List<PLUVista>> ReadSpecialPlusAsync() =>
        ReadAsync(PdvConnection(), PluColumns + "WHERE [PdvPlu_Act] = 1 AND [PdvPlu_Tip] = 3 ORDER BY [PdvPlu_Cve];", ReadPlu);

    /// <summary>
    /// The inner join leaves out board keys whose PLU has no PdvPlu row. A NULL in any column but
    /// the color makes GetString throw, and the whole read returns null.
    /// </summary>
    public Task<List<ItemTableroVistaAndroid>> ReadPresetsAsync(string tableroId, int board) =>
        ReadAsync(PdvConnection(),
            "SELECT d.[PdvTab_Cve], d.[PdvTabDet_Pan], d.[PdvTabDet_Pos], d.[PdvPlu_Cve], p.[PdvPlu_Des], p.[PdvPlu_Pre], d.[PdvTabDet_Col] " +
            "FROM [dbo].[PdvTabDet] d INNER JOIN [dbo].[PdvPlu] p ON p.[PdvPlu_Cve] = d.[PdvPlu_Cve] " +
            "WHERE d.[PdvTab_Cve] = @Board AND d.[PdvTabDet_Pan] = @Panel ORDER BY d.[PdvTabDet_Pos];",
            reader => new ItemTableroVistaAndroid
            {
                Board = reader.GetString(0),
                Panel = reader.GetInt32(1),
                Position = reader.GetInt32(2),
                Plu = reader.GetString(3),
                Description = reader.GetString(4),
                Price = reader.GetDecimal(5),
                Color = reader[6] as string
            },
            ("@Board", tableroId), ("@Panel", board));

    public Task<List<TableroVistaCatalogo>> ReadPresetsCatalogAsync(string tableroId) =>
        ReadAsync(PdvConnection(), "SELECT [PdvTab_Cve], [PdvTab_Des] FROM [dbo].[PdvTab] WHERE [PdvTab_Cve] LIKE @Board ORDER BY [PdvTab_Cve];",
            reader => new TableroVistaCatalogo { Id = reader.GetString(0), Description = reader.GetString(1) },
            ("@Board", string.IsNullOrEmpty(tableroId) ? "%" : tableroId));

    /// <summary>
    /// The column order must match PluColumns.
    /// </summary>
    private static PLUVista ReadPlu(Microsoft.Data.SqlClient.SqlDataReader reader) => new()
    {
        Plu = reader.GetString(0),
        Description = reader.GetString(1),
        Price = reader.GetDecimal(2),
        Type = reader.GetInt32(3),
        Category = reader[4] as string,
        SubCategory = reader[5] as string,
        TaxTable = reader[6] as string,
        Modifier = reader.GetBoolean(7)
    };
}
