/*
 * Registers AutoMapper mappings between dashboard entities and their DTOs, each made two-way by
 * ReverseMap.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;

namespace MideMex.MidaLia.BusinessDefinitions.DataDashboards;
public class DataDashboardProfile : Profile
{
    public DataDashboardProfile()
    {
        // The Ignore extension from Volo.Abp.AutoMapper keeps this map from writing the DTO's Id
        // onto the DataDashboard entity.
        CreateMap<CreateOrUpdateDataDashboardDto, DataDashboard>()
          .Ignore(a => a.Id)
          .ReverseMap();

        CreateMap<DataDashboard, OutDataDashboardDto>()
             .ReverseMap();

        CreateMap<DataDashboard, DataDashboardDto>().ReverseMap();
        CreateMap<DashboardControlDto, DashboardControl>().ReverseMap();
        CreateMap<OutDashboardControlDto, DashboardControl>().ReverseMap();
        CreateMap<ParameterBind, ParameterBindDto>().ReverseMap();
    }


}
