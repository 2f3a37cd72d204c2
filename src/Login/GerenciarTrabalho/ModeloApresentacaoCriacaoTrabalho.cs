using System.Collections.ObjectModel;
using System.Windows.Input;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarTrabalho;

/// <summary>
/// Job creation screen; its input is the index of the planning to select first, and its result is
/// the index of the planning in use when the screen closes.
/// </summary>
public sealed class ModeloApresentacaoCriacaoTrabalho :
    PresentationModelBase<int, int>
{
    private readonly MessageDialog messageDialog;
    private readonly Solribex.Framework.Aplicacao.Messaging.Bus bus;
    private readonly NavigationController navigationController;
    private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;

    // Every field of the client, kept so choosing another farm needs no new request.
    private readonly List<Talhao> todosOsTalhoes = [];
    private Cliente? cliente;

    public ObservableCollection<string> Planejamentos { get; } = [];
    public ObservableCollection<Fazenda> Fazendas { get; } = [];
    public ObservableCollection<Talhao> Talhoes { get; } = [];

    public ICommand? ComandoSalvar { get; set => Set(ref field, value); }
    public ICommand? ComandoVoltar { get; set => Set(ref field, value); }

    public string? PlanejamentoSelecionado { get; set => Set(ref field, value); }
    public Talhao? TalhaoSelecionado { get; set => Set(ref field, value); }
    public string? Nome { get; set => Set(ref field, value); }

    /// <summary>
    /// Choosing a farm lists its fields in Talhoes and clears the chosen field.
    /// </summary>
    public Fazenda? FazendaSelecionada
    {
        get;
        set
        {
            if (Set(ref field, value))
                CarregarTalhoes();
        }
    }

    private InformacoesDispositivo? InformacaoDispositivo { get; set => Set(ref field, value); }

    public ModeloApresentacaoCriacaoTrabalho(
        MessageDialog messageDialog,
        Solribex.Framework.Aplicacao.Messaging.Bus bus,
        NavigationController navigationController,
        ModeloApresentacaoConfig modeloApresentacaoConfig)
    {
        this.messageDialog = messageDialog;
        this.bus = bus;
        this.navigationController = navigationController;
        this.modeloApresentacaoConfig = modeloApresentacaoConfig;

        ComandoSalvar = new SynchronizedCommand(Salvar);
        ComandoVoltar = new SynchronizedCommand(Voltar);
    }

    protected override async Task OnRunStarting(int input)
    {
        await InicializarDados(input);
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    private async Task InicializarDados(int planejamentoIndex)
    {
        this.InformacaoDispositivo = await this.modeloApresentacaoConfig.InformacoesDispositivo();
        if (InformacaoDispositivo is null)
        {
            await this.messageDialog.ShowAsync("Erro na base de dados.");
            await this.navigationController.PopAsync(this, planejamentoIndex);
            return;
        }

        var obterCliente = await this.bus.Send(new ObterCliente(InformacaoDispositivo.Identidade, InformacaoDispositivo.IdentidadeCliente));
        // Without the client there are no planning names, so the screen cannot continue and is
        // closed with the index it was given.
        if (!obterCliente.TryGetValue(out var cliente, out var _))
        {
            await this.messageDialog.ShowAsync("Erro na leitura dos dados do cliente.");
            await this.navigationController.PopAsync(this, planejamentoIndex);
            return;
        }
        this.cliente = cliente;

        // The order matters: a name's position becomes its planning number when saving.
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento1);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento2);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento3);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento4);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento5);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento6);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento7);
        Planejamentos.Add(cliente.NomeDosPlanejamentos.Planejamento8);

        PlanejamentoSelecionado = Planejamentos[planejamentoIndex];

        // At most 100 farms and 100 fields are requested, as on the job list screen. On failure or
        // a warning, the list stays empty.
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

        var resultTalhoesConsulta = await this.bus.Send(new ObterTodosTalhoesPorCliente(InformacaoDispositivo.Identidade, cliente.Identidade, 0, 100));
        if (resultTalhoesConsulta.TryGetValue(out var talhoes, out var error))
        {
            if (error == AvisosTalhao.Nenhum)
            {
                todosOsTalhoes.AddRange(talhoes.Itens);
            }
        }

        // The first farm is chosen, which also lists its fields.
        FazendaSelecionada = Fazendas.FirstOrDefault();
    }

    private void CarregarTalhoes()
    {
        Talhoes.Clear();
        TalhaoSelecionado = null;
        if (FazendaSelecionada is null) return;

        foreach (var talhao in todosOsTalhoes.Where(x => x.Identidade.IdentidadeFazenda == FazendaSelecionada.Identidade))
        {
            Talhoes.Add(talhao);
        }

        TalhaoSelecionado = Talhoes.FirstOrDefault();
    }

    private int PlanejamentoIndex()
    {
        return Planejamentos.IndexOf(PlanejamentoSelecionado!);
    }

    private async Task Salvar()
    {
        if (InformacaoDispositivo is null) return;

        // The name is checked before anything is sent.
        if (string.IsNullOrWhiteSpace(Nome))
        {
            await this.messageDialog.ShowAsync("Por favor informar o nome do trabalho.");
            return;
        }

        if (TalhaoSelecionado is null)
        {
            await this.messageDialog.ShowAsync("Por favor selecionar um talhão.");
            return;
        }

        // A new job is sent with number 0; the server gives it the next free number and then
        // publishes TrabalhoCadastrado, which makes the job list reload.
        var planejamentoIndex = PlanejamentoIndex();
        var trabalho = new Trabalho(
            new IdentidadeTrabalho(cliente.Identidade, 0),
            Nome.Trim(),
            TalhaoSelecionado.Identidade,
            new IdentidadePlanejamento((IdentidadePlanejamento.PlanejamentoCliente)(byte)planejamentoIndex),
            SolribexEpochDate.Today);

        var aviso = await this.bus.Send(new CadastrarTrabalho(InformacaoDispositivo.Identidade, trabalho));
        if (aviso != AvisosTrabalho.Nenhum)
        {
            await this.messageDialog.ShowAsync("Erro ao cadastrar o trabalho.");
            return;
        }

        await this.navigationController.PopAsync(this, planejamentoIndex);
    }

    private async Task Voltar()
    {
        // Closes without saving, handing back the planning in use.
        await this.navigationController.PopAsync(this, PlanejamentoIndex());
    }
}
