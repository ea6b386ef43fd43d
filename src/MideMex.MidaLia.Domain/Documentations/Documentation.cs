using Volo.Abp.Domain.Entities.Auditing;

namespace MideMex.MidaLia.SystemBase.Documentations;

/// <summary>
/// 文档
/// </summary>
public class Documentation : FullAuditedAggregateRoot<Guid>
{
}
