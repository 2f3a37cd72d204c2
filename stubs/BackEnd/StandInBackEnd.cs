// Stand-in for the machine's back-end services: it answers the module's messages over the bus from
// state kept in memory, seeded from seed.json, and publishes the events that each command causes.
// Each area of the back end lives in its own partial file and registers its handlers here.
using System.Text.Json;
using Solribex.Framework.Aplicacao.Messaging;

namespace Solribex.StandIn
{
    public sealed partial class StandInBackEnd
    {
        private readonly Bus bus;
        private readonly JsonElement seed;
        private readonly object gate = new();

        public StandInBackEnd(Bus bus, JsonElement seed)
        {
            this.bus = bus;
            this.seed = seed;
            RegistrarDispositivos();
            RegistrarFazendasTalhoes();
            RegistrarTrabalhos();
            RegistrarAjustes();
            RegistrarEletronica();
        }

        /// <summary>Reads stubs/seed.json from the program's folder.</summary>
        public static JsonElement LoadSeed()
        {
            using var file = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            return JsonDocument.Parse(file).RootElement.Clone();
        }

        partial void RegistrarDispositivos();
        partial void RegistrarFazendasTalhoes();
        partial void RegistrarTrabalhos();
        partial void RegistrarAjustes();
        partial void RegistrarEletronica();

        /// <summary>Registers a handler that runs under the back end's lock.</summary>
        private void Handle<TMessage, TResult>(Func<TMessage, TResult> handler) where TMessage : Message<TResult>
            => bus.Handle<TMessage, TResult>(m => { lock (gate) return handler(m); });

        private void Publicar(EventMessage evento) => bus.Publish(evento);
    }
}
