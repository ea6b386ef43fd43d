/*
 * User calendars: a name with participant user ids; the output form adds an Id by inheriting the
 * input form.
 */
namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class CalendarParticipantDto
{
    public Guid UserId { get; set; }
}

public class CreateOrUpdateUserCalendarDto
{
    public string Name { get; set; }
    public List<CalendarParticipantDto> Participants { get; set; } = new();
}

public class UserCalendarDto : CreateOrUpdateUserCalendarDto
{
    public Guid Id { get; set; }
}
