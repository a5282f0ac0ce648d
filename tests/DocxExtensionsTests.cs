/*
 * Checks the display helpers on fixed values: 1234567 gives 1,23 (millions, two places), bracketed
 * on request; null gives 0, non-number text the fallback, and a null date N/A.
 */
using System;

using EDL.Export;

using Xunit;

namespace EDL.Export.Tests
{
  public class DocxExtensionsTests
  {
    [Fact]
    public void AmountsAreShownInMillionsAndDatesShort()
    {
      Assert.Equal("1,23", 1234567m.GetNumber());
      Assert.Equal("(1,23)", 1234567.GetNumber(aWithBracket: true));
      Assert.Equal("1 234.57", 1234567890m.GetNumberR());
      Assert.Equal("0", ((object)null).GetNumberR());
      Assert.Equal("-", "abc".GetNumber("-"));
      Assert.Equal("13.12.2026", ((DateTime?)new DateTime(2026, 12, 13)).GetShortDate());
      Assert.Equal("N/A", ((DateTime?)null).GetShortDate());
    }
  }
}
