namespace TestOrdersAPIv1;

/// <summary>
/// Module of the strings FrmTxb shows: the last request and reply, what the API's routes answered
/// and the key. The sales types, tax table and order types have no route in this version of the
/// API, so they stay empty.
/// </summary>
internal static class SubsVars
{
    public static string mStrJsonRequest;
    public static string mStrJsonResponse;
    public static string mStrTpoVtaJSON;
    public static string mStrTabIvaJSON;
    public static string mStrCatPluJSON;
    public static string mApiKey;
    public static string mStrCatEmpJSON;
    public static string mStrTpoOrdJSON;
    public static string mStrOrdLocJSON;
}
