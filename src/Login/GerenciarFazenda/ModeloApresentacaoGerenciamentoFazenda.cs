/*
 * Backs a farm management screen: it asks the bus for the device's farms, keeps them all in
 * memory, sorts them by name, filters them by the search text and exposes one page of six items at
 * a time for binding. OnRunStarting starts a one-second clock timer and then InicializarAplicacao,
 * which must get the device information before commands exist, bus handlers are registered and the
 * first load runs. Bus events for a registered, altered or deregistered farm each trigger a full
 * reload, with one-shot fields telling the reload where to place or find that farm. Data goes
 * todasFazendas, then fazendasFiltradas in RealizarBusca, then the page in Fazendas in
 * AtualizarPaginacao. Selecionar and Voltar stop the timer and subscriptions, then pop the screen
 * with the chosen Fazenda or null.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Modelo;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoLogin.GerenciarFazenda;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Eventos;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarFazenda;

public sealed class ModeloApresentacaoGerenciamentoFazenda : PresentationModelBase<Void, Fazenda>, IDisposable
{
    public event EventHandler? ShowMessageEvent;

    /// <summary>
    /// AtualizarPaginacao never sets TotalPaginas below 1, so this is false only before the first
    /// paging run, when totalPaginas still holds 0.
    /// </summary>
    public bool MostrarPaginacao => TotalPaginas > 0;

    public bool BotonPrimeiraPageEnabled => PaginaAtual != 1;

    public bool BotonAnteriorPageEnabled => PaginaAtual > 1;

    public bool BotonProximaPageEnabled => PaginaAtual < TotalPaginas;

    public bool BotonUltimaPageEnabled => PaginaAtual != TotalPaginas;

    /// <summary>
    /// Each command property follows the same pattern: the private setter returns early when the
    /// value is unchanged and otherwise raises a change notification. InicializarComandos is the
    /// only place that assigns them.
    /// </summary>
    public ICommand? ComandoOrdenarAlfabeticamente { get => comandoOrdenarAlfabeticamente; private set { if (Equals(comandoOrdenarAlfabeticamente, value)) return; comandoOrdenarAlfabeticamente = value; OnPropertyChanged(nameof(ComandoOrdenarAlfabeticamente)); } }
    private ICommand? comandoOrdenarAlfabeticamente;

    public ICommand? ComandoNovo { get => comandoNovo; private set { if (Equals(comandoNovo, value)) return; comandoNovo = value; OnPropertyChanged(nameof(ComandoNovo)); } }
    private ICommand? comandoNovo;

    public ICommand? ComandoEditar { get => comandoEditar; private set { if (Equals(comandoEditar, value)) return; comandoEditar = value; OnPropertyChanged(nameof(ComandoEditar)); } }
    private ICommand? comandoEditar;

    public ICommand? ComandoExcluir { get => comandoExcluir; private set { if (Equals(comandoExcluir, value)) return; comandoExcluir = value; OnPropertyChanged(nameof(ComandoExcluir)); } }
    private ICommand? comandoExcluir;

    public ICommand? ComandoVoltar { get => comandoVoltar; private set { if (Equals(comandoVoltar, value)) return; comandoVoltar = value; OnPropertyChanged(nameof(ComandoVoltar)); } }
    private ICommand? comandoVoltar;

    public ICommand ComandoPrimeiraPage { get => comandoPrimeiraPage; private set { if (Equals(comandoPrimeiraPage, value)) return; comandoPrimeiraPage = value; OnPropertyChanged(nameof(ComandoPrimeiraPage)); } }
    private ICommand comandoPrimeiraPage = null!;

    public ICommand ComandoAnteriorPage { get => comandoAnteriorPage; private set { if (Equals(comandoAnteriorPage, value)) return; comandoAnteriorPage = value; OnPropertyChanged(nameof(ComandoAnteriorPage)); } }
    private ICommand comandoAnteriorPage = null!;

    public ICommand ComandoProximaPage { get => comandoProximaPage; private set { if (Equals(comandoProximaPage, value)) return; comandoProximaPage = value; OnPropertyChanged(nameof(ComandoProximaPage)); } }
    private ICommand comandoProximaPage = null!;

    public ICommand ComandoUltimaPage { get => comandoUltimaPage; private set { if (Equals(comandoUltimaPage, value)) return; comandoUltimaPage = value; OnPropertyChanged(nameof(ComandoUltimaPage)); } }
    private ICommand comandoUltimaPage = null!;

    public ICommand? ComandoSelecionar { get => comandoSelecionar; private set { if (Equals(comandoSelecionar, value)) return; comandoSelecionar = value; OnPropertyChanged(nameof(ComandoSelecionar)); } }
    private ICommand? comandoSelecionar;

    public string PopupMensagem { get => popupMensagem; set { if (string.Equals(popupMensagem, value, StringComparison.Ordinal)) return; popupMensagem = value; OnPropertyChanged(nameof(PopupMensagem)); } }
    private string popupMensagem = string.Empty;

    public string PopupTitle { get => popupTitle; set { if (string.Equals(popupTitle, value, StringComparison.Ordinal)) return; popupTitle = value; OnPropertyChanged(nameof(PopupTitle)); } }
    private string popupTitle = "Atenção";

    /// <summary>
    /// A flag for the popup, set by ShowMessage; it is true only for the device-information failure
    /// in InicializarAplicacao.
    /// </summary>
    public bool PopupGoBack { get => popupGoBack; set { if (popupGoBack == value) return; popupGoBack = value; OnPropertyChanged(nameof(PopupGoBack)); } }
    private bool popupGoBack;

    public bool Carregando { get => carregando; private set { if (carregando == value) return; carregando = value; OnPropertyChanged(nameof(Carregando)); } }
    private bool carregando;

    /// <summary>
    /// Raises a notification for AnguloRotacionIcono as well, because that value is computed from
    /// this flag and has no setter of its own.
    /// </summary>
    public bool OrdenAscendente { get => ordenAscendente; private set { if (ordenAscendente == value) return; ordenAscendente = value; OnPropertyChanged(nameof(AnguloRotacionIcono)); OnPropertyChanged(nameof(OrdenAscendente)); } }
    private bool ordenAscendente = true;

    /// <summary>
    /// 0 degrees for ascending and 180 for descending, so one sort icon can be shown flipped.
    /// </summary>
    public double AnguloRotacionIcono => OrdenAscendente ? 0 : 180;

    /// <summary>
    /// Ordenar works on todasFazendas, which stays empty until CarregarFazendas loads it. Ordenar
    /// already calls RealizarBusca, so a change here filters and pages the list again.
    /// </summary>
    public string TextoBusca { get => textoBusca; set { if (textoBusca != value) { textoBusca = value; Ordenar(); RealizarBusca(); OnPropertyChanged(nameof(TextoBusca)); } } }

    private string textoBusca = string.Empty;

    /// <summary>
    /// HasFazendas is derived from this collection, so the setter notifies it too. A new collection
    /// is assigned on every page change rather than editing the old one in place.
    /// </summary>
    public ObservableCollection<FazendaItem>? Fazendas { get => fazendas; private set { if (Equals(fazendas, value)) return; fazendas = value; OnPropertyChanged(nameof(HasFazendas)); OnPropertyChanged(nameof(Fazendas)); } }
    private ObservableCollection<FazendaItem>? fazendas;

    public bool HasFazendas => Fazendas?.Any() ?? false;

    /// <summary>
    /// Changing the page alters the enabled state of all four navigation buttons and the page
    /// label, so each of them is notified here.
    /// </summary>
    public int PaginaAtual 
    { 
        get => paginaAtual;
        private set
        {
            if (paginaAtual == value) return;
            paginaAtual = value;
            OnPropertyChanged(nameof(BotonPrimeiraPageEnabled));
            OnPropertyChanged(nameof(BotonAnteriorPageEnabled));
            OnPropertyChanged(nameof(BotonProximaPageEnabled));
            OnPropertyChanged(nameof(BotonUltimaPageEnabled));
            OnPropertyChanged(nameof(TextoPaginacao));
            OnPropertyChanged(nameof(PaginaAtual));
        }
    }
    private int paginaAtual = 1;

    /// <summary>
    /// Only the buttons that compare against TotalPaginas, the label and MostrarPaginacao depend on
    /// this value, so only those are notified.
    /// </summary>
    public int TotalPaginas
    {
        get => totalPaginas;
        private set
        {
            if (totalPaginas == value) return;
            totalPaginas = value;
            OnPropertyChanged(nameof(MostrarPaginacao));
            OnPropertyChanged(nameof(BotonProximaPageEnabled));
            OnPropertyChanged(nameof(BotonUltimaPageEnabled));
            OnPropertyChanged(nameof(TextoPaginacao));
            OnPropertyChanged(nameof(TotalPaginas));
        }
    }
    private int totalPaginas;

    /// <summary>
    /// The "00" format pads to two digits, for example page 2 of 5 gives "Página 02 de 05". A null
    /// DefaultThreadCurrentCulture falls back to the current culture.
    /// </summary>
    public string TextoPaginacao => $"Página {PaginaAtual.ToString("00", CultureInfo.DefaultThreadCurrentCulture)} de {TotalPaginas.ToString("00", CultureInfo.DefaultThreadCurrentCulture)}";

    private readonly Bus bus;
    private readonly NavigationController navigationController;
    private readonly SynchronizationContext synchronizationContext;
    private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;
    private readonly Factory<PresenterBase<ModeloApresentacaoCadastroFazenda, IdentidadeFazenda, Void>> fabricaNovaFazenda;
    private readonly DisposableContainer disposable = new();
    /// <summary>
    /// Page size used both for slicing in AtualizarPaginacao and for finding an altered farm's page
    /// in Ordenar.
    /// </summary>
    private readonly int itensPorPagina = 6;

    /// <summary>
    /// Holds every loaded farm. Ordenar replaces it with a new sorted collection, and
    /// CarregarFazendas resets it to empty before each load.
    /// </summary>
    private ObservableCollection<FazendaItem>? todasFazendas = [];
    /// <summary>
    /// A deferred query or the full list, assigned only by RealizarBusca and read only by
    /// AtualizarPaginacao.
    /// </summary>
    private IEnumerable<FazendaItem>? fazendasFiltradas;

    private System.Threading.Timer? timer;
    public DateTime CurrentTime { get => currentTime; private set { if (DateTime.Equals(currentTime, value)) return; currentTime = value; OnPropertyChanged(nameof(CurrentTime)); } }
    private DateTime currentTime = DateTime.Now;

    /// <summary>
    /// One-shot marker set by the FazendaCadastrada handler. The next load puts the matching item
    /// first and clears this field.
    /// </summary>
    private Fazenda? fazendaCadastrada = null;
    /// <summary>
    /// One-shot marker set by the FazendaAlterada handler. Ordenar uses it to jump to the page
    /// holding that farm and then clears it.
    /// </summary>
    private Fazenda? registroAlterada = null;

    /// <summary>
    /// Only stores the dependencies. The timer, commands, subscriptions and data loading start
    /// later, in OnRunStarting.
    /// </summary>
    public ModeloApresentacaoGerenciamentoFazenda(Bus bus,
                                                        NavigationController navigationController,
                                                        SynchronizationContext synchronizationContext,
                                                        ModeloApresentacaoConfig modeloApresentacaoConfig,
                                                        Factory<PresenterBase<ModeloApresentacaoCadastroFazenda, IdentidadeFazenda, Void>> fabricaNovaFazenda)
    {
        this.bus = bus;
        this.navigationController = navigationController;
        this.synchronizationContext = synchronizationContext;
        this.modeloApresentacaoConfig = modeloApresentacaoConfig;
        this.fabricaNovaFazenda = fabricaNovaFazenda;
    }

    /// <summary>
    /// IsSelecionarHabilitado is derived from the selection, so it is notified along with it.
    /// </summary>
    public FazendaItem? FazendaSelecionada { get => fazendaItemSelecionada; set { if (Equals(fazendaItemSelecionada, value)) return; fazendaItemSelecionada = value; OnPropertyChanged(nameof(IsSelecionarHabilitado)); OnPropertyChanged(nameof(FazendaSelecionada)); } }
    private FazendaItem? fazendaItemSelecionada;

    public bool IsSelecionarHabilitado => FazendaSelecionada != null;

    private InformacoesDispositivo? InformacaoDispositivo { get => informacaoDispositivo; set { if (informacaoDispositivo == value) return; informacaoDispositivo = value; OnPropertyChanged(nameof(InformacaoDispositivo)); } }
    private InformacoesDispositivo? informacaoDispositivo;

    /// <summary>
    /// Requires InformacaoDispositivo to be set, which InicializarAplicacao does before calling it.
    /// The bus is asked for page 0 with a size of 100, so at most that many farms are listed. The
    /// method then filters and pages the result locally.
    /// </summary>
    public async Task CarregarFazendas()
    {
        Carregando = true;

        todasFazendas = [];

        try
        {
            // WithSync appears on every await in this class, so the code after it can update bound
            // properties.
            var resultado = await bus.Send(new ObterTodasFazendas(InformacaoDispositivo!.Identidade, 0, 100)).WithSync();
            if (resultado.TryGetValue(out var paginaResultado, out AvisosFazenda avisoFazenda) && avisoFazenda == AvisosFazenda.Nenhum)
            {
                // Starts true and becomes false only when the freshly registered farm is found.
                // That skips sorting, so the new farm stays at the top of page 1.
                var isOrdering = true;
                foreach (var item in paginaResultado.Itens)
                {
                    var fazendaItem = new FazendaItem
                    {
                        Nome = item.Nome,
                        Ha = item.Tamanho.Value.ToString(CultureInfo.DefaultThreadCurrentCulture),
                        Identidade = item.Identidade
                    };

                    // Se é uma fazenda recém cadastrada, insere no início da lista
                    if (fazendaCadastrada is not null && fazendaCadastrada.Identidade == item.Identidade)
                    {
                        // Example: with farms B and C loaded and a newly registered A, A goes to
                        // index 0 and the page resets to 1. The marker is cleared, so a later
                        // reload sorts normally again.
                        isOrdering = false;
                        todasFazendas.Insert(0, fazendaItem);
                        PaginaAtual = 1;
                        fazendaCadastrada = null;
                    }
                    else
                    {
                        todasFazendas.Add(fazendaItem);
                    }
                }

                // Se não foi cadastro, mantém ordenação atual
                if (isOrdering)
                    Ordenar();
                else
                    RealizarBusca();
            }

            // Runs whenever the bus returned a notice, including when the list above was not
            // rebuilt. The user is shown the notice name.
            if (avisoFazenda != AvisosFazenda.Nenhum)
            {
                await ShowMessage($"avisoFazenda: {avisoFazenda}").WithSync();
            }
        }
        finally
        {
            // ShowMessage already sets Carregando to false. This finally also covers a successful
            // load and a thrown exception.
            Carregando = false;
        }
    }

    /// <summary>
    /// A null item does nothing. On success Carregando stays true, and the FazendaDescadastrada
    /// handler clears it through ShowMessage and the reload. On failure it is cleared here before
    /// the error popup.
    /// </summary>
    public async Task ExcluirFazenda(FazendaItem fazenda)
    {
        if (fazenda != null)
        {
            Carregando = true;
            var resultadoExcluir = await bus.Send(new DescadastrarFazenda(InformacaoDispositivo!.Identidade, fazenda.Identidade))
                                               .WithSync();

            if (resultadoExcluir != AvisosFazenda.Nenhum)
            {
                Carregando = false;
                await ShowMessage($"Problemas ao excluir fazenda - Erro: {resultadoExcluir}", "Erro").WithSync();
            }
        }
    }

    /// <summary>
    /// Opens the same registration presenter as AbrirNovaFazenda, passing the farm's identity
    /// instead of null. Any update comes back through the FazendaAlterada event.
    /// </summary>
    public async Task EditarFazenda(FazendaItem fazenda)
    {
        var apresentacaoNovaFazenda = fabricaNovaFazenda.Create();
        await navigationController.PushAsync(apresentacaoNovaFazenda, fazenda.Identidade).WithSync();
    }

    /// <summary>
    /// Only sets state and raises ShowMessageEvent. The view subscribed to that event shows the
    /// popup, and the returned task is already completed.
    /// </summary>
    public Task ShowMessage(string message, string title = "Atenção", bool goBack = false)
    {
        Carregando = false;
        PopupMensagem = message;
        PopupTitle = title;
        PopupGoBack = goBack;
        ShowMessageEvent?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }


    protected override async Task OnRunStarting(Void input)
    {
        // The first tick runs at once and then every second on a thread-pool thread. Each tick
        // replaces CurrentTime with the current local time on the stored synchronization context.
        timer = new System.Threading.Timer(TimerElapsed, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));

        await InicializarAplicacao().WithSync();
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }


    /// <summary>
    /// Destroi runs after the base disposal, so the timer and bus subscriptions are released even
    /// when the screen is disposed without going through Selecionar or Voltar.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        Destroi();

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The explicit interface implementation forwards to the base class's public Dispose.
    /// </summary>
    void IDisposable.Dispose() => base.Dispose();

    #region Inicialização

    /// <summary>
    /// Each command wraps a task-returning method. Edit and delete take the clicked item as the
    /// command parameter and do nothing unless it is a FazendaItem.
    /// </summary>
    private void InicializarComandos()
    {
        ComandoOrdenarAlfabeticamente = new SynchronizedCommand(() => OrdenarFazendasAlfabeticamente(), SynchronizationBehavior.Asynchronous, true);
        ComandoNovo = new SynchronizedCommand(() => AbrirNovaFazenda(), SynchronizationBehavior.Asynchronous, true);

        ComandoPrimeiraPage = new SynchronizedCommand(() => IrParaPrimeiraPagina(), SynchronizationBehavior.Asynchronous, true);
        ComandoAnteriorPage = new SynchronizedCommand(() => IrParaPaginaAnterior(), SynchronizationBehavior.Asynchronous, true);
        ComandoProximaPage = new SynchronizedCommand(() => IrParaProximaPagina(), SynchronizationBehavior.Asynchronous, true);
        ComandoUltimaPage = new SynchronizedCommand(() => IrParaUltimaPagina(), SynchronizationBehavior.Asynchronous, true);
        ComandoVoltar = new SynchronizedCommand(() => Voltar(), SynchronizationBehavior.Asynchronous, true);

        ComandoEditar = new SynchronizedCommand(parameter => parameter is FazendaItem fazenda ? EditarFazenda(fazenda) : Task.CompletedTask, SynchronizationBehavior.Asynchronous, true);
        ComandoExcluir = new SynchronizedCommand(parameter => parameter is FazendaItem fazenda ? ExcluirFazenda(fazenda) : Task.CompletedTask, SynchronizationBehavior.Asynchronous, true);
        ComandoSelecionar = new SynchronizedCommand(() => Selecionar(), SynchronizationBehavior.Asynchronous, true);
    }

    /// <summary>
    /// Calls Destroi first, so the clock and bus handlers stop before the lookup. When nothing is
    /// selected or ObterFazenda yields no value, the screen is popped with null, the same result as
    /// Voltar.
    /// </summary>
    private async void Selecionar()
    {
        Destroi();

        Fazenda? fazendaSelecionada = null;
        if (FazendaSelecionada != null)
        {
            var resultadoObterFazenda = await bus.Send(new ObterFazenda(InformacaoDispositivo!.Identidade, FazendaSelecionada.Identidade)).WithSync();
            if(resultadoObterFazenda.TryGetValue(out var fazenda, out var aviso))
            {
                fazendaSelecionada = fazenda;
            }
        }

        await navigationController.PopAsync(this, fazendaSelecionada).WithSync();
    }

    /// <summary>
    /// Runs on a timer thread. Post queues the update on the stored context without waiting, so
    /// CurrentTime is only changed there.
    /// </summary>
    private void TimerElapsed(object? state)
    {
        synchronizationContext.Post(_ => CurrentTime = DateTime.Now, null);
    }

    /// <summary>
    /// The order matters. Without device information the method shows an error popup with
    /// PopupGoBack set and returns, leaving commands unset and no handlers registered. Otherwise
    /// commands are created and the handlers are stored in disposable so Destroi can unregister
    /// them, and the list is loaded last.
    /// </summary>
    private async Task InicializarAplicacao()
    {
        // Carrega Dados da Aplicação
        InformacaoDispositivo = await modeloApresentacaoConfig.InformacoesDispositivo().WithSync();
        if (InformacaoDispositivo is null)
        {
            await ShowMessage($"Erro ao obter informações do dispositivo.", "Erro", true).WithSync();
            return;
        }

        InicializarComandos();

        disposable.Add(bus.RegisterEventHandler<FazendaCadastrada>(OnCapturarFazendaCadastrada));
        disposable.Add(bus.RegisterEventHandler<FazendaAlterada>(OnCapturarFazendaAlterada));
        disposable.Add(bus.RegisterEventHandler<FazendaDescadastrada>(OnCapturarFazendaDescadastrada));

        // Carrega Fazendas da Aplicação
        await CarregarFazendas().WithSync();
    }

    /// <summary>
    /// Example with 13 filtered farms: TotalPaginas is ceil(13/6) = 3, and page 3 skips 12 and
    /// takes 1. With no matches, there is one page and an empty list.
    /// </summary>
    private void AtualizarPaginacao()
    {
        // Calcula o número total de itens filtrados
        var itensFiltrados = fazendasFiltradas?.Count() ?? 0;

        // Calcula o número total de páginas
        TotalPaginas = itensFiltrados == 0 ? 1 : (int)Math.Ceiling((double)itensFiltrados / itensPorPagina);

        // Ajusta a página atual se necessário
        if (itensFiltrados == 0)
        {
            PaginaAtual = 1;
            Fazendas = [];
        }
        else
        {
            // Clamps after the filter shrinks. Example: on page 3, a search leaving 4 matches
            // gives 1 page, so the page becomes 1.
            if (PaginaAtual > TotalPaginas)
                PaginaAtual = TotalPaginas;

            // Obtém os itens para a página atual
            var skip = (PaginaAtual - 1) * itensPorPagina;
            // The filter query is deferred, so it runs again here after Count above. TextoBusca is
            // read each time it is enumerated.
            var itensPagina = fazendasFiltradas?.Skip(skip).Take(itensPorPagina);

            ObservableCollection<FazendaItem>? lista = [];
            if (itensPagina != null)
                foreach(var item in itensPagina)
                    lista.Add(item);

            Fazendas = lista;
        }
    }

    /// <summary>
    /// Each navigation method clamps the page to the range 1..TotalPaginas and then rebuilds the
    /// visible page through RealizarBusca. For example, moving next from page 3 of 3 stays on 3.
    /// </summary>
    private Task IrParaPrimeiraPagina()
    {
        PaginaAtual = PaginaAtual != 1 ? 1 : PaginaAtual;
        RealizarBusca(); 
        return Task.CompletedTask;
    }

    private Task IrParaPaginaAnterior()
    {
        PaginaAtual = PaginaAtual > 1 ? PaginaAtual - 1 : PaginaAtual;
        RealizarBusca();
        return Task.CompletedTask;
    }

    private Task IrParaProximaPagina()
    {
        PaginaAtual = PaginaAtual < TotalPaginas ? PaginaAtual + 1 : PaginaAtual;
        RealizarBusca();
        return Task.CompletedTask;
    }

    private Task IrParaUltimaPagina()
    {
        PaginaAtual = PaginaAtual != TotalPaginas ? TotalPaginas : PaginaAtual;
        RealizarBusca();
        return Task.CompletedTask;
    }

    #region Comandos

#pragma warning disable CA1822 // Marcar membros como estáticos
    /// <summary>
    /// Flipping the flag also rotates the icon through AnguloRotacionIcono. Ordenar then re-sorts
    /// and re-pages.
    /// </summary>
    private Task OrdenarFazendasAlfabeticamente()
    {
        OrdenAscendente = !OrdenAscendente;
        Ordenar();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sorts by Nome with the default string comparer into a new collection that replaces
    /// todasFazendas, in the direction set by OrdenAscendente.
    /// </summary>
    private void Ordenar()
    {
        if (OrdenAscendente)
        {
            var ordenadasAscendente = new ObservableCollection<FazendaItem>();
            foreach (var f in todasFazendas!.OrderBy(f => f.Nome))
                ordenadasAscendente.Add(f);

            todasFazendas = ordenadasAscendente;
        }
        else
        {
            var ordenadasDescendente = new ObservableCollection<FazendaItem>();
            foreach (var f in todasFazendas!.OrderByDescending(f => f.Nome))
                ordenadasDescendente.Add(f);

            todasFazendas = ordenadasDescendente;
        }

        // Example: an altered farm at index 7 of the full sorted list gives page 7/6 + 1 = 2. The
        // marker is cleared whether or not the farm was found.
        if (registroAlterada != null)
        {
            var fazendaAlterada = todasFazendas.FirstOrDefault(f => f.Identidade == registroAlterada.Identidade);
            if (fazendaAlterada != null)
            {
                var indice = todasFazendas.IndexOf(fazendaAlterada);
                if (indice >= 0)
                {
                    PaginaAtual = (indice / itensPorPagina) + 1; // Ajusta página
                }
            }
            registroAlterada = null;
        }

        RealizarBusca();
    }

    /// <summary>
    /// An empty or whitespace search uses the whole list. Otherwise a name matches when it contains
    /// the text, ignoring case, so "faz" matches "Fazenda Sol".
    /// </summary>
    private void RealizarBusca()
    {
        fazendasFiltradas = !string.IsNullOrWhiteSpace(TextoBusca)
            ? todasFazendas!.Where(f => f.Nome.Contains(TextoBusca, StringComparison.OrdinalIgnoreCase))
            : todasFazendas;

        AtualizarPaginacao();
    }

    /// <summary>
    /// Marks the new farm before reloading, so CarregarFazendas shows it first on page 1 instead of
    /// in sorted order.
    /// </summary>
    private async Task OnCapturarFazendaCadastrada(FazendaCadastrada notification, CancellationToken cancellationToken)
    {
        fazendaCadastrada = notification.Fazenda;
        await CarregarFazendas().WithSync();
    }

    /// <summary>
    /// Marks the changed farm before reloading, so Ordenar moves to the page that holds it.
    /// </summary>
    private async Task OnCapturarFazendaAlterada(FazendaAlterada notification, CancellationToken cancellationToken)
    {
        registroAlterada = notification.Fazenda;
        await CarregarFazendas().WithSync();
    }

    /// <summary>
    /// Switches to the stored synchronization context first, because the popup and reload both
    /// change bound properties.
    /// </summary>
    private async Task OnCapturarFazendaDescadastrada(FazendaDescadastrada notification, CancellationToken cancellationToken)
    {
        await ContextSwitcher.SwitchTo(synchronizationContext);
        await ShowMessage("Fazenda excluída com sucesso!").WithSync();
        await CarregarFazendas().WithSync();        
    }

    /// <summary>
    /// The null identity tells the registration presenter to create a farm. A successful save comes
    /// back through the FazendaCadastrada event.
    /// </summary>
    private async Task AbrirNovaFazenda()
    {
        var apresentacaoNovaFazenda = fabricaNovaFazenda.Create();
        await navigationController.PushAsync(apresentacaoNovaFazenda, (IdentidadeFazenda?)null).WithSync();
    }

    /// <summary>
    /// Stops the timer and subscriptions, then pops with a null Fazenda to show that nothing was
    /// chosen.
    /// </summary>
    private async Task Voltar()
    {
        Destroi();

        await navigationController.PopAsync(this, (Fazenda?)null).WithSync();
    }

    #endregion

    /// <summary>
    /// Called by Selecionar, Voltar and Dispose. It drops the popup subscribers, unregisters the
    /// bus handlers held in disposable and stops the clock timer.
    /// </summary>
    private void Destroi()
    {
        // Limpa os handlers de eventos
        ShowMessageEvent = null;
        // Desregistra os eventos do bus
        disposable?.Dispose();

        // Para o timer
        timer?.Dispose();
    }
    #endregion
}
