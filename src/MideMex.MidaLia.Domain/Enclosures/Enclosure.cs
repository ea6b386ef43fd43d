/*
 * Records an uploaded attachment's name, content type, size and storage paths. Its only link to an
 * owner is AssociatedKey; PrintManager finds print templates by looking up attachments whose key
 * is the print definition Id.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessBase.Enclosures;

/// <summary>
/// 附件
/// </summary>
public class Enclosure : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    /// <summary>关联主体的 key</summary>
    public Guid AssociatedKey { get; set; }

    public string EnclosureName { get; set; }

    /// <summary>内容类型</summary>
    public string EnclosureType { get; set; }

    /// <summary>字节数</summary>
    public int EnclosureSize { get; set; }

    /// <summary>相对于站点目录的路径</summary>
    public string EnclosurePath { get; set; }

    /// <summary>缩略图路径</summary>
    public string MinEnclosurePath { get; set; }

    /// <summary>是否存于对象存储</summary>
    public bool IsOssField { get; set; }
}
