// Stand-in for the ABP framework (Volo.Abp.EntityFrameworkCore): the DbContext base that maps every entity of the
// application and of the stand-in, filters soft-deleted and other tenants' rows, loads child collections with their
// entity, gives new entities their Guid ids and sets audit fields, tenant and concurrency stamp on save.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Volo.Abp.Auditing;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Volo.Abp.EntityFrameworkCore
{
    public abstract class AbpDbContext<TDbContext> : DbContext where TDbContext : DbContext
    {
        protected ICurrentTenant CurrentTenant { get; }
        protected ICurrentUser CurrentUser { get; }
        protected IDataFilter DataFilter { get; }

        public Guid? CurrentTenantId => CurrentTenant?.Id;
        public bool IsMultiTenantFilterEnabled => DataFilter?.IsEnabled<IMultiTenant>() ?? true;
        public bool IsSoftDeleteFilterEnabled => DataFilter?.IsEnabled<ISoftDelete>() ?? true;

        protected AbpDbContext(DbContextOptions<TDbContext> options, ICurrentTenant currentTenant, ICurrentUser currentUser, IDataFilter dataFilter)
            : base(options)
        {
            CurrentTenant = currentTenant;
            CurrentUser = currentUser;
            DataFilter = dataFilter;
            // as ABP: a Guid id is never made by the store; an entity tracked as added without one gets a new one at once
            ChangeTracker.Tracked += (_, e) =>
            {
                if (!e.FromQuery && e.Entry.State == EntityState.Added && e.Entry.Entity is IEntity<Guid> { Id: var id } && id == Guid.Empty)
                    e.Entry.Property(nameof(IEntity<Guid>.Id)).CurrentValue = Guid.CreateVersion7();
            };
        }

        /// <summary>Every non-abstract entity class of the application's assembly and of this stand-in.</summary>
        protected virtual IEnumerable<Type> GetEntityTypes() =>
            new[] { typeof(TDbContext).Assembly, typeof(IEntity).Assembly }.Distinct()
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(IEntity).IsAssignableFrom(t));

        /// <summary>
        /// ABP's base maps only the entities that the derived context configures, and it adds no
        /// configuration classes or auto-includes; this stub maps every entity class of both
        /// assemblies, applies their configuration classes and auto-includes child collections.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            foreach (var type in GetEntityTypes()) modelBuilder.Entity(type);

            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(t => t.BaseType == null).ToList())
            {
                var clr = entityType.ClrType;
                var builder = modelBuilder.Entity(clr);
                if (typeof(IEntity<Guid>).IsAssignableFrom(clr)) builder.Property(nameof(IEntity<Guid>.Id)).ValueGeneratedNever();
                var filter = BuildFilter(clr);
                if (filter != null) builder.HasQueryFilter(filter);
            }

            modelBuilder.ApplyConfigurationsFromAssembly(typeof(IEntity).Assembly);
            if (typeof(TDbContext).Assembly != typeof(IEntity).Assembly) modelBuilder.ApplyConfigurationsFromAssembly(typeof(TDbContext).Assembly);

            // child collections come with their entity (not a tree's children of its own type), unless configured otherwise
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().ToList())
                foreach (var navigation in entityType.GetNavigations().Where(n => n.IsCollection && n.TargetEntityType.ClrType != entityType.ClrType).ToList())
                    if (((Microsoft.EntityFrameworkCore.Metadata.IConventionNavigation)navigation).GetIsEagerLoadedConfigurationSource() == null)
                        modelBuilder.Entity(entityType.ClrType).Navigation(navigation.Name).AutoInclude();
        }

        private LambdaExpression BuildFilter(Type clr)
        {
            var e = Expression.Parameter(clr, "e");
            Expression body = null;
            var self = Expression.Constant(this);
            if (typeof(ISoftDelete).IsAssignableFrom(clr))
                body = Expression.OrElse(Expression.Not(Expression.Property(self, nameof(IsSoftDeleteFilterEnabled))),
                    Expression.Not(Expression.Property(e, nameof(ISoftDelete.IsDeleted))));
            if (typeof(IMultiTenant).IsAssignableFrom(clr))
            {
                var tenant = Expression.OrElse(Expression.Not(Expression.Property(self, nameof(IsMultiTenantFilterEnabled))),
                    Expression.Equal(Expression.Property(e, nameof(IMultiTenant.TenantId)), Expression.Property(self, nameof(CurrentTenantId))));
                body = body == null ? tenant : Expression.AndAlso(body, tenant);
            }
            return body == null ? null : Expression.Lambda(body, e);
        }

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            // Unlike ABP, saving here publishes no entity change events and records no entity
            // history; only the fields that ApplyAbpConcepts sets change.
            ApplyAbpConcepts();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        protected virtual void ApplyAbpConcepts()
        {
            var now = DateTime.Now;
            var userId = CurrentUser?.Id;
            foreach (var entry in ChangeTracker.Entries().ToList())
            {
                switch (entry.State)
                {
                    case EntityState.Added:
                        if (entry.Entity is IHasCreationTime c && c.CreationTime == default) c.CreationTime = now;
                        if (entry.Entity is ICreationAuditedObject ca && ca.CreatorId == null) ca.CreatorId = userId;
                        if (entry.Entity is IMultiTenant mt && mt.TenantId == null && CurrentTenantId != null) entry.Property(nameof(IMultiTenant.TenantId)).CurrentValue = CurrentTenantId;
                        break;
                    // ABP has no such case: there, EF Core alone decides what becomes of a child
                    // taken out of its parent's collection.
                    case EntityState.Modified when entry.Properties.Any(p => p.Metadata.IsShadowProperty() && p.Metadata.IsForeignKey() && p.CurrentValue == null && p.OriginalValue != null):
                        entry.State = EntityState.Deleted; // a child taken out of its parent's collection goes, as one with a required key does
                        break;
                    case EntityState.Modified:
                        SetModified(entry, now, userId);
                        break;
                    case EntityState.Deleted when entry.Entity is ISoftDelete soft:
                        entry.State = EntityState.Modified;
                        soft.IsDeleted = true;
                        if (entry.Entity is IFullAuditedObject full) { full.DeletionTime = now; full.DeleterId = userId; }
                        SetModified(entry, now, userId);
                        break;
                }
            }
        }

        private static void SetModified(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry, DateTime now, Guid? userId)
        {
            // a new instance that replaces a loaded row keeps the row's creation fields and tenant
            foreach (var name in new[] { nameof(IHasCreationTime.CreationTime), nameof(ICreationAuditedObject.CreatorId), nameof(IMultiTenant.TenantId) })
                if (entry.Metadata.FindProperty(name) != null && entry.Entity is IHasCreationTime or IMultiTenant) entry.Property(name).IsModified = false;
            if (entry.Entity is IAuditedObject a) { a.LastModificationTime = now; a.LastModifierId = userId; }
            if (entry.Entity is IHasConcurrencyStamp s) s.ConcurrencyStamp = Guid.NewGuid().ToString("N");
        }
    }
}
