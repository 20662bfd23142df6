// Stand-in for the outside Moonlit.Boot, Moonlit.DependencyInjection, Moonlit.Messaging and
// Moonlit.EntityFrameworkCore namespaces: module boot contracts, conventional registration, an
// in-process message bus and the EF repository base.
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Moonlit.Boot
{
    public interface IApplicationSetup
    {
        void Setup(IBootSetupContext context);
    }

    public interface IBootSetupContext
    {
        IServiceCollection Services { get; }

        void AddBoot(IApplicationBoot boot);
    }

    public interface IApplicationBoot
    {
        void Use(IApplicationBuilder app);
    }

    /// <summary>What a host hands to a module's setup; the host calls Use on each boot added.</summary>
    public class BootSetupContext : IBootSetupContext
    {
        public BootSetupContext(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public List<IApplicationBoot> Boots { get; } = new();

        public void AddBoot(IApplicationBoot boot) => Boots.Add(boot);
    }
}

namespace Moonlit.DependencyInjection
{
    public interface IScopedDependency
    {
    }

    public interface ITransientDependency
    {
    }

    public static class ConventionalRegistration
    {
        /// <summary>
        /// Registers each class of the assembly marked IScopedDependency or ITransientDependency as
        /// itself and as its other interfaces, open generics included.
        /// </summary>
        public static IServiceCollection AddConventionalDependencies(this IServiceCollection services, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            {
                var lifetime = typeof(IScopedDependency).IsAssignableFrom(type) ? ServiceLifetime.Scoped
                    : typeof(ITransientDependency).IsAssignableFrom(type) ? ServiceLifetime.Transient
                    : (ServiceLifetime?)null;
                if (lifetime == null)
                {
                    continue;
                }

                services.Add(new ServiceDescriptor(type, type, lifetime.Value));
                foreach (var serviceType in type.GetInterfaces()
                             .Where(i => i != typeof(IScopedDependency) && i != typeof(ITransientDependency)))
                {
                    var service = type.IsGenericTypeDefinition && serviceType.IsGenericType
                        ? serviceType.GetGenericTypeDefinition()
                        : serviceType;
                    services.Add(new ServiceDescriptor(service, type, lifetime.Value));
                }
            }

            return services;
        }
    }
}

namespace Moonlit.Messaging
{
    public interface IMessageConsumer<in TMessage>
    {
        Task Handle(TMessage message, CancellationToken cancellation);
    }

    public interface IMessageBus
    {
        void Subscribe<TMessage, TConsumer>() where TConsumer : IMessageConsumer<TMessage>;

        Task PublishAsync<TMessage>(TMessage message);
    }

    /// <summary>
    /// In-process bus: a published message is handled by each subscribed consumer, resolved in a new
    /// scope and awaited; with no subscriber nothing happens.
    /// </summary>
    public class InProcessMessageBus : IMessageBus
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly Dictionary<Type, List<Type>> _consumers = new();

        public InProcessMessageBus(IServiceScopeFactory scopeFactory)
        {
            _scopeFactory = scopeFactory;
        }

        public void Subscribe<TMessage, TConsumer>() where TConsumer : IMessageConsumer<TMessage>
        {
            lock (_consumers)
            {
                if (!_consumers.TryGetValue(typeof(TMessage), out var list))
                {
                    _consumers[typeof(TMessage)] = list = new List<Type>();
                }

                if (!list.Contains(typeof(TConsumer)))
                {
                    list.Add(typeof(TConsumer));
                }
            }
        }

        public async Task PublishAsync<TMessage>(TMessage message)
        {
            List<Type> consumers;
            lock (_consumers)
            {
                consumers = _consumers.TryGetValue(typeof(TMessage), out var list) ? list.ToList() : new List<Type>();
            }

            foreach (var consumerType in consumers)
            {
                using var scope = _scopeFactory.CreateScope();
                var consumer = (IMessageConsumer<TMessage>)scope.ServiceProvider.GetRequiredService(consumerType);
                await consumer.Handle(message, CancellationToken.None);
            }
        }
    }
}

namespace Moonlit.EntityFrameworkCore
{
    /// <summary>Adds, deletes and queries one entity type over its context; saving is the unit of work's.</summary>
    public abstract class EFRepositoryBase<T> where T : class
    {
        protected EFRepositoryBase(DbContext dbContext)
        {
            DbContext = dbContext;
        }

        protected DbContext DbContext { get; }

        public virtual void Add(T entity) => DbContext.Set<T>().Add(entity);

        public virtual void Delete(T entity) => DbContext.Set<T>().Remove(entity);

        public virtual IQueryable<T> GetQuery() => DbContext.Set<T>();
    }
}
