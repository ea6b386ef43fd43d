/*
 * Registers AutoMapper maps between the stored procedure entity, its Parameter type and their
 * DTOs. ReverseMap makes most of these maps two-way.
 */
using AutoMapper;
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using MideMex.MidaLia.BusinessOperations.StoredProcedures;

namespace MideMex.MidaLia.BusinessDefinitions.StoredProcedures;

public class StoredProcedureProfile : Profile
{
    public StoredProcedureProfile()
    {
        // This map is one-way, from the create/update DTO onto the entity.
        CreateMap<CreateOrUpdateStoredProcedureDto, StoredProcedure>();
        CreateMap<StoredProcedure, OutStoredProcedureDto>().ReverseMap();
        CreateMap<StoredProcedure, StoredProcedureDto>().ReverseMap();
        CreateMap<Parameter, ParameterDto>().ReverseMap();
    }
}
