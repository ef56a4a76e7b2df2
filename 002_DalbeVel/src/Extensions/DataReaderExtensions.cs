/*
 * Reads IDataReader columns by name or ordinal without failing on database nulls. DBNull, or any
 * exception such as an unknown column or a failed conversion, yields empty text, zero or the
 * caller's fallback, and other values go through the Visual Basic Conversions routines. Two
 * further helpers prepare strings for SQL text.
 */
using Microsoft.VisualBasic.CompilerServices;
using System.Data;

namespace DalbeVel.Extensions;

/// <summary>
/// Methods to handle datareader.null values in c#
/// </summary>
internal static class DataReaderExtensions
{
	/// <summary>
	/// Reads the null as empty string.
	/// </summary>
	/// <param name="reader">The reader.</param>
	/// <param name="fieldName">Name of the field.</param>
	/// <returns></returns>
	public static string ReadNullAsEmptyString(this IDataReader reader, string fieldName)
	{
		try
		{
			if (reader[fieldName] is DBNull)
			{
				return string.Empty;
			}
			else
			{
				return Conversions.ToString(reader[fieldName]);
			}
		}
		catch (Exception ex)
		{
			// The catch also covers an unknown field name, so a misspelled column reads as empty
			// instead of raising an error.
			return string.Empty;
		}
	}

	/// <summary>
	/// Reads the null as zero integer.
	/// </summary>
	/// <param name="reader">The reader.</param>
	/// <param name="fieldName">Name of the field.</param>
	/// <returns></returns>
	public static int ReadNullAsZeroInteger(this IDataReader reader, string fieldName, int returnData = 0)
	{
		try
		{
			if (reader[fieldName] is DBNull)
			{
				return returnData;
			}
			else
			{
				// Conversions.ToInteger rounds fractional values to the nearest even integer, so
				// 2.5 reads as 2 and 3.5 as 4; text such as "12" is parsed.
				return Conversions.ToInteger(reader[fieldName]);
			}
		}
		catch (Exception ex)
		{
			return returnData;
		}
	}


	/// <summary>
	/// Reads the null as zero decimal.
	/// </summary>
	/// <param name="reader">The reader.</param>
	/// <param name="fieldName">Name of the field.</param>
	/// <returns></returns>
	public static decimal ReadNullAsZeroDecimal(this IDataReader reader, string fieldName, decimal returnData = 0)
	{
		try
		{
			if (reader[fieldName] is DBNull)
			{
				return returnData;
			}
			else
			{
				return Conversions.ToDecimal(reader[fieldName]);
			}
		}
		catch (Exception ex)
		{
			return returnData;
		}
	}

	public static string ReadStringOrEmpty(this IDataReader reader, int fieldOrdinal, string returndata = "")
	{
		try
		{
			if (reader[fieldOrdinal] is DBNull)
			{
				return returndata;
			}
			else
			{
				return Conversions.ToString(reader[fieldOrdinal]);
			}
		}
		catch (Exception ex)
		{
			return returndata;
		}
	}

	public static int ReadIntegerOrZero(this IDataReader reader, int fieldOrdinal, int returndata = 0)
	{
		try
		{
			if (reader[fieldOrdinal] is DBNull)
			{
				return returndata;
			}
			else
			{
				return Conversions.ToInteger(reader[fieldOrdinal]);
			}
		}
		catch (Exception ex)
		{
			return returndata;
		}
	}

	public static decimal ReadDecimalOrZero(this IDataReader reader, int fieldOrdinal, decimal returnData = 0)
	{
		try
		{
			if (reader[fieldOrdinal] is DBNull)
			{
				return returnData;
			}
			else
			{
				return Conversions.ToDecimal(reader[fieldOrdinal]);
			}
		}
		catch (Exception ex)
		{
			return returnData;
		}
	}

	/// <summary>
	/// Unless a fallback is passed, DBNull or a failed read returns default(DateTime), which is
	/// DateTime.MinValue.
	/// </summary>
	public static DateTime ReadDateTimeOr19000101(this IDataReader reader, int fieldOrdinal, DateTime returndata = new DateTime())
	{
		try
		{
			if (reader[fieldOrdinal] is DBNull)
			{
				return returndata;
			}
			else
			{
				return Conversions.ToDate(reader[fieldOrdinal]);
			}
		}
		catch (Exception ex)
		{
			return returndata;
		}
	}

	public static object PrepMySQLString(string str)
    {
        if (string.IsNullOrEmpty(str))
            str = string.Empty;
        // Only null changes, to empty; the text is returned unquoted and unescaped.
        return str;
    }

    public static object PreparaStr(string str)
    {
        if (string.IsNullOrEmpty(str))
            str = string.Empty;
        // Single quotes are doubled and the result is wrapped in quotes, so O'Brien becomes
        // 'O''Brien', and null or empty becomes ''.
        return "'" + str.Replace("'", "''") + "'";
    }
}
