/*
 * Wraps a DocxManager session around one document at a time. CreateWord or OpenWord stores the
 * session id that later calls pass on, and GetDocxFile returns the bytes and clears that id.
 * Placeholder values are gathered as key/value rows and written in one batch by the parameterless
 * Substitute, which then starts an empty table. The text helpers split input into lines, bracketed
 * style segments and paragraph levels before adding it at a placemark. CreateTextTable repeats a
 * row template once per item and fills its numbered cells.
 */
using System;
using System.Data;
using System.Linq;

using static cz.ctgroup.OpenXML.LibXLSX.DOCX;
using cz.belletix.isor.Utils;

using NORSATIX.Isor.Common.WordUtility;

namespace EDL.Export
{
  public class WordDocument
  {
    /// <summary>
    /// The session id is null until CreateWord or OpenWord runs, and it is null again after
    /// GetDocxFile.
    /// </summary>
    private DocxManager mDocxService;
    private string mTemplate;
    private string mProject;
    private string mSessionId;
    /// <summary>
    /// Pending key/value substitutions, with columns "key" and "value" as built by
    /// GetNewKeyValuesTable.
    /// </summary>
    private DataTable mKeyValue;

    public WordDocument() : this(null) { }

    //------------ Constructors -------------------
    public WordDocument(string aTemplate)
    {
      mTemplate = aTemplate;
      mProject = "ISRCorp";
      mSessionId = null;
      mDocxService = new DocxManager();
      mKeyValue = GetNewKeyValuesTable();
    }

    //------------ Methods -------------------
    public string CreateWord()
    {
      string lPath = "";
      try
      {
        // With the template name used by the export, the path is ISRCorp\Templ_EDL_Export.docx.
        lPath = mProject + "\\" + mTemplate + ".docx";
        mSessionId = mDocxService.CreateWord(lPath);
      }
      catch (Exception ex)
      {
        // The rethrown message adds the attempted template path.
        throw new Exception(ex.Message + " path:" + lPath);
      }
      return mSessionId;
    }

    public string OpenWord(byte[] aFile)
    {
      try
      {
        mSessionId = mDocxService.OpenWord(aFile);
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message);
      }
      return mSessionId;
    }

    public void Substitute(string[] aKey, string[] aValue)
    {
      mDocxService.Susbstitute(mSessionId, aKey, aValue);
    }

    public void Substitute()
    {
      // The table is replaced after writing, so keys from one pass are not applied again to the
      // next document.
      mDocxService.Susbstitute2(mSessionId, mKeyValue);
      mKeyValue = GetNewKeyValuesTable();
    }

    public void AddText(string aPlaceMark, string aText)
    {
      try
      {
        // Segments take the form [Style]text. For example, "a[B]bold[N]plain" splits into "a",
        // "bold" with style B and "plain"; N means no style. Text without both brackets is added
        // as plain text, and the styled form is sent as a single paragraph with a single row.
        if (aText.Contains("[") && aText.Contains("]"))
        {

          string[] lText = aText.Split('[');
          Text[] lColor = new Text[lText.Length];
          for (int i = 0; i < lText.Length; i++)
          {
            lColor[i] = new Text();
            if (lText[i].Contains("]"))
            {
              string[] lColorText = lText[i].Split(']');
              lColor[i].TextContent = lColorText[1];
              if (lColorText[0] != "N") lColor[i].StyleName = lColorText[0];
            }
            else lColor[i].TextContent = lText[i];

          }
          Row lRow = new Row();
          lRow.Texts = lColor;
          Paragraph lParagraph = new Paragraph();
          lParagraph.Rows = new Row[] { lRow };
          mDocxService.AddText2(mSessionId, aPlaceMark, new Paragraph[] { lParagraph });
        }
        else
          mDocxService.AddText(mSessionId, aPlaceMark, new string[] { aText });
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message + "| \n" + aPlaceMark + "| \n" + aText + "| \n", ex);
      }
    }

    public void SubstituteText(string aPlaceMark, string aText)
    {
      try
      {
        // Only one trailing newline is removed, so no empty final line is added.
        if (aText.EndsWith("\n")) aText = aText.Remove(aText.LastIndexOf("\n"));
        // Level styles apply only when some line after the first starts with ß. Those lines get
        // TACLVL2 with the marker stripped, and the other lines get TACLVL1.
        if (aText.Contains("\nß"))
        {
          foreach (var item in aText.Split('\n'))
          {
            if (item.StartsWith("ß"))
            {
              mDocxService.SetParagraphStyle(mSessionId, aPlaceMark, "TACLVL2");
              AddText(aPlaceMark, item.Remove(0, 1));
            }
            else
            {
              mDocxService.SetParagraphStyle(mSessionId, aPlaceMark, "TACLVL1");
              AddText(aPlaceMark, item);
            }
          }
        }
        else
        {
          foreach (var item in aText.Split('\n')) AddText(aPlaceMark, item);
        }
        // The placemark is deleted only after all lines have been added at it.
        DeletePlaceMark(aPlaceMark);
      }
      catch (Exception ex)
      {
        throw new Exception(ex.Message + "| \n" + aPlaceMark + "| \n" + aText + "| \n", ex);
      }
    }

    public void SetParagraphStyle(string aPlaceMark, string aStyleMark)
    {
      mDocxService.SetParagraphStyle(mSessionId, aPlaceMark, aStyleMark);
    }

    public void AddTable(string aTemplateName, string aPlaceMark, DataTable aData)
    {
      mDocxService.AddTable(mSessionId, aTemplateName, aPlaceMark, aData, false);
    }

    public void AddTable2(string aTemplateName, string aPlaceMark, DataTable aData)
    {
      System.Data.DataSet lDataSet = new System.Data.DataSet();
      // A DataTable can belong to only one DataSet, so Tables.Add throws when aData already has
      // one.
      lDataSet.Tables.Add(aData);
      mDocxService.AddTable2(mSessionId, aTemplateName, aPlaceMark, lDataSet, false);
    }

    public void AddTableRow(string aTemplateName, string[] aData, bool aLine)
    {
      CellBorder lBorder = new CellBorder();
      if (aLine) lBorder.top = BorderStyle.single;
      mDocxService.AddTableRow(mSessionId, aTemplateName, aData, new CellBorder[] { lBorder }, true);
    }

    public void DeletePlaceMark(string aPlaceMark)
    {
      mDocxService.DeletePlaceMark(mSessionId, aPlaceMark);
    }

    public void DeleteTableTemplate(string aTemplateName)
    {
      mDocxService.DeleteTableTemplate(mSessionId, aTemplateName);
    }

    public void DeleteTableRowTemplate(string aTemplateName)
    {
      mDocxService.DeleteTableRowTemplate(mSessionId, aTemplateName);
    }

    public bool CheckBookMarks(string[] aBookmarks)
    {
      return mDocxService.CheckBookMarks(mSessionId, aBookmarks);
    }

    public void InsertBeforePlacemark(string aSessionIdFrom, string aBookmark)
    {
      mDocxService.InsertBeforePlacemark(mSessionId, aSessionIdFrom, aBookmark, aBookmark);
    }

    public byte[] GetDocxFile()
    {
      byte[] lFile = mDocxService.GetDocxFile(mSessionId);
      mSessionId = null;
      return lFile;
    }

    public void AddKeyValueRow(string aKey, string aValue)
    {
      DataRow lRowKeyValue = mKeyValue.NewRow();
      lRowKeyValue["key"] = aKey;
      lRowKeyValue["value"] = aValue;
      mKeyValue.Rows.Add(lRowKeyValue);
    }

    private static DataTable GetNewKeyValuesTable()
    {
      DataTable lDataTable = new System.Data.DataTable("KeyValue");
      lDataTable.Columns.Add("key");
      lDataTable.Columns.Add("value");
      return lDataTable;
    }

    public void AddTableRow(string aTemplateName, string[] aData, string aLine)
    {
      mDocxService.AddTableRow(mSessionId, aTemplateName, aData, GetBorder(aLine), true);
    }

    private static CellBorder[] GetBorder(string aLine)
    {
      CellBorder lBorder = new CellBorder();
      // Any other value, BorderNone included, leaves every side unset.
      switch (aLine)
      {
        case "TOP":
          lBorder.top = BorderStyle.single;
          break;
        case "BOTTOM":
          lBorder.bottom = BorderStyle.single;
          break;
        case "BOTH":
          lBorder.top = BorderStyle.single;
          lBorder.bottom = BorderStyle.single;
          break;
      }

      return new[] { lBorder };
    }

    public const string BorderNone = "NONE";

    public void CreateTextTable<T>(System.Collections.Generic.List<T> items, string tableName, int columnsCount, Func<T, string[]> textSelector, string mask = "TR_")
    {
      // For 15 columns and the default mask, the cell texts are #TR_01# to #TR_15#; each value is
      // then placed through placemark TR_nn.
      var textArray = System.Linq.Enumerable.Range(1, columnsCount).Select(n => $"#{mask}{n:D2}#").ToArray();

      // Remembers the last values shown in columns 0 and 1, so a repeated value prints as empty
      // and rows group visually.
      string[] previousValues = new[] { "", "" };

      foreach (var item in items)
      {
        AddTableRow(tableName, textArray, BorderNone);
        var values = textSelector(item);

        for (int i = 0; i < values.Length; i++)
        {
          if (new[] { 0, 1 }.Contains(i) && values[i] == previousValues[i])
          {
            SubstituteText($"{mask}{i + 1:D2}", string.Empty);
          }
          else
          {
            SubstituteText($"{mask}{i + 1:D2}", values[i] ?? string.Empty);
            if (i == 0 || i == 1)
            {
              // A null is remembered as N/A, so it never matches the empty initial value.
              previousValues[i] = values[i] ?? "N/A";
            }
          }
        }
      }

      // Removes the row template once every item has its own copy.
      DeleteTableRowTemplate(tableName);
    }

    public void AddMultilineText(string placeMark, string text)
    {
      text = text ?? string.Empty;
      // Carriage returns are stripped so that CRLF text splits cleanly on newlines in
      // SubstituteText.
      text = text.Replace("\r", string.Empty);
      SubstituteText(placeMark, text);
    }
  }
}
