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
        private readonly IRepository<DataTableDefinition, Guid> _tableDefinition;
        public DynamicDataTestAppService(IDynamicRepository repository, IRepository<DataTableDefinition, Guid> tableDefinition) 
        {
            _repository = repository;
            _tableDefinition = tableDefinition;
        }
        public async Task GetAsync(Guid id)
        {
            var table = await _tableDefinition.GetAsync(id);
            var data = await _repository.GetDynamicDataAsync(id, table.DataTableFields.Select(x => x.Code).ToList(), new List<FilterCondition>(), new List<SortingItem>(), 0, 10);
        }
    }
}
