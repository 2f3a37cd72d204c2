// Stand-in for the host program that loads the module: it builds the container from the module's
// registration plus the host's services (UI synchronization context, bus wired to the stand-in back
// end, navigation, message dialog, serial ports), as the example and the tests both do.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Infraestrutura.Dependency;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;

namespace Solribex.StandIn
{
    public static class StandInHost
    {
        /// <summary>Builds the container; a test may give its own serial ports and seed data (JSON text).</summary>
        public static ServiceProvider Build(ImmutableContainerBuilder module, SerialPortFactory? serialPorts = null, string? seed = null)
        {
            var services = new ServiceCollection();
            module.RegisterInto(services);
            var ui = new UiSynchronizationContext();
            var bus = new Bus(ui);
            services.AddSingleton(ui);
            services.AddSingleton<SynchronizationContext>(ui);
            services.AddSingleton(bus);
            services.AddSingleton(new StandInBackEnd(bus, seed == null ? StandInBackEnd.LoadSeed() : System.Text.Json.JsonDocument.Parse(seed).RootElement.Clone()));
            services.AddSingleton<NavigationController>();
            services.AddSingleton<MessageDialog>();
            services.AddSingleton(serialPorts ?? new SerialPortFactory());
            services.AddTransient(typeof(Factory<>));
            services.AddTransient(typeof(PresenterBase<,,>));
            return services.BuildServiceProvider();
        }
    }
}
