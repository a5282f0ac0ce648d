// Stand-in for the maker's cz.ctgroup.LibOpenXML.DocxElement, which can't be had: the table and
// paragraph that DOCX.CreateTable and DOCX.CreateParagraph write.
namespace cz.ctgroup.LibOpenXML.DocxElement
{
  public class Table
  {
    /// <summary>
    /// The cell texts, row by row.
    /// </summary>
    public string[][] Rows { get; set; }
  }

  public class Paragraph
  {
    public string Text { get; set; }
    public string StyleName { get; set; }
  }
}
