/*
 * Contracts for data transmissions defined on a page. Each transmission maps fields from a source
 * view to a target view and lists field pairs checked for consistency. The shape is two levels
 * deep: view pairs hold field pairs, both in ViewMaps and in ViewConsistencyChecks. Create and
 * update share an input without an Id, while the get output is a subclass of the list item that
 * adds nothing.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions;

public class DataTransmissionDto : EntityDto<Guid>
{
    public string Title { get; set; }
    public Guid PageDefinitionId { get; set; }
    public List<ViewMapDto> ViewMaps { get; set; } = new();
    public List<ViewConsistencyCheckDto> ViewConsistencyChecks { get; set; } = new();
}

public class OutDataTransmissionDto : DataTransmissionDto
{
}

public class CreateOrUpdateDataTransmissionDto
{
    public string Title { get; set; }
    /// <summary>
    /// The Id is not part of this input; UpdateAsync receives it as a separate argument.
    /// </summary>
    public Guid PageDefinitionId { get; set; }
    public List<ViewMapDto> ViewMaps { get; set; } = new();
    public List<ViewConsistencyCheckDto> ViewConsistencyChecks { get; set; } = new();
}

public class GetListDataTransmissionDto : PagedAndSortedResultRequestDto
{
    public string Title { get; set; }
    public Guid? PageDefinitionId { get; set; }
}

public class ViewMapDto : EntityDto<Guid>
{
    public Guid SourceViewId { get; set; }
    public Guid TargetViewId { get; set; }
    /// <summary>
    /// Field pairs for this source and target view pair; the list starts empty, not null.
    /// </summary>
    public List<DataMapDto> DataMaps { get; set; } = new();
}

public class OutViewMapDto : ViewMapDto
{
}

public class DataMapDto : EntityDto<Guid>
{
    public Guid SourceFieldId { get; set; }
    public Guid TargetFieldId { get; set; }
}

public class OutDataMapDto : DataMapDto
{
}

public class ViewConsistencyCheckDto : EntityDto<Guid>
{
    public Guid SourceViewId { get; set; }
    public Guid TargetViewId { get; set; }
    /// <summary>
    /// Same view-pair shape as ViewMapDto, but its field pairs are consistency checks.
    /// </summary>
    public List<DataConsistencyCheckDto> DataConsistencyChecks { get; set; } = new();
}

public class DataConsistencyCheckDto : EntityDto<Guid>
{
    public Guid SourceFieldId { get; set; }
    public Guid TargetFieldId { get; set; }
}

public interface IDataTransmissionAppService : IApplicationService
{
    Task<OutDataTransmissionDto> GetAsync(Guid id);
    Task<PagedResultDto<DataTransmissionDto>> GetListAsync(GetListDataTransmissionDto input);
    Task<OutDataTransmissionDto> CreateAsync(CreateOrUpdateDataTransmissionDto input);
    Task<OutDataTransmissionDto> UpdateAsync(Guid id, CreateOrUpdateDataTransmissionDto input);
    Task DeleteAsync(Guid id);
}
