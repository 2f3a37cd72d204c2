/*
 * Resolves localized resources for the presentation layer and gathers device information through a
 * chain of bus requests. The constructor picks a resource base name from the current thread
 * culture once. InformacoesDispositivo then sends three requests in order: serial number, device
 * details by that serial, then the client. Each request depends on the result before it, and the
 * serial number is kept in a field along the way. A missing value or any warning other than Nenhum
 * ends the chain with null.
 */
using System.Diagnostics;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Threading;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoLogin.GerenciarFazenda;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos
{
    public sealed class ModeloApresentacaoConfig
    {
        readonly Bus bus;
        const string DefaultCulture = "pt-BR";
        NumeroSerieDoDispositivo numeroSerieDispositivo = null!;

        /// <summary>
        /// Maps culture names to resource base names. Keys must equal CultureInfo.Name exactly, so
        /// fr-FR finds no entry because only the neutral fr is listed.
        /// </summary>
        readonly Hashtable resources = new(4)
        {
            { "pt-BR" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.pt-BR" },
            { "en-US" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.en-US" },
            { "es-ES" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.es-ES" },
            { "it-IT" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.it-IT" },
            { "de-DE" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.de-DE" },
            { "ms" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.ms" },
            { "fr" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.fr" },
            { "ru-RU" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.ru-RU" },
            { "id-ID" , "Solribex.Maquina.ModeloApresentacaoAplicativos.Resources.id-ID" },
        };

        public ModeloApresentacaoConfig(Bus bus)
        {                        
            var cultureName = Thread.CurrentThread.CurrentCulture;
            var resourceDefault = (resources?[DefaultCulture]?.ToString() ?? string.Empty);
            // A culture with no entry makes the indexer return null, so the pt-BR base name is
            // used instead; for example, en-GB falls back to pt-BR rather than en-US.
            Resources = new ResourceManager(resources?[cultureName.Name]?.ToString() ?? resourceDefault, Assembly.GetExecutingAssembly());
            this.bus = bus;            
        }

        public ResourceManager Resources { get; private set; }        

        internal async Task<InformacoesDispositivo> InformacoesDispositivo()
        {   
            InformacoesDispositivo? informacaoDispositivo = null;
            try
            {
                var nroSerieResult = await bus.Send(new ObterNumeroSerieDoDispositivo()).WithSync();
                // Returns null when the result has no value, carries a warning other than Nenhum,
                // or yields a null serial record.
                if (!nroSerieResult.TryGetValue(out numeroSerieDispositivo, out AvisosDispositivo avisosNroSerie) || avisosNroSerie != AvisosDispositivo.Nenhum || numeroSerieDispositivo == null) return null!;

                // Client identity 1 is used when the serial record has none, and the same identity
                // is reused for the client lookup below.
                var idCliente = numeroSerieDispositivo.IdentidadeCliente ?? new Solribex.Dominio.Mensagens.ModuloCapacidade.Dados.IdentidadeCliente(1);

                var obterDispositivoResult = await bus.Send(new ObterInformacoesDispositivoPorNumeroSerie(idCliente, numeroSerieDispositivo.NumeroSerie, "senha")).WithSync();
                if (!obterDispositivoResult.TryGetValue(out informacaoDispositivo, out AvisosDispositivo avisoDispositivo) || avisoDispositivo != AvisosDispositivo.Nenhum) return null!;

                var resultadoObterCliente = await bus.Send(new Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.ObterCliente(informacaoDispositivo.Identidade, idCliente), CancellationToken.None).WithSync();
                if (!resultadoObterCliente.TryGetValue(out Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados.Cliente? cliente, out Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.AvisosCliente avisosCliente) || avisosCliente != Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.AvisosCliente.Nenhum) return null!;
                
                // The client record's company type takes precedence over the one stored for the
                // device.
                if (informacaoDispositivo.TipoEmpresa != cliente.TipoEmpresa)
                    informacaoDispositivo.TipoEmpresa = cliente.TipoEmpresa;
                return informacaoDispositivo;
            }
            catch (Exception ex) when (ex.Message == "The table 'dispositivo'.' was not found.")
            {
                // Only an exception with exactly this message is caught here; the method then
                // returns whatever device info was assigned before the failure, which is null if
                // the second request never completed.
                Debug.WriteLine(ex.Message);
                return informacaoDispositivo;
            }
        }        
    }
}
