/*
 * Holiday arrangements: a named period from a start date to an end date, with a description and
 * extra working days given as single dates. The output form adds the Id by inheriting the input
 * form, the list filter pages by name and description, and the service offers plain CRUD.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class MakeUpClassDto
{
    public DateOnly Date { get; set; }
}

public class CreateUpdateHolidayArrangementDto
{
    public string HolidayName { get; set; }
    public string Description { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    /// <summary>
    /// Initialized empty, so a holiday with no make-up days still has a list.
    /// </summary>
    public List<MakeUpClassDto> MakeUpClasses { get; set; } = new();
}

public class HolidayArrangementDto : CreateUpdateHolidayArrangementDto
{
    public Guid Id { get; set; }
}

public class HolidayArrangementFilterDto : PagedAndSortedResultRequestDto
{
    public string HolidayName { get; set; }
    public string Description { get; set; }
}

public interface IHolidayArrangementAppService : IApplicationService
{
    Task<HolidayArrangementDto> GetAsync(Guid id);
    Task<PagedResultDto<HolidayArrangementDto>> GetListAsync(HolidayArrangementFilterDto input);
    Task<HolidayArrangementDto> CreateAsync(CreateUpdateHolidayArrangementDto input);
    Task<HolidayArrangementDto> UpdateAsync(Guid id, CreateUpdateHolidayArrangementDto input);
    Task DeleteAsync(Guid id);
}
