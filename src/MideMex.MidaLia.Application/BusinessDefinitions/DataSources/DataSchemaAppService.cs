/*
 * Exposes schema lookups for one data source as an application service: the names of its views,
 * tables and procedures, and the fields or parameters of one named object. Each method forwards
 * its name and data source id unchanged to the injected schema operation factory and awaits the
 * result, so all connection and query work happens behind that factory.
 */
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
        /// <summary>
        /// Set once in the constructor and shared by every method; the service holds no other
        /// state.
        /// </summary>
        private ISchemaOperationFactory _schemaOperationFactory;
        public DataSchemaAppService(ISchemaOperationFactory schemaOperationFactory)
        {
            _schemaOperationFactory = schemaOperationFactory;
        }

        public async Task<List<string>> GetSystemView(string name, Guid dataSourceId)
        {            
            return  await _schemaOperationFactory.GetAllViews(name, dataSourceId);
        }
      

        /// <summary>
        /// Unlike the listing methods, returns field descriptions rather than plain names, for the
        /// view given by name.
        /// </summary>
        public async Task<List<FieldOperation>> GetViewFields( string name, Guid dataSourceId)
        {
            return await _schemaOperationFactory.GetViewFields(name,dataSourceId);
        }

       
        public async Task<List<string>> GetSystemTable(string name, Guid dataSourceId)
        {
            return  await _schemaOperationFactory.GetAllTables(name, dataSourceId);
        }

      

        public async Task<List<FieldOperation>> GetTableFields(string name, Guid dataSourceId)
        {
           return await _schemaOperationFactory.GetTableFields(name, dataSourceId);

        }

       
        public async Task<List<string>> GetSystemProcedures(string name, Guid dataSourceId)
        {
            return await _schemaOperationFactory.GetAllProcedures(name, dataSourceId);
        }

       
        /// <summary>
        /// Returns the parameter definitions of the procedure given by name.
        /// </summary>
        public async Task<List<DefinitionParameter>> GetProcedureParameters(string name, Guid dataSourceId)
        {
           return await _schemaOperationFactory.GetProcedureParameters(name, dataSourceId);

        }

       
    }
}
