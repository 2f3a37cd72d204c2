/*
 * Exercises the settings screens end to end. Each test builds a Harness, logs in where the screen
 * needs a registered device, resolves a screen model and pushes it through
 * NavigationController.PushModelAsync, then drives its commands and checks the dialogs, the
 * navigation stack, the push result and what the bus returns afterwards. The helpers keep one
 * order: resolve, subscribe as a view would, push, pump. Some tests override a back end handler
 * with Bus.Handle, which replaces the entry for that message type, to force a refused write.
 */
using Solribex.Dominio.Mensagens.ModuloOperacao;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Tests;

/// <summary>The settings screens: the vehicle guide, the menus, GPS, antenna and implement offsets, sections.</summary>
public class AjustesTests
{
    /// <summary>
    /// Application identity 1, used both as the GPS screen's input and inside the device
    /// application identity that the menu test queries.
    /// </summary>
    private static readonly IdentidadeAplicativo Veiculo = new(1);
    /// <summary>
    /// Controller type ids 1 and 2 match the casts (IdentidadeTipoControladorVeiculo)1 and
    /// (IdentidadeTipoControladorPulverizacao)2 used to read the stored controllers back from the
    /// repositories.
    /// </summary>
    private static readonly IdentidadeTipoControlador ControladorVeiculo = new(FabricaIdentidadeTipoAplicacao.Veiculo, 1);
    private static readonly IdentidadeTipoControlador ControladorPulverizacao = new(FabricaIdentidadeTipoAplicacao.Pulverizacao, 2);

    /// <summary>Resolves a screen, lets the test subscribe to its events as a view does, then pushes it.</summary>
    private static (T Tela, Task<object> Resultado) Abrir<T>(Harness h, object entrada, Action<T> ligar = null) where T : IPresentationModel
    {
        var tela = h.Resolver<T>();
        // Subscribing before the push matters: PushModelAsync runs the model's start at once, and
        // events raised there would otherwise reach no listener.
        ligar?.Invoke(tela);
        // This task completes only when the screen is popped, with the value passed to PopAsync,
        // so IsCompleted tells whether a command closed the screen.
        var resultado = h.Navegacao.PushModelAsync(tela, entrada);
        // Work the start posted to the UI context runs here, so the screen is loaded before the
        // test reads it.
        h.Bombear();
        return (tela, resultado);
    }

    /// <summary>
    /// Waits by running the UI queue on the calling thread, so continuations posted back to the UI
    /// context can still run; after ten seconds it throws TimeoutException instead of hanging.
    /// </summary>
    private static T Rodar<T>(Harness h, Task<T> tarefa) => h.Ui.Run(tarefa, TimeSpan.FromSeconds(10));

    /// <summary>Logs in, so the device is registered; its identity addresses the settings.</summary>
    private static IdentidadeSessaoDoDispositivo Entrar(Harness h) => (IdentidadeSessaoDoDispositivo)h.Login();

    [Fact]
    public void GuiaDoVeiculoGuarda3DEFalhaSemORegistroDoAplicativo()
    {
        using var h = new Harness();
        var sessao = Entrar(h);
        var (tela, resultado) = Abrir<ModeloApresentacaoConfiguracaoAplicativoVeiculo>(h, sessao.IdentidadeDispositivo);
        // With no application record yet, neither guide option comes up checked.
        Assert.False(tela.IsGuia2DChecked || tela.IsGuia3DChecked);
        h.Executar(tela.ComandoSalvar);
        // Dialog entries read as title, then " | ", then message, so the warning name shows up as
        // the title.
        Assert.Equal("DispositivoAplicativoNaoEncontrado | Dispositivo Aplicativo Nao Alterado", Assert.Single(h.Dialogos));
        // A failed save leaves the screen open: its push has not completed.
        Assert.False(resultado.IsCompleted);
        h.Executar(tela.ComandoVoltar);

        // The GPS settings make the vehicle application's record, which starts at the 2D guide.
        Abrir<ModeloApresentacaoConfiguracoesGps>(h, Veiculo);
        // The GPS screen's start created the record, so it is popped straight away without further
        // input.
        h.Navegacao.PopAsync(h.Navegacao.Top);
        (tela, resultado) = Abrir<ModeloApresentacaoConfiguracaoAplicativoVeiculo>(h, sessao.IdentidadeDispositivo);
        Assert.True(tela.IsGuia2DChecked);
        tela.IsGuia2DChecked = false;
        tela.IsGuia3DChecked = true;
        h.Executar(tela.ComandoSalvar);
        // A save that succeeds pops the screen, completing its push.
        Assert.True(resultado.IsCompleted);

        (tela, _) = Abrir<ModeloApresentacaoConfiguracaoAplicativoVeiculo>(h, sessao.IdentidadeDispositivo);
        // Reopening reads the stored value back, so the 3D choice persisted.
        Assert.True(tela.IsGuia3DChecked);
        Assert.False(tela.IsGuia2DChecked);
    }

    [Fact]
    public void GuiaSemMudancaVoltaSemGravarEFalhaNaGravacaoMantemATela()
    {
        using var h = new Harness();
        var sessao = Entrar(h);
        Abrir<ModeloApresentacaoConfiguracoesGps>(h, Veiculo);
        var alteracoes = 0;
        // Every later AlterarDispositivoAplicativo goes to this counter, which always answers
        // DispositivoAplicativoNaoEncontrado.
        h.Bus.Handle<AlterarDispositivoAplicativo, AvisosDispositivoAplicativo>(_ => { alteracoes++; return AvisosDispositivoAplicativo.DispositivoAplicativoNaoEncontrado; });

        var (tela, resultado) = Abrir<ModeloApresentacaoConfiguracaoAplicativoVeiculo>(h, sessao.IdentidadeDispositivo);
        h.Executar(tela.ComandoSalvar);
        // Saving without a change closes the screen without sending the write, as the zero count
        // shows.
        Assert.True(resultado.IsCompleted);
        Assert.Equal(0, alteracoes);

        (tela, resultado) = Abrir<ModeloApresentacaoConfiguracaoAplicativoVeiculo>(h, sessao.IdentidadeDispositivo);
        tela.IsGuia2DChecked = false;
        tela.IsGuia3DChecked = true;
        h.Executar(tela.ComandoSalvar);
        Assert.Equal(1, alteracoes);
        // With a real change the write is sent once, the refusal keeps the screen open and the
        // dialog reports it.
        Assert.False(resultado.IsCompleted);
        Assert.Equal("DispositivoAplicativoNaoEncontrado | Dispositivo Aplicativo Nao Alterado", h.Dialogos[^1]);
    }

    [Fact]
    public void EscolhaDeConfiguracaoMostraOTituloEDevolveCadaBotao()
    {
        using var h = new Harness();
        // Each entry pairs a button with the command that should produce it, so one loop covers
        // all four outcomes.
        var botoes = new Dictionary<BotaoClickado, Func<ModeloApresentacaoTelaSelecaoConfiguracao, System.Windows.Input.ICommand>>
        {
            [BotaoClickado.Voltar] = t => t.ComandoVoltar,
            [BotaoClickado.ConfigurarAplicativo] = t => t.BtnConfigurarAplicativo,
            [BotaoClickado.Placa] = t => t.BtnPlaca,
            [BotaoClickado.Protocolo] = t => t.BtnProtocolo,
        };
        foreach (var (botao, comando) in botoes)
        {
            // A fresh screen is opened on each pass because every button closes the one before it.
            var (tela, resultado) = Abrir<ModeloApresentacaoTelaSelecaoConfiguracao>(h, "Configurações");
            Assert.Equal("Configurações", tela.TituloConfigurar);
            h.Executar(comando(tela));
            // The push result is the BotaoClickado value the screen popped with, compared after
            // boxing.
            Assert.Equal(botao, Rodar(h, resultado));
        }
    }

    [Fact]
    public void MenuDeAjustesAbreCadaTelaComAEntradaQueMonta()
    {
        using var h = new Harness();
        var sessao = Entrar(h);
        var (menu, resultado) = Abrir<ModeloApresentacaoSelecaoTelaConfiguracao>(h, Veiculo);
        // The last entry is matched by name text, as its type is not referenced here.
        var telas = new (System.Windows.Input.ICommand Comando, string Tela)[]
        {
            (menu.ComandoTelaGps, nameof(ModeloApresentacaoConfiguracoesGps)),
            (menu.ComandoTelaTrcBotao, nameof(ModeloApresentacaoConfiguracaoPlacaEletronica)),
            (menu.ComandoTelaProtocoloLocal, nameof(ModeloApresentacaoProtocoloLocal)),
            (menu.ComandoTelaDeslocamentoAntena, nameof(ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps)),
            (menu.ComandoTelaDeslocamentoImplemento, nameof(ModeloApresentacaoConfiguracaoDeslocamentoImplementoY)),
            (menu.ComandoTelaSecao, nameof(ModeloApresentacaoConfiguracaoSecao)),
            (menu.ComandoTelaSecaoCentral, nameof(ModeloApresentacaoSecaoCentral)),
            (menu.ComandoTelaGerenciarTrabalho, "ModeloApresentacaoGerenciamentoTrabalho"),
        };
        foreach (var (comando, nome) in telas)
        {
            // Each command pushes its screen above the menu, so Top is the screen just opened.
            h.Executar(comando);
            var aberta = h.Navegacao.Top;
            Assert.Equal(nome, aberta.GetType().Name);
            switch (aberta)
            {
                case ModeloApresentacaoConfiguracaoSecao secao:
                    // Opened from the menu on application 1, the section screen shows the nozzle
                    // count field.
                    Assert.True(secao.VisualizarCampoQuantidadeBicos); // spraying
                    break;
                case ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps antena:
                    var lidos = new List<double>();
                    antena.InicializarDeslocamento += lidos.Add;
                    // ContinueWith turns the plain Task into a Task<int> for Rodar, and it also
                    // absorbs an exception, so only the values read are checked.
                    Rodar(h, antena.ObterDeslocamentoAtual().ContinueWith(_ => 0));
                    // One reading of 0.0 shows the antenna screen got the vehicle controller,
                    // whose sensor starts with no offset.
                    Assert.Equal([0.0], lidos); // the vehicle's controller
                    break;
            }
            // Popping with no result; the pump afterwards lets posted work settle before Top is
            // checked.
            Rodar(h, h.Navegacao.PopAsync(aberta).ContinueWith(_ => 0));
            h.Bombear();
            // After each pop the menu is the top screen again, so the next command is issued from
            // it.
            Assert.Same(menu, h.Navegacao.Top);
        }
        // The GPS screen got the vehicle application: its record now exists.
        var consulta = Rodar(h, h.Bus.Send(new ObterDispositivoAplicativo(sessao.IdentidadeDispositivo,
            new IdentidadeDispositivoAplicativo(sessao.IdentidadeDispositivo, Veiculo))));
        // The query succeeds only because opening the GPS screen in the loop created the device
        // application record.
        Assert.True(consulta.IsSuccess);
        h.Executar(menu.ComandoVoltar);
        // Going back from the menu completes its push.
        Assert.True(resultado.IsCompleted);
    }

    [Fact]
    public void GpsGuardaPortaAntenaEBaudrateDoModuloDoVeiculo()
    {
        using var h = new Harness();
        Entrar(h);
        var (tela, _) = Abrir<ModeloApresentacaoConfiguracoesGps>(h, Veiculo);
        // The ports come from the harness's serial port list, and the first one is preselected.
        Assert.Equal(["/dev/ttyTEST0", "/dev/ttyTEST1", "/dev/ttyTEST2"], tela.ListaPortasSeriais);
        Assert.Equal("/dev/ttyTEST0", tela.PortaSerialSelecionada);
        Assert.Equal(TipoSensorPosicao.AntenaGpsGlonass, tela.TipoAntenaSelecionado);
        // A record made by the GPS screen starts as a GPS/Glonass antenna at 115200 baud.
        Assert.Equal(115200u, tela.BaundrateSelecionado);

        tela.PortaSerialSelecionada = tela.ListaPortasSeriais[1];
        tela.TipoAntenaSelecionado = TipoSensorPosicao.AntenaRtk;
        tela.BaundrateSelecionado = 38400;
        h.Executar(tela.ComandoSalvar);
        // This dialog has an empty title, hence the leading " | ", and it names the antenna type
        // just saved.
        Assert.Equal(" | Sensor de posição alterado, tipo de antena: AntenaRtk", h.Dialogos[^1]);

        (tela, _) = Abrir<ModeloApresentacaoConfiguracoesGps>(h, Veiculo);
        Assert.Equal("/dev/ttyTEST1", tela.PortaSerialSelecionada);
        Assert.Equal(TipoSensorPosicao.AntenaRtk, tela.TipoAntenaSelecionado);
        Assert.Equal(38400u, tela.BaundrateSelecionado);
        // Each module keeps its own record.
        (tela, _) = Abrir<ModeloApresentacaoConfiguracoesGps>(h, new IdentidadeAplicativo(3));
        Assert.Equal(115200u, tela.BaundrateSelecionado);
    }

    /// <summary>
    /// Opens the antenna screen for a controller, collecting offsets passed to
    /// InicializarDeslocamento and each restart request, then reads the current offset once so
    /// Lidos holds it.
    /// </summary>
    private static (ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps Tela, List<double> Lidos, List<string> Reinicios) AbrirAntena(Harness h, IdentidadeTipoControlador controlador)
    {
        var lidos = new List<double>();
        var reinicios = new List<string>();
        var (tela, _) = Abrir<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps>(h, controlador, t =>
        {
            t.InicializarDeslocamento += lidos.Add;
            t.ReiniciarControlador += () => reinicios.Add("reiniciar");
        });
        // The explicit read fills Lidos; opening alone is not relied on here.
        Rodar(h, tela.ObterDeslocamentoAtual().ContinueWith(_ => 0));
        return (tela, lidos, reinicios);
    }

    [Fact]
    public void DeslocamentoDaAntenaCarregaGravaEmCentimetrosEPedeReinicio()
    {
        using var h = new Harness();
        Entrar(h);
        var (tela, lidos, reinicios) = AbrirAntena(h, ControladorVeiculo);
        Assert.Equal([0.0], lidos);
        // Initial filter F and K values are 0.5 and the minimum speed is 1.
        Assert.Equal((0.5f, 0.5f, 1f), (tela.ValorFiltroF, tela.ValorFiltroK, tela.ValorVelocidadeMinima));

        tela.ValorFiltroF = 0.8f;
        tela.ValorVelocidadeMinima = 2.5f;
        // The offset is given in centimetres: 50 cm is stored as 0.5 m, as the reading on reopen
        // shows.
        Assert.True(Rodar(h, tela.TaskSalvarDeslocamentoAntenaX(50)));
        // A successful save asks once for the controller to restart.
        Assert.Single(reinicios);

        (tela, lidos, _) = AbrirAntena(h, ControladorVeiculo);
        Assert.Equal(0.5, Assert.Single(lidos), 6);
        // The filter and minimum speed edits were saved together with the offset.
        Assert.Equal((0.8f, 2.5f), (tela.ValorFiltroF, tela.ValorVelocidadeMinima));
    }

    [Fact]
    public void FiltrosFicamEntreZeroEUmComUmaCasaDecimal()
    {
        using var h = new Harness();
        Entrar(h);
        var (tela, _, _) = AbrirAntena(h, ControladorVeiculo);
        tela.ValorFiltroF = 1.5f;
        tela.ValorFiltroK = -0.2f;
        // Filters are clamped to the range 0 to 1: 1.5 becomes 1 and -0.2 becomes 0.
        Assert.Equal((1f, 0f), (tela.ValorFiltroF, tela.ValorFiltroK));
        tela.ValorFiltroF = 0.37f;
        tela.ValorFiltroK = 0.04f;
        // Then rounded to one decimal place: 0.37 becomes 0.4 and 0.04 becomes 0.
        Assert.Equal((0.4f, 0f), (tela.ValorFiltroF, tela.ValorFiltroK));
    }

    [Fact]
    public void SalvarSoSeHabilitaDepoisDeUmaMudancaENuncaSemSensor()
    {
        using var h = new Harness();
        Entrar(h);
        var (tela, _, _) = AbrirAntena(h, ControladorVeiculo);
        // A freshly loaded screen has nothing to save until a value changes.
        Assert.False(tela.IsSalvarEnabled);
        tela.ValorFiltroK = 0.3f;
        Assert.True(tela.IsSalvarEnabled);

        // An application type with no controller: no sensor, a dialog, and Save stays off whatever is edited.
        var semSensor = new IdentidadeTipoControlador(new IdentidadeTipoAplicacao(99), 1);
        (tela, var lidos, _) = AbrirAntena(h, semSensor);
        // With no sensor no offset is read, and the error dialog is shown instead.
        Assert.Empty(lidos);
        Assert.Equal(" | Erro: Não foi possivel encontrar Sensor de Posição", h.Dialogos[^1]);
        tela.ValorFiltroF = 0.3f;
        Assert.False(tela.IsSalvarEnabled);
        // The save itself also returns false when there is no sensor.
        Assert.False(Rodar(h, tela.TaskSalvarDeslocamentoAntenaX(10)));
    }

    [Fact]
    public void DeslocamentoGravadoSomaORealinhamentoEALeituraODesconta()
    {
        using var h = new Harness();
        var sessao = Entrar(h);
        var (tela, _, _) = AbrirAntena(h, ControladorVeiculo);
        // A realignment of 0.1 m in X is set before saving.
        tela.RealinhamentoAtual = new PositionUtm2D(new Metre(0.1), new Metre(0));
        Assert.True(Rodar(h, tela.TaskSalvarDeslocamentoAntenaX(50)));

        var controlador = Rodar(h, RepositorioDispositivoControlandoVeiculo
            .Obter(h.Bus, sessao.IdentidadeDispositivo, sessao.IdentidadeDispositivo, (IdentidadeTipoControladorVeiculo)1)).Value;
        var sensor = Rodar(h, h.Bus.Send(new ObterSensorPosicaoPreciso(sessao.IdentidadeDispositivo, controlador.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false))).Value;
        // The stored offset is the entered value plus the realignment: 50 cm is 0.5 m, plus 0.1 m
        // gives 0.6 m.
        Assert.Equal(0.6, sensor.Configuracao.Deslocamento.X.Value, 6);

        var lidos = new List<double>();
        tela.InicializarDeslocamento += lidos.Add;
        Rodar(h, tela.ObterDeslocamentoAtual().ContinueWith(_ => 0));
        // Reading subtracts the realignment again, so the screen gets 0.6 - 0.1 = 0.5 m.
        Assert.Equal(0.5, Assert.Single(lidos), 6);
    }

    [Fact]
    public void SensorPrecisoPrimeiroNaLeituraEComumPrimeiroNaGravacao()
    {
        using var h = new Harness();
        var sessao = Entrar(h);
        // The spraying controller's sensor is a plain one: reading falls back to it, saving finds it first.
        var (tela, lidos, reinicios) = AbrirAntena(h, ControladorPulverizacao);
        // The plain sensor's offset is read when no precise sensor exists.
        Assert.Equal([0.0], lidos);
        Assert.True(Rodar(h, tela.TaskSalvarDeslocamentoAntenaX(30)));
        Assert.Single(reinicios);

        var controlador = Rodar(h, RepositorioDispositivoControlandoPulverizacao.Obter(h.Bus, sessao.IdentidadeDispositivo, sessao.IdentidadeDispositivo, (IdentidadeTipoControladorPulverizacao)2)).Value;
        var componente = controlador.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
        // The spraying controller's component has no precise sensor, so that query fails.
        Assert.True(Rodar(h, h.Bus.Send(new ObterSensorPosicaoPreciso(sessao.IdentidadeDispositivo, componente, false, false))).IsFailure);
        // The 30 cm write landed on the plain sensor as 0.3 m.
        Assert.Equal(0.3, Rodar(h, h.Bus.Send(new ObterSensorPosicao(sessao.IdentidadeDispositivo, componente, false, false))).Value.Configuracao.Deslocamento.X.Value, 6);
    }

    [Fact]
    public void DeslocamentoXDoImplementoCarregaEGravaSoOX()
    {
        using var h = new Harness();
        Entrar(h);
        // The implement screen reads the vehicle controller's record, so the antenna screen is
        // opened first to make it.
        AbrirAntena(h, ControladorVeiculo); // makes the vehicle controller's record
        var lidos = new List<double>();
        var reinicios = 0;
        var (tela, _) = Abrir<ModeloApresentacaoConfiguracaoDeslocamentoImplementoX>(h, new[] { ControladorVeiculo }, t =>
        {
            t.InicializarDeslocamento += lidos.Add;
            t.ReiniciarControlador += () => reinicios++;
        });
        // The implement X screen raises its offset during start, so the subscription in the helper
        // catches 0.0 without an explicit read.
        Assert.Equal([0.0], lidos);
        // A double parameter is not saved and asks for no restart; only a float is accepted.
        h.Executar(tela.ComandoSalvar, 0.8); // only a float is saved
        Assert.Equal(0, reinicios);
        h.Executar(tela.ComandoSalvar, 0.8f);
        Assert.Equal(1, reinicios);

        Rodar(h, tela.ObterDeslocamentoAtual().ContinueWith(_ => 0));
        // The saved 0.8 is read back as X.
        Assert.Equal(0.8, lidos[^1], 6);

        // A write the back end refuses asks for no restart.
        h.Bus.Handle<AlterarDispositivoControlando, AvisosDispositivoControlando>(_ => AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado);
        h.Executar(tela.ComandoSalvar, 0.5f);
        // The refused write adds no restart request.
        Assert.Equal(1, reinicios);
    }

    [Fact]
    public void DeslocamentoYDoImplementoCarregaEGravaSoOY()
    {
        using var h = new Harness();
        // Opened on the UI thread before the login (no device): the failure ends the open, not the UI loop.
        Task<object> semDispositivo = null;
        // Posted to the UI context, so the start's exception comes out through PushModelAsync,
        // which takes the screen off the stack and rethrows into the returned task rather than out
        // of the pump.
        h.Ui.Post(_ => semDispositivo = h.Navegacao.PushModelAsync(h.Resolver<ModeloApresentacaoConfiguracaoDeslocamentoImplementoY>(), new[] { ControladorVeiculo }), null);
        h.Bombear();
        // Without a login there is no device, so the push task is faulted.
        Assert.True(semDispositivo.IsFaulted);
        Entrar(h);
        AbrirAntena(h, ControladorVeiculo);
        var (x, _) = Abrir<ModeloApresentacaoConfiguracaoDeslocamentoImplementoX>(h, new[] { ControladorVeiculo }, t => t.InicializarDeslocamento += _ => { });
        // X is set to 1.2 first so the Y save can be shown to leave it unchanged.
        h.Executar(x.ComandoSalvar, 1.2f);

        var lidos = new List<double>();
        var reinicios = 0;
        var (tela, _) = Abrir<ModeloApresentacaoConfiguracaoDeslocamentoImplementoY>(h, new[] { ControladorVeiculo }, t =>
        {
            t.InicializarDeslocamento += lidos.Add;
            t.ReiniciarControlador += () => reinicios++;
        });
        Assert.Equal([0.0], lidos);
        // Saving Y succeeds and asks for one restart.
        Assert.True(Rodar(h, tela.TaskSalvarDeslocamentoImplemento(0.5f)));
        Assert.Equal(1, reinicios);
        Rodar(h, tela.ObterDeslocamentoAtual().ContinueWith(_ => 0));
        Assert.Equal(0.5, lidos[^1], 6);

        var xLidos = new List<double>();
        x.InicializarDeslocamento += xLidos.Add;
        Rodar(h, x.ObterDeslocamentoAtual().ContinueWith(_ => 0));
        // X still reads 1.2 after the Y write.
        Assert.Equal(1.2, xLidos[^1], 6);

        // A write the back end refuses is no save: false and no restart.
        h.Bus.Handle<AlterarDispositivoControlando, AvisosDispositivoControlando>(_ => AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado);
        // A refused write returns false and asks for no restart.
        Assert.False(Rodar(h, tela.TaskSalvarDeslocamentoImplemento(0.7f)));
        Assert.Equal(1, reinicios);
    }

    [Fact]
    public void SecoesCarregamEditamEGravamComReinicio()
    {
        using var h = new Harness();
        Entrar(h);
        var reinicios = 0;
        var (tela, _) = Abrir<ModeloApresentacaoConfiguracaoSecao>(h, new[] { ControladorPulverizacao }, t => t.ReiniciarControlador += () => reinicios++);
        // Defaults are one section of 1 m, which gives an application width of 1.0.
        Assert.Equal((1, 1f, 1.0), (tela.QuantidadeSecoes, tela.LarguraSecoes, tela.LarguraAplicacao));
        Assert.False(tela.IsSalvarEnabled);

        tela.QuantidadeSecoes = 3;
        tela.LarguraSecoes = 0.5f;
        // Changing the count or the width turns Save on.
        Assert.True(tela.IsSalvarEnabled);
        h.Executar(tela.ComandoSalvar);
        Assert.Equal(1, reinicios);

        (tela, _) = Abrir<ModeloApresentacaoConfiguracaoSecao>(h, new[] { ControladorPulverizacao });
        // Three sections of 0.5 m were stored and reload one by one.
        Assert.Equal([0.5, 0.5, 0.5], tela.ListSecoes.Select(s => s.LarguraSecao));
        // The application width is the sum of the sections: 3 × 0.5 = 1.5.
        Assert.Equal(1.5, tela.LarguraAplicacao, 6);
        Assert.False(tela.IsSalvarEnabled);

        // No sections saved: the screen opens again with none.
        tela.QuantidadeSecoes = 0;
        h.Executar(tela.ComandoSalvar);
        (tela, var resultado) = Abrir<ModeloApresentacaoConfiguracaoSecao>(h, new[] { ControladorPulverizacao });
        // Reopening with zero stored sections still starts without error.
        Assert.False(resultado.IsFaulted);
        Assert.Empty(tela.ListSecoes);
    }

    [Fact]
    public void SecoesRodadaDeNovoGravaSoOsControladoresDaEntrada()
    {
        using var h = new Harness();
        Entrar(h);
        var reinicios = 0;
        // The first run covers two controllers, then Voltar closes it.
        var (tela, _) = Abrir<ModeloApresentacaoConfiguracaoSecao>(h, new[] { ControladorPulverizacao, ControladorVeiculo }, t => t.ReiniciarControlador += () => reinicios++);
        h.Executar(tela.ComandoVoltar);
        // The same model instance is pushed again, now with only the spraying controller.
        _ = h.Navegacao.PushModelAsync(tela, new[] { ControladorPulverizacao });
        h.Bombear();
        h.Executar(tela.ComandoSalvar);
        // One restart shows the save went only to the controller of the latest input.
        Assert.Equal(1, reinicios);
    }

    [Fact]
    public void ListaDeSecoesSeRefazNumeradaEComLarguraUniforme()
    {
        using var h = new Harness();
        var sessao = Entrar(h);
        // Stored widths that differ are loaded one by one.
        Rodar(h, RepositorioDispositivoControlandoPulverizacao.ObterOuInicializar(h.Bus, sessao.IdentidadeDispositivo, sessao.IdentidadeDispositivo,
            (IdentidadeTipoControladorPulverizacao)2, [new Metre(0.5), new Metre(0.75)]));
        var (tela, _) = Abrir<ModeloApresentacaoConfiguracaoSecao>(h, new[] { ControladorPulverizacao });
        Assert.Equal([0.5, 0.75], tela.ListSecoes.Select(s => s.LarguraSecao));
        // Sections are numbered from 1 and shown with two digits.
        Assert.Equal(["01", "02"], tela.ListSecoes.Select(s => s.NumSecaoString));

        // A count of 20 is capped at 14, and the list is rebuilt with the uniform width of 0.5.
        tela.QuantidadeSecoes = 20; // at most 14, all with the uniform width
        Assert.Equal(Enumerable.Range(1, 14), tela.ListSecoes.Select(s => s.NumSecao));
        Assert.All(tela.ListSecoes, s => Assert.Equal(0.5, s.LarguraSecao));
        // 14 sections × 0.5 m give an application width of 7.0.
        Assert.Equal(7.0, tela.LarguraAplicacao, 6);
        tela.QuantidadeSecoes = 0;
        Assert.Empty(tela.ListSecoes);
        // With zero sections the list is empty and the width is 0.
        Assert.Equal(0.0, tela.LarguraAplicacao);
    }

    [Fact]
    public void SecaoCentralAbreEVolta()
    {
        using var h = new Harness();
        // The central section screen opens without a login.
        var (tela, resultado) = Abrir<ModeloApresentacaoSecaoCentral>(h, ControladorVeiculo);
        Assert.Same(tela, h.Navegacao.Top);
        h.Executar(tela.ComandoSalvar);
        // Save does not close this screen.
        Assert.False(resultado.IsCompleted);
        h.Executar(tela.ComandoVoltar);
        Assert.True(resultado.IsCompleted);
        // After Voltar the stack is empty, so Top is null.
        Assert.Null(h.Navegacao.Top);
    }
}
