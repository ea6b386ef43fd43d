/*
 * Contract for reading and changing the schema of a data source's database, with each call
 * addressed by dataSourceId. Reads return names of tables, views and procedures, plus column lists
 * as FieldOperation and procedure parameters as DefinitionParameter. CompareTable applies a
 * DataTableField list to a table, and CreateOrReplaceView turns a DynamicQuery into a view.
 */
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessOperations.DynamicDates;

namespace MideMex.MidaLia.BusinessOperations.SchemaOperations;

/// <summary>
/// 数据源数据库的架构：读取目录中的表、视图、过程，建表改列，建视图
/// </summary>
public interface ISchemaOperationFactory
{
    Task<List<string>> GetAllTables(string name, Guid dataSourceId);

    Task<List<string>> GetAllViews(string name, Guid dataSourceId);

    Task<List<string>> GetAllProcedures(string name, Guid dataSourceId);

    Task<List<FieldOperation>> GetTableFields(string name, Guid dataSourceId);

    Task<List<FieldOperation>> GetViewFields(string name, Guid dataSourceId);

    Task<List<DefinitionParameter>> GetProcedureParameters(string name, Guid dataSourceId);

    /// <summary>建表，或按字段增加、修改列</summary>
    Task CompareTable(string tableName, List<DataTableField> fields, Guid dataSourceId);

    Task CreateOrReplaceView(string viewName, DynamicQuery query, Guid dataSourceId);
}

/// <summary>
/// 表或视图的一列
/// </summary>
public class FieldOperation
{
    public string Name { get; set; }

    /// <summary>数据库类型，如 character varying(50)</summary>
    public string DataType { get; set; }
}

/// <summary>
/// 存储过程的一个参数
/// </summary>
public class DefinitionParameter
{
    public string Name { get; set; }

    public string DataType { get; set; }

    public bool IsOutPut { get; set; }

    public int SortNo { get; set; }
}
