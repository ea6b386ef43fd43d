/*
 * Two device bindings keyed by the DeviceId string. DeviceBind links a device to the user it acts
 * as, and DashboardBind links a device to a dashboard it shows. Nothing here keeps a device to a
 * single binding.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.SystemBase.Devices;

/// <summary>
/// 设备绑定：设备登录为所绑定的用户
/// </summary>
public class DeviceBind : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>设备标识</summary>
    public string DeviceId { get; set; }

    /// <summary>设备名称</summary>
    public string DeviceName { get; set; }

    /// <summary>绑定用户</summary>
    public Guid BindUser { get; set; }
}

/// <summary>
/// 看板绑定：设备上展示的数据看板
/// </summary>
public class DashboardBind : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>设备标识</summary>
    public string DeviceId { get; set; }

    /// <summary>数据看板</summary>
    public Guid DashboardId { get; set; }
}
