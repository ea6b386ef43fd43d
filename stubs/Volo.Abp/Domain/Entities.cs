// Stand-in for the ABP framework (Volo.Abp.Domain.Entities, Volo.Abp.Auditing, Volo.Abp.MultiTenancy): entities and audit fields.
using Volo.Abp.Auditing;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity
    {
        object[] GetKeys();
    }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; }
    }

    public abstract class Entity : IEntity
    {
        public abstract object[] GetKeys();
    }

    public abstract class Entity<TKey> : Entity, IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; }
        protected Entity() { }
        protected Entity(TKey id) => Id = id;
        public override object[] GetKeys() => new object[] { Id };
    }

    public interface IHasConcurrencyStamp
    {
        string ConcurrencyStamp { get; set; }
    }

    /// <summary>
    /// Holds only the concurrency stamp: ABP's aggregate root also carries ExtraProperties and
    /// lists of local and distributed events.
    /// </summary>
    public abstract class AggregateRoot<TKey> : Entity<TKey>, IHasConcurrencyStamp
    {
        public virtual string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString("N");
        protected AggregateRoot() { }
        protected AggregateRoot(TKey id) : base(id) { }
    }

    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(Type entityType, object id = null)
            : base(id == null ? $"There is no such an entity given id. Entity type: {entityType.FullName}" : $"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
        {
        }
    }

    public static class EntityHelper
    {
        public static void TrySetId<TKey>(IEntity<TKey> entity, Func<TKey> idFactory)
        {
            var property = entity.GetType().GetProperty("Id");
            // No check for ABP's DisableIdGeneration attribute: any entity whose Id still equals
            // default(TKey) gets the factory's value.
            if (property != null && EqualityComparer<TKey>.Default.Equals(entity.Id, default)) property.SetValue(entity, idFactory());
        }
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    public abstract class CreationAuditedEntity<TKey> : Entity<TKey>, ICreationAuditedObject
    {
        public virtual DateTime CreationTime { get; set; }
        public virtual Guid? CreatorId { get; set; }
    }

    public abstract class CreationAuditedAggregateRoot<TKey> : AggregateRoot<TKey>, ICreationAuditedObject
    {
        public virtual DateTime CreationTime { get; set; }
        public virtual Guid? CreatorId { get; set; }
        protected CreationAuditedAggregateRoot() { }
        protected CreationAuditedAggregateRoot(TKey id) : base(id) { }
    }

    public abstract class AuditedAggregateRoot<TKey> : CreationAuditedAggregateRoot<TKey>, IAuditedObject
    {
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }
        protected AuditedAggregateRoot() { }
        protected AuditedAggregateRoot(TKey id) : base(id) { }
    }

    public abstract class FullAuditedAggregateRoot<TKey> : AuditedAggregateRoot<TKey>, IFullAuditedObject
    {
        public virtual bool IsDeleted { get; set; }
        public virtual Guid? DeleterId { get; set; }
        public virtual DateTime? DeletionTime { get; set; }
        protected FullAuditedAggregateRoot() { }
        protected FullAuditedAggregateRoot(TKey id) : base(id) { }
    }
}

namespace Volo.Abp.Auditing
{
    public interface IHasCreationTime { DateTime CreationTime { get; set; } }
    public interface ICreationAuditedObject : IHasCreationTime { Guid? CreatorId { get; set; } }
    public interface IAuditedObject : ICreationAuditedObject { DateTime? LastModificationTime { get; set; } Guid? LastModifierId { get; set; } }
    public interface IFullAuditedObject : IAuditedObject, Volo.Abp.ISoftDelete { Guid? DeleterId { get; set; } DateTime? DeletionTime { get; set; } }
}

namespace Volo.Abp
{
    public interface ISoftDelete { bool IsDeleted { get; set; } }
}

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }
}
