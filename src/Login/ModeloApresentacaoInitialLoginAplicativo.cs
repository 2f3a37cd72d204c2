/*
 * Drives the initial login screen for an application. When run with an IdentidadeAplicativo, it
 * first subscribes to device synchronization events on the bus. It then runs a startup sequence:
 * start synchronization, register the current device with a client if its serial number has none,
 * fetch the device's information, switch on its services, and look up or start the day's device
 * session. The event handlers write to debug output and, after switching to the stored
 * synchronization context, update the bound StatusSincronizacao and EstadoEventos properties. On
 * success the model pops itself from navigation with the session identity as its result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Eventos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Servicos;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Dominio.Mensagens.ModuloOperacao;
using Solribex.Presentation.View.UseCase;
using Solribex.Presentation.View;
using Solribex.Threading;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login;
/// <summary>
/// The input type is the application identity stored in OnRunStarting, and the result type is the
/// session identity handed to PopAsync at the end of StartSync.
/// </summary>
public class ModeloApresentacaoInitialLoginAplicativo : PresentationModelBase<IdentidadeAplicativo, IdentidadeSessaoDoDispositivo>, IDisposable
{
    /// <summary>
    /// Target device for AlterarSincronizacao when synchronization is switched off before the
    /// device's services are re-enabled.
    /// </summary>
    private readonly IdentidadeDispositivo servidor = IdentidadeDispositivo.Servidor;
    private readonly Bus bus;
    private readonly System.Threading.SynchronizationContext synchronizationContext;
    private readonly NavigationController navigationController;
    /// <summary>
    /// Set only by the TryGetValue in StartSync, and stays at its default if that lookup fails; its
    /// Identidade is used for every later request.
    /// </summary>
    private InformacoesDispositivo infoSolicitante;

    /// <summary>
    /// Replaced in OnRunStarting by a container holding the five handler registrations, and
    /// disposed in Dispose.
    /// </summary>
    private DisposableContainer disposable;
    /// <summary>
    /// Its token is passed to StartSync, so cancelling it in Dispose stops pending bus sends and
    /// the one-second polling delay.
    /// </summary>
    private readonly CancellationTokenSource stoppingCts = new();
    private IdentidadeAplicativo identidadeAplicativo;
    private StatusSincronizacao statusSincronizacao;
    public ModeloApresentacaoInitialLoginAplicativo(Bus bus, System.Threading.SynchronizationContext synchronizationContext, NavigationController navigationController)
    {
        this.bus = bus;
        this.synchronizationContext = synchronizationContext;
        this.navigationController = navigationController;
        disposable = new DisposableContainer();
        // Starts with no device and every flag and counter false or zero, so bindings see a
        // non-null status before the first StatusSincronizacaoAtualizado arrives.
        StatusSincronizacao = new StatusSincronizacao(IdentidadeDispositivo.Nenhum, false, false, false, 0, 0, 0, 0, 0, 0);
    }
    private string estadoEventos = string.Empty;

    public StatusSincronizacao StatusSincronizacao
    {
        get => statusSincronizacao;
        private set 
        {
            // Uses StatusSincronizacao's equality operator, so assigning an equal status raises no
            // PropertyChanged.
            if(statusSincronizacao == value) return;
            statusSincronizacao = value;
            OnPropertyChanged(nameof(StatusSincronizacao));
        }
    }
    public string EstadoEventos
    {
        get => estadoEventos; 
        set
        {
            // Ordinal comparison: only an exact text change raises PropertyChanged.
            if(string.Equals(estadoEventos, value, StringComparison.Ordinal)) return;
            estadoEventos = value;
            OnPropertyChanged(nameof(EstadoEventos));
        }
    }
    protected override async Task OnRunStarting(IdentidadeAplicativo input) 
    { 
        identidadeAplicativo = input;
        // Handlers are registered before StartSync runs, so events published during the startup
        // sequence reach them.
        disposable = new DisposableContainer(
            bus.RegisterEventHandler<SincronizacaoInicializada>(new TransientEventMessageHandler<SincronizacaoInicializada>(CapturarSincronizacaoInicializada)),
            bus.RegisterEventHandler<ServicosDisponiveisInformado>(new TransientEventMessageHandler<ServicosDisponiveisInformado>(CapturarServicosDisponiveisInformado)),
            bus.RegisterEventHandler<StatusSincronizacaoAtualizado>(new TransientEventMessageHandler<StatusSincronizacaoAtualizado>(CapturarStatusSincronizacaoAtualizado)),
            bus.RegisterEventHandler<MensagemDispositivoRecebida>(new TransientEventMessageHandler<MensagemDispositivoRecebida>(CapturarMensagemDispositivoRecebida)),
            bus.RegisterEventHandler<TesteSincronismoRecebido>(new TransientEventMessageHandler<TesteSincronismoRecebido>(CapturarTesteSincronismoRecebido)));
        // Awaited here, so run start completes only when the startup sequence navigates away,
        // returns early or throws.
        await StartSync(stoppingCts.Token).WithSync();
    }

    protected override void Dispose(bool disposing) 
    { 
        base.Dispose(disposing);
        disposable?.Dispose();
        // Cancelled before being disposed, so a StartSync still in progress sees its token
        // cancelled.
        stoppingCts.Cancel();
        stoppingCts.Dispose();
    }
    protected override Task OnRunFinishing() { return Task.CompletedTask; } 
    private Task CapturarSincronizacaoInicializada(SincronizacaoInicializada notification, CancellationToken cancellationToken) 
    {
        if (notification.EstaFinalizado)
            System.Diagnostics.Debug.WriteLine($"Sincronizacao finalizada: {notification.IdentidadeDispositivo.Valor}");
        else
            System.Diagnostics.Debug.WriteLine($"Sincronizacao em andamento: {notification.IdentidadeDispositivo.Valor}");
        return Task.CompletedTask;
    }

    private async Task CapturarServicosDisponiveisInformado(ServicosDisponiveisInformado notification, CancellationToken cancellationToken) 
    {
        if (notification.EstaConectado)
            System.Diagnostics.Debug.WriteLine($"Dispositivo conectado: {notification.IdentidadeDispositivo.Valor}");
        else
            System.Diagnostics.Debug.WriteLine($"Dispositivo desconectado: {notification.IdentidadeDispositivo.Valor}");
        // Bound properties raise PropertyChanged, so they are set only after switching to the
        // stored synchronization context.
        await ContextSwitcher.SwitchTo(synchronizationContext);
        EstadoEventos = "Servicos Disponiveis Informado";
    }

    private async Task CapturarMensagemDispositivoRecebida(MensagemDispositivoRecebida notification, CancellationToken cancellationToken) 
    {
        System.Diagnostics.Debug.WriteLine($"Mensagem recebida: de {notification.Solicitante.Valor} para {notification.Destinatario.Valor} com a mensagem - {notification.Mensagem}");
        await ContextSwitcher.SwitchTo(synchronizationContext);
        EstadoEventos = "Mensagem Dispositivo Recebida";

    }
    private async Task CapturarStatusSincronizacaoAtualizado(StatusSincronizacaoAtualizado notification, CancellationToken cancellationtoken)
    {
        System.Diagnostics.Debug.WriteLine($"Status Sincronizacao {notification.StatusSincronizacao}");
        await ContextSwitcher.SwitchTo(synchronizationContext);
        StatusSincronizacao = notification.StatusSincronizacao;
        EstadoEventos = "Status Sincronizacao Atualizado";
    }
    private async Task CapturarTesteSincronismoRecebido(TesteSincronismoRecebido notification, CancellationToken cancellationToken)
    {
        // The timing lines are written only when the year of the server's handler-begin timestamp
        // is above 2019; EstadoEventos is updated in either case.
        if(notification.TesteSincronizacao.ServidorHandlerComandoBegin.Year.Value > 2019)
        {
            System.Diagnostics.Debug.WriteLine($"Mensagem recebida: de {notification.Solicitante.Valor} para {notification.Destinatario.Valor} com a mensagem - {notification}");
            // Each line subtracts a stage's begin time from its end time, both converted to
            // DateTime; for example, begin 10:00:00.100 and end 10:00:00.350 print 250 ms.
            System.Diagnostics.Debug.WriteLine($"Origem Bus To Handler - {(notification.TesteSincronizacao.OrigemHandlerComandoBegin.ToDateTime() - notification.TesteSincronizacao.OrigemEnvioBus.ToDateTime()).TotalMilliseconds} ms");
            System.Diagnostics.Debug.WriteLine($"Origem Handler - {(notification.TesteSincronizacao.OrigemHandlerComandoEnd.ToDateTime() - notification.TesteSincronizacao.OrigemHandlerComandoBegin.ToDateTime()).TotalMilliseconds} ms");
            System.Diagnostics.Debug.WriteLine($"Server Handler - {(notification.TesteSincronizacao.ServidorHandlerComandoEnd.ToDateTime() - notification.TesteSincronizacao.ServidorHandlerComandoBegin.ToDateTime()).TotalMilliseconds} ms");
            System.Diagnostics.Debug.WriteLine($"Client Handler - {(notification.TesteSincronizacao.ClienteHandlerComandoEnd.ToDateTime() - notification.TesteSincronizacao.ClienteHandlerComandoBegin.ToDateTime()).TotalMilliseconds} ms");
        }
        await ContextSwitcher.SwitchTo(synchronizationContext);
        EstadoEventos = "Teste Sincronismo Recebido";
    }
    private async Task StartSync(CancellationToken cancellationToken)
    {
        // The warning from starting synchronization is kept and checked later to decide whether
        // sync and services are switched off first.
        var avisoConexao = await bus.Send(new InicializarSincronizacao(true), cancellationToken).NoSync();
        var resultadoNumeroSerie = await bus.Send(new ObterNumeroSerieDoDispositivo(), cancellationToken).NoSync();
        // A failed serial-number lookup throws with the warning text, which fails the run start.
        if (!resultadoNumeroSerie.TryGetValue(out var numeroSerie, out var aviso))
            throw new InvalidOperationException(aviso.ToString());
        // A null client identity means the serial number is not yet linked to any client, so the
        // device must be registered.
        bool cadastrarNovoDispositivo = numeroSerie.IdentidadeCliente == null;
        if (cadastrarNovoDispositivo)
        {
            // If registration fails, StartSync returns without navigating and the model stays on
            // screen.
            if (!await ExemploCadastrarDispositivoAtualEmGrupoSolribex(numeroSerie.NumeroSerie, cancellationToken).NoSync())
                return;
            // Polls once a second until the serial-number lookup reports a client; a cancelled
            // token makes Task.Delay throw, which ends the loop.
            do
            {
                await Task.Delay(1000, cancellationToken).NoSync();
                resultadoNumeroSerie = await bus.Send(new ObterNumeroSerieDoDispositivo(), cancellationToken).NoSync();
                if(!resultadoNumeroSerie.TryGetValue(out numeroSerie, out aviso) || numeroSerie.IdentidadeCliente == null)
                    Console.WriteLine("Aguardando sincronismo");
            }while (numeroSerie.IdentidadeCliente == null);
        }
        ObterInformacoesDispositivoPorNumeroSerie obterDispositivo = new ObterInformacoesDispositivoPorNumeroSerie(numeroSerie.IdentidadeCliente, numeroSerie.NumeroSerie, "senha");
        var obterInfoDispositivo = await bus.Send(obterDispositivo, cancellationToken).NoSync();
        // On failure the method returns without navigating.
        if (!obterInfoDispositivo.TryGetValue(out this.infoSolicitante, out aviso))
        {
            Console.WriteLine("Erro no cadastro");
            return;
        }
        // When starting synchronization reported NenhumErro, sync with the server and the device's
        // services are switched off first, so the enabling call below starts from an off state.
        bool desconectarDepoisIniciar = avisoConexao == AvisosDispositivo.NenhumErro;
        if (desconectarDepoisIniciar)
        {
            await bus.Send(new AlterarSincronizacao(infoSolicitante.Identidade, servidor, false, false, false), cancellationToken).NoSync();
            await bus.Send(new AlterarServicosDisponiveis(infoSolicitante.Identidade, false, new ServicosDisponiveis()), cancellationToken).NoSync();
        }

        IdentidadeDispositivo solicitante = infoSolicitante.Identidade;
        // Enables the Rport service with null serialized data; any result other than NenhumErro
        // throws.
        var ligou = await bus.Send(new AlterarServicosDisponiveis(solicitante, true, new ServicosDisponiveis(
            ServicosDisponiveis.Tipo.Rport, 
            Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados.InformacaoSerializada.Null)), cancellationToken).NoSync();
        if(ligou != AvisosDispositivo.NenhumErro)
            throw new InvalidOperationException("Comportamento Invalido");
        // The session identity is keyed by device and SolribexEpochDate.Today. Runs on the same
        // day therefore look up the same session, and runs on a later day get a new one.
        var identidadeSessaoDoDispositivo = new IdentidadeSessaoDoDispositivo(infoSolicitante.Identidade, Mathematics.Model.TimeDate.SolribexEpochDate.Today);
        // Looks up whether a session already exists for this device and day.
        ObterSessaoDoDispositivo obterSessaoDoDispositivo = new ObterSessaoDoDispositivo(infoSolicitante.Identidade, identidadeSessaoDoDispositivo);
        var retornoSessaoIniciada = await bus.Send(obterSessaoDoDispositivo, cancellationToken).WithSync();
        // A new session is started only when the lookup returns no value and its warning is not
        // NenhumErro; when a value is returned, the existing session is reused.
        if (!retornoSessaoIniciada.TryGetValue(out _, out var avisoSessao) && avisoSessao != AvisosSessaoDoDispositivo.NenhumErro)
        {
            var iniciarSessaoDoDispositivo = new IniciarSessaoDoDispositivo(infoSolicitante.Identidade, identidadeSessaoDoDispositivo);
            // Sent with CancellationToken.None, so disposing the model does not cancel a session
            // start already requested.
            var resultadoSessao = await bus.Send(iniciarSessaoDoDispositivo, CancellationToken.None).WithSync();
            if (resultadoSessao != AvisosSessaoDoDispositivo.NenhumErro)
            {
                throw new InvalidOperationException(resultadoSessao.ToString());
            }
        }
        // Navigation runs on the stored synchronization context, and PopAsync returns the session
        // identity as the screen's result.
        await ContextSwitcher.SwitchTo(synchronizationContext);
        await navigationController.PopAsync(this, identidadeSessaoDoDispositivo).WithSync();
    }

    /// <summary>
    /// Looks up a client by email credentials and registers the current serial number under it;
    /// returns true only if both bus calls succeed, and logs and returns false otherwise.
    /// </summary>
    private async Task<bool> ExemploCadastrarDispositivoAtualEmGrupoSolribex(string numeroSerieAtual, CancellationToken cancellationToken)
    {
        ObterClientePorEmail obterCliente = new ObterClientePorEmail("cadastro@fabricante.example", "<senha-do-cliente>");
        var resultadoClient = await bus.Send(obterCliente, cancellationToken).NoSync();
        if (!resultadoClient.TryGetValue(out var identidadeCliente, out var erro))
        {
            Console.WriteLine("Erro no cadastro: " + erro.ToString());
            return false;
        }
        // The device gets a new IdentidadeDispositivo, type Maquina, empty services and the
        // application identity stored in OnRunStarting.
        Dispositivo dispositivo = new Dispositivo(new IdentidadeDispositivo(), identidadeCliente, numeroSerieAtual, "Meu Dispositivo", "senha", "email", new EnderecoDispositivo(0), string.Empty, false, string.Empty, false, string.Empty, false, string.Empty, false, new EnderecoRedeDispositivo(), new ServicosDisponiveis(), true, new TipoDispositivo(TipoDispositivo.Tipo.Maquina), identidadeAplicativo, null);
        var cadastraDispositivo = await bus.Send(new CadastrarDispositivo(identidadeCliente, dispositivo), cancellationToken).NoSync();
        if (cadastraDispositivo != AvisosDispositivo.NenhumErro)
        {
            Console.WriteLine("Erro no cadastro!");
            return false;
        }
        System.Diagnostics.Debug.WriteLine($"Dispositivo solicitante cadastrado: {DateTimeOffset.Now}");
        return true;
    }

    /// <summary>
    /// The explicit IDisposable implementation forwards to the base class's parameterless Dispose.
    /// </summary>
    void IDisposable.Dispose() => base.Dispose();
}
