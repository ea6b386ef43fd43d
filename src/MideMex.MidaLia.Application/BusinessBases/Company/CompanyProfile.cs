/*
 * Sets up AutoMapper maps for CompanyInfo: CompanyDto converts both ways, while create/update
 * input converts only into the entity.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;
using MideMex.MidaLia.BusinessBase.Company;

namespace MideMex.MidaLia.BusinessBases.Company
{
    public class CompanyProfile : Profile
    {
        public CompanyProfile()
        {
            // 注意：如果名称不匹配，需进行属性手动匹配 
            CreateMap<CompanyDto, CompanyInfo>().ReverseMap();
            // Audit fields, Id and ConcurrencyStamp are ignored, so mapping input never overwrites
            // them.
            CreateMap<CreateOrUpdateCompanyDto, CompanyInfo>()
                .IgnoreFullAuditedObjectProperties()
                .Ignore(a => a.Id).Ignore(a => a.ConcurrencyStamp);
        }
    }
}
