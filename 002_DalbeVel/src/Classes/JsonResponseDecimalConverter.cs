using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DalbeVel.Classes;

/// <summary>
/// Writes decimals with two places, whatever scale the database gave them (DECIMAL(18,4) reads as
/// 12.5000); reads them as numbers or as strings.
/// </summary>
public class JsonResponseDecimalConverter : JsonConverter<decimal>
{
    public override decimal Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        reader.TokenType == JsonTokenType.String
            ? decimal.Parse(reader.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture)
            : reader.GetDecimal();

    public override void Write(Utf8JsonWriter writer, decimal value, JsonSerializerOptions options) =>
        writer.WriteNumberValue(decimal.Round(value, 2, MidpointRounding.AwayFromZero) + 0.00m);
}
