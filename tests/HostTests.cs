/*
 * Checks the host as the registration builds it. Every registered type must resolve, and where a
 * type derives from a generic base, its presenter factory must create an instance of that type.
 * Further tests check the header clock, the device information before and after login, the login
 * flow that registers the device and reuses the day's session, and a seed with no clients where
 * login never finishes.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using System.ComponentModel;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.DependencyInversion;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Dominio.Mensagens.ModuloOperacao;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Tests;

public class HostTests
{
    [Fact]
    public void CadaTelaRegistradaResolveComSuasDependencias()
    {
        using var host = new Harness();
        // For each registered type: resolve it, then, if its base type is generic, build
        // PresenterBase<type, base's type arguments>, resolve Factory of that presenter, call
        // Create and then CreateModel through reflection, and require the result to be that type.
        // Types whose base is not generic are skipped after the first check.
        foreach (var tipo in new ModeloApresentacaoAplicativosContainerRegistration().RegisteredTypes())
        {
            Assert.NotNull(host.Services.GetService(tipo));
            var modelo = tipo.BaseType;
            if (modelo is not { IsGenericType: true }) continue;
            var presenter = typeof(PresenterBase<,,>).MakeGenericType([tipo, .. modelo.GetGenericArguments()]);
            var fabrica = host.Services.GetService(typeof(Factory<>).MakeGenericType(presenter));
            var criado = fabrica.GetType().GetMethod("Create").Invoke(fabrica, null);
            Assert.IsType(tipo, presenter.GetMethod("CreateModel").Invoke(criado, null));
        }
    }

    [Fact]
    public void RelogioDoCabecalhoNotificaAHora()
    {
        using var host = new Harness();
        var cabecalho = host.Resolver<InformacaoHeader>();
        // Resolving twice gives the same header, so every screen shares one clock.
        Assert.Same(cabecalho, host.Resolver<InformacaoHeader>());
        using var mudou = new ManualResetEventSlim();
        ((INotifyPropertyChanged)cabecalho).PropertyChanged += (_, e) => { if (e.PropertyName == nameof(InformacaoHeader.CurrentDeviceTime)) mudou.Set(); };
        // StartHorario has to raise a change of CurrentDeviceTime within five seconds.
        cabecalho.StartHorario();
        Assert.True(mudou.Wait(TimeSpan.FromSeconds(5)));
        cabecalho.StopHorario();
    }

    [Fact]
    public void InformacoesDoDispositivoTrazemOTipoDeEmpresaDoCliente()
    {
        using var host = new Harness();
        var config = host.Resolver<ModeloApresentacaoConfig>();
        // Before login there is no device information at all.
        Assert.Null(host.Ui.Run(config.InformacoesDispositivo(), TimeSpan.FromSeconds(5)));
        host.Login();
        var info = host.Ui.Run(config.InformacoesDispositivo(), TimeSpan.FromSeconds(5));
        // The serial number and client 7 come from the harness's default seed data.
        Assert.Equal("SLX-2026-000417", info.NumeroSerie);
        Assert.Equal(7, info.IdentidadeCliente.Valor);
        Assert.Equal(TipoEmpresa.PrestadorDeServico, info.TipoEmpresa);
    }

    [Fact]
    public void PrimeiroLoginCadastraODispositivoEOSegundoReusaASessaoDoDia()
    {
        using var host = new Harness();
        var estados = new List<string>();
        var login = host.Resolver<ModeloApresentacaoInitialLoginAplicativo>();
        login.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(login.EstadoEventos)) estados.Add(login.EstadoEventos); };
        // The first login registers the device and returns a session dated today with a real
        // device identity.
        var sessao = (IdentidadeSessaoDoDispositivo)host.Ui.Run(host.Navegacao.PushModelAsync(login, null), TimeSpan.FromSeconds(30));
        Assert.Equal(SolribexEpochDate.Today, sessao.Data);
        Assert.NotEqual(IdentidadeDispositivo.Nenhum, sessao.IdentidadeDispositivo);
        // Pumping delivers the remaining state changes before they are checked.
        host.Bombear();
        Assert.Contains("Servicos Disponiveis Informado", estados);
        Assert.Equal(sessao.IdentidadeDispositivo, login.StatusSincronizacao.IdentidadeDispositivo);
        // Finishing the login pops it, which leaves the stack empty.
        Assert.Null(host.Navegacao.Top);

        // A second login returns an equal session instead of opening a new one.
        Assert.Equal(sessao, host.Login());
        var consulta = host.Ui.Run(host.Bus.Send(new ObterNumeroSerieDoDispositivo()), TimeSpan.FromSeconds(5));
        Assert.Equal(7, consulta.Value.IdentidadeCliente.Valor);
    }

    [Fact]
    public void SemClienteNaoHaSessao()
    {
        // The seed has a device but no clients.
        using var host = new Harness(seed: """{ "dispositivo": { "numeroSerie": "SLX-1" }, "clientes": [] }""");
        var (login, resultado) = host.Abrir<ModeloApresentacaoInitialLoginAplicativo>();
        // With no client the login task never completes and the login screen stays on top.
        Assert.False(resultado.IsCompleted);
        Assert.Same(login, host.Navegacao.Top);
        var sessao = host.Ui.Run(host.Bus.Send(new Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.ObterSessaoDoDispositivo()), TimeSpan.FromSeconds(5));
        // The device has no session to return.
        Assert.True(sessao.IsFailure);
    }
}
