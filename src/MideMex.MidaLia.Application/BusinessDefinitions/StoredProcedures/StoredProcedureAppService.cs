/*
 * Exposes stored procedure records through the generic CRUD base service. Every list query is
 * narrowed to one app module and one data module, with substring matches on title and name added
 * only when those inputs are given.
 */
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.DependencyInjection;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace MideMex.MidaLia.BusinessDefinitions.StoredProcedures
{
    public class StoredProcedureAppService : AutoCrudAppService<StoredProcedure, OutStoredProcedureDto, StoredProcedureDto, GetListStoredProcedureDto, CreateOrUpdateStoredProcedureDto, CreateOrUpdateStoredProcedureDto>, IStoredProcedureAppService
    {
        public StoredProcedureAppService(IRepository<StoredProcedure, Guid> repository) : base(repository)
        {

        }


        protected override async Task<IQueryable<StoredProcedure>> CreateFilteredQueryAsync(GetListStoredProcedureDto input)
        {
            // The two module filters apply on every call, while the text filters are skipped for
            // null or empty input. For example, Title "ord" with no Name keeps only rows of the
            // given modules whose Title contains "ord".
            return (await base.CreateFilteredQueryAsync(input)).Where(a => a.AppModuleId == input.AppModuleId).Where(a =>a.DataModuleId== input.DataModuleId)
                 .WhereIf(!input.Title.IsNullOrEmpty(), a => a.Title.Contains(input.Title))
                 .WhereIf(!input.Name.IsNullOrEmpty(), a => a.Name.Contains(input.Name));
        }



    }


}
