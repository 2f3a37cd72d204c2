/*
 * Tests the job screens against a seeded client 7 whose farms and fields are registered over the
 * bus by Preparar. The management screen picks a planning by the position of its name in
 * Planejamentos, loads the jobs for that planning and a date range, and then filters the loaded
 * jobs by farm and by field. The creation screen saves a job and hands back the planning index in
 * use, and the management screen reloads when a job-registered event arrives, until it is popped.
 * NovoTrabalho sends jobs directly so the tests can control each job's planning and date.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Dominio.Mensagens.ModuloOperacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarTrabalho;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Eventos;
using Solribex.Mathematics.Model.TimeDate;
using Planejamento = Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados.IdentidadePlanejamento.PlanejamentoCliente;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Tests;

public class TrabalhosTests
{
    /// <summary>
    /// The harness's default seed logs in as client 7.
    /// </summary>
    private static readonly IdentidadeCliente Cliente = new(7);

    /// <summary>
    /// Builds a field identity under client 7 from a farm number and a field number.
    /// </summary>
    private static IdentidadeTalhao Talhao(int fazenda, int talhao) => new(new IdentidadeFazenda(Cliente, fazenda), talhao);

    private static T Topo<T>(Harness host) => Assert.IsType<T>(host.Navegacao.Top);

    private static T Enviar<T>(Harness host, Message<T> mensagem) => host.Ui.Run(host.Bus.Send(mensagem), TimeSpan.FromSeconds(5));

    /// <summary>
    /// Logs in and registers farm 1 (fields 1 "Norte" and 2 "Sul") and farm 2 (field 1 "Leste")
    /// of the seeded client through the back end.
    /// </summary>
    private static IdentidadeDispositivo Preparar(Harness host)
    {
        // Login returns the day's session as an object, and the device identity is taken from it.
        var dispositivo = ((IdentidadeSessaoDoDispositivo)host.Login()).IdentidadeDispositivo;
        foreach (var nome in new[] { "Aroeira", "Buriti" })
            Assert.Equal(AvisosFazenda.Nenhum, Enviar(host, new CadastrarFazenda(dispositivo, new Fazenda(new IdentidadeFazenda(Cliente, 0), nome, default, null))));
        foreach (var (fazenda, nome) in new[] { (1, "Norte"), (1, "Sul"), (2, "Leste") })
            Assert.Equal(AvisosTalhao.Executado, Enviar(host, new CadastrarTalhao(dispositivo, new Talhao(Talhao(fazenda, 0), nome, "Soja", default, null, null))));
        host.Bombear();
        return dispositivo;
    }

    /// <summary>Registers a job through the back end, dated <paramref name="diasAtras"/> days before today.</summary>
    private static AvisosTrabalho NovoTrabalho(Harness host, IdentidadeDispositivo dispositivo, string nome, IdentidadeTalhao talhao, int planejamento, int diasAtras = 0)
        => Enviar(host, new CadastrarTrabalho(dispositivo, new Trabalho(new IdentidadeTrabalho(Cliente, 0), nome, talhao,
            new IdentidadePlanejamento((Planejamento)planejamento), new SolribexEpochDate(SolribexEpochDate.Today.Dias - diasAtras))));

    private static string[] Nomes(ModeloApresentacaoGerenciamentoTrabalho tela) => [.. tela.TodosOsTrabalhos.Select(t => t.Nome)];

    private static void Recarregar(Harness host, ModeloApresentacaoGerenciamentoTrabalho tela)
    {
        // CarregarTrabalhos is called directly. Its task is discarded and the pump lets it finish.
        _ = tela.CarregarTrabalhos();
        host.Bombear();
    }

    [Fact]
    public async Task GerenciamentoDeTrabalhosAbertoDoMenuListaOPrimeiroPlanejamentoEAbreOTrabalho()
    {
        using var host = new Harness();
        var dispositivo = Preparar(host);
        // Plantio and Adubação use planning 0, while Colheita uses planning 1.
        NovoTrabalho(host, dispositivo, "Plantio", Talhao(1, 1), 0);
        NovoTrabalho(host, dispositivo, "Colheita", Talhao(1, 2), 1);
        NovoTrabalho(host, dispositivo, "Adubação", Talhao(2, 1), 0);

        // Opens the menu with application identity 1.
        var (menu, _) = host.Abrir<ModeloApresentacaoSelecaoTelaConfiguracao>(new IdentidadeAplicativo(1));
        // The menu keeps its presenter; each open runs a fresh screen that lists every planning once.
        for (var vez = 0; vez < 2; vez++)
        {
            host.Executar(menu.ComandoTelaGerenciarTrabalho);
            var doMenu = Topo<ModeloApresentacaoGerenciamentoTrabalho>(host);
            // 8 plannings, 3 farm entries and 4 field entries: each picker's count includes its
            // leading "all" entry, and the fields are those of every farm.
            Assert.Equal((8, 3, 4), (doMenu.Planejamentos.Count, doMenu.Fazendas.Count, doMenu.Talhoes.Count));
            host.Executar(doMenu.ComandoVoltar);
        }
        Assert.Same(menu, host.Navegacao.Top);

        var (tela, resultado) = host.Abrir<ModeloApresentacaoGerenciamentoTrabalho>();
        Assert.Equal(["Safra 2026/27", "Safrinha 2027", "Plantio de eucalipto", "Adubação de cobertura", "Dessecação", "Colheita florestal", "Irrigação de mudas", "Reserva"], tela.Planejamentos);
        Assert.Equal(["Todas as fazendas", "Aroeira", "Buriti"], tela.Fazendas.Select(f => f.Nome));
        Assert.Equal(["Todos os talhões", "Norte", "Sul", "Leste"], tela.Talhoes.Select(t => t.Nome));
        Assert.Equal("Safra 2026/27", tela.PlanejamentoSelecionado);
        // Only the two planning-0 jobs appear, with names running from A to Z.
        Assert.Equal(["Adubação", "Plantio"], Nomes(tela));

        host.Executar(tela.ComandoAbrirTrabalho);
        // Each recorded dialog reads "title | message". Trimming leading spaces and pipes turns "
        // | text", from an empty title, into the message alone.
        Assert.Equal(["Por favor selecionar um trabalho."], host.Dialogos.Select(d => d.TrimStart(' ', '|')));
        Assert.False(resultado.IsCompleted);

        tela.TrabalhoSelecionado = tela.TodosOsTrabalhos[1];
        host.Executar(tela.ComandoAbrirTrabalho);
        Assert.True(resultado.IsCompleted);
        // Plantio was the first job registered, so its identity is number 1.
        Assert.Equal(new IdentidadeTrabalho(Cliente, 1), await resultado);
        Assert.Same(menu, host.Navegacao.Top);
    }

    [Fact]
    public void NovoTrabalhoCriadoComPlanejamentoFazendaETalhaoEscolhidosVoltaComOPlanejamento()
    {
        using var host = new Harness();
        var dispositivo = Preparar(host);
        var (lista, _) = host.Abrir<ModeloApresentacaoGerenciamentoTrabalho>();

        host.Executar(lista.ComandoNovoTrabalho);
        var criacao = Topo<ModeloApresentacaoCriacaoTrabalho>(host);
        // The creation screen receives the same planning names and preselects the first one.
        Assert.Equal(lista.Planejamentos, criacao.Planejamentos);
        Assert.Equal("Safra 2026/27", criacao.PlanejamentoSelecionado);
        Assert.Equal(["Aroeira", "Buriti"], criacao.Fazendas.Select(f => f.Nome));
        // Farms come without the "all" entry, and the fields shown belong to the first farm.
        Assert.Equal(["Norte", "Sul"], criacao.Talhoes.Select(t => t.Nome));

        criacao.PlanejamentoSelecionado = criacao.Planejamentos[2];
        criacao.FazendaSelecionada = criacao.Fazendas[1];
        // Choosing Buriti narrows the fields to Leste and selects it.
        Assert.Equal("Leste", Assert.Single(criacao.Talhoes).Nome);
        Assert.Equal(Talhao(2, 1), criacao.TalhaoSelecionado.Identidade);
        criacao.Nome = " Pulverização ";
        // The name is saved trimmed, as the stored record below shows.
        host.Executar(criacao.ComandoSalvar);
        Assert.Same(lista, host.Navegacao.Top);

        // Index 2 in Planejamentos corresponds to Planejamento3, and the range covers only today.
        var salvos = Enviar(host, new ObterTodosTrabalhosPorPlanejamento(dispositivo, new IdentidadePlanejamento(Planejamento.Planejamento3),
            SolribexEpochDate.Today, SolribexEpochDate.Today, 0, 10, false)).Value.Itens;
        Assert.Equal(new Trabalho(new IdentidadeTrabalho(Cliente, 1), "Pulverização", Talhao(2, 1), new IdentidadePlanejamento(Planejamento.Planejamento3), SolribexEpochDate.Today),
            Assert.Single(salvos));

        // The next new job starts on the planning the creation screen handed back.
        host.Executar(lista.ComandoNovoTrabalho);
        Assert.Equal("Plantio de eucalipto", Topo<ModeloApresentacaoCriacaoTrabalho>(host).PlanejamentoSelecionado);
    }

    [Fact]
    public async Task CriacaoConfereONomeAntesDeSalvarEVoltaComOPlanejamentoEmUso()
    {
        using var host = new Harness();
        var dispositivo = Preparar(host);
        // The input 5 preselects planning index 5.
        var (criacao, resultado) = host.Abrir<ModeloApresentacaoCriacaoTrabalho>(5);
        Assert.Equal("Colheita florestal", criacao.PlanejamentoSelecionado);

        var eventos = new List<TrabalhoCadastrado>();
        // The using statement removes the handler when the test ends.
        using var registro = host.Bus.RegisterEventHandler<TrabalhoCadastrado>((e, _) => { eventos.Add(e); return Task.CompletedTask; });
        criacao.Nome = "   ";
        // A blank name is refused: a dialog appears, no event is raised and the screen stays on
        // top.
        host.Executar(criacao.ComandoSalvar);
        Assert.Equal("Por favor informar o nome do trabalho.", host.Dialogos.Single().TrimStart(' ', '|'));
        Assert.Empty(eventos);
        Assert.Same(criacao, host.Navegacao.Top);

        criacao.PlanejamentoSelecionado = criacao.Planejamentos[7];
        host.Executar(criacao.ComandoVoltar);
        Assert.True(resultado.IsCompleted);
        // Going back completes the task with the index of the selected planning, 7.
        Assert.Equal(7, await resultado);
        // Planejamento8 matches index 7. Nothing was saved under it.
        Assert.Empty(Enviar(host, new ObterTodosTrabalhosPorPlanejamento(dispositivo, new IdentidadePlanejamento(Planejamento.Planejamento8),
            SolribexEpochDate.Today, SolribexEpochDate.Today, 0, 10, false)).Value.Itens);
    }

    [Fact]
    public void PlanejamentoPelaPosicaoDoNomeEFaixaDeDatas()
    {
        using var host = new Harness();
        var dispositivo = Preparar(host);
        NovoTrabalho(host, dispositivo, "Hoje 1", Talhao(1, 1), 0);
        NovoTrabalho(host, dispositivo, "Hoje 3", Talhao(1, 1), 2);
        // Antigo 3 shares planning index 2 with Hoje 3 but is dated 40 days back.
        NovoTrabalho(host, dispositivo, "Antigo 3", Talhao(1, 2), 2, diasAtras: 40);
        var (tela, _) = host.Abrir<ModeloApresentacaoGerenciamentoTrabalho>();
        Assert.Equal(["Hoje 1"], Nomes(tela));

        // The third name is planning index 2; the default range (a month back to today) leaves out the older job.
        tela.PlanejamentoSelecionado = tela.Planejamentos[2];
        Recarregar(host, tela);
        Assert.Equal(["Hoje 3"], Nomes(tela));

        // Moving the start 40 days back brings in the older job.
        tela.DataInicial = new SolribexEpochDate(SolribexEpochDate.Today.Dias - 40);
        Recarregar(host, tela);
        Assert.Equal(["Antigo 3", "Hoje 3"], Nomes(tela));
        // Ending the range yesterday drops today's job.
        tela.DataFinal = new SolribexEpochDate(SolribexEpochDate.Today.Dias - 1);
        Recarregar(host, tela);
        Assert.Equal(["Antigo 3"], Nomes(tela));

        // A name that is not among the plannings gives no planning: the back end refuses it and the list stays.
        tela.PlanejamentoSelecionado = "Outro";
        Recarregar(host, tela);
        Assert.Equal(["Antigo 3"], Nomes(tela));
    }

    [Fact]
    public void FiltrosPorFazendaEPorTalhaoComAsEntradasTodosEOrdemNosDoisSentidos()
    {
        using var host = new Harness();
        var dispositivo = Preparar(host);
        var (tela, _) = host.Abrir<ModeloApresentacaoGerenciamentoTrabalho>();
        // Toggling before any job exists turns OrderAscending to false.
        host.Executar(tela.ComandoOrdenar);
        Assert.False(tela.OrderAscending);

        NovoTrabalho(host, dispositivo, "Plantio", Talhao(1, 1), 0);
        NovoTrabalho(host, dispositivo, "Colheita", Talhao(1, 2), 0);
        NovoTrabalho(host, dispositivo, "Adubação", Talhao(2, 1), 0);
        // The jobs were registered after the screen opened. Pumping lets their events reload the
        // list.
        host.Bombear();
        Assert.Equal(["Adubação", "Colheita", "Plantio"], Nomes(tela));

        tela.FazendaSelecionada = tela.Fazendas[0];
        tela.FiltrarTrabalhosPorFazenda();
        // Entry 0 is "Todas as fazendas", so all three jobs stay.
        Assert.Equal(3, tela.TodosOsTrabalhos.Count);
        tela.FazendaSelecionada = tela.Fazendas[1];
        tela.FiltrarTrabalhosPorFazenda();
        // Aroeira (farm 1) holds Norte and Sul, so only their jobs remain.
        Assert.Equal(["Colheita", "Plantio"], Nomes(tela));
        // Each filter starts again from the loaded jobs, so another farm or field, or "all", widens the list.
        tela.FazendaSelecionada = tela.Fazendas[2];
        tela.FiltrarTrabalhosPorFazenda();
        Assert.Equal(["Adubação"], Nomes(tela));
        // The field list is not narrowed by farm, so entry 1 is still Norte even while Buriti is
        // selected.
        tela.TalhaoSelecionado = tela.Talhoes[1];
        tela.FiltrarTrabalhosPorTalhao();
        Assert.Equal(["Plantio"], Nomes(tela));
        tela.TalhaoSelecionado = tela.Talhoes[0];
        tela.FiltrarTrabalhosPorTalhao();
        // The "all" field entry restores every loaded job.
        Assert.Equal(["Adubação", "Colheita", "Plantio"], Nomes(tela));

        // Reloading first clears the farm and field filters out of the list.
        Recarregar(host, tela);
        tela.TrabalhoSelecionado = tela.TodosOsTrabalhos[0];
        // Each toggle flips OrderAscending, reverses the shown list and clears the selection.
        host.Executar(tela.ComandoOrdenar);
        Assert.True(tela.OrderAscending);
        Assert.Equal(["Plantio", "Colheita", "Adubação"], Nomes(tela));
        Assert.Null(tela.TrabalhoSelecionado);
        host.Executar(tela.ComandoOrdenar);
        Assert.Equal(["Adubação", "Colheita", "Plantio"], Nomes(tela));
    }

    [Fact]
    public void TrabalhoCadastradoRecarregaNoPrimeiroPlanejamentoAteAVolta()
    {
        using var host = new Harness();
        var dispositivo = Preparar(host);
        NovoTrabalho(host, dispositivo, "Colheita", Talhao(1, 2), 1);
        var (tela, _) = host.Abrir<ModeloApresentacaoGerenciamentoTrabalho>();
        tela.PlanejamentoSelecionado = tela.Planejamentos[1];
        Recarregar(host, tela);
        // Only the planning-1 job shows.
        Assert.Equal(["Colheita"], Nomes(tela));

        NovoTrabalho(host, dispositivo, "Plantio", Talhao(1, 1), 0);
        host.Bombear();
        // A job-registered event reloads the screen on the first planning, replacing the planning
        // the user had chosen.
        Assert.Equal("Safra 2026/27", tela.PlanejamentoSelecionado);
        Assert.Equal(["Plantio"], Nomes(tela));

        // After going back, events no longer change the popped screen's list.
        host.Executar(tela.ComandoVoltar);
        NovoTrabalho(host, dispositivo, "Adubação", Talhao(2, 1), 0);
        host.Bombear();
        Assert.Equal(["Plantio"], Nomes(tela));
    }
}
