/*
 * Document number rules: a title, prefix, date part type and serial length per app module.
 * CurrentSerial appears only on the output form, so create and update cannot set it. The service
 * offers CRUD plus GetDocNo, which returns a number string for one rule.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using MideMex.MidaLia.SystemDictionaries.DocumentNumbers;

namespace MideMex.MidaLia.BusinessDefinitions.DocumentNumbers;

public class DocumentNumberDto : EntityDto<Guid>
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public string Prefix { get; set; }
    public DocumentNumberDateType DateType { get; set; }
    public int SerialLength { get; set; }
    public int CurrentSerial { get; set; }
}

/// <summary>
/// Has no Id; UpdateAsync takes the rule Id as a separate parameter.
/// </summary>
public class CreateOrUpdateDocumentNumberDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
    public string Prefix { get; set; }
    public DocumentNumberDateType DateType { get; set; }
    public int SerialLength { get; set; }
}

public class GetListDocumentNumberDto : PagedAndSortedResultRequestDto
{
    public Guid AppModuleId { get; set; }
    public string Title { get; set; }
}

public interface IDocumentNumberAppService : IApplicationService
{
    Task<DocumentNumberDto> GetAsync(Guid id);
    Task<PagedResultDto<DocumentNumberDto>> GetListAsync(GetListDocumentNumberDto input);
    Task<DocumentNumberDto> CreateAsync(CreateOrUpdateDocumentNumberDto input);
    Task<DocumentNumberDto> UpdateAsync(Guid id, CreateOrUpdateDocumentNumberDto input);
    Task DeleteAsync(Guid id);
    Task<string> GetDocNo(Guid id);
}
