/*
 * Drives the farm and field screens the way a user would, then checks both what the screens show
 * and what the back end stored. Each test builds its own Harness and logs in first, because the
 * device identity that the screens and the bus queries need is null until then. Screens are opened
 * through navigation and their commands are run through the harness, which pumps the UI queue
 * after each step. Setup data comes in two ways: NovaFazenda registers farms through the farm
 * screens, and NovoTalhao sends fields over the bus and pumps so that open screens receive the
 * resulting event. The last test skips the login to show how the lists fail.
 */
using System.Globalization;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarFazenda;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarTalhao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;
using static Solribex.Mathematics.Model.Dimensions.Area;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Tests;

public class FazendasTalhoesTests
{
    /// <summary>0.01° by 0.01° at 22° S, 47° W (about 114 ha).</summary>
    private static readonly GeoPolygon2D Quadra = new([new(-22.0, -47.0), new(-22.0, -46.99), new(-22.01, -46.99), new(-22.01, -47.0)]);

    /// <summary>
    /// Fails the test unless the screen on top of the navigation stack is exactly a T, which also
    /// covers an empty stack where Top is null.
    /// </summary>
    private static T Topo<T>(Harness host) => Assert.IsType<T>(host.Navegacao.Top);

    /// <summary>
    /// Sends the message over the bus inside host.Ui.Run with a five-second limit, and returns the
    /// reply typed by the message's T.
    /// </summary>
    private static T Enviar<T>(Harness host, Message<T> mensagem) => host.Ui.Run(host.Bus.Send(mensagem), TimeSpan.FromSeconds(5));

    /// <summary>
    /// Reads the device information again on every call. Before Login this information is null, so
    /// .Identidade would throw.
    /// </summary>
    private static IdentidadeDispositivo Dispositivo(Harness host)
        => host.Ui.Run(host.Resolver<ModeloApresentacaoConfig>().InformacoesDispositivo(), TimeSpan.FromSeconds(5)).Identidade;

    /// <summary>Registers a farm through ComandoNovo of the farm list, as a user does.</summary>
    private static void NovaFazenda(Harness host, ModeloApresentacaoGerenciamentoFazenda lista, string nome, string hectares)
    {
        // ComandoNovo pushes a fresh registration screen on top of the list, and Topo fails if
        // anything else appears.
        host.Executar(lista.ComandoNovo);
        var cadastro = Topo<ModeloApresentacaoCadastroFazenda>(host);
        cadastro.Nome = nome;
        // Hectares is entered as text, exactly as a user types it, and the screen parses it
        // itself.
        cadastro.Hectares = hectares;
        // A valid save pops the registration screen, which leaves the list on top again.
        host.Executar(cadastro.ComandoSalvar);
    }

    /// <summary>
    /// Reads only the first page, starting at offset 0 and holding up to 100 items, which is enough
    /// for the handful of farms these tests create.
    /// </summary>
    private static Fazenda[] Fazendas(Harness host)
        => Enviar(host, new ObterTodasFazendas(Dispositivo(host), 0, 100)).Value.Itens;

    /// <summary>Registers a field of the farm through the back end and lets its event reach the screens.</summary>
    private static void NovoTalhao(Harness host, IdentidadeFazenda fazenda, string nome)
    {
        // The field number is sent as 0 and the back end assigns the real one. Every field gets
        // the same 10 ha size and the same Quadra contour.
        Assert.Equal(AvisosTalhao.Executado, Enviar(host, new CadastrarTalhao(Dispositivo(host),
            new Talhao(new IdentidadeTalhao(fazenda, 0), nome, "Milho", new Hectare(10), Quadra, GeoPolyLine2D.Zero))));
        // Pumping lets the field-registered event reach any screen that is already open.
        host.Bombear();
    }

    [Fact]
    public void GerenciamentoDeFazendasListaPesquisaOrdenaPaginaExcluiESeleciona()
    {
        using var host = new Harness();
        host.Login();
        var (lista, resultado) = host.Abrir<ModeloApresentacaoGerenciamentoFazenda>();
        // Registers seven farms in this order, each with "50" hectares, so that paging and
        // ordering have something to work on.
        foreach (var nome in new[] { "Cedro", "Aroeira", "Jatobá", "Ipê", "Buriti", "Pequi", "Angico" })
            NovaFazenda(host, lista, "Fazenda " + nome, "50");
        // Every save returned to the same list instance rather than opening a new one.
        Assert.Same(lista, host.Navegacao.Top);

        // The farm just registered comes first, on page 1 of ceil(7 / 6) = 2.
        Assert.Equal(["Fazenda Angico", "Fazenda Cedro", "Fazenda Aroeira", "Fazenda Jatobá", "Fazenda Ipê", "Fazenda Buriti"], lista.Fazendas.Select(f => f.Nome));
        // Pages hold six farms. The newest farm leads and the rest follow in registration order,
        // so Pequi, the sixth registered, falls onto page 2.
        Assert.Equal((1, 2, "Página 01 de 02"), (lista.PaginaAtual, lista.TotalPaginas, lista.TextoPaginacao));

        // The first toggle sorts from Z to A, which is why Pequi comes first.
        host.Executar(lista.ComandoOrdenarAlfabeticamente);
        Assert.Equal("Fazenda Pequi", lista.Fazendas[0].Nome);
        host.Executar(lista.ComandoUltimaPage);
        // The last page holds only the seventh farm in that order.
        Assert.Equal(["Fazenda Angico"], lista.Fazendas.Select(f => f.Nome));
        // Asking for the next page while already on the last one keeps page 2.
        host.Executar(lista.ComandoProximaPage);
        Assert.Equal(2, lista.PaginaAtual);

        // A search that leaves one page moves back to it.
        lista.TextoBusca = "ip";
        // "ip" matches "Fazenda Ipê" even though the case differs.
        Assert.Equal((1, 1), (lista.PaginaAtual, lista.TotalPaginas));
        Assert.Equal(["Fazenda Ipê"], lista.Fazendas.Select(f => f.Nome));

        // The farm is passed to ComandoExcluir as its parameter. With the "ip" search still
        // active, deleting its only match leaves the list empty.
        host.Executar(lista.ComandoExcluir, lista.Fazendas[0]);
        Assert.Equal("Fazenda excluída com sucesso!", lista.PopupMensagem);
        Assert.False(lista.HasFazendas);
        // The back end now holds 6 of the 7 farms.
        Assert.Equal(6, Fazendas(host).Length);

        // Clearing the search brings back every remaining farm.
        lista.TextoBusca = string.Empty;
        lista.FazendaSelecionada = lista.Fazendas.First(f => f.Nome == "Fazenda Buriti");
        // Selecting completes the task that Abrir returned with the chosen Fazenda and pops the
        // list. Because the login had already popped, nothing is left on the stack.
        host.Executar(lista.ComandoSelecionar);
        var escolhida = Assert.IsType<Fazenda>(resultado.Result);
        // The size 50 is the "50" typed at registration.
        Assert.Equal(("Fazenda Buriti", 50d), (escolhida.Nome, escolhida.Tamanho.Value));
        Assert.Null(host.Navegacao.Top);
    }

    [Fact]
    public void CadastroDeFazendaRecusaNomeCurtoCadastraEAlteraAFazendaCarregada()
    {
        using var host = new Harness();
        host.Login();
        var (lista, _) = host.Abrir<ModeloApresentacaoGerenciamentoFazenda>();
        host.Executar(lista.ComandoNovo);
        var cadastro = Topo<ModeloApresentacaoCadastroFazenda>(host);
        // The same screen class serves both new and edit modes; only the title tells them apart.
        Assert.Equal("Nova Fazenda", cadastro.TituloCadastro);

        cadastro.Nome = "Fa";
        cadastro.Hectares = "120";
        // With a two-letter name the button is disabled, but the command still runs when invoked
        // and shows the validation popup instead of saving.
        Assert.False(cadastro.BotaoSalvarHabilitado);
        host.Executar(cadastro.ComandoSalvar);
        Assert.Equal(("Validação de dados", "Informe o nome da Fazenda (min. 3 letras)."), (cadastro.PopupTitle, cadastro.PopupMensagem));
        Assert.Same(cadastro, host.Navegacao.Top);

        cadastro.Nome = "Fazenda Primavera";
        // Zero hectares fails validation the same way, and the assertions below confirm nothing
        // reached the back end.
        cadastro.Hectares = "0";
        Assert.False(cadastro.BotaoSalvarHabilitado);
        host.Executar(cadastro.ComandoSalvar);
        Assert.Equal("Informe os Hectares, valor deve ser maior do que 0.", cadastro.PopupMensagem);
        Assert.Empty(Fazendas(host));

        cadastro.Hectares = "120";
        Assert.True(cadastro.BotaoSalvarHabilitado);
        host.Executar(cadastro.ComandoSalvar);
        Assert.Same(lista, host.Navegacao.Top);
        var fazenda = Assert.Single(Fazendas(host));
        // Client 7 is the client created by the harness's default seed data. Numero 1 shows that
        // the first farm is numbered from 1.
        Assert.Equal((7, 1, "Fazenda Primavera", 120d), (fazenda.Identidade.IdentidadeCliente.Valor, fazenda.Identidade.Numero, fazenda.Nome, fazenda.Tamanho.Value));

        // ComandoEditar takes the list item as its parameter and opens the registration screen
        // with the stored values already loaded.
        host.Executar(lista.ComandoEditar, lista.Fazendas[0]);
        var edicao = Topo<ModeloApresentacaoCadastroFazenda>(host);
        // Hectares comes back as text, so it is parsed with
        // CultureInfo.DefaultThreadCurrentCulture before being compared to 120.
        Assert.Equal(("Editar Fazenda", "Fazenda Primavera", 120d), (edicao.TituloCadastro, edicao.Nome, double.Parse(edicao.Hectares, CultureInfo.DefaultThreadCurrentCulture)));
        edicao.Nome = "Fazenda Primavera II";
        host.Executar(edicao.ComandoSalvar);
        Assert.Same(lista, host.Navegacao.Top);
        // Record equality with only Nome changed shows that the edit kept the identity and size,
        // and that it updated the farm instead of adding a second one.
        Assert.Equal(fazenda with { Nome = "Fazenda Primavera II" }, Assert.Single(Fazendas(host)));
        Assert.Equal("Fazenda Primavera II", lista.Fazendas[0].Nome);
    }

    [Fact]
    public void GerenciamentoDeTalhoesFiltraPorFazendaExcluiESeleciona()
    {
        using var host = new Harness();
        host.Login();
        var (fazendas, _) = host.Abrir<ModeloApresentacaoGerenciamentoFazenda>();
        NovaFazenda(host, fazendas, "Fazenda Norte", "100");
        NovaFazenda(host, fazendas, "Fazenda Sul", "100");
        // The back end lists farms in registration order, so index 0 is Norte and index 1 is Sul.
        var (norte, sul) = (Fazendas(host)[0].Identidade, Fazendas(host)[1].Identidade);
        NovoTalhao(host, norte, "Talhão A");
        NovoTalhao(host, sul, "Talhão B");
        NovoTalhao(host, norte, "Talhão C");
        // Norte ends up with fields A and C, and Sul with B, D, E, F and G, seven fields in all.
        foreach (var nome in new[] { "D", "E", "F", "G" })
            NovoTalhao(host, sul, "Talhão " + nome);
        // Going back pops the farm list so that the field list opens on its own.
        host.Executar(fazendas.ComandoVoltar);

        var (todos, _) = host.Abrir<ModeloApresentacaoGerenciamentoTalhao>();
        // Without an input the screen lists fields from every farm, six per page, so Talhão G
        // lands on page 2.
        Assert.Equal(["Talhão A", "Talhão B", "Talhão C", "Talhão D", "Talhão E", "Talhão F"], todos.ListaTalhoes.Select(t => t.Nome));
        Assert.Equal(["Fazenda Norte", "Fazenda Sul", "Fazenda Norte"], todos.ListaTalhoes.Take(3).Select(t => t.Fazenda));
        // The farm picker starts with a placeholder entry ahead of the real farms.
        Assert.Equal(["Selecione a Fazenda", "Fazenda Norte", "Fazenda Sul"], todos.Fazendas.Select(f => f.Nome));
        // A search counts the pages of the matching fields and leaves a page past them.
        host.Executar(todos.ComandoUltimaPage);
        todos.TextoBusca = "talhão c";
        // Pumping is needed before checking, because the search only applies once the UI queue has
        // run.
        host.Bombear();
        Assert.Equal(("Página 01 de 01", "Talhão C"), (todos.TextoPaginacao, Assert.Single(todos.ListaTalhoes).Nome));
        host.Executar(todos.ComandoVoltar);

        // Passing a farm identity as input limits the list to that farm's fields.
        var (lista, resultado) = host.Abrir<ModeloApresentacaoGerenciamentoTalhao>(norte);
        Assert.Equal(["Talhão A", "Talhão C"], lista.ListaTalhoes.Select(t => t.Nome));
        // Fields are numbered within each farm: Talhão C is Norte's second field even though
        // Talhão B, which belongs to Sul, was registered between A and C.
        Assert.Equal(2, lista.ListaTalhoes[1].IdentidadeTalhao.Numero);
        // As with the farm list, the first toggle sorts from Z to A.
        host.Executar(lista.ComandoOrdenarAlfabeticamente);
        Assert.Equal(["Talhão C", "Talhão A"], lista.ListaTalhoes.Select(t => t.Nome));

        // ExcluirTalhao is called directly. Its task is discarded and the pump lets it finish.
        _ = lista.ExcluirTalhao(lista.ListaTalhoes[0]);
        host.Bombear();
        Assert.Equal("Talhão excluído com sucesso.", lista.PopupMensagem);
        // Deleting Talhão C leaves 6 of the 7 fields across both farms.
        Assert.Equal(6, Enviar(host, new ObterTodosTalhoes(Dispositivo(host), 0, 100)).Value.Total);

        lista.TalhaoSelecionado = Assert.Single(lista.ListaTalhoes);
        host.Executar(lista.ComandoSelecionar);
        var talhao = Assert.IsType<Talhao>(resultado.Result);
        // The selection result carries farm Norte, field number 1 and the name.
        Assert.Equal((norte, 1, "Talhão A"), (talhao.Identidade.IdentidadeFazenda, talhao.Identidade.Numero, talhao.Nome));
    }

    [Fact]
    public void CadastroDeTalhaoCalculaHectaresDoContornoSalvaEEdita()
    {
        using var host = new Harness();
        host.Login();
        var (fazendas, _) = host.Abrir<ModeloApresentacaoGerenciamentoFazenda>();
        NovaFazenda(host, fazendas, "Fazenda Norte", "100");
        host.Executar(fazendas.ComandoVoltar);
        var (lista, _) = host.Abrir<ModeloApresentacaoGerenciamentoTalhao>();

        host.Executar(lista.ComandoNovo);
        var cadastro = Topo<ModeloApresentacaoCadastroTalhao>(host);
        // The registration screen's farm list has no placeholder entry; it holds only the one
        // registered farm.
        Assert.Equal(("Novo Talhão", "Fazenda Norte"), (cadastro.TituloCadastro, cadastro.ListaFazenda.Single().Nome));
        cadastro.RegistroTalhao.Nome = "Talhão Sede";
        cadastro.RegistroTalhao.Descricao = "Soja";
        host.Executar(cadastro.ComandoSalvar);
        // Saving with no farm chosen is refused before any other check.
        Assert.Equal("Selecione a Fazenda", cadastro.PopupMensagem);

        host.Executar(cadastro.ComandoCarregarArquivos);
        // Loading with no shape file name and no polygons reports that no contour was loaded.
        Assert.Equal("Arquivo de Contorno não foi carregado.", cadastro.PopupMensagem);
        cadastro.FazendaSelecionada = cadastro.ListaFazenda[0];
        cadastro.NomeArquivoShape = "sede.shp";
        // The polygons and file name are set directly rather than read from a file.
        cadastro.GeoPoligonos = [Quadra];
        host.Executar(cadastro.ComandoCarregarArquivos);
        // Hectares is calculated from the polygon. Assert.Equal with precision 1 rounds both sides
        // to one decimal place, so the area must round to 114.4.
        Assert.Equal(114.37, double.Parse(cadastro.Hectares, CultureInfo.DefaultThreadCurrentCulture), 1);
        Assert.True(cadastro.ArquivoValido && cadastro.BotaoSalvarHabilitado);
        Assert.Equal("sede.shp", cadastro.ArquivoContorno);

        // ComandoLimpar empties the contour, area and label, and marks the file as invalid.
        host.Executar(cadastro.ComandoLimpar);
        Assert.Null(cadastro.Contorno);
        Assert.Equal(("", false, "Selecione o arquivo"), (cadastro.Hectares, cadastro.ArquivoValido, cadastro.ArquivoContorno));
        // ValidarCampos is called directly so the button state reflects the cleared contour.
        cadastro.ValidarCampos();
        Assert.False(cadastro.BotaoSalvarHabilitado);
        // NomeArquivoShape and GeoPoligonos are still set, so loading again restores the contour
        // that the save below stores.
        host.Executar(cadastro.ComandoCarregarArquivos);

        host.Executar(cadastro.ComandoSalvar);
        // PopupExecuteGoBack tells the view to leave after the popup. The test leaves itself
        // through ComandoVoltar.
        Assert.Equal(("Cadastro Talhão", "Cadastro realizado com sucesso", true), (cadastro.PopupTitle, cadastro.PopupMensagem, cadastro.PopupExecuteGoBack));
        host.Executar(cadastro.ComandoVoltar);
        var item = Assert.Single(lista.ListaTalhoes);
        Assert.Equal(("Talhão Sede", "Soja", "Fazenda Norte"), (item.Nome, item.Cultura, item.Fazenda));
        // Reads the stored record by its identity to check the contour in the back end, not just
        // on the screen.
        var salvo = Enviar(host, new ConsultarTalhao(item.IdentidadeTalhao)).Value.Registro;
        Assert.Equal(Quadra, salvo.Contorno);

        lista.TalhaoSelecionado = item;
        // With no parameter given, ComandoEditar uses TalhaoSelecionado.
        host.Executar(lista.ComandoEditar);
        var edicao = Topo<ModeloApresentacaoCadastroTalhao>(host);
        Assert.Equal(("Editar Talhão", "Talhão Sede"), (edicao.TituloCadastro, edicao.RegistroTalhao.Nome));
        // The edit screen preselects the field's farm by matching its identity.
        Assert.Equal("Fazenda Norte", edicao.FazendaSelecionada.Nome);
        // Saving a renamed field keeps its crop, contour and area.
        edicao.RegistroTalhao.Nome = "Talhão Sede Nova";
        host.Executar(edicao.ComandoSalvar);
        Assert.Equal("Alteração realizada com sucesso", edicao.PopupMensagem);
        var alterado = Enviar(host, new ConsultarTalhao(item.IdentidadeTalhao)).Value.Registro;
        // The creation date is kept as well.
        Assert.Equal((salvo.DataCriacao, "Soja", Quadra, salvo.Tamanho), (alterado.DataCriacao, alterado.Descricao, alterado.Contorno, alterado.Tamanho));
        Assert.Equal("Talhão Sede Nova", Assert.Single(lista.ListaTalhoes).Nome);
        // Editar awaits the registration screen until it pops.
        host.Executar(edicao.ComandoVoltar);
        Assert.Same(lista, host.Navegacao.Top);

        // A field whose farm was removed still opens for editing, with no farm chosen.
        Assert.Equal(AvisosFazenda.Nenhum, Enviar(host, new DescadastrarFazenda(Dispositivo(host), edicao.FazendaSelecionada.Identidade)));
        host.Executar(lista.ComandoEditar);
        var semFazenda = Topo<ModeloApresentacaoCadastroTalhao>(host);
        // The field's farm is no longer in the list, so nothing is preselected.
        Assert.Null(semFazenda.FazendaSelecionada);
        host.Executar(semFazenda.ComandoVoltar);
    }

    [Fact]
    public void SemInformacoesDoDispositivoAsListasAvisamEVoltam()
    {
        using var host = new Harness();
        // There is no login, so the device information is null.
        var (fazendas, _) = host.Abrir<ModeloApresentacaoGerenciamentoFazenda>();
        // The farm list reports the error and asks the view to go back.
        Assert.Equal(("Erro ao obter informações do dispositivo.", true), (fazendas.PopupMensagem, fazendas.PopupGoBack));
        fazendas.TextoBusca = "Norte";
        // Searching afterwards still loads nothing.
        Assert.False(fazendas.HasFazendas);

        var (talhoes, _) = host.Abrir<ModeloApresentacaoGerenciamentoTalhao>();
        // The field list reports a database error, asks to go back, and does not stay in the
        // processing state.
        Assert.Equal(("Erro na base de dados", true, false), (talhoes.PopupMensagem, talhoes.PopupExecuteGoBack, talhoes.Processando));
    }
}
