using System;
using System.Configuration;

using Microsoft.EntityFrameworkCore;

namespace EdlModel
{
  /// <summary>
  /// The EDL database on PostgreSQL; its connection string is read from the configuration file by
  /// its key.
  /// </summary>
  public class EdlEntities : DbContext
  {
    private readonly string mConnectionString;

    public EdlEntities(string aConnectionStringKey)
    {
      mConnectionString = ConfigurationManager.ConnectionStrings[aConnectionStringKey].ConnectionString;
    }

    public DbSet<LimitVersion> LimitVersions { get; set; }
    public DbSet<EdlLimitVDrawdownVRel> EdlLimitVDrawdownVRels { get; set; }
    public DbSet<DrawdownVersion> DrawdownVersions { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder aOptionsBuilder)
    {
      aOptionsBuilder.UseNpgsql(mConnectionString);
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder aConfigurationBuilder)
    {
      // The export compares dates with the local DateTime.Now.
      aConfigurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone");
    }
  }
}
