// DataTableFieldProfile.cs
// 作用：AutoMapper 的数据源数据表字段 DTO 映射
// 说明：
//  - Create/Update 输入 DTO → 实体（忽略审计字段 / Id / ConcurrencyStamp）
//  - 实体 → Out 输出 DTO
// 注意：
//  - ConcurrencyStamp 与审计字段不从客户端写入，此处忽略。

using AutoMapper;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// 数据源数据表字段映射（DTO → 实体，实体 → DTO）
/// </summary>
public class DataTableFieldProfile : Profile
{
    /// <summary>
    /// Id and ConcurrencyStamp are never read from CreateOrUpdateDataTableFieldDto, so new field
    /// entities need their Id assigned elsewhere.
    /// </summary>
    public DataTableFieldProfile()
    {
        // 创建/更新 -> 实体（忽略审计字段和其他不应从客户端写入的字段）
        CreateMap<CreateOrUpdateDataTableFieldDto, DataTableField>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(a => a.Id)
            .Ignore(a => a.ConcurrencyStamp);

        CreateMap<DataTableField, OutDataTableFieldDto>();

        // 忽略无可访问 setter 的属性，并支持反向映射
        CreateMap<DataTableField, DataTableFieldDto>().IgnoreAllPropertiesWithAnInaccessibleSetter()
            .ReverseMap();
    }
}
