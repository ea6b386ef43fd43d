// Stand-in for the ABP framework (Volo.Abp.Domain.Entities.Events): entity change events, handed to the in-process event bus.
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;

namespace Volo.Abp.Domain.Entities.Events
{
    public class EntityDeletedEventData<TEntity>
    {
        public TEntity Entity { get; }
        public EntityDeletedEventData(TEntity entity) => Entity = entity;
    }

    public interface IEntityChangeEventHelper
    {
        void PublishEntityDeletedEvent(object entity);
    }

    /// <summary>Publishes EntityDeletedEventData of the entity's type to the handlers registered for it.</summary>
    public class EntityChangeEventHelper : IEntityChangeEventHelper, ITransientDependency
    {
        private readonly IDistributedEventBus _eventBus;
        public EntityChangeEventHelper(IDistributedEventBus eventBus) => _eventBus = eventBus;

        public void PublishEntityDeletedEvent(object entity)
        {
            var eventData = Activator.CreateInstance(typeof(EntityDeletedEventData<>).MakeGenericType(entity.GetType()), entity);
            var publish = typeof(IDistributedEventBus).GetMethod(nameof(IDistributedEventBus.PublishAsync))!.MakeGenericMethod(eventData!.GetType());
            ((Task)publish.Invoke(_eventBus, new[] { eventData, true, true })!).GetAwaiter().GetResult();
        }
    }
}
