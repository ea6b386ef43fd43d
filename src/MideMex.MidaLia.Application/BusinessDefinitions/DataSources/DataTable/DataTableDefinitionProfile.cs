// DataTableDefinitionProfile.cs
// 作用：AutoMapper 的数据源数据表定义 DTO 映射
// 说明：
//  - Create/Update 输入 DTO → 实体（忽略审计字段 / Id / ConcurrencyStamp / DataTableFields）
//  - 实体 → Out 输出（及 List）DTO
// 注意：
//  - ConcurrencyStamp 与审计字段不从客户端写入，此处忽略。

using AutoMapper;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// 数据源数据表映射（DTO → 实体，实体 → DTO）
/// </summary>
public class DataTableDefinitionProfile : Profile
{
    /// <summary>
    /// DataTableFields is ignored on the input map, so the service's create and update must copy
    /// fields by hand, and they do.
    /// </summary>
    public DataTableDefinitionProfile()
    {
        // 创建/更新 -> 实体（忽略审计字段和其他不应从客户端写入的字段）
        CreateMap<CreateOrUpdateDataTableDefinitionDto, DataTableDefinition>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(a => a.Id)
            .Ignore(a => a.ConcurrencyStamp)
            .Ignore(a => a.DataTableFields);

        // 实体 -> OutXxxDto
        CreateMap<DataTableDefinition, OutDataTableDefinitionDto>();
        // The list DTO is mapped straight from the entity with no custom rules.
        CreateMap<DataTableDefinition, OutListDataTableDefinitionDto>();

        // 忽略无可访问 setter 的属性，并支持反向映射
        CreateMap<DataTableDefinition, DataTableDefinitionDto>().IgnoreAllPropertiesWithAnInaccessibleSetter()
            .ReverseMap();
    }
}
