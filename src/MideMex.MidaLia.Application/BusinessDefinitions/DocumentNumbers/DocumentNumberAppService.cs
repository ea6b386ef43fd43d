/*
 * Offers create, read, update, delete and paged listing of document number definitions through the
 * ABP CrudAppService base, plus a method that produces a document number from one definition.
 * Listing narrows the base query to a single app module and optionally by title, while number
 * generation is left to the domain manager. The AutoMapper profile maps the create/update DTO onto
 * the entity, leaving audit fields and Id alone, and maps entity and DTO both ways.
 */
using AutoMapper;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.BusinessOperations.DocumentNumbers;

namespace MideMex.MidaLia.BusinessDefinitions.DocumentNumbers
{


    /// <summary>
    /// 文档编号定义应用服务类
    /// </summary>
	public class DocumentNumberAppService : CrudAppService<
            DocumentNumber,
            DocumentNumberDto,
            DocumentNumberDto,
            Guid,
            GetListDocumentNumberDto,
            CreateOrUpdateDocumentNumberDto,
            CreateOrUpdateDocumentNumberDto>, IDocumentNumberAppService
    {
        private readonly DocumentNumberManager _documentNumberManager;
        public DocumentNumberAppService(IRepository<DocumentNumber, Guid> repository, DocumentNumberManager documentNumberManager):base(repository)
		{
            _documentNumberManager= documentNumberManager;
		}

        /// <summary>
        /// The app module filter always applies, so an AppModuleId that no definition has yields an
        /// empty list; the title filter is skipped when Title is null or empty and otherwise keeps
        /// titles containing it as a substring.
        /// </summary>
        protected override async Task<IQueryable<DocumentNumber>> CreateFilteredQueryAsync(GetListDocumentNumberDto input)
        {
            return (await base.CreateFilteredQueryAsync(input))
                .Where(a => a.AppModuleId == input.AppModuleId)
               .WhereIf(!string.IsNullOrEmpty(input.Title), a => a.Title.Contains(input.Title));
        }


        /// <summary>
        /// Passes the definition id to the manager, which builds and returns the number string.
        /// </summary>
        public async Task<string> GetDocNo(Guid id)
        {
            return await _documentNumberManager.GetDocNoAsync(id);
        }
    }


    /// <summary>
    /// 文档编号定义-Dto映射配置文件
    /// </summary>
    public class DocumentNumberProfile : Profile
    {
        public DocumentNumberProfile() {
               // Ignoring Id keeps the entity key from being taken from the input, and audit
               // properties are likewise left for the framework to fill.
               CreateMap<CreateOrUpdateDocumentNumberDto, DocumentNumber>().IgnoreFullAuditedObjectProperties()
                    .Ignore(a => a.Id);
            CreateMap< DocumentNumberDto,DocumentNumber>().ReverseMap();            

        }
    
    }

}
