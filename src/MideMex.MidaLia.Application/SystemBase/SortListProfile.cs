/*
 * Registers an open-generic converter that turns a collection of sortable entities into a DTO list
 * ordered by SortNo.
 */
using AutoMapper;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.SystemBase;

public class SortedListResolver<TSource, TDestination> : ITypeConverter<ICollection<TSource>, List<TDestination>>
    where TSource : class, ISortEntity
    where TDestination : ISortEntityDto
{
    public List<TDestination> Convert(ICollection<TSource> source, List<TDestination> destination, ResolutionContext context)
    {
        // The whole collection is mapped first, then ordered ascending by SortNo; SortNo values 3,
        // 1, 2 come back as 1, 2, 3. The destination argument is ignored, so a new list is
        // returned.
        return context.Mapper.Map<List<TDestination>>(source).OrderBy(dto => dto.SortNo).ToList();
    }
}

public class SortListProfile : Profile
{
    public SortListProfile()
    {
        CreateMap(typeof(ICollection<ISortEntity>), typeof(List<ISortEntityDto>)).ConvertUsing(typeof(SortedListResolver<,>));
    }
}
