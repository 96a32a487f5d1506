using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CoreMore
{
    /// <summary>
    /// Базовый контекст. Для IConcurrencyEntity версия записи - xmin Postgres.
    /// Id у IEntity задаёт библиотека (EntityFilter), а не база: новые дочерние записи добавляются, а не обновляются
    /// </summary>
    public class MoreDbContext<TDbContext> : DbContext
        where TDbContext : DbContext
    {
        public MoreDbContext(DbContextOptions<TDbContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // ToList takes a snapshot of the types before the Entity calls change the model.
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(c => typeof(IConcurrencyEntity).IsAssignableFrom(c.ClrType)).ToList())
            {
                var entity = modelBuilder.Entity(entityType.ClrType);
                // ConcurrencyStamp gets no column. The Postgres xmin column acts as the row
                // version, so saving a stale row fails with a concurrency exception.
                entity.Ignore(nameof(IConcurrencyEntity.ConcurrencyStamp));
                entity.Property(PostgresSettings.Xmin).IsRowVersion();
            }

            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(c => typeof(IEntity).IsAssignableFrom(c.ClrType)).ToList())
            {
                modelBuilder.Entity(entityType.ClrType).Property(nameof(IEntity.Id)).ValueGeneratedNever();
            }
        }
    }
}
