// Stand-in for the ABP framework (Volo.Abp.Application.Dtos): the DTO base types.
namespace Volo.Abp.Application.Dtos
{
    public interface IEntityDto<TKey> { TKey Id { get; set; } }

    [Serializable]
    public abstract class EntityDto<TKey> : IEntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    public interface ILimitedResultRequest { int MaxResultCount { get; set; } }
    public interface IPagedResultRequest : ILimitedResultRequest { int SkipCount { get; set; } }
    public interface ISortedResultRequest { string Sorting { get; set; } }

    [Serializable]
    public class LimitedResultRequestDto : ILimitedResultRequest
    {
        public static int DefaultMaxResultCount { get; set; } = 10;
        /// <summary>
        /// No range check, unlike ABP's class, which rejects a MaxResultCount below 1 or above its
        /// static MaxMaxResultCount; here any value, even 0 or negative, passes.
        /// </summary>
        public virtual int MaxResultCount { get; set; } = DefaultMaxResultCount;
    }

    [Serializable]
    public class PagedResultRequestDto : LimitedResultRequestDto, IPagedResultRequest
    {
        public virtual int SkipCount { get; set; }
    }

    [Serializable]
    public class PagedAndSortedResultRequestDto : PagedResultRequestDto, ISortedResultRequest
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
