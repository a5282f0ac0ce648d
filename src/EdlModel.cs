using System;
using System.Collections.Generic;

namespace EdlModel
{
  /// <summary>
  /// One version of an EDL limit; SnapshotDate is set on a kept copy, and ValidFrom to ValidTo
  /// bounds when the version is current.
  /// </summary>
  public class LimitVersion
  {
    public long Id { get; set; }
    public long? LimitId { get; set; }
    public Guid LimitUid { get; set; }
    public string GccName { get; set; }
    public DateTime? ApprovalDate { get; set; }
    public decimal? ExistingEur { get; set; }
    public decimal? ChangeEur { get; set; }
    public decimal? NewEur { get; set; }
    public decimal? ArlActualEur { get; set; }
    public string EdlRestrictionsConditions { get; set; }
    public long? EssProcedureId { get; set; }
    public DateTime? SnapshotDate { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime? ValidTo { get; set; }
    public List<EdlLimitVDrawdownVRel> EdlLimitVDrawdownVRels { get; set; } = new List<EdlLimitVDrawdownVRel>();
  }

  /// <summary>
  /// Joins a limit version to the drawdowns of one ESS procedure; state 2 is approved.
  /// </summary>
  public class EdlLimitVDrawdownVRel
  {
    public long Id { get; set; }
    public LimitVersion LimitVersion { get; set; }
    public long EssProcedureId { get; set; }
    public long EssProcedureStateCcId { get; set; }
    public List<DrawdownVersion> DrawdownVersions { get; set; } = new List<DrawdownVersion>();
  }

  public class DrawdownVersion
  {
    public long Id { get; set; }
    public EdlLimitVDrawdownVRel EdlLimitVDrawdownVRel { get; set; }
    public string Gcc { get; set; }
    public string Partners { get; set; }
    public string Coconut { get; set; }
    public string Rating { get; set; }
    public DateTime? ApprovalDate { get; set; }
    public string ProductName { get; set; }
    public string Nwu { get; set; }
    public decimal? ExistingEur { get; set; }
    public decimal? ChangeEur { get; set; }
    public decimal? ExistingPlusProposal { get; set; }
    public decimal? ExistingArlForEdlEur { get; set; }
    public decimal? ChangeArlForEdl { get; set; }
    public decimal? NewArlForEdlEur { get; set; }
    public long? EdlStandpointNewId { get; set; }
  }

  /// <summary>
  /// The LPAM standpoint code list, ids as stored in DrawdownVersion.EdlStandpointNewId.
  /// </summary>
  public class StandpointLpam
  {
    public enum eValues { Positive = 1, Negative = 2, PositiveWithConditions = 3 }

    public static string ToString(eValues aValue)
    {
      switch (aValue)
      {
        case eValues.Positive: return "Positive";
        case eValues.Negative: return "Negative";
        case eValues.PositiveWithConditions: return "Positive with conditions";
        default: return aValue.ToString();
      }
    }
  }
}
