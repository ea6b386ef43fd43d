using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.SystemBase.Devices;

public class DeviceBindDto : EntityDto<Guid>
{
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
    public Guid BindUser { get; set; }
}

public class CreateOrUpdateDeviceBindDto
{
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
    public Guid BindUser { get; set; }
}

public class GetListDeviceBindDto : PagedAndSortedResultRequestDto
{
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
}

public class DashboardBindDto : EntityDto<Guid>
{
    public string DeviceId { get; set; }
    public Guid DashboardId { get; set; }
}

public interface IDeviceBindAppService : IApplicationService
{
    Task<DeviceBindDto> GetAsync(Guid id);
    Task<PagedResultDto<DeviceBindDto>> GetListAsync(GetListDeviceBindDto input);
    Task<DeviceBindDto> CreateAsync(CreateOrUpdateDeviceBindDto input);
    Task<DeviceBindDto> UpdateAsync(Guid id, CreateOrUpdateDeviceBindDto input);
    Task DeleteAsync(Guid id);
}
