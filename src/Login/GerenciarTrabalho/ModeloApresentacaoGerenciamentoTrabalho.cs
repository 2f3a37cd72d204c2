using System.Collections.ObjectModel;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Eventos;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarTrabalho;

/// <summary>
/// The input is Void and the result is a nullable job identity. Abrir pops with the selected job's
/// identity, while Voltar and the initialization failures pop with null.
/// </summary>
public sealed class ModeloApresentacaoGerenciamentoTrabalho :
    PresentationModelBase<Void, IdentidadeTrabalho?>,
    IDisposable
{
    private const string TodosOsTalhoes = "Todos os talhões";
    private const string TodasAsFazendas = "Todas as fazendas";

    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Holds the TrabalhoCadastrado registration, so disposing this model also stops the
    /// reload-on-new-job handler.
    /// </summary>
    private readonly DisposableContainer disposable = new DisposableContainer();
    private readonly Solribex.Framework.Aplicacao.Messaging.Bus bus;
    private readonly NavigationController navigationController;
    private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;
    private readonly SynchronizationContext synchronizationContext;
    private readonly Factory<PresenterBase<ModeloApresentacaoCriacaoTrabalho, int, int>> fabricaCriacaoTrabalho;

    private PresenterBase<ModeloApresentacaoCriacaoTrabalho, int, int>? apresentacaoCriacaoTrabalho;
    /// <summary>
    /// Starts at 0. It is passed into the job-creation presenter, and that presenter's result
    /// replaces it for the next Novo.
    /// </summary>
    private int planejamentoIndexSelecionada;
    /// <summary>
    /// Guard for CarregarTrabalhos and both filters. It is true only after InicializarDados has
    /// filled the lists and set the selections these methods dereference.
    /// </summary>
    private bool telaInicializada;
    /// <summary>
    /// Unfiltered result of the last successful query. The farm and field filters always start from
    /// this cache, never from the currently shown list.
    /// </summary>
    private Trabalho[] trabalhosCarregados = [];

    public ObservableCollection<Fazenda> Fazendas { get; } = [];
    public ObservableCollection<Talhao> Talhoes { get; } = [];
    public ObservableCollection<string> Planejamentos { get; } = [];
    public ObservableCollection<Trabalho> TodosOsTrabalhos { get; } = [];

    public ICommand? ComandoOrdenar { get; set => Set(ref field, value); }
    public ICommand? ComandoAbrirTrabalho { get; set => Set(ref field, value); }
    public ICommand? ComandoEditarTrabalho { get; set => Set(ref field, value); }
    public ICommand? ComandoNovoTrabalho { get; set => Set(ref field, value); }
    public ICommand? ComandoVoltar { get; set => Set(ref field, value); }

    public Fazenda? FazendaSelecionada { get; set => Set(ref field, value); }
    public Talhao? TalhaoSelecionado { get; set => Set(ref field, value); }
    public string? PlanejamentoSelecionado { get; set => Set(ref field, value); }
    public SolribexEpochDate DataInicial { get; set => Set(ref field, value); }
    public SolribexEpochDate DataFinal { get; set => Set(ref field, value); }
    public Trabalho? TrabalhoSelecionado { get; set => Set(ref field, value); }

    public bool ShowVoltar { get; set => Set(ref field, value); } = true;
    /// <summary>
    /// Ordenar sorts by name ascending while this is false and descending while it is true.
    /// </summary>
    public bool OrderAscending { get; set => Set(ref field, value); }
    private InformacoesDispositivo? InformacaoDispositivo { get; set => Set(ref field, value); }

    public ModeloApresentacaoGerenciamentoTrabalho(
        MessageDialog messageDialog,
        Solribex.Framework.Aplicacao.Messaging.Bus bus,
        NavigationController navigationController,
        ModeloApresentacaoConfig modeloApresentacaoConfig,
        SynchronizationContext synchronizationContext,
        Factory<PresenterBase<ModeloApresentacaoCriacaoTrabalho, int, int>> fabricaCriacaoTrabalho)
    {
        this.messageDialog = messageDialog;
        this.bus = bus;
        this.navigationController = navigationController;
        this.modeloApresentacaoConfig = modeloApresentacaoConfig;
        this.synchronizationContext = synchronizationContext;
        this.fabricaCriacaoTrabalho = fabricaCriacaoTrabalho;

        // Passing true makes each press flip the sort direction. Every other caller uses the
        // default false and keeps the current direction.
        ComandoOrdenar = new SynchronizedCommand(() => Ordenar(true));
        ComandoAbrirTrabalho = new SynchronizedCommand(Abrir);
        ComandoNovoTrabalho = new SynchronizedCommand(Novo);
        ComandoVoltar = new SynchronizedCommand(Voltar);

        // Default range is from one month ago up to today.
        this.DataInicial = SolribexEpochDate.FromDateTime(DateTime.Now.AddMonths(-1));
        this.DataFinal = SolribexEpochDate.Today;


        disposable.Add(bus.RegisterEventHandler<TrabalhoCadastrado>(
            new TransientEventMessageHandler<TrabalhoCadastrado>(OnCapturarTrabalhoCadastrado)));
    }

    public async Task CarregarTrabalhos()
    {
        if (InformacaoDispositivo is null
            || !this.telaInicializada)
        {
            return;
        }

        // The planning identity comes from the position of the selected name in Planejamentos. For
        // example, choosing the third name gives index 2, which is cast through byte to
        // PlanejamentoCliente. With duplicate names, IndexOf picks the first match. Results are
        // requested from offset 0 with a page of 1000.
        var resultConsultaTrabalhos = await bus.Send(
            new ObterTodosTrabalhosPorPlanejamento(
                InformacaoDispositivo.Identidade,
                new IdentidadePlanejamento((IdentidadePlanejamento.PlanejamentoCliente)(byte)Planejamentos
                    .IndexOf(this.PlanejamentoSelecionado!)), DataInicial, DataFinal, 0, 1000, false),
            default);

        // On a failed query or a non-empty warning, both the shown list and the cache keep their
        // previous contents, but Ordenar still runs.
        if (resultConsultaTrabalhos.TryGetValue(out var trabalhosConsulta, out var error))
        {
            if (error == AvisosTrabalho.Nenhum)
            {
                this.TodosOsTrabalhos.Clear();
                // A reload does not reapply the selected farm or field, so the list then shows
                // every returned job.
                trabalhosCarregados = trabalhosConsulta.Itens;

                foreach (var trabalho in trabalhosConsulta.Itens)
                {
                    this.TodosOsTrabalhos.Add(trabalho);
                }
            }
        }
        Ordenar();
    }

    /// <summary>
    /// This filter ignores TalhaoSelecionado, and the field filter ignores FazendaSelecionada, so
    /// the last filter applied decides the list.
    /// </summary>
    public void FiltrarTrabalhosPorFazenda()
    {
        if (InformacaoDispositivo is null || !telaInicializada) return;

        // Fazendas[0] is always the synthetic "all farms" entry, so choosing it lists every
        // loaded job again. Any other farm lists the loaded jobs of that farm, whatever an
        // earlier filter left.
        var auxiliarTrabalhos = (from x in trabalhosCarregados
                                 where FazendaSelecionada!.Identidade == Fazendas[0].Identidade
                                       || x.IdentidadeTalhao.IdentidadeFazenda == FazendaSelecionada!.Identidade
                                 select x).ToArray();
        TodosOsTrabalhos.Clear();
        foreach (var item in auxiliarTrabalhos)
        {
            TodosOsTrabalhos.Add(item);
        }
        Ordenar();
    }

    public void FiltrarTrabalhosPorTalhao()
    {
        if (InformacaoDispositivo is null || !telaInicializada) return;

        // Talhoes[0] is always the synthetic "all fields" entry, so choosing it lists every
        // loaded job again. Any other field lists the loaded jobs of that field.
        var auxiliarTrabalhos = (from x in trabalhosCarregados
                                 where TalhaoSelecionado!.Identidade == Talhoes[0].Identidade
                                       || x.IdentidadeTalhao == TalhaoSelecionado!.Identidade
                                 select x).ToArray();
        TodosOsTrabalhos.Clear();
        foreach (var item in auxiliarTrabalhos)
        {
            TodosOsTrabalhos.Add(item);
        }
        Ordenar();
    }

    /// <summary>
    /// An empty list returns before the toggle, so pressing sort with no jobs leaves the direction
    /// unchanged.
    /// </summary>
    public void Ordenar(bool changeCheckedButton = false)
    {
        if (TodosOsTrabalhos.Count == 0) return;

        if (changeCheckedButton)
            OrderAscending = !OrderAscending;

        if (!OrderAscending)
        {
            var auxiliarTrabalhos = (from x in TodosOsTrabalhos
                                     orderby x.Nome ascending
                                     select x).ToArray();

            TodosOsTrabalhos.Clear();

            foreach (var item in auxiliarTrabalhos)
            {
                TodosOsTrabalhos.Add(item);
            }
        }
        else
        {
            var auxiliarTrabalhos = (from x in TodosOsTrabalhos
                                     orderby x.Nome descending
                                     select x).ToArray();

            TodosOsTrabalhos.Clear();

            foreach (var item in auxiliarTrabalhos)
            {
                TodosOsTrabalhos.Add(item);
            }
        }

        // Every reorder drops the selection, so Abrir needs the user to pick a job again after any
        // reload, filter or sort.
        TrabalhoSelecionado = null;
    }

    protected override async Task OnRunStarting(Void input)
    {
        // Reset so that loads and filters triggered during initialization wait until the lists and
        // selections are rebuilt.
        telaInicializada = false;
        await InicializarDados();
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        disposable?.Dispose();
    }

    /// <summary>
    /// The steps are ordered: device info, then client, then planning names, farms and fields, then
    /// selections, and only then the job query, which depends on all of these.
    /// </summary>
    private async Task InicializarDados()
    {
        this.InformacaoDispositivo = await this.modeloApresentacaoConfig.InformacoesDispositivo();
        // Without device info nothing can be queried. The model disposes itself (removing the
        // event handler), reports the error and pops with a null result.
        if (InformacaoDispositivo is null)
        {
            this.Dispose(true);
            await this.messageDialog.ShowAsync("Erro na base de dados.");
            await this.navigationController.PopAsync(this, null);

            return;
        }

        //Configurações Carregamento
        var obterCliente = await this.bus.Send(new ObterCliente(InformacaoDispositivo.Identidade, InformacaoDispositivo.IdentidadeCliente));
        if (!obterCliente.TryGetValue(out var cliente, out var _))
        {
            Dispose(true);
            await this.messageDialog.ShowAsync("Erro na leitura dos dados do cliente.");
            await this.navigationController.PopAsync(this, null);
            return;
        }


        // The eight names are appended in slot order, so a name's index is the planning number
        // CarregarTrabalhos sends.
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento1);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento2);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento3);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento4);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento5);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento6);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento7);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento8);



        // The synthetic farm uses the client's identity with byte.MaxValue as its number. The
        // filters recognize it only by comparing with Fazendas[0].
        var entradaTodasAsFazendas = new Fazenda(
            new IdentidadeFazenda(cliente.Identidade, byte.MaxValue),
            TodasAsFazendas,
            Area.Hectare.Zero,
            null);

        Fazendas.Add(entradaTodasAsFazendas);

        // Requests farms from offset 0 with a page of 100. If the query fails, only the synthetic
        // entry remains.
        var resultadoFazendas = await this.bus.Send(new ObterTodasFazendasPorCliente(InformacaoDispositivo.Identidade, cliente.Identidade, 0, 100));
        if (resultadoFazendas.TryGetValue(out var fazendas, out var resultFazendas))
        {
            if (resultFazendas == AvisosFazenda.Nenhum)
            {
                foreach (var fazenda in fazendas.Itens)
                {
                    Fazendas.Add(fazenda);
                }
            }
        }

        // The synthetic field is keyed under the synthetic farm's identity with byte.MaxValue, so
        // it stays distinct from any real field.
        Talhoes.Add(
            new Talhao(
                new IdentidadeTalhao(entradaTodasAsFazendas.Identidade, byte.MaxValue),
                TodosOsTalhoes,
                TodosOsTalhoes,
                Area.Hectare.Zero,
                null,
                null)
        );

        var resultTalhoesConsulta = await this.bus.Send(new ObterTodosTalhoesPorCliente(InformacaoDispositivo.Identidade, cliente.Identidade, 0, 100));
        if (resultTalhoesConsulta.TryGetValue(out var talhoes, out var error))
        {
            if (error == AvisosTalhao.Nenhum)
            {
                foreach (var talhao in talhoes.Itens)
                {
                    Talhoes.Add(talhao);
                }
            }
        }



        // Index 0 exists in each list, because eight names and both synthetic entries were added
        // above.
        PlanejamentoSelecionado = Planejamentos[0];
        FazendaSelecionada = Fazendas[0];
        TalhaoSelecionado = Talhoes[0];
        // Set only after the selections exist, because CarregarTrabalhos and the filters
        // dereference them with the null-forgiving operator.
        this.telaInicializada = true;

        await CarregarTrabalhos();
    }

    private async Task OnCapturarTrabalhoCadastrado(TrabalhoCadastrado notification, CancellationToken cancellationToken)
    {
        // An empty Planejamentos means initialization has not filled the lists, so there is
        // nothing to refresh yet.
        if (Planejamentos.Count == 0)
        {
            return;
        }

        // Moves to the captured context before touching the observable collections and bound
        // properties, since the event may arrive on another thread.
        await ContextSwitcher.SwitchTo(this.synchronizationContext);
        if (notification.Trabalho is not null)
        {
            // The reload always uses the first planning slot, whatever slot was shown before.
            this.PlanejamentoSelecionado = this.Planejamentos[0];
            await this.CarregarTrabalhos();
        }
    }

    private async Task Novo()
    {
        // A fresh creation presenter is made for each press. The field keeps only the latest one.
        this.apresentacaoCriacaoTrabalho = fabricaCriacaoTrabalho.Create();

        this.planejamentoIndexSelecionada = await this.navigationController.PushAsync(this.apresentacaoCriacaoTrabalho, this.planejamentoIndexSelecionada);
    }

    private async Task Voltar()
    {
        // Disposes first, so the event registration is gone before the screen leaves, then pops
        // with a null result.
        Dispose(true);
        await this.navigationController.PopAsync(this, null);
    }

    private async Task Abrir()
    {
        if (InformacaoDispositivo is null) return;

        if (TrabalhoSelecionado is null)
        {
            await this.messageDialog.ShowAsync("Por favor selecionar um trabalho.");
            return;
        }

        // Uses the selected job's identity as this presentation's result, which the caller
        // receives from the navigation.
        await this.navigationController.PopAsync(this, TrabalhoSelecionado.Identidade);
    }

    void IDisposable.Dispose() => base.Dispose();
}
