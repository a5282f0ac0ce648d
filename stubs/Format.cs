// Stand-in for the maker's cz.belletix.isor.Utils.Format, which can't be had: the Czech number
// and date forms that DocxExtensions calls.
using System;
using System.Globalization;

namespace cz.belletix.isor.Utils
{
  public static class Format
  {
    private static readonly NumberFormatInfo mNumberFormat = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = " " };

    public static bool IsValidNumber(string aText)
    {
      return double.TryParse(aText, NumberStyles.Any, CultureInfo.CurrentCulture, out _);
    }

    /// <summary>
    /// For example 1234.5 with two decimals gives "1 234,50".
    /// </summary>
    public static string NumberToString(double aNumber, int aDecimals)
    {
      return aNumber.ToString("N" + aDecimals, mNumberFormat);
    }

    public static string DateToStringShort(DateTime aDate)
    {
      return aDate.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
    }
  }
}
