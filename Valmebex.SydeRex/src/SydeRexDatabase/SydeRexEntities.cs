/*
 * Maps the program's SQLite database onto Entity Framework 6 entity sets for loggers, epochs,
 * histograms, configurations, deployments, batches and comments. The DbConfigurationType attribute
 * makes EF use SQLiteConfiguration for this context. The context runs over a connection the caller
 * creates and hands in. OnModelCreating tells EF how the existing tables relate.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Valmebex.SydeRex.SydeRexDatabase
{
    // Registers the SQLite provider in code, so that no config file is needed.
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            // Each invariant name gets both a factory and the EF6 provider services, so EF finds
            // the services under either name.
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderServices("System.Data.SQLite.EF6", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }

    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class SydeRexEntities : DbContext
    {
        static SydeRexEntities()
        {
            // The tables are made by Schema.sql (DbAdapter), never by EF.
            Database.SetInitializer<SydeRexEntities>(null);
        }

        /// <summary>
        /// Passing true makes the context own the connection: disposing the context also disposes
        /// the connection, so callers must not use it afterwards.
        /// </summary>
        public SydeRexEntities(DbConnection connection)
            : base(connection, true)
        {
            Configuration.LazyLoadingEnabled = true;
        }

        public virtual DbSet<Logger> Loggers { get; set; }
        public virtual DbSet<Epoch> Epoches { get; set; }
        public virtual DbSet<Histogram> Histograms { get; set; }
        public virtual DbSet<Configuration> Configurations { get; set; }
        public virtual DbSet<DrivebyConfiguration> DrivebyConfigurations { get; set; }
        public virtual DbSet<DeploymentRecord> DeploymentRecords { get; set; }
        public virtual DbSet<BatchDetail> BatchDetails { get; set; }
        public virtual DbSet<Comment> Comments { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without the pluralizing convention, table names equal entity names, e.g. Logger maps
            // to table Logger, not Loggers.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            modelBuilder.Entity<Logger>().HasMany(l => l.Epoches).WithRequired().HasForeignKey(e => e.logger_serial).WillCascadeOnDelete(true);
            modelBuilder.Entity<Logger>().HasMany(l => l.DeploymentRecords).WithRequired().HasForeignKey(d => d.logger).WillCascadeOnDelete(true);
            // Together with the two cascades above, deleting a Logger through EF also deletes its
            // epochs, their histograms and its deployment records.
            modelBuilder.Entity<Epoch>().HasMany(e => e.Histograms).WithRequired().HasForeignKey(h => h.epoch_id).WillCascadeOnDelete(true);
            // Optional, so an epoch whose config_guid is null simply has no Configuration.
            modelBuilder.Entity<Epoch>().HasOptional(e => e.Configuration).WithMany().HasForeignKey(e => e.config_guid);
            modelBuilder.Entity<Configuration>().HasOptional(c => c.DrivebyConfiguration).WithMany().HasForeignKey(c => c.driveby_id);
            modelBuilder.Entity<Configuration>().HasOptional(c => c.BroadcastConfiguration).WithMany().HasForeignKey(c => c.broadcast_id);
            // The foreign key column config_guid is mapped with MapKey, not through a property of
            // the dependent entity.
            modelBuilder.Entity<Configuration>().HasMany(c => c.EpochConfigurations).WithRequired().Map(m => m.MapKey("config_guid")).WillCascadeOnDelete(true);
            // Many-to-many through the join table BatchLogger, which has no entity class of its
            // own.
            modelBuilder.Entity<BatchDetail>().HasMany(b => b.Loggers).WithMany()
                .Map(m => m.ToTable("BatchLogger").MapLeftKey("batch_id").MapRightKey("logger_serial"));
        }
    }
}
