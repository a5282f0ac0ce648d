// Stand-in for the maker's DOCX engine (cz.ctgroup.OpenXML.LibXLSX.DOCX), which can't be had: a
// small working replacement on DocumentFormat.OpenXml with the members that DocxManager calls.
// A placemark NAME is the first text #NAME# in the document, a region the table row or table
// holding it; what is added goes before the placemark's paragraph or the region row.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using E = cz.ctgroup.LibOpenXML.DocxElement;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace cz.ctgroup.OpenXML.LibXLSX
{
  public class DOCX
  {
    public class Text
    {
      public string TextContent { get; set; }
      public string StyleName { get; set; }
    }

    public class Row
    {
      public Text[] Texts { get; set; }
    }

    /// <summary>
    /// Its rows are lines parted by breaks.
    /// </summary>
    public class Paragraph
    {
      public Row[] Rows { get; set; }
    }

    public enum BorderStyle { none, single }

    public class CellBorder
    {
      public BorderStyle top;
      public BorderStyle bottom;
    }

    private string mPath;
    private WordprocessingDocument mDocument;

    public string SessionID { get; private set; }

    public DOCX(string aTempDir, string aTemplateDir, string aTemplateName)
      : this(aTempDir, File.ReadAllBytes(Path.Combine(aTemplateDir, aTemplateName.Replace('\\', Path.DirectorySeparatorChar))))
    {
    }

    public DOCX(string aTempDir, byte[] aContent)
    {
      SessionID = Guid.NewGuid().ToString();
      mPath = Path.Combine(aTempDir, SessionID + ".docx");
      File.WriteAllBytes(mPath, aContent);
      mDocument = WordprocessingDocument.Open(mPath, true);
    }

    private W.Body Body => mDocument.MainDocumentPart.Document.Body;

    /// <summary>
    /// Saves the document, returns its bytes and deletes the working file.
    /// </summary>
    public byte[] GetOpenXMLFile()
    {
      mDocument.Dispose();
      byte[] lFile = File.ReadAllBytes(mPath);
      File.Delete(mPath);
      return lFile;
    }

    private static string Mark(string aName) => "#" + aName + "#";

    private static T Find<T>(OpenXmlElement aRoot, string aName) where T : OpenXmlElement
    {
      return aRoot.Descendants<T>().FirstOrDefault(e => e.InnerText.Contains(Mark(aName))) ?? throw new Exception(Mark(aName) + " not found");
    }

    private W.Paragraph Place(string aName) => Find<W.Paragraph>(Body, aName);

    private static W.Run NewRun(string aText, W.RunProperties aProperties)
    {
      W.Run lRun = new W.Run();
      if (aProperties != null) lRun.RunProperties = (W.RunProperties)aProperties.CloneNode(true);
      lRun.AppendChild(new W.Text(aText ?? "") { Space = SpaceProcessingModeValues.Preserve });
      return lRun;
    }

    private static Row Line(string aText) => new Row { Texts = new[] { new Text { TextContent = aText } } };

    public void Substitute(Dictionary<string, string> aValues)
    {
      MainDocumentPart lMain = mDocument.MainDocumentPart;
      var lRoots = new OpenXmlElement[] { lMain.Document }.Concat(lMain.HeaderParts.Select(p => p.Header)).Concat(lMain.FooterParts.Select(p => p.Footer));
      foreach (W.Text lText in lRoots.SelectMany(r => r.Descendants<W.Text>()).Where(t => t.Text.Contains('#')))
      {
        foreach (var lPair in aValues) lText.Text = lText.Text.Replace(Mark(lPair.Key), lPair.Value);
      }
    }

    public void AddText(string aPlaceMark, params string[] aTexts)
    {
      AddText(aPlaceMark, aTexts.Select(t => new Paragraph { Rows = new[] { Line(t) } }).ToArray());
    }

    /// <summary>
    /// Each paragraph takes the placemark paragraph's properties, each run those of the run holding
    /// the placemark, with StyleName as its character style when set.
    /// </summary>
    public void AddText(string aPlaceMark, params Paragraph[] aParagraphs)
    {
      W.Paragraph lPlace = Place(aPlaceMark);
      W.RunProperties lRunProperties = lPlace.Descendants<W.Run>().FirstOrDefault(r => r.InnerText.Contains(Mark(aPlaceMark)))?.RunProperties;
      foreach (Paragraph lParagraph in aParagraphs)
      {
        W.Paragraph lNew = new W.Paragraph();
        if (lPlace.ParagraphProperties != null) lNew.ParagraphProperties = (W.ParagraphProperties)lPlace.ParagraphProperties.CloneNode(true);
        for (int i = 0; i < lParagraph.Rows.Length; i++)
        {
          if (i > 0) lNew.AppendChild(new W.Run(new W.Break()));
          foreach (Text lText in lParagraph.Rows[i].Texts)
          {
            W.Run lRun = NewRun(lText.TextContent, lRunProperties);
            if (lText.StyleName != null) (lRun.RunProperties ??= new W.RunProperties()).RunStyle = new W.RunStyle { Val = lText.StyleName };
            lNew.AppendChild(lRun);
          }
        }
        lPlace.InsertBeforeSelf(lNew);
      }
    }

    public void AddTextDiff(string aPlaceMark, string[] aTexts, bool aOneParagraph)
    {
      if (aOneParagraph) AddText(aPlaceMark, new Paragraph { Rows = aTexts.Select(Line).ToArray() });
      else AddText(aPlaceMark, aTexts);
    }

    public void SetParagraphStyle(string aPlaceMark, string aStyle)
    {
      (Place(aPlaceMark).ParagraphProperties ??= new W.ParagraphProperties()).ParagraphStyleId = new W.ParagraphStyleId { Val = aStyle };
    }

    public void DeletePlaceMark(string aPlaceMark)
    {
      Place(aPlaceMark).Remove();
    }

    public void DeletePlaceMarkInsideParagraph(string aPlaceMark)
    {
      foreach (W.Text lText in Place(aPlaceMark).Descendants<W.Text>()) lText.Text = lText.Text.Replace(Mark(aPlaceMark), "");
    }

    public void TextToFooter(string aPlaceMark, string aText)
    {
      var lTexts = mDocument.MainDocumentPart.FooterParts.SelectMany(p => p.Footer.Descendants<W.Text>()).Where(t => t.Text.Contains(Mark(aPlaceMark))).ToList();
      if (lTexts.Count == 0) throw new Exception(Mark(aPlaceMark) + " not found");
      foreach (W.Text lText in lTexts) lText.Text = lText.Text.Replace(Mark(aPlaceMark), aText);
    }

    public void InsertPageBreakBeforePlacemark(string aPlaceMark)
    {
      Place(aPlaceMark).InsertBeforeSelf(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
    }

    /// <summary>
    /// A copy of aPattern whose cell i holds aTexts[i] in that cell's formatting, other cells emptied.
    /// </summary>
    private static W.TableRow FilledRow(W.TableRow aPattern, string[] aTexts)
    {
      W.TableRow lRow = (W.TableRow)aPattern.CloneNode(true);
      var lCells = lRow.Elements<W.TableCell>().ToList();
      for (int i = 0; i < lCells.Count; i++)
      {
        W.Paragraph lOld = lCells[i].Elements<W.Paragraph>().First();
        W.Paragraph lNew = new W.Paragraph();
        if (lOld.ParagraphProperties != null) lNew.ParagraphProperties = (W.ParagraphProperties)lOld.ParagraphProperties.CloneNode(true);
        if (i < aTexts.Length && aTexts[i] != null) lNew.AppendChild(NewRun(aTexts[i], lOld.Descendants<W.RunProperties>().FirstOrDefault()));
        foreach (var lChild in lCells[i].ChildElements.Where(c => !(c is W.TableCellProperties)).ToList()) lChild.Remove();
        lCells[i].AppendChild(lNew);
      }
      return lRow;
    }

    public void AddTableRow(string aRegion, string[] aTexts, CellBorder[] aBorders, bool aCopyLastBorder)
    {
      AddTableRowShade(aRegion, aRegion, aTexts, aBorders, aCopyLastBorder, null);
    }

    public void AddTableRow(string aRegion, string aPlaceMarkBeforeAdd, string[] aTexts, CellBorder[] aBorders, bool aCopyLastBorder)
    {
      AddTableRowShade(aRegion, aPlaceMarkBeforeAdd, aTexts, aBorders, aCopyLastBorder, null);
    }

    public void AddTableRowShade(string aRegion, string[] aTexts, CellBorder[] aBorders, bool aCopyLastBorder, string aShade)
    {
      AddTableRowShade(aRegion, aRegion, aTexts, aBorders, aCopyLastBorder, aShade);
    }

    /// <summary>
    /// Cell i takes aBorders[i]; past their end the last one when aCopyLastBorder, else none.
    /// </summary>
    public void AddTableRowShade(string aRegion, string aPlaceMarkBeforeAdd, string[] aTexts, CellBorder[] aBorders, bool aCopyLastBorder, string aShade)
    {
      W.TableRow lRow = FilledRow(Find<W.TableRow>(Body, aRegion), aTexts);
      var lCells = lRow.Elements<W.TableCell>().ToList();
      for (int i = 0; i < lCells.Count; i++)
      {
        CellBorder lBorder = i < aBorders.Length ? aBorders[i] : aCopyLastBorder && aBorders.Length > 0 ? aBorders[^1] : new CellBorder();
        W.TableCellProperties lProperties = lCells[i].TableCellProperties ??= new W.TableCellProperties();
        W.TableCellBorders lCellBorders = lProperties.TableCellBorders ??= new W.TableCellBorders();
        lCellBorders.TopBorder = new W.TopBorder { Val = BorderValue(lBorder.top), Size = 4U };
        lCellBorders.BottomBorder = new W.BottomBorder { Val = BorderValue(lBorder.bottom), Size = 4U };
        if (aShade != null) lProperties.Shading = new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = aShade };
      }
      Find<W.TableRow>(Body, aPlaceMarkBeforeAdd).InsertBeforeSelf(lRow);
    }

    private static W.BorderValues BorderValue(BorderStyle aStyle) => aStyle == BorderStyle.single ? W.BorderValues.Single : W.BorderValues.Nil;

    public void DeleteTableRowTemplate(string aRegion)
    {
      Find<W.TableRow>(Body, aRegion).Remove();
    }

    public void DeleteTableTemplate(string aRegion)
    {
      Find<W.Table>(Body, aRegion).Remove();
    }

    /// <summary>
    /// A copy of the table holding #aTemplateName#, its row holding it replaced by a row of column
    /// names when aHeader and one row a data row, goes before the placemark's paragraph.
    /// </summary>
    public void AddTable(string aTemplateName, string aPlaceMark, DataTable aData, bool aHeader)
    {
      W.Table lTable = (W.Table)Find<W.Table>(Body, aTemplateName).CloneNode(true);
      W.TableRow lPattern = Find<W.TableRow>(lTable, aTemplateName);
      if (aHeader) lPattern.InsertBeforeSelf(FilledRow(lPattern, aData.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray()));
      foreach (DataRow lDataRow in aData.Rows) lPattern.InsertBeforeSelf(FilledRow(lPattern, lDataRow.ItemArray.Select(v => v.ToString()).ToArray()));
      lPattern.Remove();
      Place(aPlaceMark).InsertBeforeSelf(lTable);
    }

    public void CreateTable(string aPlaceMark, E.Table aTable)
    {
      int lColumns = aTable.Rows.Max(r => r.Length);
      W.Table lTable = new W.Table(new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }),
        new W.TableGrid(Enumerable.Range(0, lColumns).Select(i => new W.GridColumn { Width = (9000 / lColumns).ToString() })));
      foreach (string[] lCells in aTable.Rows) lTable.AppendChild(new W.TableRow(lCells.Select(c => new W.TableCell(new W.Paragraph(NewRun(c, null))))));
      Place(aPlaceMark).InsertBeforeSelf(lTable);
    }

    public void CreateParagraph(string aPlaceMark, E.Paragraph aParagraph)
    {
      W.Paragraph lParagraph = new W.Paragraph(NewRun(aParagraph.Text, null));
      if (aParagraph.StyleName != null) lParagraph.ParagraphProperties = new W.ParagraphProperties(new W.ParagraphStyleId { Val = aParagraph.StyleName });
      Place(aPlaceMark).InsertBeforeSelf(lParagraph);
    }

    public bool CheckBookmarks(string[] aNames)
    {
      return aNames.All(n => Body.Descendants<W.BookmarkStart>().Any(b => b.Name?.Value == n));
    }

    private static W.BookmarkStart FindBookmark(W.Body aBody, string aName)
    {
      return aBody.Descendants<W.BookmarkStart>().FirstOrDefault(b => b.Name?.Value == aName) ?? throw new Exception("Bookmark " + aName + " not found");
    }

    private static W.BookmarkEnd EndOf(W.Body aBody, W.BookmarkStart aStart)
    {
      return aBody.Descendants<W.BookmarkEnd>().First(e => e.Id?.Value == aStart.Id?.Value);
    }

    private static OpenXmlElement BodyBlock(W.Body aBody, OpenXmlElement aElement)
    {
      return aElement.Parent == aBody ? aElement : BodyBlock(aBody, aElement.Parent);
    }

    /// <summary>
    /// The siblings from aFirst to aLast.
    /// </summary>
    private static List<OpenXmlElement> Span(OpenXmlElement aFirst, OpenXmlElement aLast)
    {
      var lNodes = new List<OpenXmlElement> { aFirst };
      while (lNodes[^1] != aLast) lNodes.Add(lNodes[^1].NextSibling());
      return lNodes;
    }

    /// <summary>
    /// Removes the bookmark and what it spans: the nodes from start to end where they share a
    /// parent, else the body-level blocks holding them.
    /// </summary>
    public void RemoveBookmarkNodes(string aName)
    {
      W.BookmarkStart lStart = FindBookmark(Body, aName);
      W.BookmarkEnd lEnd = EndOf(Body, lStart);
      var lNodes = lStart.Parent == lEnd.Parent ? Span(lStart, lEnd) : Span(BodyBlock(Body, lStart), BodyBlock(Body, lEnd));
      lNodes.ForEach(n => n.Remove());
    }

    /// <summary>
    /// Copies of the body-level blocks that the bookmark spans in aSource go before the placemark's
    /// paragraph.
    /// </summary>
    public void InsertBeforePlacemark(DOCX aSource, string aBookmark, string aPlaceMark)
    {
      W.Paragraph lPlace = Place(aPlaceMark);
      W.BookmarkStart lStart = FindBookmark(aSource.Body, aBookmark);
      foreach (var lBlock in Span(BodyBlock(aSource.Body, lStart), BodyBlock(aSource.Body, EndOf(aSource.Body, lStart)))) lPlace.InsertBeforeSelf(lBlock.CloneNode(true));
    }

    /// <summary>
    /// The picture (PNG or JPEG) at its own pixel size at 96 dpi.
    /// </summary>
    public void InsertImage(string aBookmark, string aPlaceMark, byte[] aImage)
    {
      int lWidth, lHeight;
      if (aImage[0] == 0x89)
      {
        lWidth = BinaryPrimitives.ReadInt32BigEndian(aImage.AsSpan(16));
        lHeight = BinaryPrimitives.ReadInt32BigEndian(aImage.AsSpan(20));
      }
      else
      {
        // JPEG: the segments are walked up to the start of frame, which holds height and width.
        int i = 2;
        while (aImage[i + 1] < 0xC0 || aImage[i + 1] > 0xC3) i += 2 + BinaryPrimitives.ReadUInt16BigEndian(aImage.AsSpan(i + 2));
        lHeight = BinaryPrimitives.ReadUInt16BigEndian(aImage.AsSpan(i + 5));
        lWidth = BinaryPrimitives.ReadUInt16BigEndian(aImage.AsSpan(i + 7));
      }
      InsertImage(aBookmark, aPlaceMark, aImage, lWidth * 2.54 / 96, lHeight * 2.54 / 96);
    }

    /// <summary>
    /// A paragraph with the picture, aWidth by aHeight centimetres, wrapped in the bookmark, goes
    /// before the placemark's paragraph.
    /// </summary>
    public void InsertImage(string aBookmark, string aPlaceMark, byte[] aImage, double aWidth, double aHeight)
    {
      MainDocumentPart lMain = mDocument.MainDocumentPart;
      ImagePart lPart = lMain.AddImagePart(aImage[0] == 0x89 ? ImagePartType.Png : ImagePartType.Jpeg);
      lPart.FeedData(new MemoryStream(aImage));
      long lCx = (long)(aWidth * 360000), lCy = (long)(aHeight * 360000);
      uint lPictureId = Body.Descendants<DW.DocProperties>().Select(d => d.Id.Value).DefaultIfEmpty(0U).Max() + 1;
      string lBookmarkId = (Body.Descendants<W.BookmarkStart>().Select(b => int.Parse(b.Id)).DefaultIfEmpty(0).Max() + 1).ToString();
      var lPicture = new PIC.Picture(
        new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = 0U, Name = aBookmark }, new PIC.NonVisualPictureDrawingProperties()),
        new PIC.BlipFill(new A.Blip { Embed = lMain.GetIdOfPart(lPart) }, new A.Stretch(new A.FillRectangle())),
        new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = lCx, Cy = lCy }), new A.PresetGeometry { Preset = A.ShapeTypeValues.Rectangle }));
      var lInline = new DW.Inline(new DW.Extent { Cx = lCx, Cy = lCy }, new DW.DocProperties { Id = lPictureId, Name = aBookmark },
        new A.Graphic(new A.GraphicData(lPicture) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }));
      Place(aPlaceMark).InsertBeforeSelf(new W.Paragraph(new W.BookmarkStart { Name = aBookmark, Id = lBookmarkId }, new W.Run(new W.Drawing(lInline)), new W.BookmarkEnd { Id = lBookmarkId }));
    }
  }
}
