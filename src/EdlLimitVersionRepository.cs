using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EdlModel;

using Microsoft.EntityFrameworkCore;

namespace EDL.DbModel.Repository
{
  /// <summary>
  /// Loads limit versions with their relations and drawdowns, which the export reads after the query.
  /// </summary>
  public class EdlLimitVersionRepository
  {
    private readonly EdlEntities mContext;

    public EdlLimitVersionRepository(EdlEntities aContext)
    {
      mContext = aContext;
    }

    private IQueryable<LimitVersion> Versions => mContext.LimitVersions.Include(a => a.EdlLimitVDrawdownVRels).ThenInclude(b => b.DrawdownVersions);

    public LimitVersion Get(long aId)
    {
      return Versions.Single(a => a.Id == aId);
    }

    public IEnumerable<LimitVersion> FindBy(Expression<Func<LimitVersion, bool>> aPredicate)
    {
      return Versions.Where(aPredicate).ToList();
    }
  }
}
