/*
 * Attachment records linked to an owner by AssociatedKey, with name, type, size, storage paths and
 * an object-storage flag. The output form adds the creation time, and ListEnclosureDto groups one
 * owner's attachments. The service offers CRUD, a picture upload that takes an IFormFile and an
 * optional Id, and a batch lookup across several owner keys.
 */
using Microsoft.AspNetCore.Http;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessBases.Enclosures;

/// <summary>
/// Implements IEntityDto&lt;Guid&gt; directly, because its base class is already the input form.
/// </summary>
public class EnclosureDto : CreateOrUpdateEnclosureDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

/// <summary>附件（含上传时间）</summary>
public class OutEnclosureDto : EnclosureDto
{
    public DateTime CreationTime { get; set; }
}

public class CreateOrUpdateEnclosureDto
{
    public Guid AssociatedKey { get; set; }
    public string EnclosureName { get; set; }
    public string EnclosureType { get; set; }
    public int EnclosureSize { get; set; }
    public string EnclosurePath { get; set; }
    public string MinEnclosurePath { get; set; }
    public bool IsOssField { get; set; }
}

public class GetListEnclosureDto : PagedAndSortedResultRequestDto
{
    public Guid AssociatedKey { get; set; }
}

/// <summary>一个主体的附件</summary>
public class ListEnclosureDto
{
    public Guid AssociatedKey { get; set; }
    /// <summary>
    /// Not initialized, unlike most lists in these types, so whoever builds the object must set it.
    /// </summary>
    public List<OutEnclosureDto> Enclosures { get; set; }
}

public interface IEnclosureAppService : IApplicationService
{
    Task<OutEnclosureDto> GetAsync(Guid id);
    Task<PagedResultDto<EnclosureDto>> GetListAsync(GetListEnclosureDto input);
    Task<OutEnclosureDto> CreateAsync(CreateOrUpdateEnclosureDto input);
    Task<OutEnclosureDto> UpdateAsync(Guid id, CreateOrUpdateEnclosureDto input);
    Task DeleteAsync(Guid id);
    Task<EnclosureDto> UploadPicture(IFormFile file, Guid? id);
    Task<List<ListEnclosureDto>> QueryAssociatedKeyEnclosuresAsync(List<Guid> associatedKeys);
}
