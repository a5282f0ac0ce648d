/*
 * Checks the EDL limit export against the database sample: each test renders one or more limits
 * into a Word body, turns every table into pipe-joined row strings with Rows, and compares them
 * with the expected text. Each limit gives two tables, a key/value header table at an even index
 * followed by a detail table whose first row is skipped. The tests cover one limit, several
 * limits, and the limits of a procedure written into a document the caller supplies.
 */
using System.Linq;

using DocumentFormat.OpenXml.Wordprocessing;

using Xunit;

using static EDL.Export.Tests.DocxManagerTests;

namespace EDL.Export.Tests
{
  /// <summary>
  /// Reads the sample of db/sample.sql, which db/setup.sh loads.
  /// </summary>
  public class EdlLimitDetailExportTests
  {
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own exporter.
    /// </summary>
    private readonly EdlLimitDetailExport mExport = new EdlLimitDetailExport();

    [Fact]
    public void OneLimitVersionIsExported()
    {
      Body lBody = Read(mExport.GetEdlExport(1));

      Assert.DoesNotContain("#", lBody.InnerText);
      var lTables = lBody.Elements<Table>().Select(Rows).ToList();
      // Row 7 of the header table holds the restrictions text. The detail rows are grouped into
      // approved and in-process lines, each group ends with its own total, and the grand total
      // comes last.
      Assert.Equal(new[] { "GCC name|Alpha Holding", "Limit UID|6f1c2a7e-0000-4000-8000-000000000001", "Approval date|15.03.2025", "Existing limit (EUR m)|12.50",
        "Change (EUR m)|2.50", "New limit (EUR m)|15.00", "Actual ARL (EUR m)|9.88", "EDL restrictions and conditions|Collateral required" }, lTables[0]);
      Assert.Equal(new[] {
        "Approved|Alpha Group|Alpha a.s.|C-001|4|10.03.2025|Loan|NWU1|5.00|1.00|6.00|Positive|4.00|0.50|4.50",
        "||Alpha Leasing s.r.o.|C-002|5|N/A|Leasing|NWU2|3.00|0.00|3.00|N/A|2.00|0.00|2.00",
        "Approved total||||||||8.00|1.00|9.00||6.00|0.50|6.50",
        "In-process|Alpha Group|Alpha Trade a.s.|C-003|4|01.04.2025|Guarantee|NWU1|0.00|0.75|0.75|Positive with conditions|0.00|0.25|0.25",
        "In-process total||||||||0.00|0.75|0.75||0.00|0.25|0.25",
        "Total||||||||8.00|1.75|9.75||6.00|0.75|6.75" }, lTables[1].Skip(1));
    }

    [Fact]
    public void SeveralLimitsAreMergedInOrder()
    {
      Body lBody = Read(mExport.GetEdlExport(new long[] { 200, 100 }));

      Assert.DoesNotContain("#", lBody.InnerText);
      var lTables = lBody.Elements<Table>().Select(Rows).ToList();
      // Every second table, starting at index 0, is a header table, and its first row names the
      // GCC.
      Assert.Equal(new[] { "GCC name|Alpha Holding", "GCC name|Alpha Holding 2024", "GCC name|Beta Trading" }, lTables.Where((t, i) => i % 2 == 0).Select(t => t[0]));
      // The snapshot has no drawdowns and Beta Trading no approved one: their rows are gone.
      Assert.Equal(new[] { "Total||||||||0.00|0.00|0.00||0.00|0.00|0.00" }, lTables[3].Skip(1));
      Assert.Equal(new[] { "In-process", "In-process total", "Total" }, lTables[5].Skip(1).Select(r => r.Split('|')[0]));
      // Three limit blocks give two page breaks.
      Assert.Equal(2, lBody.Descendants<Break>().Count(b => b.Type?.Value == BreakValues.Page));
    }

    [Fact]
    public void ProcedureLimitsGoIntoTheSuppliedDocument()
    {
      WordDocument lWord = new WordDocument("Templ_EDL_Export");
      lWord.CreateWord();
      lWord.AddText("ED008", "Supplied text");
      Body lBody = Read(mExport.GetEdlExportByEssProcId(500, lWord.GetDocxFile()));

      Assert.DoesNotContain("#", lBody.InnerText);
      var lTables = lBody.Elements<Table>().Select(Rows).ToList();
      Assert.Equal(new[] { "GCC name|Alpha Holding", "GCC name|Beta Trading" }, lTables.Where((t, i) => i % 2 == 0).Select(t => t[0]));
      // Text written at ED008 in the supplied document comes before the limit's own restrictions
      // text in that cell.
      Assert.Equal("EDL restrictions and conditions|Supplied textCollateral required", lTables[0][7]);
      Assert.Equal("EDL restrictions and conditions|None", lTables[2][7]);
      // An unknown procedure id gives an empty result, even when no document is passed.
      Assert.Empty(mExport.GetEdlExportByEssProcId(999, null));
    }
  }
}
