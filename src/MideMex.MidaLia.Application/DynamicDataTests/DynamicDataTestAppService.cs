/*
 * Loads one data table definition by id, then asks the dynamic repository for data over every
 * field code of that definition, with no filter conditions and no sorting items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

namespace MideMex.MidaLia.DynamicDataTests
{
    public class DynamicDataTestAppService : MidaLiaAppService, IDynamicDataTestAppService
    {
        private readonly IDynamicRepository _repository;
        private readonly IRepository<DataTableDefinition, Guid> _tableDefinitionRepository;
        public DynamicDataTestAppService(IDynamicRepository repository, IRepository<DataTableDefinition, Guid> tableDefinitionRepository) 
        {
            _repository = repository;
            _tableDefinitionRepository = tableDefinitionRepository;
        }
        public async Task GetAsync(Guid id)
        {
            var table = await _tableDefinitionRepository.GetAsync(id);
            // The same id is used twice: as the definition key above and as the dynamic
            // repository's key here, together with the fixed arguments 0 and 10.
            await _repository.GetDynamicDataAsync(id, table.DataTableFields.Select(x => x.Code).ToList(), new List<FilterCondition>(), new List<SortingItem>(), 0, 10);
        }
    }
}
