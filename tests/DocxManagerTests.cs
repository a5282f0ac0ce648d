/*
 * Tests the Word editing layer through both entry points: DocxManager, which addresses each open
 * document by the session id string that OpenWord or CreateWord returns, and WordDocument, which
 * holds one document itself. Most tests open Fixture.docx, apply edits, then read the bytes from
 * GetDocxFile back with the OpenXml SDK and compare paragraph texts, table rows flattened by Rows,
 * styles, borders and footer text. Content added at a placemark lands before it in call order, so
 * the expected lists show additions in order, followed by the placemark paragraph that is still
 * there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using cz.ctgroup.OpenXML.LibXLSX;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NORSATIX.Isor.Common.WordUtility;

using Xunit;

using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using E = cz.ctgroup.LibOpenXML.DocxElement;

namespace EDL.Export.Tests
{
  /// <summary>
  /// Each test edits Fixture.docx, whose placemarks, tables, bookmarks and footer it names.
  /// </summary>
  public class DocxManagerTests
  {
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets fresh fixture bytes and a
    /// manager with no sessions left over from other tests.
    /// </summary>
    private readonly byte[] mFixture = File.ReadAllBytes("Fixture.docx");
    private readonly DocxManager mManager = new DocxManager();

    /// <summary>
    /// Opened read-only over a memory stream, so nothing is written back to the bytes under test.
    /// </summary>
    private static WordprocessingDocument Open(byte[] aFile)
    {
      return WordprocessingDocument.Open(new MemoryStream(aFile), false);
    }

    internal static Body Read(byte[] aFile)
    {
      return Open(aFile).MainDocumentPart.Document.Body;
    }

    /// <summary>
    /// Gives one string per row, with the cell texts joined by '|', so empty cells show as nothing
    /// between bars, as in 'r1||'.
    /// </summary>
    internal static List<string> Rows(Table aTable)
    {
      return aTable.Elements<TableRow>().Select(r => string.Join("|", r.Elements<TableCell>().Select(c => c.InnerText))).ToList();
    }

    /// <summary>
    /// Single throws when no paragraph or more than one has exactly this text, so every text looked
    /// up must be unique in the result.
    /// </summary>
    private static Paragraph Find(Body aBody, string aText)
    {
      return aBody.Descendants<Paragraph>().Single(p => p.InnerText == aText);
    }

    [Fact]
    public void SessionsEndWithTheirFile()
    {
      // The created document is expected to still hold its unfilled #ED001# placemark.
      string lCreated = mManager.CreateWord("ISRCorp\\Templ_EDL_Export.docx");
      string lOpened = mManager.OpenWord(mFixture);
      Assert.Contains("#ED001#", Read(mManager.GetDocxFile(lCreated)).InnerText);
      // GetDocxFile ends the session, so a second call with the same id is expected to throw, as
      // are calls after CloseWord and calls with an id that was never issued.
      Assert.Throws<Exception>(() => mManager.GetDocxFile(lCreated));
      mManager.CloseWord(lOpened);
      Assert.Throws<Exception>(() => mManager.DeletePlaceMark(lOpened, "GONE"));
      Assert.Throws<Exception>(() => mManager.CheckBookMarks("unknown", new[] { "BM1" }));
    }

    [Fact]
    public void SubstitutionFillsBodyAndFooter()
    {
      WordDocument lWord = new WordDocument();
      lWord.OpenWord(mFixture);
      lWord.Substitute(new[] { "NAME" }, new[] { "Report" });
      // Key and value arrays of different lengths are expected to throw.
      Assert.Throws<Exception>(() => lWord.Substitute(new[] { "A", "B" }, new[] { "1" }));
      // The pair is applied by the parameterless Substitute that follows, which yields 'Date:
      // 13.12.2026' in the body.
      lWord.AddKeyValueRow("DATE", "13.12.2026");
      lWord.Substitute();
      // The key-value table starts empty again, so the same key may follow.
      lWord.AddKeyValueRow("DATE", "again");
      lWord.Substitute();
      WordprocessingDocument lDocument = Open(lWord.GetDocxFile());
      Body lBody = lDocument.MainDocumentPart.Document.Body;
      Assert.Equal("Title Report", lBody.Elements<Paragraph>().First().InnerText);
      Assert.Contains("Date: 13.12.2026", lBody.InnerText);
      // #NAME# is replaced in the footer too, while #FOOT# was not among the values and stays.
      Assert.Equal("Footer #FOOT# of Report", lDocument.MainDocumentPart.FooterParts.Single().Footer.InnerText);
    }

    [Fact]
    public void TextGoesBeforeItsPlacemark()
    {
      WordDocument lWord = new WordDocument();
      string lId = lWord.OpenWord(mFixture);
      lWord.AddText("TEXT", "plain");
      // In 'a[B]b[N]c', [B] switches the following run to character style B and [N] ends it, so
      // three runs are expected with styles none, B and none.
      lWord.AddText("TEXT", "a[B]b[N]c");
      mManager.AddTextDiff(lId, "DIFF", new[] { "one", "two" }, true);
      mManager.AddTextDiff(lId, "DIFF", new[] { "three", "four" }, false);
      // The ß-prefixed line is expected as a TACLVL2 paragraph without the ß, and the trailing
      // newline adds no empty paragraph.
      lWord.AddMultilineText("MULTI", "top\r\nßsub\n");
      lWord.SetParagraphStyle("STYLE", "TACLVL1");
      lWord.DeletePlaceMark("GONE");
      mManager.DeletePlaceMarkInsideParagraph(lId, "INNER");
      mManager.TextToFooter(lId, "FOOT", "7");
      Assert.Throws<Exception>(() => lWord.AddText("MISSING", "x"));
      WordprocessingDocument lDocument = Open(lWord.GetDocxFile());
      Body lBody = lDocument.MainDocumentPart.Document.Body;

      var lTexts = lBody.Elements<Paragraph>().Select(p => p.InnerText).ToList();
      // Expected are the two texts added before #TEXT#, then the single DIFF paragraph joined by a
      // break and the two separate ones, then the multiline pair. #GONE# is gone, and removing
      // #INNER# from inside its paragraph leaves the doubled space in 'Keep  this'.
      Assert.Equal(new[] { "plain", "abc", "#TEXT#", "onetwo", "three", "four", "#DIFF#", "top", "sub", "#STYLE#", "Keep  this" }, lTexts.Skip(2).Take(11));
      // Bold is expected because the new run copies the formatting of the run that holds #TEXT#.
      Assert.NotNull(Find(lBody, "plain").Descendants<Bold>().SingleOrDefault());
      Assert.Equal(new[] { null, "B", null }, Find(lBody, "abc").Elements<Run>().Select(r => r.RunProperties.RunStyle?.Val?.Value));
      Assert.Single(Find(lBody, "onetwo").Descendants<Break>());
      Assert.Equal(new[] { "TACLVL1", "TACLVL2", "TACLVL1" }, new[] { "top", "sub", "#STYLE#" }.Select(t => Find(lBody, t).ParagraphProperties.ParagraphStyleId.Val.Value));
      // Only #FOOT# is filled here; #NAME# was never substituted in this test.
      Assert.Equal("Footer 7 of #NAME#", lDocument.MainDocumentPart.FooterParts.Single().Footer.InnerText);
    }

    [Fact]
    public void TablesAreCopiedFromTheirTemplate()
    {
      WordDocument lWord = new WordDocument();
      string lId = lWord.OpenWord(mFixture);
      DataTable lData = new DataTable();
      lData.Columns.Add("Name");
      lData.Columns.Add("Amount");
      lData.Rows.Add("x", 1);
      // Each table goes before #TABLEHERE# in call order, so lTables[0] to [3] follow these calls.
      // The #TT# template table itself is deleted below, so the ROW table comes next at index 4.
      lWord.AddTable("TT", "TABLEHERE", lData);
      mManager.AddTable(lId, "TT", "TABLEHERE", lData, true);
      lWord.AddTable2("TT", "TABLEHERE", lData);
      mManager.CreateTable(lId, "TABLEHERE", new E.Table { Rows = new[] { new[] { "p", "q" }, new[] { "r", "s" } } });
      mManager.CreateParagraph(lId, "TABLEHERE", new E.Paragraph { Text = "Note", StyleName = "TACLVL2" });
      lWord.DeleteTableTemplate("TT");
      Body lBody = Read(lWord.GetDocxFile());

      var lTables = lBody.Elements<Table>().Select(Rows).ToList();
      // The template's 'Heading|' row is kept. Without a header, only the data row replaces the
      // #TT# row, and the header call adds the column names.
      Assert.Equal(new[] { "Heading|", "x|1" }, lTables[0]);
      Assert.Equal(new[] { "Heading|", "Name|Amount", "x|1" }, lTables[1]);
      Assert.Equal(lTables[0], lTables[2]);
      Assert.Equal(new[] { "p|q", "r|s" }, lTables[3]);
      Assert.Equal("A|B|C", lTables[4][0]);
      Assert.Equal("TACLVL2", Find(lBody, "Note").ParagraphProperties.ParagraphStyleId.Val.Value);
    }

    [Fact]
    public void RowsAreCopiedWithBordersAndShade()
    {
      WordDocument lWord = new WordDocument();
      string lId = lWord.OpenWord(mFixture);
      lWord.AddTableRow("ROW", new[] { "r1" }, true);
      lWord.AddTableRow("ROW", new[] { "r2", "x" }, "BOTTOM");
      // r3 goes before the #LAST# row. Its borders are top single on cell 0, none on cell 1, and
      // none on cell 2, which lies past the array because copy-last is false; this gives
      // 'single/nil,nil/nil,nil/nil'.
      mManager.AddTableRow(lId, "ROW", "LAST", new[] { "r3" }, new[] { new DOCX.CellBorder { top = DOCX.BorderStyle.single }, new DOCX.CellBorder() }, false);
      // With copy-last true, every cell takes the single empty border and the shade FF0000.
      mManager.AddTableRowShade(lId, "ROW", new[] { "r4" }, new[] { new DOCX.CellBorder() }, true, "FF0000");
      lWord.CreateTextTable(new List<string[]> { new[] { "g", "x", "1" }, new[] { "g", "x", "2" }, new[] { "h", "x", "3" } }, "ROW", 3, a => a);
      Table lTable = Read(lWord.GetDocxFile()).Elements<Table>().Last();

      // The #ROW# pattern row itself is absent from the expected rows. In the text-table rows, a
      // cell repeating the one above in the first two columns is expected empty, as 'g' and 'x' in
      // '||2'.
      Assert.Equal(new[] { "A|B|C", "r1||", "r2|x|", "r4||", "g|x|1", "||2", "h||3", "r3||", "#LAST#||" }, Rows(lTable));
      var lRows = lTable.Elements<TableRow>().ToList();
      string Borders(int aRow) => string.Join(",", lRows[aRow].Descendants<TableCellBorders>().Select(b => $"{b.TopBorder.Val}/{b.BottomBorder.Val}"));
      // Rows 1 and 2 are r1 and r2: true gives a top line on every cell and 'BOTTOM' a bottom
      // line.
      Assert.Equal("single/nil,single/nil,single/nil", Borders(1));
      Assert.Equal("nil/single,nil/single,nil/single", Borders(2));
      Assert.Equal("single/nil,nil/nil,nil/nil", Borders(7));
      Assert.All(lRows[3].Descendants<TableCellProperties>(), p => Assert.Equal("FF0000", p.Shading.Fill.Value));
    }

    [Fact]
    public void BookmarksAreCheckedRemovedAndCopied()
    {
      WordDocument lWord = new WordDocument();
      string lId = lWord.OpenWord(mFixture);
      string lSource = mManager.OpenWord(mFixture);
      Assert.True(lWord.CheckBookMarks(new[] { "BM1", "BM2" }));
      // BM3 does not exist, so the check fails, and removing it below is expected to throw.
      Assert.False(lWord.CheckBookMarks(new[] { "BM1", "BM3" }));
      mManager.InsertBeforePlacemark(lId, lSource, "BM1", "BREAK");
      mManager.RemoveBookmarkNodes(lId, "BM1");
      mManager.RemoveBookmarkNodes(lId, "BM2");
      Assert.Throws<Exception>(() => mManager.RemoveBookmarkNodes(lId, "BM3"));
      mManager.CloseWord(lSource);
      Body lBody = Read(lWord.GetDocxFile());

      // 'Before  after' keeps both spaces, which shows that BM2's span was cut out of the inside
      // of one paragraph rather than removing that paragraph.
      Assert.Equal(new[] { "Before  after", "#IMG#", "Kept one", "Kept two", "#BREAK#" }, lBody.Elements<Paragraph>().Select(p => p.InnerText).TakeLast(5));
    }

    [Fact]
    public void PicturesAndPageBreaksGoBeforeTheirPlacemark()
    {
      string lId = mManager.OpenWord(mFixture);
      byte[] lPicture = File.ReadAllBytes("Picture.png");
      // Unsized, the 3 by 2 pixel picture is 3 × 2.54 / 96 = 0.079375 cm, and × 360000 this gives
      // 28575 EMU wide and 19050 high. The sized call gives 2 × 360000 = 720000 by 360000.
      mManager.InsertImage(lId, "PIC1", "IMG", lPicture);
      mManager.InsertImage(lId, "PIC2", "IMG", lPicture, 2, 1);
      mManager.InsertPageBreakBeforePlacemark(lId, "BREAK");
      WordprocessingDocument lDocument = Open(mManager.GetDocxFile(lId));
      Body lBody = lDocument.MainDocumentPart.Document.Body;

      // The 3 by 2 pixel picture at 96 dpi, then 2 by 1 cm.
      Assert.Equal(new[] { "28575x19050", "720000x360000" }, lBody.Descendants<DW.Extent>().Select(e => $"{e.Cx}x{e.Cy}"));
      Assert.Equal(new[] { "PIC1", "PIC2" }, lBody.Descendants<BookmarkStart>().Select(b => b.Name.Value).Where(n => n.StartsWith("PIC")));
      Assert.All(lDocument.MainDocumentPart.ImageParts, p => Assert.Equal("image/png", p.ContentType));
      Assert.Equal(BreakValues.Page, Find(lBody, "#BREAK#").PreviousSibling().Descendants<Break>().Single().Type.Value);
    }

    [Fact]
    public void MergeAppendsTheSecondBody()
    {
      string lId = mManager.OpenWord(mFixture);
      mManager.Susbstitute(lId, new[] { "NAME" }, new[] { "Second" });
      byte[] lSecond = mManager.GetDocxFile(lId);
      Body lBody = Read(DocxFile.Merge(mFixture, lSecond, true));

      var lTexts = lBody.Elements<Paragraph>().Select(p => p.InnerText).ToList();
      // The page break paragraph is expected right after the fixture's last paragraph, #BREAK#,
      // and the second body's title right after that.
      int lBreak = lTexts.IndexOf("#BREAK#") + 1;
      Assert.Equal("Title Second", lTexts[lBreak + 1]);
      Assert.Equal(BreakValues.Page, lBody.Elements<Paragraph>().ElementAt(lBreak).Descendants<Break>().Single().Type.Value);
      // The second body's final section properties are dropped, so one remains and it stays last
      // in the body.
      Assert.Single(lBody.Elements<SectionProperties>());
      Assert.IsType<SectionProperties>(lBody.LastChild);
      // Without the page break, the merge has exactly one paragraph fewer.
      Assert.Equal(lTexts.Count - 1, Read(DocxFile.Merge(mFixture, lSecond, false)).Elements<Paragraph>().Count());
    }
  }
}
