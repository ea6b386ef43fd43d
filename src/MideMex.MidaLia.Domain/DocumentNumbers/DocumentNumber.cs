/*
 * Defines a document number format: Prefix, an optional date part chosen by DateType, and a serial
 * zero-padded to SerialLength. For example, prefix "PO" with YearMonth and length 4 gives "PO",
 * then six year-month digits, then "0042" for serial 42.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.SystemDictionaries.DocumentNumbers;

namespace MideMex.MidaLia.BusinessDefinitions.DocumentNumbers;

/// <summary>
/// 文档编号定义：前缀 + 日期部分 + 定长流水号
/// </summary>
public class DocumentNumber : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public Guid AppModuleId { get; set; }

    public string Title { get; set; }

    /// <summary>前缀</summary>
    public string Prefix { get; set; }

    /// <summary>日期部分</summary>
    public DocumentNumberDateType DateType { get; set; }

    /// <summary>流水号长度</summary>
    public int SerialLength { get; set; }

    /// <summary>最近一次发出的流水号</summary>
    public int CurrentSerial { get; set; }
}
