/*
 * Backs a GPS settings screen where the user picks a serial port, a baud rate and an antenna type
 * for one application identity, then saves them. On run start it records the identity, fetches the
 * device information once, refills the port list on the synchronization context, and then loads or
 * initializes the stored device-application record for the matching module. The stored port,
 * antenna and baud rate are copied into the bound properties, with defaults for missing values.
 * Saving writes the current selections back into the same loaded record and sends it through that
 * module's repository, then shows a result dialog. The identity and the seven typed record fields
 * are the state shared between loading and saving, so saving only works after the matching load
 * has succeeded.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloColheitaFlorestal.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloFertilizacao.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloFertilizacao.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloPulverizacao.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloPulverizacao.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSprayer.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSprayer.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSpreader.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSpreader.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloVeiculo.DispositivoAplicativos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;


namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;

/// <summary>
/// The run input is the application identity that decides which module's record is loaded and
/// saved; the run produces no output value.
/// </summary>
public class ModeloApresentacaoConfiguracoesGps : PresentationModelBase<IdentidadeAplicativo, Void>
{
    /// <summary>
    /// Used here only to obtain the device information that identifies the device in every
    /// repository call.
    /// </summary>
    private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;
    private readonly Bus bus;
    /// <summary>
    /// Cached across runs because it is assigned with ??=; while it is null, both loading and
    /// saving return without doing anything.
    /// </summary>
    private InformacoesDispositivo informacaoDispositivo;
    /// <summary>
    /// Set at the start of each initialization; both the load and the save chains compare it
    /// against the factory identities to pick a branch.
    /// </summary>
    private IdentidadeAplicativo identidadeAplicativo;
    /// <summary>
    /// One cached record per module. A field is filled only when its identity's load succeeds, and
    /// the matching save branch is skipped while it is null, so saving then reports an error.
    /// </summary>
    private DispositivoAplicativo<ParametrosAplicativoFertilizacao> dispositivoAplicativoFertilizacao;
    private DispositivoAplicativo<ParametrosAplicativoPulverizacao> dispositivoAplicativoPulverizacao;
    private DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivoAplicativoSilvicultura;
    private DispositivoAplicativo<ParametrosAplicativoSprayer> dispositivoAplicativoSprayer;
    private DispositivoAplicativo<ParametrosAplicativoSpreader> dispositivoAplicativoSpreader;
    private DispositivoAplicativo<ParametrosAplicativoVeiculo> dispositivoAplicativoVeiculo;
    private DispositivoAplicativo<ParametrosAplicativoColheitaFlorestal> dispositivoAplicativoColheitaFlorestal;


    /// <summary>
    /// Only sets defaults and commands here; stored values arrive later, when OnRunStarting calls
    /// InicializarConfiguracoesGps.
    /// </summary>
    public ModeloApresentacaoConfiguracoesGps(Bus bus, MessageDialog messageDialog,
        SynchronizationContext synchronizationContext, ModeloApresentacaoConfig modeloApresentacaoConfig,
        NavigationController navigationController, SerialPortFactory serialPortFactory, InformacaoHeader informacaoHeader)
    {
        this.modeloApresentacaoConfig = modeloApresentacaoConfig;
        SerialPortFactory = serialPortFactory;
        this.bus = bus;
        MessageDialog = messageDialog;
        SynchronizationContext = synchronizationContext;

        // Starting port, which is also the only list entry until the posted refresh in
        // BuscarPortaSeriais replaces the contents.
        PortaSerialSelecionada = "cu.usbserial-1410";
        ListaPortasSeriais = [PortaSerialSelecionada];
        // Lists every value of the enum, so the antenna picker offers all sensor types in
        // declaration order.
        ListaTipoAntena = Enum.GetValues<TipoSensorPosicao>().ToList();
        InformacaoHeader = informacaoHeader;
        // Baud rates offered to the user. BaundrateSelecionado is not set here, so it stays 0
        // until a stored record is loaded, where a missing value falls back to 115200.
        List<uint> listaBaundrate = [9600, 14400, 19200, 38400, 57600, 115200, 230400];
        ListaBaundrate = listaBaundrate;


        // The save command runs TaskSalvar, which persists the selections for the current
        // identity.
        ComandoSalvar = new SynchronizedCommand(
            TaskSalvar,
            SynchronizationBehavior.ExecuteInAvailableContext, true);

        // The back command removes this model from the navigation stack.
        ComandoVoltar = new SynchronizedCommand(
            async () => { await navigationController.PopAsync(this).WithSync(); },
            SynchronizationBehavior.ExecuteInAvailableContext, true);
    }

    public InformacaoHeader InformacaoHeader { get; }
    public IReadOnlyCollection<TipoSensorPosicao> ListaTipoAntena { get; }

    /// <summary>
    /// Like the other settable properties, the setter raises PropertyChanged only when the value
    /// actually changes, so reassigning the same loaded value causes no UI update.
    /// </summary>
    public TipoSensorPosicao TipoAntenaSelecionado
    {
        get => tipoAntena;
        set
        {
            if (tipoAntena == value) return;

            tipoAntena = value;
            OnPropertyChanged(nameof(TipoAntenaSelecionado));
        }
    }


    /// <summary>
    /// The setter is private and is used only by the constructor. Later refreshes mutate this same
    /// collection with Clear and Add, so bindings receive collection-change events, not a property
    /// change.
    /// </summary>
    public ObservableCollection<string> ListaPortasSeriais
    {
        get => listaPortaSerial;
        private set
        {
            if (Equals(listaPortaSerial, value))
                return;

            listaPortaSerial = value;

            OnPropertyChanged(nameof(ListaPortasSeriais));
        }
    }

    public string PortaSerialSelecionada
    {
        get => portaSerial;
        set
        {
            // The comparison is ordinal, so names that differ only by case count as different
            // ports and raise a change.
            if (string.Equals(portaSerial, value, StringComparison.Ordinal)) return;

            portaSerial = value;
            OnPropertyChanged(nameof(PortaSerialSelecionada));
        }
    }

    /// <summary>
    /// Starts as true through the field initializer; nothing else in this class reads or changes
    /// it.
    /// </summary>
    public bool ShowVoltar
    {
        get => showVoltar;
        set
        {
            if (showVoltar == value) return;

            showVoltar = value;
            OnPropertyChanged(nameof(ShowVoltar));
        }
    }
    public IReadOnlyCollection<uint> ListaBaundrate { get; }

    /// <summary>
    /// Holds 0 until a record loads or the user picks a value, because the constructor does not
    /// select a default.
    /// </summary>
    public uint BaundrateSelecionado
    {
        get => baundrate;
        set
        {
            if (baundrate == value) return;

            baundrate = value;
            OnPropertyChanged(nameof(BaundrateSelecionado));
        }
    }


    public SerialPortFactory SerialPortFactory { get; }
    public MessageDialog MessageDialog { get; }
    public SynchronizationContext SynchronizationContext { get; }

    /// <summary>
    /// Backing fields for the bindable properties above; each is read and written only through its
    /// property.
    /// </summary>
    private TipoSensorPosicao tipoAntena;

    private ObservableCollection<string> listaPortaSerial;

    private string portaSerial;

    private uint baundrate;

    private System.Windows.Input.ICommand comandoSalvar;

    private bool showVoltar = true;

    private System.Windows.Input.ICommand comandoVoltar;
    public ICommand ComandoSalvar
    {
        get =>
            comandoSalvar;
        set
        {
            if (Equals(comandoSalvar, value)) return;
            comandoSalvar = value;
            OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public ICommand ComandoVoltar
    {
        get =>
            comandoVoltar;
        private set
        {
            if (Equals(comandoVoltar, value)) return;
            comandoVoltar = value;
            OnPropertyChanged(nameof(ComandoVoltar));
        }
    }

    /// <summary>
    /// The order of steps is required. The device information must exist before
    /// ObterOuInicializarDispositivoAplicativo, which returns early without it. The port list is
    /// refreshed before stored values are applied, so a record with no stored port falls back to
    /// ListaPortasSeriais[0]. That list is never empty: it holds either the constructor's entry or
    /// the posted list, and the posted callback adds five names if the result is empty.
    /// </summary>
    public async Task InicializarConfiguracoesGps(IdentidadeAplicativo input)
    {
        identidadeAplicativo = input;
        // Fetched only on the first run of this instance; later runs reuse the cached value even
        // if the identity changes.
        informacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().WithSync();
        BuscarPortaSeriais();
        await ObterOuInicializarDispositivoAplicativo().NoSync();
    }

    /// <summary>
    /// Awaited, so OnRunStarting completes only once the port list and the stored settings are
    /// loaded, and any failure reaches the caller.
    /// </summary>
    protected override async Task OnRunStarting(IdentidadeAplicativo input)
    {
        // Awaited, so OnRunStarting completes once the port list and the stored settings are
        // loaded, and a failure reaches the caller.
        await InicializarConfiguracoesGps(input).WithSync();
    }

    /// <summary>
    /// Nothing to release; the cached records and device information stay in place for the next
    /// run.
    /// </summary>
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The save command's body; it delegates entirely to TaskAlterarSensorPreciso.
    /// </summary>
    private async Task TaskSalvar()
    {
        await TaskAlterarSensorPreciso().WithSync();
    }

    /// <summary>
    /// Port names are gathered on the calling thread, but the bound collection is changed only
    /// inside a callback posted to SynchronizationContext. The update therefore happens later, on
    /// that context. For example, if GetPortNames returns ["COM3"], the list becomes ["COM3"] and
    /// the constructor's default entry is dropped.
    /// </summary>
    private void BuscarPortaSeriais()
    {
        var ListaSerialPortName = new List<string>();
        try
        {
            // If enumeration throws, the catch below substitutes a fixed list of five names, so
            // the failure never reaches the caller.
            ListaSerialPortName.AddRange(SerialPortFactory.GetPortNames());
        }
        catch
        {
            List<string> lista = ["/dev/cu.usbserial-14410", "COM1", "COM2", "dev/ttyHSL0", "dev/ttyHSL1"];
            ListaSerialPortName.AddRange(lista);
        }

        // The list is passed as the callback's state and cast back inside it. Clear and the
        // refills run together in one callback, so the list is never left empty on the context.
        SynchronizationContext.Post(x =>
        {
            ListaPortasSeriais.Clear();
            var nomeLista = (List<string>)x!;
            foreach (var str in nomeLista)
            {
                ListaPortasSeriais.Add(str);
            }


            // Covers enumeration that succeeds but finds no ports, giving the same five names as
            // the exception path.
            if (ListaPortasSeriais.Count == 0)
            {
                ListaPortasSeriais.Add("/dev/cu.usbserial-14410");
                ListaPortasSeriais.Add("COM1");
                ListaPortasSeriais.Add("COM2");
                ListaPortasSeriais.Add("dev/ttyHSL0");
                ListaPortasSeriais.Add("dev/ttyHSL1");
            }
        }, ListaSerialPortName);
    }


    /// <summary>
    /// Loads or initializes the stored record for whichever module matches identidadeAplicativo,
    /// passing the device identity for both identity arguments. If no identity matches, or if
    /// TryGetValue reports an error, the error is ignored and the bound properties keep their
    /// current values.
    /// </summary>
    private async Task ObterOuInicializarDispositivoAplicativo()
    {
        if (informacaoDispositivo == null)
            return;

        if (identidadeAplicativo == FabricaIdentidadeAplicativo.Fertilizacao)
        {
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoFertilizacao.ObterOuInicializar(bus,
                        informacaoDispositivo.Identidade, informacaoDispositivo.Identidade
                    )
                .WithSync();
            if (consultaDispAplicativo.TryGetValue(out dispositivoAplicativoFertilizacao!, out var erro))
            {
                // The continuation is moved onto the synchronization context before the bound
                // properties are set, because their setters raise PropertyChanged for the UI.
                await ContextSwitcher.SwitchTo(SynchronizationContext);
                //Configura seleção da porta e Antena de acordo com a gravação do dispositivo                
                PortaSerialSelecionada = dispositivoAplicativoFertilizacao!.Parametros.Porta ?? ListaPortasSeriais[0];
                TipoAntenaSelecionado = dispositivoAplicativoFertilizacao.Parametros.TipoAntena ??
                                        TipoSensorPosicao.AntenaGpsGlonass;
                BaundrateSelecionado = dispositivoAplicativoFertilizacao.Parametros.Baudrate ??
                                       115200u;
            }
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Pulverizacao)
        {
            // Same steps as the Fertilizacao branch, using the Pulverizacao repository and its
            // cached field.
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoPulverizacao.ObterOuInicializar(bus,
                        informacaoDispositivo.Identidade, informacaoDispositivo.Identidade
                    )
                .WithSync();
            if (consultaDispAplicativo.TryGetValue(out dispositivoAplicativoPulverizacao!, out var erro))
            {
                await ContextSwitcher.SwitchTo(SynchronizationContext);
                //Configura seleção da porta e Antena de acordo com a gravação do dispositivo                
                PortaSerialSelecionada = dispositivoAplicativoPulverizacao!.Parametros.Porta ?? ListaPortasSeriais[0];
                TipoAntenaSelecionado = dispositivoAplicativoPulverizacao.Parametros.TipoAntena ??
                                        TipoSensorPosicao.AntenaGpsGlonass;
                BaundrateSelecionado = dispositivoAplicativoPulverizacao.Parametros.Baudrate ??
                                       115200u;
            }
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Silvicultura)
        {
            // Same steps as the Fertilizacao branch, using the Silvicultura repository and its
            // cached field.
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(bus,
                        informacaoDispositivo.Identidade, informacaoDispositivo.Identidade
                    )
                .WithSync();
            if (consultaDispAplicativo.TryGetValue(out dispositivoAplicativoSilvicultura!, out var erro))
            {
                await ContextSwitcher.SwitchTo(SynchronizationContext);
                //Configura seleção da porta e Antena de acordo com a gravação do dispositivo                
                PortaSerialSelecionada = dispositivoAplicativoSilvicultura!.Parametros.Porta ?? ListaPortasSeriais[0];
                TipoAntenaSelecionado = dispositivoAplicativoSilvicultura.Parametros.TipoAntena ??
                                        TipoSensorPosicao.AntenaGpsGlonass;
                BaundrateSelecionado = dispositivoAplicativoSilvicultura.Parametros.Baudrate ??
                                       115200u;
            }
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Sprayer)
        {
            // Same steps as the Fertilizacao branch, using the Sprayer repository and its cached
            // field.
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoSprayer.ObterOuInicializar(bus,
                        informacaoDispositivo.Identidade, informacaoDispositivo.Identidade
                    )
                .WithSync();
            if (consultaDispAplicativo.TryGetValue(out dispositivoAplicativoSprayer!, out var erro))
            {
                await ContextSwitcher.SwitchTo(SynchronizationContext);
                //Configura seleção da porta e Antena de acordo com a gravação do dispositivo                
                PortaSerialSelecionada = dispositivoAplicativoSprayer!.Parametros.Porta ?? ListaPortasSeriais[0];
                TipoAntenaSelecionado = dispositivoAplicativoSprayer.Parametros.TipoAntena ??
                                        TipoSensorPosicao.AntenaGpsGlonass;
                BaundrateSelecionado = dispositivoAplicativoSprayer.Parametros.Baudrate ??
                                       115200u;
            }
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Spreader)
        {
            // Same steps as the Fertilizacao branch, using the Spreader repository and its cached
            // field.
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoSpreader.ObterOuInicializar(bus,
                        informacaoDispositivo.Identidade, informacaoDispositivo.Identidade
                    )
                .WithSync();
            if (consultaDispAplicativo.TryGetValue(out dispositivoAplicativoSpreader!, out var erro))
            {
                await ContextSwitcher.SwitchTo(SynchronizationContext);
                //Configura seleção da porta e Antena de acordo com a gravação do dispositivo                
                PortaSerialSelecionada = dispositivoAplicativoSpreader!.Parametros.Porta ?? ListaPortasSeriais[0];
                TipoAntenaSelecionado = dispositivoAplicativoSpreader.Parametros.TipoAntena ??
                                        TipoSensorPosicao.AntenaGpsGlonass;
                BaundrateSelecionado = dispositivoAplicativoSpreader.Parametros.Baudrate ??
                                       115200u;
            }
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Veiculo)
        {
            // Same steps as the Fertilizacao branch, using the Veiculo repository and its cached
            // field.
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoVeiculo.ObterOuInicializar(bus,
                        informacaoDispositivo.Identidade, informacaoDispositivo.Identidade
                    )
                .WithSync();
            if (consultaDispAplicativo.TryGetValue(out dispositivoAplicativoVeiculo!, out var erro))
            {
                await ContextSwitcher.SwitchTo(SynchronizationContext);
                //Configura seleção da porta e Antena de acordo com a gravação do dispositivo                
                PortaSerialSelecionada = dispositivoAplicativoVeiculo!.Parametros.Porta ?? ListaPortasSeriais[0];
                TipoAntenaSelecionado = dispositivoAplicativoVeiculo.Parametros.TipoAntena ??
                                        TipoSensorPosicao.AntenaGpsGlonass;
                BaundrateSelecionado = dispositivoAplicativoVeiculo.Parametros.Baudrate ??
                                       115200u;
            }
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.ColheitaFlorestal)
        {
            // Same steps as the Fertilizacao branch, using the ColheitaFlorestal repository and
            // its cached field.
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoColheitaFlorestal.ObterOuInicializar(
                        bus,
                        informacaoDispositivo.Identidade, informacaoDispositivo.Identidade
                    )
                .WithSync();
            if (consultaDispAplicativo.TryGetValue(out dispositivoAplicativoColheitaFlorestal!, out var erro))
            {
                await ContextSwitcher.SwitchTo(SynchronizationContext);
                //Configura seleção da porta e Antena de acordo com a gravação do dispositivo                
                PortaSerialSelecionada = dispositivoAplicativoColheitaFlorestal!.Parametros.Porta ??
                                         ListaPortasSeriais[0];
                TipoAntenaSelecionado = dispositivoAplicativoColheitaFlorestal.Parametros.TipoAntena ??
                                        TipoSensorPosicao.AntenaGpsGlonass;
                BaundrateSelecionado = dispositivoAplicativoColheitaFlorestal.Parametros.Baudrate ??
                                       115200u;
            }
        }
    }

    /// <summary>
    /// Saves the three selections into the cached record for the current identity and sends it
    /// through that module's repository. It shows no dialog at all when the device information is
    /// missing. The record object is changed before Alterar runs, so a failed save still leaves the
    /// new values in the cached record.
    /// </summary>
    private async Task TaskAlterarSensorPreciso()
    {
        if (informacaoDispositivo == null)
            return;

        // Starts as the unknown-application warning, so when no branch runs (unmatched identity or
        // record never loaded) the check below shows the error dialog.
        var alteracao = AvisosDispositivoAplicativo.IdAplicativoDesconhecido;
        if (identidadeAplicativo == FabricaIdentidadeAplicativo.Fertilizacao &&
            dispositivoAplicativoFertilizacao != null)
        {
            // Changes the record loaded by ObterOuInicializarDispositivoAplicativo in place; that
            // same object is what Alterar sends.
            dispositivoAplicativoFertilizacao.Parametros.Porta = PortaSerialSelecionada;
            dispositivoAplicativoFertilizacao.Parametros.Baudrate = BaundrateSelecionado;
            dispositivoAplicativoFertilizacao.Parametros.TipoAntena = TipoAntenaSelecionado;

            alteracao = await RepositorioDispositivoAplicativoFertilizacao.Alterar(bus,
                informacaoDispositivo.Identidade,
                dispositivoAplicativoFertilizacao).WithSync();
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Pulverizacao &&
                 dispositivoAplicativoPulverizacao != null)
        {
            // Same pattern as the Fertilizacao branch: copy the three selections into the cached
            // record, then send it.
            dispositivoAplicativoPulverizacao.Parametros.Porta = PortaSerialSelecionada;
            dispositivoAplicativoPulverizacao.Parametros.Baudrate = BaundrateSelecionado;
            dispositivoAplicativoPulverizacao.Parametros.TipoAntena = TipoAntenaSelecionado;
            alteracao = await RepositorioDispositivoAplicativoPulverizacao.Alterar(bus,
                informacaoDispositivo.Identidade,
                dispositivoAplicativoPulverizacao).WithSync();
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Silvicultura &&
                 dispositivoAplicativoSilvicultura != null)
        {
            // Same pattern as the Fertilizacao branch: copy the three selections into the cached
            // record, then send it.
            dispositivoAplicativoSilvicultura.Parametros.Porta = PortaSerialSelecionada;
            dispositivoAplicativoSilvicultura.Parametros.Baudrate = BaundrateSelecionado;
            dispositivoAplicativoSilvicultura.Parametros.TipoAntena = TipoAntenaSelecionado;
            alteracao = await RepositorioDispositivoAplicativoSilvicultura.Alterar(bus,
                informacaoDispositivo.Identidade,
                dispositivoAplicativoSilvicultura).WithSync();
        }

        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Sprayer && dispositivoAplicativoSprayer != null)
        {
            // Same pattern as the Fertilizacao branch: copy the three selections into the cached
            // record, then send it.
            dispositivoAplicativoSprayer.Parametros.Porta = PortaSerialSelecionada;
            dispositivoAplicativoSprayer.Parametros.Baudrate = BaundrateSelecionado;
            dispositivoAplicativoSprayer.Parametros.TipoAntena = TipoAntenaSelecionado;

            alteracao = await RepositorioDispositivoAplicativoSprayer.Alterar(bus, informacaoDispositivo.Identidade,
                dispositivoAplicativoSprayer).WithSync();
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Spreader &&
                 dispositivoAplicativoSpreader != null)
        {
            // Same pattern as the Fertilizacao branch: copy the three selections into the cached
            // record, then send it.
            dispositivoAplicativoSpreader.Parametros.Porta = PortaSerialSelecionada;
            dispositivoAplicativoSpreader.Parametros.Baudrate = BaundrateSelecionado;
            dispositivoAplicativoSpreader.Parametros.TipoAntena = TipoAntenaSelecionado;

            alteracao = await RepositorioDispositivoAplicativoSpreader.Alterar(bus, informacaoDispositivo.Identidade,
                dispositivoAplicativoSpreader).WithSync();
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.Veiculo && dispositivoAplicativoVeiculo != null)
        {
            // Same pattern as the Fertilizacao branch: copy the three selections into the cached
            // record, then send it.
            dispositivoAplicativoVeiculo.Parametros.Porta = PortaSerialSelecionada;
            dispositivoAplicativoVeiculo.Parametros.Baudrate = BaundrateSelecionado;
            dispositivoAplicativoVeiculo.Parametros.TipoAntena = TipoAntenaSelecionado;

            alteracao = await RepositorioDispositivoAplicativoVeiculo.Alterar(bus, informacaoDispositivo.Identidade,
                dispositivoAplicativoVeiculo).WithSync();
        }
        else if (identidadeAplicativo == FabricaIdentidadeAplicativo.ColheitaFlorestal &&
                 dispositivoAplicativoColheitaFlorestal != null)
        {
            // Same pattern as the Fertilizacao branch: copy the three selections into the cached
            // record, then send it.
            dispositivoAplicativoColheitaFlorestal.Parametros.Porta = PortaSerialSelecionada;
            dispositivoAplicativoColheitaFlorestal.Parametros.Baudrate = BaundrateSelecionado;
            dispositivoAplicativoColheitaFlorestal.Parametros.TipoAntena = TipoAntenaSelecionado;

            alteracao = await RepositorioDispositivoAplicativoColheitaFlorestal.Alterar(bus,
                informacaoDispositivo.Identidade,
                dispositivoAplicativoColheitaFlorestal).WithSync();
        }

        // Only Nenhum counts as success. Every other warning, including the initial
        // unknown-application value, produces the same generic error message without naming the
        // cause.
        if (alteracao != AvisosDispositivoAplicativo.Nenhum)
        {
            await MessageDialog
                .ShowAsync("Erro ao gravar informaçoes").WithSync();
        }
        else
        {
            // The success message shows the antenna enum value's name as text.
            await MessageDialog.ShowAsync(
                $"Sensor de posição alterado, tipo de antena: {TipoAntenaSelecionado}").WithSync();
        }
    }
}
