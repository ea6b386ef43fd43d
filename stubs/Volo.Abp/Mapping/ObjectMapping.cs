// Stand-in for the ABP framework (Volo.Abp.AutoMapper, Volo.Abp.ObjectMapping): the object mapper over AutoMapper.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public List<Action<IMapperConfigurationExpression>> Configurators { get; } = new();
        public HashSet<Assembly> ValidatingAssemblies { get; } = new();

        public void AddMaps<TModule>(bool validate = false)
        {
            var assembly = typeof(TModule).Assembly;
            Configurators.Add(cfg => cfg.AddMaps(assembly));
            if (validate) ValidatingAssemblies.Add(assembly);
        }

        /// <summary>
        /// This stub ignores validate; in ABP, AddProfile with validate true has that profile's
        /// maps checked.
        /// </summary>
        public void AddProfile<TProfile>(bool validate = false) where TProfile : Profile, new()
            => Configurators.Add(cfg => cfg.AddProfile<TProfile>());
    }

    public static class AutoMapperExpressionExtensions
    {
        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> mappingExpression, Expression<Func<TDestination, TMember>> destinationMember)
            => mappingExpression.ForMember(destinationMember, opts => opts.Ignore());

        public static IMappingExpression<TSource, TDestination> IgnoreFullAuditedObjectProperties<TSource, TDestination>(this IMappingExpression<TSource, TDestination> e)
            where TDestination : Volo.Abp.Auditing.IFullAuditedObject
            => e.Ignore(x => x.CreationTime).Ignore(x => x.CreatorId).Ignore(x => x.LastModificationTime).Ignore(x => x.LastModifierId)
                .Ignore(x => x.IsDeleted).Ignore(x => x.DeleterId).Ignore(x => x.DeletionTime);
    }

    public class AutoMapperObjectMapper : Volo.Abp.ObjectMapping.IObjectMapper, ISingletonDependency
    {
        private readonly Lazy<IMapper> _mapper;

        public AutoMapperObjectMapper(IOptions<AbpAutoMapperOptions> options, IServiceProvider serviceProvider)
        {
            _mapper = new Lazy<IMapper>(() =>
            {
                var configuration = new MapperConfiguration(cfg =>
                {
                    foreach (var configure in options.Value.Configurators) configure(cfg);
                });
                // Here one assembly that asked for validation gets the whole configuration
                // checked; ABP checks only the profiles that asked for it.
                if (options.Value.ValidatingAssemblies.Count > 0) configuration.AssertConfigurationIsValid();
                return configuration.CreateMapper(serviceProvider.GetService);
            });
        }

        public IMapper Mapper => _mapper.Value;
        public TDestination Map<TSource, TDestination>(TSource source) => Mapper.Map<TSource, TDestination>(source);

        /// <summary>Mapping onto a loaded entity keeps its loaded child entities that come back with the same id: each is mapped
        /// from its item of the source's like-named collection in place of a new instance, so an update changes, adds and removes children.</summary>
        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            // ABP's mapper makes one plain AutoMapper call onto the destination, and AutoMapper
            // fills collections with new instances; the reuse of loaded children below is this
            // stub's own.
            MapOnto(source, destination, typeof(TSource), typeof(TDestination));
            return destination;
        }

        private void MapOnto(object source, object destination, Type sourceType, Type destinationType)
        {
            var children = destination.GetType().GetProperties()
                .Where(p => p.CanWrite && p.PropertyType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(p.PropertyType) && typeof(IEntity).IsAssignableFrom(p.PropertyType.GetGenericArguments()[0]))
                .ToDictionary(p => p, p => (p.GetValue(destination) as IEnumerable)?.Cast<IEntity>().ToList() ?? new());
            Mapper.Map(source, destination, sourceType, destinationType);
            foreach (var (property, loaded) in children)
            {
                if (property.GetValue(destination) is not IList list || source.GetType().GetProperty(property.Name)?.GetValue(source) is not IList items || items.Count != list.Count) continue;
                for (var i = 0; i < list.Count; i++)
                {
                    var old = loaded.FirstOrDefault(o => !ReferenceEquals(o, list[i]) && o.GetKeys().SequenceEqual(((IEntity)list[i]).GetKeys()));
                    if (old == null) continue;
                    MapOnto(items[i], old, items[i].GetType(), old.GetType());
                    list[i] = old;
                }
            }
        }
    }
}

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}
