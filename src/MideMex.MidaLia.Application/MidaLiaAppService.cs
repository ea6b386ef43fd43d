/*
 * Base class for the application's services: it sets the localization resource and offers a helper
 * that writes the current tenant's id into an entity's TenantId through reflection. The helper
 * leaves the entity unchanged when it is not multi-tenant, has no TenantId property, has no
 * setter, or no tenant is current.
 */
using System.Reflection;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Localization;

namespace MideMex.MidaLia;
public abstract class MidaLiaAppService : ApplicationService
{
    protected MidaLiaAppService()
    {
        LocalizationResource = typeof(MidaLiaResource);
    }
    protected virtual void TryToSetTenantId<TEntity>(TEntity entity) where TEntity : IEntity
    {
        if (entity is not IMultiTenant || !HasTenantIdProperty(entity))
            return;
        var currentTenantId = CurrentTenant.Id;
        // With no current tenant, the entity's existing TenantId is kept rather than cleared.
        if (currentTenantId == null)
            return;
        var tenantProperty = entity.GetType().GetProperty("TenantId");
        if (tenantProperty == null || tenantProperty.GetSetMethod(true) == null) //没有设置了set方法
            return;
        tenantProperty.SetValue(entity, currentTenantId);
    }

    protected virtual bool HasTenantIdProperty<TEntity>(TEntity entity) where TEntity : IEntity
    {
        return entity.GetType().GetProperty("TenantId") != null;
    }
}
