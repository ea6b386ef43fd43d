using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

public class CreateOrUpdateNotificationTemplateDto
{
    public string Name { get; set; }
    public string TitleFormula { get; set; }
    public string SubTitleFormula { get; set; }
    public string ContentFormula { get; set; }
}

public class NotificationTemplateDto : CreateOrUpdateNotificationTemplateDto, IEntityDto<Guid>
{
    public Guid Id { get; set; }
}

public class GetListNotificationTemplateDto : PagedAndSortedResultRequestDto
{
    public string Name { get; set; }
    public string TitleFormula { get; set; }
    public string ContentFormula { get; set; }
    public string SubTitleFormula { get; set; }
}

public interface INotificationTemplateAppService : IApplicationService
{
    Task<NotificationTemplateDto> GetAsync(Guid id);
    Task<PagedResultDto<NotificationTemplateDto>> GetListAsync(GetListNotificationTemplateDto input);
    Task<NotificationTemplateDto> CreateAsync(CreateOrUpdateNotificationTemplateDto input);
    Task<NotificationTemplateDto> UpdateAsync(Guid id, CreateOrUpdateNotificationTemplateDto input);
    Task DeleteAsync(Guid id);
}
