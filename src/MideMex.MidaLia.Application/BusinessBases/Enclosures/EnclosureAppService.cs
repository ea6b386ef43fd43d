/*
 * Stores uploaded files on the local disk under the application's base directory and keeps one
 * Enclosure record per file, linked to an owning key. UploadPicture validates the file with
 * ValidateFile, writes it, builds a thumbnail through GeneratorManager and then inserts the
 * record. The list query and QueryAssociatedKeyEnclosuresAsync read enclosures back by their
 * associated key.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.BusinessBase;
using MideMex.MidaLia.BusinessBase.Enclosures;
using MideMex.MidaLia.BusinessBase.ImageHelper;

namespace MideMex.MidaLia.BusinessBases.Enclosures;

public class EnclosureAppService : CrudAppService<Enclosure, OutEnclosureDto, EnclosureDto,Guid,GetListEnclosureDto, CreateOrUpdateEnclosureDto,CreateOrUpdateEnclosureDto>, IEnclosureAppService
{

    private readonly FileStorageOptions _options;
    
    private readonly GeneratorManager _generatorManager;
    /// <summary>
    /// Root folder that the stored relative paths (each beginning with "/Enclosure/") are appended
    /// to.
    /// </summary>
    private string enclosureUrl = AppDomain.CurrentDomain.BaseDirectory;

    public EnclosureAppService(IRepository<Enclosure, Guid> repository,IOptions<FileStorageOptions> options, GeneratorManager generatorManager) : base(repository)
    {
        _generatorManager = generatorManager;
        _options = options.Value;
    }

    protected override async Task<IQueryable<Enclosure>> CreateFilteredQueryAsync(GetListEnclosureDto input)
    {
        // The list query only returns enclosures whose AssociatedKey matches the one given in the
        // input.
        return (await base.CreateFilteredQueryAsync(input)).Where(a=>a.AssociatedKey==input.AssociatedKey);
    }

    /// <summary>
    /// 新增和编辑附件（调用此方法必须先获取附件Id，好关联key）
    /// </summary>
    /// <param name="file"></param>
    /// <param name="id">附件ID</param>
    /// <returns></returns>
    public async Task<EnclosureDto> UploadPicture(IFormFile file,Guid? id)
    {
        ValidateFile(file);
        var enclosureId = Guid.NewGuid();
        try
        {
            // With no id given, a new key is generated, so the upload starts a new group that
            // later uploads can join by passing the returned AssociatedKey.
            if (id is null)id=Guid.NewGuid();

            Enclosure enclosure = new Enclosure();
            enclosure.AssociatedKey = id.GetValueOrDefault();
            enclosure.EnclosureName = file.FileName;
            enclosure.EnclosureType = file.ContentType;
            enclosure.EnclosureSize = Convert.ToInt32(file.Length);
            enclosure.SetGuidForId( enclosureId);
            // Each file gets its own folder keyed by owner and enclosure id, e.g.
            // "/Enclosure/{key}/{enclosureId}/photo.png".
            var enclosurePath = $"/Enclosure/{id}/{enclosureId}/";
            var storedFileName = Path.GetFileName(file.FileName);
            enclosure.EnclosurePath = $"{enclosurePath}{storedFileName}";
            enclosure.IsOssField = false;

            enclosure.MinEnclosurePath = BuildThumbnailPath(enclosure.EnclosurePath);
            if(!Directory.Exists($"{enclosureUrl}/Enclosure/{id}/{enclosureId}"))
            {
                Directory.CreateDirectory($"{enclosureUrl}{enclosurePath}");
            }
            await using (var fs = File.Create($"{enclosureUrl}{enclosure.EnclosurePath}"))
            {
                await file.CopyToAsync (fs);
                fs.Flush ();
            }
            // The thumbnail is generated before the insert, so a failure here also removes the
            // stored file and leaves no record.
            _generatorManager.GenerateThumbnail($"{enclosureUrl}{enclosure.EnclosurePath}",$"{enclosureUrl}{enclosure.MinEnclosurePath}",100,80);
            await Repository.InsertAsync(enclosure);
            return ObjectMapper.Map<Enclosure, EnclosureDto>(enclosure);
        }
        catch (Exception)
        {
            // Only this upload's own folder is removed, so other files under the same key are
            // kept, and the exception is then rethrown.
            if (Directory.Exists($"{enclosureUrl}/Enclosure/{id}/{enclosureId}")) Directory.Delete($"{enclosureUrl}/Enclosure/{id}/{enclosureId}", true);
            throw;
        }
    }

    private string BuildThumbnailPath(string sourcePath)
    {
        // For example, "/Enclosure/k/e/a.png" becomes "a_thumb.webp" in the same folder, and the
        // result always carries the webp extension.
        var directory = Path.GetDirectoryName(sourcePath);
        var fileNameWithoutExt = Path.GetFileNameWithoutExtension(sourcePath);
        return Path.Combine(directory, $"{fileNameWithoutExt}_thumb.webp");
    }

    /// <summary>
    /// 验证上传的文件
    /// </summary>
    /// <param name="file"></param>
    /// <exception cref="UserFriendlyException"></exception>
    private void ValidateFile(IFormFile file)
    {
        if (file == null || file.Length == 0)
        {
            throw new UserFriendlyException("请选择要上传的文件");
        }

        if (file.Length > _options.MaxFileSize)
        {
            // The limit is shown in whole megabytes by integer division, so 10485760 bytes
            // displays as 10MB.
            throw new UserFriendlyException($"文件大小不能超过 {_options.MaxFileSize / 1024 / 1024}MB");
        }

        // The extension keeps its leading dot and is lowercased, so "Photo.JPG" gives ".jpg".
        var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
        // The configured entries are compared exactly, so each must be lowercase, include the dot
        // and have no spaces.
        var allowedExtensions = _options.AllowedExtensions.Split(',');
        if (!allowedExtensions.Contains(extension))
        {
            throw new UserFriendlyException("不支持的文件类型");
        }
    }
    ///查询各主体的附件关联
    public async Task<List<ListEnclosureDto>> QueryAssociatedKeyEnclosuresAsync(List<Guid> associatedKeys)
    {
        // Grouping happens in memory after the query, and keys that have no enclosures produce no
        // entry.
        return (await Repository.GetListAsync(a=> associatedKeys.Contains(a.AssociatedKey))).GroupBy(a=>a.AssociatedKey).Select(b=>new ListEnclosureDto()
        {
            AssociatedKey = b.Key,
            Enclosures= ObjectMapper.Map<List<Enclosure>,List< OutEnclosureDto>>(b.ToList())
        }).ToList();
    }
}
