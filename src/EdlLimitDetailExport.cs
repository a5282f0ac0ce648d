/*
 * Builds Word exports of limit versions. Each public entry point loads versions through the
 * repository inside its own database context and passes them to GetWordExport. GetWordExport fills
 * one template per version and merges the results into one document. For each version, header
 * fields become key/value placeholders and drawdowns are split into approved and in-process
 * tables. Sum rows are written for each non-empty group and for all drawdowns, and then Substitute
 * applies the collected keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using NORSATIX.Isor.Common.WordUtility;

using EdlModel;

using EDL.DbModel.Repository;

using static EdlModel.StandpointLpam;
using static EDL.Export.DocxExtensions;

namespace EDL.Export
{
  public class EdlLimitDetailExport
  {
    protected const string EDLConnectionStringKey = "ISOR_EDL";

    public byte[] GetEdlExport(long edlLimitId)
    {
      using (var dbContext = new EdlEntities(EDLConnectionStringKey))
      {
        var repo = new EdlLimitVersionRepository(dbContext);
        var edlLimitVersion = repo.Get(edlLimitId);

        return GetWordExport(new[] { edlLimitVersion });
      }
    }

    public byte[] GetEdlExport(long[] essEdlLimitIds)
    {
      using (var dbContext = new EdlEntities(EDLConnectionStringKey))
      {
        var repo = new EdlLimitVersionRepository(dbContext);
        // Versions without a LimitId never match. If no id matches, GetWordExport runs no
        // iteration and returns an empty byte array.
        var edlLimitVersions = repo.FindBy(a => a.LimitId.HasValue && essEdlLimitIds.Contains(a.LimitId.Value));

        return GetWordExport(edlLimitVersions.ToArray());
      }
    }

    public byte[] GetEdlExportByEssProcId(long idProcedure, byte[] data)
    {
      // Taken once, so every date comparison in the query uses the same instant.
      var today = DateTime.Now;
      using (var dbContext = new EdlEntities(EDLConnectionStringKey))
      {
        var repo = new EdlLimitVersionRepository(dbContext);
        // Keeps versions linked to the procedure either directly or through any drawdown relation.
        // Snapshots (SnapshotDate set) are excluded. ValidFrom must lie strictly before now, and
        // ValidTo must be open or strictly after it.
        var edlLimitVersions = repo.FindBy(
          a => ((a.EssProcedureId.HasValue && a.EssProcedureId == idProcedure) ||
          a.EdlLimitVDrawdownVRels.Select(b => b.EssProcedureId).Contains(idProcedure)) &&
          a.SnapshotDate == null && a.ValidFrom < today && (a.ValidTo == null || a.ValidTo > today));

        return GetWordExport(edlLimitVersions.ToArray(), data);
      }
    }

    private byte[] GetWordExport(IEnumerable<EdlModel.LimitVersion> limitVersions, byte[] data = null)
    {
      // Six column totals, in the order AddSumRows writes them, so entry k fills key M{index}0k;
      // GetNumberR scales each total to millions.
      Func<List<DrawdownVersion>, string>[] getSumNumberArray = {
        (drawDownList) => drawDownList.Sum(a => a.ExistingEur).GetNumberR(),
        (drawDownList) => drawDownList.Sum(a => a.ChangeEur).GetNumberR(),
        (drawDownList) => drawDownList.Sum(a => a.ExistingPlusProposal).GetNumberR(),
        (drawDownList) => drawDownList.Sum(a => a.ExistingArlForEdlEur).GetNumberR(),
        (drawDownList) => drawDownList.Sum(a => a.ChangeArlForEdl).GetNumberR(),
        (drawDownList) => drawDownList.Sum(a => a.NewArlForEdlEur).GetNumberR("0"),
      };

      WordDocument docx = new WordDocument("Templ_EDL_Export");

      // An empty array marks that no version has been rendered yet, and it is also the result when
      // there are no versions.
      byte[] document = { };

      foreach (var limitVersion in limitVersions)
      {
        // Only the first version can start from the caller's bytes; every later version, or every
        // version when data is null, starts from the template.
        if (data == null || document.Length != 0)
        {
          docx.CreateWord();
        }
        else
        {
          docx.OpenWord(data);
        }

        // Header values go to keys ED001 through ED008; the last call does not increment, so eight
        // keys are written.
        int i = 1;

        docx.AddKeyValueRow($"ED00{i++}", limitVersion.GccName);
        docx.AddKeyValueRow($"ED00{i++}", limitVersion.LimitUid.ToString());
        docx.AddKeyValueRow($"ED00{i++}", limitVersion.ApprovalDate.GetShortDate("N/A"));
        docx.AddKeyValueRow($"ED00{i++}", limitVersion.ExistingEur.GetNumberR());
        docx.AddKeyValueRow($"ED00{i++}", limitVersion.ChangeEur.GetNumberR());
        docx.AddKeyValueRow($"ED00{i++}", limitVersion.NewEur.GetNumberR());
        docx.AddKeyValueRow($"ED00{i++}", limitVersion.ArlActualEur.GetNumberR());
        docx.AddKeyValueRow($"ED00{i}", limitVersion.EdlRestrictionsConditions);

        var drawDownList = limitVersion.EdlLimitVDrawdownVRels.SelectMany(a => a.DrawdownVersions).ToList();

        // Drawdowns whose relation has state id 2 form the approved group and all others the
        // in-process group; a missing lookup key yields an empty sequence, so both groups can
        // always be read.
        var approvedAndInProcessPair = drawDownList.ToLookup(a => a.EdlLimitVDrawdownVRel.EssProcedureStateCcId == 2);

        var approvedDrawDownList = approvedAndInProcessPair[true].ToList();

        if (approvedDrawDownList.Any())
        {
          docx.CreateTextTable(approvedDrawDownList, "PROC_APPR", 15, GetDrawDownInfo("Approved"));
          AddSumRows(docx, 1, approvedDrawDownList, getSumNumberArray);
        }
        else
        {
          // With no approved drawdowns, both the detail row template and the M101 total row are
          // removed.
          docx.DeleteTableRowTemplate("PROC_APPR");
          docx.DeleteTableRowTemplate("M101");
        }

        var inProcessDrawDownList = approvedAndInProcessPair[false].ToList();

        if (inProcessDrawDownList.Any())
        {
          docx.CreateTextTable(inProcessDrawDownList, "PROC_INPROC", 15, GetDrawDownInfo("In-process"));
          AddSumRows(docx, 2, inProcessDrawDownList, getSumNumberArray);
        }
        else
        {
          docx.DeleteTableRowTemplate("PROC_INPROC");
          docx.DeleteTableRowTemplate("M201");
        }

        // Totals over all drawdowns always go to keys M301 to M306, even when the list is empty.
        AddSumRows(docx, 3, drawDownList, getSumNumberArray);

        docx.Substitute();

        // GetDocxFile clears the session, which is why each iteration opens a new one.
        document = document.Length != 0 ? DocxFile.Merge(document, docx.GetDocxFile(), true) : docx.GetDocxFile();
      }

      return document;
    }

    /// <summary>
    /// The first cell carries the group label; CreateTextTable blanks the first two columns when
    /// they repeat, so the label shows only on a group's first row.
    /// </summary>
    private static Func<DrawdownVersion, string[]> GetDrawDownInfo(string tableName)
    {
      return item => new[] {
        tableName,
        item.Gcc,
        item.Partners,
        item.Coconut,
        item.Rating,
        item.ApprovalDate.GetShortDate("N/A"),
        item.ProductName,
        item.Nwu,
        item.ExistingEur.GetNumberR(),
        item.ChangeEur.GetNumberR(),
        item.ExistingPlusProposal.GetNumberR(),
        item.EdlStandpointNewId.HasValue ? StandpointLpam.ToString((StandpointLpam.eValues)item.EdlStandpointNewId.Value) : "N/A",
        item.ExistingArlForEdlEur.GetNumberR(),
        item.ChangeArlForEdl.GetNumberR(),
        item.NewArlForEdlEur.GetNumberR(),
      };
    }

    internal static void AddSumRows(WordDocument docx, int index, List<DrawdownVersion> drawDownList, Func<List<DrawdownVersion>, string>[] getSumNumberArray)
    {
      for (int i = 0; i < getSumNumberArray.Length; i++)
      {
        // The :00 format pads the position, so index 2 and i = 0 give key M201.
        docx.AddKeyValueRow($"M{index}{(i + 1):00}", getSumNumberArray[i](drawDownList));
      }
    }
  }
}
