/*
 * Registers two-way AutoMapper maps between the stored-procedure Parameter and ExecParameterDto,
 * and between ExecParameterDto and ParameterEto.
 */
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using Parameter = MideMex.MidaLia.BusinessDefinitions.StoredProcedures.Parameter;

namespace MideMex.MidaLia.BusinessOperations.StoredProcedures;

public class ExecStoredProcedureProfile: Profile
{
    public ExecStoredProcedureProfile()
    {
        CreateMap<Parameter, ExecParameterDto>().ReverseMap();
        CreateMap<ExecParameterDto, ParameterEto>().ReverseMap();
    }
}
