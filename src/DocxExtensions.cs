/*
 * Formats amounts in millions with two decimals, and nullable dates as short strings, returning a
 * caller-given fallback when a value is missing or not numeric.
 */
using cz.belletix.isor.Utils;

using System;

namespace EDL.Export
{
  public static class DocxExtensions
  {
    public static string GetNumber(this object aNumber, string nullValue = "0", bool aWithBracket = false)
    {
      // For example, 1234567 becomes Math.Round(1.234567, 2) = 1.23 before it is formatted.
      if (aNumber == null || !Format.IsValidNumber(aNumber.ToString())) return nullValue;
      else if (aWithBracket) return "(" + Format.NumberToString(Math.Round(Convert.ToDouble(aNumber) / 1000000, 2), 2) + ")";
      else return Format.NumberToString(Math.Round(Convert.ToDouble(aNumber) / 1000000, 2), 2);
    }

    public static string GetNumberR(this object aNumber, string nullValue = "0", bool aWithBracket = false)
    {
      return aNumber.GetNumber(nullValue, aWithBracket).Replace(',', '.');
    }

    public static string GetShortDate(this DateTime? date, string nullValue = "N/A")
    {
      return date.HasValue ? Format.DateToStringShort(date.Value) : nullValue;
    }
  }
}
