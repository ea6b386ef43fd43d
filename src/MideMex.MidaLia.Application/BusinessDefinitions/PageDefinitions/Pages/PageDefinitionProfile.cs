/*
 * Configures AutoMapper conversions for page definitions and their controls, buttons, events and
 * linkages, and chooses per map which members AutoMapper must leave untouched.
 */
using AutoMapper;
using MideMex.MidaLia.BusinessDefinitions;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
public class PageDefinitionProfile : Profile
{
    public PageDefinitionProfile()
    {

        // Mapping input onto an entity skips the audit fields, Id and ConcurrencyStamp, so an
        // update cannot overwrite the entity's identity, audit history or concurrency token with
        // client values.
        CreateMap<CreateOrUpdatePageDefinitionDto, PageDefinition>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(a => a.Id)
            .Ignore(a => a.ConcurrencyStamp);

        // The four child collections are ignored, so this map leaves them at the output DTO's
        // defaults.
        CreateMap<PageDefinition, OutPageDefinitionDto>()
            .Ignore(a => a.ViewControls)
            .Ignore(a => a.LayoutControls)
            .Ignore(a => a.PageButtons)
            .Ignore(a => a.DataLinkages);

        CreateMap<PageDefinition, PageDefinitionDto>()
         .IgnoreAllPropertiesWithAnInaccessibleSetter().ReverseMap();


        CreateMap<PageDefinition, Mes.MesPageDto>();
        CreateMap<PageButton, Mes.PrintDto>();
        CreateMap<DataControl, DataControlDto>().ReverseMap();
        CreateMap<PageEvent, PageEventDto>().ReverseMap();
        CreateMap<PageStateControl, PageStateControlDto>().ReverseMap();

        CreateMap<ViewControl, ViewControlDto>()
         .Ignore(a=>a.DataControls)
            .Ignore(a=>a.ViewButtons)
            .ReverseMap();
        CreateMap<LayoutControl, LayoutControlDto>().ReverseMap();
        CreateMap<JoinCondition, JoinConditionDto>().ReverseMap();
        CreateMap<PageButtonDto, PageButton>();
        CreateMap<PageButton, PageButtonDto>();
        // The nested linkage collections are ignored in the forward direction, while their
        // Assignment and TriggerCondition element types have their own maps below.
        CreateMap<DataLinkageDto, DataLinkage>()
             .Ignore(a => a.TriggerConditions)
            .Ignore(a => a.Assignments)
            .Ignore(a => a.PageEvents)
            .Ignore(a => a.PageStateControls)
            .ReverseMap();



        CreateMap<Assignment, AssignmentDto>().ReverseMap();
        CreateMap<TriggerCondition, TriggerConditionDto>().ReverseMap();

    }
}
