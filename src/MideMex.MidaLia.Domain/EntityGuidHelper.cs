using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia;

/// <summary>Sets the Id of an entity, whose setter ABP keeps protected.</summary>
public static class EntityGuidHelper
{
    public static void SetGuidForId<TEntity>(this TEntity entity, Guid id) where TEntity : IEntity<Guid>
    {
        typeof(Entity<Guid>).GetProperty(nameof(IEntity<Guid>.Id))!.SetValue(entity, id);
    }
}
