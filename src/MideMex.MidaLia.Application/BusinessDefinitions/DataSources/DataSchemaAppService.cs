using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideMex.MidaLia.BusinessOperations.SchemaOperations;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources
{
    /// <summary>
    /// 数据架构服务
    /// </summary>
    public class DataSchemaAppService : MidaLiaAppService, IDataSchemaAppService
    {
        private ISchemaOperationFactory _tableFactory;
        public DataSchemaAppService(ISchemaOperationFactory tableFactory)
        {
            _tableFactory = tableFactory;
        }

        public async Task<List<string>> GetSystemView(string name, Guid dataSourceId)
        {            
            return  await _tableFactory.GetAllViews(name, dataSourceId);
        }
      

        public async Task<List<FieldOperation>> GetViewFields( string name, Guid dataSourceId)
        {
            return await _tableFactory.GetViewFields(name,dataSourceId);
        }

       
        public async Task<List<string>> GetSystemTable(string name, Guid dataSourceId)
        {
            return  await _tableFactory.GetAllTables(name, dataSourceId);
        }

      

        public async Task<List<FieldOperation>> GetTableFields(string name, Guid dataSourceId)
        {
           return await _tableFactory.GetTableFields(name, dataSourceId);

        }

       
        public async Task<List<string>> GetSystemProcedures(string name, Guid dataSourceId)
        {
            return await _tableFactory.GetAllProcedures(name, dataSourceId);
        }

       
        public async Task<List<DefinitionParameter>> GetProcedureParameters(string name, Guid dataSourceId)
        {
           return await _tableFactory.GetProcedureParameters(name, dataSourceId);

        }

       
    }
}
