// Stand-in for the ABP framework (Volo.Abp.Application.Dtos): the DTO base types.
namespace Volo.Abp.Application.Dtos
{
    public interface IEntityDto { }
    public interface IEntityDto<TKey> : IEntityDto { TKey Id { get; set; } }

    [Serializable]
    public abstract class EntityDto : IEntityDto { }

    [Serializable]
    public abstract class EntityDto<TKey> : EntityDto, IEntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    [Serializable]
    public abstract class CreationAuditedEntityDto<TKey> : EntityDto<TKey>
    {
        public DateTime CreationTime { get; set; }
        public Guid? CreatorId { get; set; }
    }

    [Serializable]
    public abstract class AuditedEntityDto<TKey> : CreationAuditedEntityDto<TKey>
    {
        public DateTime? LastModificationTime { get; set; }
        public Guid? LastModifierId { get; set; }
    }

    [Serializable]
    public abstract class FullAuditedEntityDto<TKey> : AuditedEntityDto<TKey>
    {
        public bool IsDeleted { get; set; }
        public Guid? DeleterId { get; set; }
        public DateTime? DeletionTime { get; set; }
    }

    public interface ILimitedResultRequest { int MaxResultCount { get; set; } }
    public interface IPagedResultRequest : ILimitedResultRequest { int SkipCount { get; set; } }
    public interface ISortedResultRequest { string Sorting { get; set; } }
    public interface IPagedAndSortedResultRequest : IPagedResultRequest, ISortedResultRequest { }

    [Serializable]
    public class LimitedResultRequestDto : ILimitedResultRequest
    {
        public static int DefaultMaxResultCount { get; set; } = 10;
        public static int MaxMaxResultCount { get; set; } = 1000;
        public virtual int MaxResultCount { get; set; } = DefaultMaxResultCount;
    }

    [Serializable]
    public class PagedResultRequestDto : LimitedResultRequestDto, IPagedResultRequest
    {
        public virtual int SkipCount { get; set; }
    }

    [Serializable]
    public class PagedAndSortedResultRequestDto : PagedResultRequestDto, IPagedAndSortedResultRequest
    {
        public virtual string Sorting { get; set; }
    }

    [Serializable]
    public class ListResultDto<T>
    {
        public IReadOnlyList<T> Items { get => _items ??= new List<T>(); set => _items = value; }
        private IReadOnlyList<T> _items;
        public ListResultDto() { }
        public ListResultDto(IReadOnlyList<T> items) => Items = items;
    }

    [Serializable]
    public class PagedResultDto<T> : ListResultDto<T>
    {
        public long TotalCount { get; set; }
        public PagedResultDto() { }
        public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items) => TotalCount = totalCount;
    }
}
