// Stand-in for the maker's NORSATIX.Isor.Common.WordUtility.DocxFile, which can't be had: the
// merge of two .docx files on DocumentFormat.OpenXml.
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace NORSATIX.Isor.Common.WordUtility
{
  public static class DocxFile
  {
    /// <summary>
    /// A new .docx holding aFirst's body and then aSecond's, less aSecond's last section
    /// properties, with a page break between when aPageBreak.
    /// </summary>
    public static byte[] Merge(byte[] aFirst, byte[] aSecond, bool aPageBreak)
    {
      MemoryStream lStream = new MemoryStream();
      lStream.Write(aFirst);
      using (WordprocessingDocument lFirst = WordprocessingDocument.Open(lStream, true))
      using (WordprocessingDocument lSecond = WordprocessingDocument.Open(new MemoryStream(aSecond), false))
      {
        Body lBody = lFirst.MainDocumentPart.Document.Body;
        Body lSecondBody = lSecond.MainDocumentPart.Document.Body;
        SectionProperties lEnd = lBody.Elements<SectionProperties>().LastOrDefault();
        var lBlocks = lSecondBody.ChildElements.Where(e => e != lSecondBody.LastChild || !(e is SectionProperties)).Select(e => e.CloneNode(true)).ToList();
        if (aPageBreak) lBlocks.Insert(0, new Paragraph(new Run(new Break { Type = BreakValues.Page })));
        foreach (var lBlock in lBlocks)
        {
          if (lEnd != null) lEnd.InsertBeforeSelf(lBlock);
          else lBody.AppendChild(lBlock);
        }
      }
      return lStream.ToArray();
    }
  }
}
