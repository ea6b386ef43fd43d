/*
 * Exposes ABP's standard create, read, update, delete and paged list operations for print
 * definitions keyed by Guid, with one DTO serving both create and update; single reads return
 * OutPrintDefinitionDto, lists PrintDefinitionDto.
 */
using System;
using System.Linq;
using System.Dynamic;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using MideMex.MidaLia;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;

namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions
{
    public  class PrintDefinitionAppService : CrudAppService<PrintDefinition, OutPrintDefinitionDto,PrintDefinitionDto, Guid, GetListPrintDefinitionDto,CreateOrUpdatePrintDefinitionDto,CreateOrUpdatePrintDefinitionDto>, IPrintDefinitionAppService 
    {
        public PrintDefinitionAppService(IRepository<PrintDefinition, Guid> repository)
         : base(repository)
        {
        }

        protected async override Task<IQueryable<PrintDefinition>> CreateFilteredQueryAsync(GetListPrintDefinitionDto input)
        {
        
             var query =await base.CreateFilteredQueryAsync(input);
            // Each filter applies only when its input is set, and both combine with AND; for
            // example, Title "inv" with no PageId matches any title containing "inv" on any page.
            return query
              .WhereIf(!input.Title.IsNullOrEmpty(), a=>a.Title.Contains(input.Title))
              .WhereIf(input.PageId.HasValue, a=>a.PageId==input.PageId);
        }
    }
}
