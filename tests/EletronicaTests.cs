/*
 * Tests that drive the serial links screen and the boards screen through a Harness. Each test may
 * log in, connect links by sending bus messages, open a screen, set its properties, run its
 * commands and pump. It then checks the screen's state, the last dialog text and what bus queries
 * return. Every bus send is awaited with Ui.Run under the shared ten-second limit, and Bombear is
 * called after actions whose effects the test reads later. The last entry of host.Dialogos is read
 * as the outcome of the command just run, so the order of Executar and each assertion matters.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Models;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Tests;

public class EletronicaTests
{
    /// <summary>
    /// Bounds every Ui.Run call and the port-list wait loop in AbrirProtocolo.
    /// </summary>
    private static readonly TimeSpan Tempo = TimeSpan.FromSeconds(10);

    /// <summary>Logs in and gives the device of today's session.</summary>
    private static IdentidadeDispositivo Entrar(Harness host)
    {
        // Login runs before the session query, whose result supplies the device identity that
        // Conectar and the bus queries take.
        host.Login();
        return host.Ui.Run(host.Bus.Send(new ObterSessaoDoDispositivo()), Tempo).Value.Identidade.IdentidadeDispositivo;
    }

    private static void Conectar(Harness host, IdentidadeDispositivo dispositivo, RedeDispositivo.Tipo rede, uint baudrate = 115200)
    {
        // Connects one link straight through the bus, without the links screen. The port name
        // comes from the link type's numeric value: a type whose value is 2 gets /dev/ttyTEST2.
        // The default baudrate equals the links screen's default selection.
        var aviso = host.Ui.Run(host.Bus.Send(new ConectarRedeEletronica(dispositivo, new RedeDispositivo(rede), "/dev/ttyTEST" + (int)rede, baudrate, true)), Tempo);
        Assert.Equal(AvisosSessaoDoDispositivo.Nenhum, aviso);
        // Pumps so the caller sees the effects of the connect before opening a screen.
        host.Bombear();
    }

    /// <summary>Opens the links screen and waits for its port list, which is read off the UI thread.</summary>
    private static ModeloApresentacaoProtocoloLocal AbrirProtocolo(Harness host)
    {
        // The second item of the pair, which SemSessaoAsTelasAvisamENaoFazemNada watches to see a
        // screen close, is not needed here.
        var (tela, _) = host.Abrir<ModeloApresentacaoProtocoloLocal>();
        var limite = DateTime.UtcNow + Tempo;
        // Pumps until the console starts with the port-update text or the limit passes; comparing
        // with != true keeps looping while ConsoleMessages is still null. On timeout the screen is
        // returned anyway, and the caller's assertions decide.
        while (tela.ConsoleMessages?.StartsWith("Portas Atualizadas") != true && DateTime.UtcNow < limite)
            host.Bombear();
        return tela;
    }

    /// <summary>
    /// Sends a message and waits, under Tempo, for its typed reply.
    /// </summary>
    private static T Enviar<T>(Harness host, Message<T> mensagem) => host.Ui.Run(host.Bus.Send(mensagem), Tempo);

    // The serial links screen.
    [Fact]
    public void ProtocoloLocalAbreUmaRedeRegistraAsPlacasEFecha()
    {
        // Walks one link through its states: an open with no port is refused with a dialog, an
        // open on ttyTEST2 registers its boards, a close unregisters them, and a fresh screen
        // recalls the port.
        using var host = new Harness();
        var dispositivo = Entrar(host);
        var tela = AbrirProtocolo(host);
        Assert.Equal(["/dev/ttyTEST0", "/dev/ttyTEST1", "/dev/ttyTEST2"], tela.Ports);
        Assert.Equal("Portas Atualizadas\n", tela.ConsoleMessages);
        Assert.Equal(115200u, tela.BaudrateSelecionado);

        // No port is chosen yet, so the open is refused and the link stays Fechada.
        host.Executar(tela.ComandoAbrir1);
        Assert.Equal(" | Selecione Porta e Baudrate", host.Dialogos[^1]);
        Assert.Equal(PortaStatus.Fechada, tela.PortaDispositivo);

        tela.PortaSelecionada1 = "/dev/ttyTEST2";
        host.Executar(tela.ComandoAbrir1);
        Assert.True(tela.ButtonsEnabled);
        Assert.True(tela.AbrindoPorta1);
        Assert.Equal(PortaStatus.Aberta, tela.PortaDispositivo);
        // The console shows one line per board registered on this link, and the bus query confirms
        // one TRC button board.
        Assert.Equal("TrcControleCadastrada\nTrcBotaoCadastrada\n", tela.ConsoleMessages);
        Assert.Single(Enviar(host, new ObterTodasTrcBotao(dispositivo)).Value);

        // After a close the status reads Nenhum, not Fechada, and the board registry is empty
        // again.
        host.Executar(tela.ComandoFechar1);
        Assert.False(tela.AbrindoPorta1);
        Assert.Equal(PortaStatus.Nenhum, tela.PortaDispositivo);
        Assert.Empty(Enviar(host, new ObterTodasTrcBotao(dispositivo)).Value);

        // The device record keeps the link's port, and the screen chooses it again next time.
        var outra = AbrirProtocolo(host);
        Assert.Equal("/dev/ttyTEST2", outra.PortaSelecionada1);
        // Only the first link was ever opened, so the second selector stays empty.
        Assert.Equal(string.Empty, outra.PortaSelecionada2);
    }

    // The boards screen.
    [Fact]
    public void PlacaEletronicaAchaLeAlteraELeDeVoltaUmaPlaca()
    {
        using var host = new Harness();
        var dispositivo = Entrar(host);
        Conectar(host, dispositivo, RedeDispositivo.Tipo.Dispositivo);
        Conectar(host, dispositivo, RedeDispositivo.Tipo.Eletronica1);
        // Records every TrcBotaoAlterada raised on the bus, so the change can be checked from
        // outside the screen; the using ends the subscription with the test.
        var alteradas = new List<TrcBotaoAlterada>();
        using var _ = host.Bus.RegisterEventHandler<TrcBotaoAlterada>((e, _) => { alteradas.Add(e); return Task.CompletedTask; });

        var (tela, _) = host.Abrir<ModeloApresentacaoConfiguracaoPlacaEletronica>();
        // Opening the screen starts a search at once: six boards are found over the two links, two
        // of them GRV Controle.
        Assert.Equal("Eletronica conectada | Todos os microcontroladores foram rastreados.\n6 encontrados", host.Dialogos[^1]);
        Assert.Equal("Nenhum", tela.TipoPlacaEletronicaSelecionada);
        Assert.Equal(2, tela.ListaGrvControle.Count);

        tela.TipoPlacaEletronicaSelecionada = "TRC Botão";
        tela.TrcBotaoSelecionadoString = "TRC Botão cabine";
        tela.TipoSerialSeleccionado2 = TipoSerial.Rs485; // before the read: the selector then shows the board's value
        host.Executar(tela.ComandoLerConfiguracao);
        Assert.Equal("Leitura Configuração TrcBotao bem sucedida | AvisosTrcBotao: Nenhum", host.Dialogos[^1]);
        // The read replaces the selector's value with the board's, so the Rs485 set before it
        // becomes Nenhuma.
        Assert.Equal(TipoSerial.Rs232, tela.ConfiguracaoEditavelTrcBotao.Serial1);
        Assert.Equal((TipoSerial.Nenhuma, TipoSerial.Nenhuma), (tela.ConfiguracaoEditavelTrcBotao.Serial2, tela.TipoSerialSeleccionado2));

        // Set after the read, the selector now edits the configuration that
        // ComandoAlterarConfiguracao sends.
        tela.TipoSerialSeleccionado2 = TipoSerial.Rs485;
        host.Executar(tela.ComandoAlterarConfiguracao);
        Assert.Equal("Configuracao TrcBotao alterada | AvisosTrcBotaoNenhum", host.Dialogos[^1]);
        Assert.Equal(TipoSerial.Rs485, tela.TrcBotaoSelecionado.Configuracao.Serial2);
        // The editable configuration remains a separate object from the selected board's stored
        // one, even after the change.
        Assert.NotSame(tela.ConfiguracaoEditavelTrcBotao, tela.TrcBotaoSelecionado.Configuracao);
        // Exactly one change event was raised, and it carries the new Serial2.
        Assert.Equal(TipoSerial.Rs485, Assert.Single(alteradas).TrcBotao.Configuracao.Serial2);
    }

    [Fact]
    public void CadaTipoDePlacaMostraSoOSeuPainel()
    {
        using var host = new Harness();
        // Resolved without Abrir or a login, so only the panel flags are under test.
        var tela = host.Resolver<ModeloApresentacaoConfiguracaoPlacaEletronica>();
        // Indices 1 to 7 each pick the type whose panel, in the order of paineis, should be the
        // only one shown; index 0 and the lowercase name should show none.
        foreach (var indice in new[] { 1, 2, 3, 4, 5, 6, 7, 0, -1 })
        {
            // A name that differs only in case is no type at all.
            tela.TipoPlacaEletronicaSelecionada = indice < 0 ? "trc botão" : tela.TipoPlacaEletronica[indice];
            bool[] paineis = [tela.ShowTrcBotao, tela.ShowTrcControle, tela.ShowCecControle, tela.ShowGrvTransmissao,
                              tela.ShowGrvControle, tela.ShowVrpTransmissao, tela.ShowVrpControle];
            // Builds seven booleans that are true only at the position equal to indice, so 0 and
            // -1 expect all false.
            Assert.Equal(Enumerable.Range(1, 7).Select(i => i == indice), paineis);
        }
    }

    // The GRV branch is the one that differs: only GRV takes Serial3. A new identity renames the board.
    [Fact]
    public void GrvRecebeASerial3EUmaNovaIdentidade()
    {
        using var host = new Harness();
        var dispositivo = Entrar(host);
        // Only the first electronics link is connected, and it holds the GRV boards.
        Conectar(host, dispositivo, RedeDispositivo.Tipo.Eletronica1);
        var (tela, _) = host.Abrir<ModeloApresentacaoConfiguracaoPlacaEletronica>();
        tela.TipoPlacaEletronicaSelecionada = "GRV Controle";
        tela.GrvControleSelecionadoString = "GRV Controle direita";
        host.Executar(tela.ComandoLerConfiguracao);
        Assert.Equal(IdentidadeGrvControle.Tipo.Placa2, tela.ConfiguracaoEditavelGrvControle.Identidade.Valor);

        tela.TipoSerialSeleccionado1 = TipoSerial.Ttl;
        tela.TipoSerialSeleccionado3 = TipoSerial.Rs232;
        tela.TipoIdentidadeGrvControleSelecionada = IdentidadeGrvControle.Tipo.Placa3;
        // The serial selectors also write into the editable configurations of other board types,
        // here VRP Controle and GRV Transmissão.
        Assert.Equal(TipoSerial.Ttl, tela.ConfiguracaoEditavelVrpControle.Serial1);
        Assert.Equal(TipoSerial.Rs232, tela.ConfiguracaoEditavelGrvTransmissao.Serial3);
        host.Executar(tela.ComandoAlterarConfiguracao);

        Assert.Equal("Configuracao GrvControle alterada | AvisosGrvControleNenhum", host.Dialogos[^1]);
        // Reads the board back from the bus by its microcontroller identity, so the assertions
        // check what was stored rather than the screen.
        var placa = Enviar(host, new ObterGrvControle(dispositivo, tela.GrvControleSelecionado.IdentidadeMicrocontrolador, true)).Value;
        Assert.Equal("GRV Controle direita", placa.Nome);
        Assert.Equal(IdentidadeGrvControle.Tipo.Placa3, placa.IdentidadeGrvControle.Valor);
        Assert.Equal((TipoSerial.Ttl, TipoSerial.Rs232), (placa.Configuracao.Serial1, placa.Configuracao.Serial3));
        // The screen's selected board also carries the new identity.
        Assert.Equal(placa.IdentidadeGrvControle, tela.GrvControleSelecionado.IdentidadeGrvControle);
    }

    [Fact]
    public void SemPlacasNadaEEncontradoNemLidoNemEnviado()
    {
        using var host = new Harness();
        var dispositivo = Entrar(host);
        // The VRP boards answer at 57600 only.
        Conectar(host, dispositivo, RedeDispositivo.Tipo.Eletronica2);
        var (tela, _) = host.Abrir<ModeloApresentacaoConfiguracaoPlacaEletronica>();
        // At the default 115200 no VRP board answers, so the opening search finds nothing.
        Assert.Equal("Eletronica desconectada | Nenhum micro controlador encontrado", host.Dialogos[^1]);

        // Without a type, and then without a board, read and change are refused; the change with
        // no board selected shows a pair of empty texts.
        host.Executar(tela.ComandoLerConfiguracao);
        Assert.Equal("Erro | Selecione um tipo de placa", host.Dialogos[^1]);
        tela.TipoPlacaEletronicaSelecionada = "VRP Controle";
        host.Executar(tela.ComandoLerConfiguracao);
        Assert.Equal(" | Selecione VrpControle", host.Dialogos[^1]);
        host.Executar(tela.ComandoAlterarConfiguracao);
        Assert.Equal(" | ", host.Dialogos[^1]);

        // Reconnecting the same link at 57600 lets the manual search find two boards.
        Conectar(host, dispositivo, RedeDispositivo.Tipo.Eletronica2, 57600);
        host.Executar(tela.ComandoObterMicrocontroladores);
        Assert.Equal("Eletronica conectada | Todos os microcontroladores foram rastreados.\n2 encontrados", host.Dialogos[^1]);
        tela.VrpControleSelecionadoString = "VRP Controle";
        // Sent before any read: the new configuration has no identity, and the board refuses it.
        host.Executar(tela.ComandoAlterarConfiguracao);
        Assert.Equal("Erro em Alterar Configuracao VrpControle | AvisosVrpControleConfiguracaoInvalida", host.Dialogos[^1]);

        // Once the link is closed the board is no longer registered.
        Assert.Equal(AvisosSessaoDoDispositivo.Nenhum, Enviar(host, new DesconectarRedeEletronica(dispositivo, new RedeDispositivo(RedeDispositivo.Tipo.Eletronica2))));
        host.Executar(tela.ComandoLerConfiguracao);
        Assert.Equal("Erro Leitura Configuração VrpControle | AvisosVrpControle: MicrocontroladorNaoEncontrado", host.Dialogos[^1]);
        // The bus registry agrees with the screen: no VRP Controle remains.
        Assert.Empty(Enviar(host, new ObterTodosVrpControle(dispositivo)).Value);
    }

    [Fact]
    public void UmaAlteracaoDeOutroLugarPreencheASelecaoVazia()
    {
        using var host = new Harness();
        var dispositivo = Entrar(host);
        Conectar(host, dispositivo, RedeDispositivo.Tipo.Dispositivo);
        var (tela, _) = host.Abrir<ModeloApresentacaoConfiguracaoPlacaEletronica>();
        var placa = Assert.Single(tela.ListaTrcBotao);
        // The screen opens with a board listed but none selected.
        Assert.Null(tela.TrcBotaoSelecionado);

        var configuracao = new ConfiguracaoTrcBotao { Identidade = placa.IdentidadeTrcBotao, Serial1 = TipoSerial.Ttl };
        // The change goes straight to the bus, not through the screen; after pumping, the screen
        // selects the same board instance it had listed.
        Assert.Equal(AvisosTrcBotao.AplicadaConfiguracaoComSucesso, Enviar(host, new ConfigurarTrcBotao(dispositivo, placa.IdentidadeMicrocontrolador, configuracao)));
        host.Bombear();
        Assert.Same(placa, tela.TrcBotaoSelecionado);
    }

    [Fact]
    public void SemSessaoAsTelasAvisamENaoFazemNada()
    {
        using var host = new Harness();
        var (placas, fechada) = host.Abrir<ModeloApresentacaoConfiguracaoPlacaEletronica>();
        // With no login, opening the boards screen shows exactly one session-closed dialog.
        Assert.Equal(["SessaoNaoEncontrada | Sessao do Dispositivo fechada"], host.Dialogos);
        placas.TipoPlacaEletronicaSelecionada = "TRC Botão";
        host.Executar(placas.ComandoLerConfiguracao);
        // The search runs through its async form and is pumped, so its completion can be checked.
        // It succeeds and, like the read above, adds no dialog.
        var busca = ((SynchronizedCommand)placas.ComandoObterMicrocontroladores).ExecuteAsync(null);
        host.Bombear();
        Assert.True(busca.IsCompletedSuccessfully);
        Assert.Single(host.Dialogos);
        // ComandoVoltar completes the task that Abrir returned for the screen.
        host.Executar(placas.ComandoVoltar);
        Assert.True(fechada.IsCompleted);

        var (protocolo, _) = host.Abrir<ModeloApresentacaoProtocoloLocal>();
        Assert.Equal("SessaoNaoEncontrada | Sessao do Dispositivo fechada", host.Dialogos[^1]);
        // Without a session the links screen lists no ports, and an open still asks for a port and
        // a baudrate.
        Assert.Empty(protocolo.Ports);
        protocolo.PortaSelecionada1 = "/dev/ttyTEST0";
        host.Executar(protocolo.ComandoAbrir1);
        Assert.Equal(" | Selecione Porta e Baudrate", host.Dialogos[^1]);
        Assert.Equal(PortaStatus.Fechada, protocolo.PortaDispositivo);
    }

    // Each link's open marks only its own status; a link with no answering board leaves the buttons off.
    [Fact]
    public void CadaRedeMarcaSoOSeuEstado()
    {
        using var host = new Harness();
        Entrar(host);
        var tela = AbrirProtocolo(host);
        // Link 3 is opened with no port chosen: only its own status changes, to Fechada.
        host.Executar(tela.ComandoAbrir3);
        Assert.Equal((PortaStatus.Nenhum, PortaStatus.Nenhum, PortaStatus.Fechada), (tela.PortaDispositivo, tela.PortaElectronica1, tela.PortaElectronica2));

        tela.PortaSelecionada2 = "/dev/ttyTEST1";
        host.Executar(tela.ComandoAbrir2);
        Assert.Equal((PortaStatus.Nenhum, PortaStatus.Aberta, PortaStatus.Nenhum), (tela.PortaDispositivo, tela.PortaElectronica1, tela.PortaElectronica2));
        // The first electronics link has four boards, two of them GRV Controle.
        Assert.Equal("GrvControleCadastrada\nGrvControleCadastrada\nGrvTransmissaoCadastrada\nCecControleCadastrada\n", tela.ConsoleMessages);
        Assert.True(tela.ButtonsEnabled);

        tela.PortaSelecionada3 = "/dev/ttyTEST2";
        host.Executar(tela.ComandoAbrir3);
        Assert.Equal((PortaStatus.Nenhum, PortaStatus.Nenhum, PortaStatus.Aberta), (tela.PortaDispositivo, tela.PortaElectronica1, tela.PortaElectronica2));
        // At 115200 no board answers on the third link: the link is marked open, but the console
        // is empty and the buttons turn off.
        Assert.False(tela.ButtonsEnabled);
        Assert.Equal(string.Empty, tela.ConsoleMessages);

        tela.BaudrateSelecionado = 57600;
        // At 57600 the boards answer and the buttons come back on.
        host.Executar(tela.ComandoAbrir3);
        Assert.True(tela.ButtonsEnabled);
        host.Executar(tela.ComandoFechar2);
        // After ComandoFechar2 every status reads Nenhum, while the buttons stay on.
        Assert.Equal((PortaStatus.Nenhum, PortaStatus.Nenhum, PortaStatus.Nenhum), (tela.PortaDispositivo, tela.PortaElectronica1, tela.PortaElectronica2));
        Assert.True(tela.ButtonsEnabled);

        // A link the back end fails to connect is not shown as open.
        host.Bus.Handle<ConectarRedeEletronica, AvisosSessaoDoDispositivo>(_ => AvisosSessaoDoDispositivo.SessaoNaoEncontrada);
        tela.PortaSelecionada1 = "/dev/ttyTEST0";
        foreach (var abrir in new[] { tela.ComandoAbrir1, tela.ComandoAbrir2, tela.ComandoAbrir3 })
        {
            host.Executar(abrir);
            Assert.Equal(" | SessaoNaoEncontrada", host.Dialogos[^1]);
            Assert.Equal((PortaStatus.Nenhum, PortaStatus.Nenhum, PortaStatus.Nenhum), (tela.PortaDispositivo, tela.PortaElectronica1, tela.PortaElectronica2));
        }
    }
}
