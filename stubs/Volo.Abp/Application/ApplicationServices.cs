// Stand-in for the ABP framework (Volo.Abp.Application.Services, Volo.Abp.Domain.Services): application and domain services
// with the base members the project's services call, and CrudAppService over IRepository.
using System.Linq.Dynamic.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService { }

    public abstract class ApplicationService : IApplicationService, IHasLazyServiceProvider
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }
        protected Type LocalizationResource { get; set; }

        protected IObjectMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();
        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();
        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();
        /// <summary>
        /// This stub resolves IUnitOfWork from the container, whereas ABP's ApplicationService
        /// returns the unit of work manager's current unit of work, which is null outside one.
        /// </summary>
        protected IUnitOfWork CurrentUnitOfWork => LazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();
        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName) ?? NullLogger.Instance;
        protected IAuthorizationService AuthorizationService => LazyServiceProvider.LazyGetRequiredService<IAuthorizationService>();

        /// <summary>A policy name is checked with ASP.NET Core authorization for the signed-in user; no name passes.</summary>
        protected virtual async Task CheckPolicyAsync(string policyName)
        {
            if (string.IsNullOrEmpty(policyName)) return;
            var accessor = LazyServiceProvider.LazyGetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>();
            // This stub reads the user straight from the HTTP context, or uses an empty principal
            // outside a request, whereas ABP checks the policy against the principal from its
            // current principal accessor.
            var result = await AuthorizationService.AuthorizeAsync(accessor.HttpContext?.User ?? new System.Security.Claims.ClaimsPrincipal(), policyName);
            if (!result.Succeeded) throw new AbpAuthorizationException();
        }
    }

    public abstract class AbstractKeyReadOnlyAppService<TEntity, TGetOutputDto, TGetListOutputDto, TKey, TGetListInput> : ApplicationService
        where TEntity : class, IEntity<TKey>
    {
        protected IReadOnlyRepository<TEntity, TKey> ReadOnlyRepository { get; }
        protected virtual string GetPolicyName { get; set; }
        protected virtual string GetListPolicyName { get; set; }

        protected AbstractKeyReadOnlyAppService(IReadOnlyRepository<TEntity, TKey> repository) => ReadOnlyRepository = repository;

        public virtual async Task<TGetOutputDto> GetAsync(TKey id)
        {
            await CheckGetPolicyAsync();
            var entity = await GetEntityByIdAsync(id);
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task<PagedResultDto<TGetListOutputDto>> GetListAsync(TGetListInput input)
        {
            await CheckGetListPolicyAsync();
            var query = await CreateFilteredQueryAsync(input);
            var totalCount = await AsyncExecuter.CountAsync(query);
            query = ApplySorting(query, input);
            query = ApplyPaging(query, input);
            var entities = await AsyncExecuter.ToListAsync(query);
            var entityDtos = await MapToGetListOutputDtosAsync(entities);
            return new PagedResultDto<TGetListOutputDto>(totalCount, entityDtos);
        }

        protected virtual Task<TEntity> GetEntityByIdAsync(TKey id) => ReadOnlyRepository.GetAsync(id);
        protected virtual Task CheckGetPolicyAsync() => CheckPolicyAsync(GetPolicyName);
        protected virtual Task CheckGetListPolicyAsync() => CheckPolicyAsync(GetListPolicyName);

        protected virtual async Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => await ReadOnlyRepository.GetQueryableAsync();

        protected virtual IQueryable<TEntity> ApplySorting(IQueryable<TEntity> query, TGetListInput input)
        {
            if (input is ISortedResultRequest sorted && !string.IsNullOrWhiteSpace(sorted.Sorting))
                return query.OrderBy(sorted.Sorting);
            if (input is ILimitedResultRequest)
                return ApplyDefaultSorting(query);
            return query;
        }

        protected virtual IQueryable<TEntity> ApplyDefaultSorting(IQueryable<TEntity> query)
        {
            if (typeof(Volo.Abp.Auditing.IHasCreationTime).IsAssignableFrom(typeof(TEntity)))
                return query.OrderByDescending(e => ((Volo.Abp.Auditing.IHasCreationTime)e).CreationTime);
            return query.OrderByDescending(e => e.Id);
        }

        protected virtual IQueryable<TEntity> ApplyPaging(IQueryable<TEntity> query, TGetListInput input)
        {
            if (input is IPagedResultRequest paged) return query.PageBy(paged);
            if (input is ILimitedResultRequest limited) return query.Take(limited.MaxResultCount);
            return query;
        }

        protected virtual Task<TGetOutputDto> MapToGetOutputDtoAsync(TEntity entity) => Task.FromResult(MapToGetOutputDto(entity));
        protected virtual TGetOutputDto MapToGetOutputDto(TEntity entity) => ObjectMapper.Map<TEntity, TGetOutputDto>(entity);

        protected virtual async Task<List<TGetListOutputDto>> MapToGetListOutputDtosAsync(List<TEntity> entities)
        {
            var dtos = new List<TGetListOutputDto>();
            foreach (var entity in entities) dtos.Add(await MapToGetListOutputDtoAsync(entity));
            return dtos;
        }
        protected virtual Task<TGetListOutputDto> MapToGetListOutputDtoAsync(TEntity entity) => Task.FromResult(MapToGetListOutputDto(entity));
        protected virtual TGetListOutputDto MapToGetListOutputDto(TEntity entity) => ObjectMapper.Map<TEntity, TGetListOutputDto>(entity);
    }

    public abstract class CrudAppService<TEntity, TGetOutputDto, TGetListOutputDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        : AbstractKeyReadOnlyAppService<TEntity, TGetOutputDto, TGetListOutputDto, TKey, TGetListInput>
        where TEntity : class, IEntity<TKey>
    {
        protected IRepository<TEntity, TKey> Repository { get; }
        protected virtual string CreatePolicyName { get; set; }
        protected virtual string UpdatePolicyName { get; set; }
        protected virtual string DeletePolicyName { get; set; }

        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository) => Repository = repository;

        public virtual async Task<TGetOutputDto> CreateAsync(TCreateInput input)
        {
            await CheckCreatePolicyAsync();
            var entity = await MapToEntityAsync(input);
            TryToSetTenantId(entity);
            await Repository.InsertAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task<TGetOutputDto> UpdateAsync(TKey id, TUpdateInput input)
        {
            await CheckUpdatePolicyAsync();
            var entity = await GetEntityByIdAsync(id);
            await MapToEntityAsync(input, entity);
            await Repository.UpdateAsync(entity, autoSave: true);
            return await MapToGetOutputDtoAsync(entity);
        }

        public virtual async Task DeleteAsync(TKey id)
        {
            await CheckDeletePolicyAsync();
            await DeleteByIdAsync(id);
        }

        protected virtual Task DeleteByIdAsync(TKey id) => Repository.DeleteAsync(id);
        protected virtual Task CheckCreatePolicyAsync() => CheckPolicyAsync(CreatePolicyName);
        protected virtual Task CheckUpdatePolicyAsync() => CheckPolicyAsync(UpdatePolicyName);
        protected virtual Task CheckDeletePolicyAsync() => CheckPolicyAsync(DeletePolicyName);

        protected virtual Task<TEntity> MapToEntityAsync(TCreateInput createInput)
        {
            var entity = ObjectMapper.Map<TCreateInput, TEntity>(createInput);
            SetIdForGuids(entity);
            return Task.FromResult(entity);
        }

        protected virtual Task MapToEntityAsync(TUpdateInput updateInput, TEntity entity)
        {
            ObjectMapper.Map(updateInput, entity);
            return Task.CompletedTask;
        }

        protected virtual void SetIdForGuids(TEntity entity)
        {
            if (entity is IEntity<Guid> entityWithGuidId && entityWithGuidId.Id == Guid.Empty)
                EntityHelper.TrySetId(entityWithGuidId, () => GuidGenerator.Create());
        }

        protected virtual void TryToSetTenantId(TEntity entity)
        {
            if (entity is not IMultiTenant || CurrentTenant.Id == null) return;
            var property = entity.GetType().GetProperty(nameof(IMultiTenant.TenantId));
            if (property?.GetSetMethod(true) != null) property.SetValue(entity, CurrentTenant.Id);
        }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        : CrudAppService<TEntity, TEntityDto, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
        where TEntity : class, IEntity<TKey>
    {
        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository) { }
    }

    public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput>
        : CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TCreateInput>
        where TEntity : class, IEntity<TKey>
    {
        protected CrudAppService(IRepository<TEntity, TKey> repository) : base(repository) { }
    }
}

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService { }

    public abstract class DomainService : IDomainService, IHasLazyServiceProvider
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }
        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();
        protected ICurrentTenant CurrentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        protected ILogger Logger => LazyServiceProvider.LazyGetService<ILoggerFactory>()?.CreateLogger(GetType().FullName) ?? NullLogger.Instance;
    }
}

namespace Volo.Abp.Linq
{
    using Microsoft.EntityFrameworkCore;

    public interface IAsyncQueryableExecuter
    {
        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
        Task<int> CountAsync<T>(IQueryable<T> queryable, CancellationToken cancellationToken = default);
    }

    /// <summary>Runs EF Core queries asynchronously and in-memory ones as they are.</summary>
    public class AsyncQueryableExecuter : IAsyncQueryableExecuter, ISingletonDependency
    {
        private static bool IsEf<T>(IQueryable<T> q) => q.Provider is Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider;
        public Task<List<T>> ToListAsync<T>(IQueryable<T> q, CancellationToken ct = default) => IsEf(q) ? q.ToListAsync(ct) : Task.FromResult(q.ToList());
        public Task<int> CountAsync<T>(IQueryable<T> q, CancellationToken ct = default) => IsEf(q) ? q.CountAsync(ct) : Task.FromResult(q.Count());
    }
}
