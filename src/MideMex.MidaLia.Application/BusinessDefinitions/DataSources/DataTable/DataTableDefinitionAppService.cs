/*
 * Manages data table definitions on top of ABP's CRUD service. It filters lists, loads a table
 * with its fields sorted, and handles create and update of a table together with its field list.
 * Before saving, the fields are checked for duplicate codes and titles, system fields are flagged,
 * and the schema manager compares the table. Deletion is refused when a page view uses the table.
 * Field lookups combine view controls with table fields, and the table listing joins data sources,
 * modules and tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.DataSourceDefinitions;
using MideMex.MidaLia.SysTools;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable
{
    public class DataTableDefinitionAppService : CrudAppService<DataTableDefinition,
            OutDataTableDefinitionDto, OutListDataTableDefinitionDto, Guid,
        GetListDataTableDefinitionDto, CreateOrUpdateDataTableDefinitionDto, CreateOrUpdateDataTableDefinitionDto>,
        IDataTableDefinitionAppService
    {
        /// <summary>
        /// The constructor assigns this field and _dataTableDefinitionRepository the same
        /// repository instance, so both read and write the same table definitions.
        /// </summary>
        private readonly IRepository<DataTableDefinition, Guid> _dataTableRepository;

        private readonly IReadOnlyRepository<ViewControl> _pageViewRepository;

        private readonly IReadOnlyRepository<DataControl> _dataControlRepository;
        private readonly IReadOnlyRepository<DataTableDefinition> _dataTableDefinitionRepository;
        private readonly IReadOnlyRepository<PageDefinition> _pageDefinitionRepository;

        private readonly IReadOnlyRepository<DataBase.DataSourceDefinition> _dataDefinitionRepository;
        private readonly IReadOnlyRepository<DataModule.DataTableModule, Guid> _dataTableModuleRepository;
        /// <summary>
        /// The create and update paths call CompareTables with the fully prepared entity just
        /// before it is saved, so it sees the final field list and flags.
        /// </summary>
        private readonly DataTableSchemaManager _schemaManager;

        public DataTableDefinitionAppService(IRepository<DataTableDefinition, Guid> repository,
            IReadOnlyRepository<ViewControl> pageViewRepository, IReadOnlyRepository<DataControl> dataControlRepository,
            IReadOnlyRepository<PageDefinition> pageDefinitionRepository,
            IReadOnlyRepository<DataBase.DataSourceDefinition> dataDefinitionRepository,
            IReadOnlyRepository<DataModule.DataTableModule, Guid> dataTableModuleRepository, DataTableSchemaManager schemaManager)
            : base(repository)
        {
            _dataTableRepository = repository;
            _dataTableDefinitionRepository = repository;
            _pageViewRepository = pageViewRepository;
            _dataControlRepository = dataControlRepository;
            _pageDefinitionRepository = pageDefinitionRepository;
            _dataDefinitionRepository = dataDefinitionRepository;
            _dataTableModuleRepository = dataTableModuleRepository;
            _schemaManager = schemaManager;
        }

        /// <summary>
        /// Each WhereIf applies only when its filter is supplied. Title and Code match by
        /// substring. A null DataTableModuleId becomes Guid.Empty through GetValueOrDefault, so
        /// both null and an empty Guid skip that filter.
        /// </summary>
        protected override async Task<IQueryable<DataTableDefinition>> CreateFilteredQueryAsync(
            GetListDataTableDefinitionDto input)
        {
            var queryAble = await base.CreateFilteredQueryAsync(input);

            return queryAble
                    .WhereIf(input.AppModuleId != null, a => a.AppModuleId == input.AppModuleId)
                    .WhereIf(!string.IsNullOrEmpty(input.Title), a => a.Title.Contains(input.Title))
                    .WhereIf(!string.IsNullOrEmpty(input.Code), a => a.Code.Contains(input.Code))
                    .WhereIf(input.IsBusinessTable != null, a => a.IsBusinessTable.Equals(input.IsBusinessTable))
                    .WhereIf(input.IsDataView != null, a => a.IsDataView.Equals(input.IsDataView))
                    .WhereIf(input.IsWorkFlowTable != null, a => a.IsWorkFlowTable.Equals(input.IsWorkFlowTable))
                    .WhereIf(input.DataTableModuleId.GetValueOrDefault() != Guid.Empty,
                        a => a.DataTableModuleId == input.DataTableModuleId)
                    .WhereIf(input.DataSourceId != null, a => a.DataSourceId == input.DataSourceId)
                ;
        }

        public override async Task<OutDataTableDefinitionDto> GetAsync(Guid id)
        {
            var entity = await Repository.GetAsync(id);

            // The field list on the loaded entity is replaced by a copy sorted by SortNo, so the
            // returned DTO lists fields in SortNo order.
            entity.DataTableFields =
                entity.DataTableFields.OrderBy(a => a.SortNo).ToList();
            return await MapToGetOutputDtoAsync(entity);
        }


        protected override async Task<DataTableDefinition> GetEntityByIdAsync(Guid id)
        {
            await Repository.GetQueryableAsync();

            return await base.GetEntityByIdAsync(id);
        }

        public override async Task<OutDataTableDefinitionDto> CreateAsync(
            CreateOrUpdateDataTableDefinitionDto input)
        {
            // Permission and duplicate checks run before any mapping, so invalid input throws
            // without touching the repository.
            await CheckCreatePolicyAsync();
            await CheckTableAsync(input);

            var entity = await MapToEntityAsync(input);


            // The mapped entity may come back without a field list, and the loop below adds to it,
            // so an empty list is created first.
            if (entity.DataTableFields == null)
                entity.DataTableFields = new List<DataTableField>();

            // ABP's GetAsync throws when no module has this id. The table's DataSourceId is then
            // taken from the module, replacing any value the input carried.
            var dataTableModule =await  _dataTableModuleRepository.GetAsync(entity.DataTableModuleId);

            entity.DataSourceId = dataTableModule.DataSourceDefinitionId;

            // Each input field is mapped to a new DataTableField and given a freshly generated
            // Guid, whatever Id the input held.
            foreach (var newTableField in input.DataTableFields.Select(
                         inputDataTableField =>
                             ObjectMapper.Map<DataTableFieldDto, DataTableField>(inputDataTableField)))
            {
                newTableField.SetGuidForId(GuidGenerator.Create());
                entity.DataTableFields.Add(newTableField);
            }

            TryToSetTenantId(entity);

            // A field is flagged as a system field only when SystemField recognises its code. The
            // flag is set to true here and never cleared.
            foreach (var dataTableField in entity.DataTableFields)
            {
                if (SystemField.IsSystemField(dataTableField.Code))
                    dataTableField.IsSystemField = true;
            }

            // The schema comparison runs before the insert, so if it throws nothing is stored.
            // InsertAsync with autoSave true saves immediately.
            await _schemaManager.CompareTables(entity);
            await Repository.InsertAsync(entity, true);

            return await MapToGetOutputDtoAsync(entity);
        }

        public override async Task<OutDataTableDefinitionDto> UpdateAsync(
            Guid id, CreateOrUpdateDataTableDefinitionDto input)
        {
            await CheckUpdatePolicyAsync();

            await CheckTableAsync(input);

            var entity = await GetEntityByIdAsync(id);

            //获取新传递的字段信息
            ObjectMapper.Map(input, entity);
            // Input fields are matched to existing ones by Id. A match is updated in place, and
            // any other field is mapped and added with the Id it carried, because no new Guid is
            // generated on this path.
            foreach (var inputDataTableField in input.DataTableFields)
            {
                var tableField = entity.DataTableFields.FirstOrDefault(a => a.Id == inputDataTableField.Id);
                if (tableField == null)
                {
                    var newTableField =
                        ObjectMapper.Map<DataTableFieldDto, DataTableField>(inputDataTableField);
                    entity.DataTableFields.Add(newTableField);
                }
                else
                {
                    ObjectMapper.Map(inputDataTableField, tableField);
                }
            }

            //获取需要删除的Id
            entity.DataTableFields.RemoveAll(a => input.DataTableFields.All(b => b.Id != a.Id));

            // Fields are flagged again after the merge, since new and renamed fields may now carry
            // a system code.
            foreach (var dataTableField in entity.DataTableFields)
            {
                if (SystemField.IsSystemField(dataTableField.Code))
                    dataTableField.IsSystemField = true;
            }

            // The schema comparison sees the merged field list. For example, with existing fields
            // A, B and C and input A plus new D, the list becomes A and D before this call.
            await _schemaManager.CompareTables(entity);

            await Repository.UpdateAsync(entity, true);

            return await MapToGetOutputDtoAsync(entity);
        }


        /// <summary>
        /// 根据试图获取字段数据
        /// </summary>
        /// <param name="viewId"></param>
        /// <returns></returns>
        public async Task<List<DataFieldDto>> GetFieldsByViewIdAsync(Guid viewId)
        {
            // When no view has this id, an empty list is returned.
            var view = await _pageViewRepository.FirstOrDefaultAsync(a => a.Id == viewId);

            var ret = new List<DataFieldDto>();
            if (view != null)
            {
                var viewFields = await _dataControlRepository.GetListAsync(a => a.ViewControlId.Equals(viewId));

                // Control entries are prefixed with the view's title and code, for example a view
                // titled "Order" with a control "Amount" gives "Order.Amount". DataFieldId keeps
                // the control's own link.
                ret.AddRange(viewFields.Select(field => new DataFieldDto
                    { Id = field.Id, Title = view.Title + "." + field.Title, Code = view.Code + "." + field.Code, SortNo = field.SortNo, DataFieldId = field.DataFieldId, ViewId = view.Id }));
                var dataTable = await _dataTableDefinitionRepository.FirstOrDefaultAsync(a => a.Id == view.DataTableDefinitionId);
                if (dataTable != null)
                {
                    // Table fields here keep their plain title and code and get no ViewId. Their
                    // DataFieldId is the field's own Id.
                    ret.AddRange(dataTable.DataTableFields.Select(field => new DataFieldDto
                        { Id = field.Id, Title = field.Title, Code = field.Code, SortNo = field.SortNo, DataFieldId = field.Id }));
                }
            }

            return ret;
        }


        public async Task<List<DataFieldDto>> GetFieldsByPageIdAsync(Guid pageId)
        {
            var page =
                await _pageDefinitionRepository.FirstOrDefaultAsync(a => a.Id == pageId);

            // The page loaded above is not used further; the views are found directly by
            // PageDefinitionId.
            var viewControls = await _pageViewRepository.GetListAsync(a => a.PageDefinitionId == pageId);


            var ret = new List<DataFieldDto>();

            // Each view costs two lookups, one for its controls and one for its data table.
            // Entries from all views are appended in view order.
            foreach (var view in viewControls)
            {
                var viewFields = await _dataControlRepository.GetListAsync(a => a.ViewControlId.Equals(view.Id));

                ret.AddRange(viewFields.Select(field => new DataFieldDto
                { Id = field.Id, Title = view.Title + "." + field.Title, Code = view.Code + "." + field.Code, SortNo = field.SortNo, DataFieldId = field.DataFieldId, ViewId = view.Id }));


                var dataTable =
                    await _dataTableDefinitionRepository.FirstOrDefaultAsync(a => a.Id == view.DataTableDefinitionId);
                if (dataTable != null)
                {
                    // Unlike GetFieldsByViewIdAsync, table fields here get the view title prefix
                    // on Title and carry the ViewId, but Code stays unprefixed.
                    ret.AddRange(dataTable.DataTableFields.Select(field => new DataFieldDto
                    { Id = field.Id, Title = view.Title + "." + field.Title, Code = field.Code, SortNo = field.SortNo, DataFieldId = field.Id,ViewId = view.Id }));
                }
            }

            return ret;
        }


        public override async Task DeleteAsync(Guid id)
        {
            // Only the first view that references the table is checked. It blocks deletion only if
            // its page still exists, so a view whose page is missing does not stop the delete.
            var view = await _pageViewRepository.FirstOrDefaultAsync(a => a.DataTableDefinitionId == id);

            if (view != null)
            {
                var page = await _pageDefinitionRepository.FirstOrDefaultAsync(a => a.Id == view.PageDefinitionId);
                if (page != null)
                    throw new Exception("表已建立试图:" + view.Title + "，不允许删除");
            }

            await base.DeleteAsync(id);
        }


        public async Task<PagedResultDto<OutDataTableListDto>> GetDataTableListAsync(
            GetDataTableListPageAndRequestDto input)
        {
            var dataDefinitionQueryAble = await _dataDefinitionRepository.GetQueryableAsync();
            var dataModuleQueryAble = await _dataTableModuleRepository.GetQueryableAsync();

            var tableDefinitionAbles = await _dataTableDefinitionRepository.GetQueryableAsync();

            // These are inner joins, so a table whose module is missing, or whose module has no
            // matching data source, is left out of the listing.
            var moduleAndDataSourceAbles = dataDefinitionQueryAble.Join(dataModuleQueryAble,
                a => a.Id, b => b.DataSourceDefinitionId, (a, b) => new { Base = a, Model = b });

            var queryAble = moduleAndDataSourceAbles.Join(tableDefinitionAbles,
                a => a.Model.Id,
                b => b.DataTableModuleId,
                (c, d) => new { Base = c.Base, Model = c.Model, Table = d });

            // One search term matches the data source, module or table title, and a match on any
            // of them keeps the row.
            queryAble = queryAble.WhereIf(!string.IsNullOrEmpty(input.Title), a =>
                a.Base.Title.Contains(input.Title) || a.Model.Title.Contains(input.Title) ||
                a.Table.Title.Contains(input.Title));


            // PageBy cuts the projected rows to the requested page, while TotalCount counts the
            // whole filtered join before paging. Both queries run synchronously via ToList and
            // Count.
            return new PagedResultDto<OutDataTableListDto>()
            {
                Items = queryAble.Select(a => new OutDataTableListDto()
                {
                    Id = a.Table.Id,
                    DataBaseTitle = a.Base.Title,
                    DataModelTitle = a.Model.Title,
                    DataTableTitle = a.Table.Title
                }).PageBy(input).ToList(),
                TotalCount = queryAble.Count()
            };
        }


        async Task CheckTableAsync(CreateOrUpdateDataTableDefinitionDto input)
        {
            // Codes are checked before titles, and only the first duplicate value found is
            // reported in the exception.
            var duplicateCodes =
                ListDuplicateChecker.CheckDuplicateForFields(input.DataTableFields, u => u.Code);

            if (duplicateCodes.Any())
                throw new UserFriendlyException($"Code重复：{duplicateCodes.First().DuplicateValue}");

            var duplicateTitles =
                ListDuplicateChecker.CheckDuplicateForFields(input.DataTableFields, u => u.Title);

            if (duplicateTitles.Any())
                throw new UserFriendlyException($"名称重复：{duplicateTitles.First().DuplicateValue}");
        }

        public async Task<bool> CheckTableName(string tableName, Guid id)
        {
            // Returns true when no other table, meaning one with a different Id, has this title.
            // For an unsaved table, any id that no stored table holds makes the check cover all
            // tables.
            return await _dataTableRepository.FirstOrDefaultAsync(a=>a.Title==tableName&&a.Id!=id)==null;
        }

        public async Task<bool> CheckTableCode(string tableCode, Guid id)
        {
            // Same rule as CheckTableName, applied to the table Code instead of the Title.
            return await _dataTableRepository.FirstOrDefaultAsync(a=>a.Code==tableCode&&a.Id!=id)==null;
        }
    }
}
