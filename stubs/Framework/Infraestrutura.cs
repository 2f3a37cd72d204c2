// Stand-in for the maker's infrastructure (Solribex.Infraestrutura.Dependency,
// Solribex.Framework.Infraestrutura.Native): the container builder over
// Microsoft.Extensions.DependencyInjection, the screen factory, disposables and serial port names
// over System.IO.Ports.
using Microsoft.Extensions.DependencyInjection;

namespace Solribex.Infraestrutura.Dependency
{
    public sealed class ContainerRegistration(Action<IServiceCollection> register)
    {
        public void RegisterInto(IServiceCollection services) => register(services);
    }

    /// <summary>Holds a list of registrations and adds them to a service collection.</summary>
    public abstract class ImmutableContainerBuilder
    {
        private readonly IEnumerable<ContainerRegistration> registrations;

        protected ImmutableContainerBuilder(IEnumerable<ContainerRegistration> registrations) => this.registrations = registrations;

        public IServiceCollection RegisterInto(IServiceCollection services)
        {
            foreach (var registration in registrations)
                registration.RegisterInto(services);
            return services;
        }

        /// <summary>The types this builder registers.</summary>
        public IEnumerable<Type> RegisteredTypes() => RegisterInto(new ServiceCollection()).Select(s => s.ServiceType);

        protected static ContainerRegistration CreateTransient<T>() where T : class => new(s => s.AddTransient<T>());

        protected static ContainerRegistration CreateSingleton<T>() where T : class => new(s => s.AddSingleton<T>());
    }
}

namespace Solribex.Presentation.View.UseCase
{
    /// <summary>Makes a new <typeparamref name="T"/> from the container each time.</summary>
    public class Factory<T>(IServiceProvider provider) where T : notnull
    {
        public T Create() => provider.GetRequiredService<T>();
    }
}

namespace Solribex
{
    public sealed class DisposableContainer : IDisposable
    {
        private readonly List<IDisposable> items;

        public DisposableContainer(params IDisposable[] items) => this.items = [.. items];

        public void Add(IDisposable item)
        {
            lock (items) items.Add(item);
        }

        public void Dispose()
        {
            IDisposable[] current;
            lock (items)
            {
                current = [.. items];
                items.Clear();
            }
            foreach (var item in current)
                item.Dispose();
        }
    }
}

namespace Solribex
{
    public static class DisposableExtensions
    {
        public static T DisposeWith<T>(this T item, DisposableContainer container) where T : IDisposable
        {
            container.Add(item);
            return item;
        }
    }
}

namespace Solribex.Framework.Aplicacao
{
    public static class CollectionExtensions
    {
        /// <summary>The first item that matches, if any.</summary>
        public static bool TryGetFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate, out T? item)
        {
            foreach (var candidate in source)
                if (predicate(candidate))
                {
                    item = candidate;
                    return true;
                }
            item = default;
            return false;
        }
    }
}

namespace Solribex.Framework.Infraestrutura.Native
{
    public class SerialPortFactory
    {
        public virtual string[] GetPortNames() => System.IO.Ports.SerialPort.GetPortNames();
    }
}
