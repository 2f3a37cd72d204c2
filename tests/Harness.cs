using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.Native;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.DependencyInversion;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Presentation.View;
using Solribex.StandIn;
using Solribex.Threading;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Tests;

/// <summary>Serial ports the tests give the host, in place of the machine's.</summary>
public sealed class PortasDeTeste(params string[] nomes) : SerialPortFactory
{
    public override string[] GetPortNames() => nomes;
}

/// <summary>
/// The host as the example builds it: the module's registration plus the stand-in host services.
/// Screens are opened through navigation, and the UI queue is pumped as the host's loop does.
/// </summary>
public sealed class Harness : IDisposable
{
    public Harness(SerialPortFactory portas = null, string seed = null)
    {
        Services = StandInHost.Build(new ModeloApresentacaoAplicativosContainerRegistration(),
            portas ?? new PortasDeTeste("/dev/ttyTEST0", "/dev/ttyTEST1", "/dev/ttyTEST2"), seed);
        Dialog.Shown += (titulo, mensagem, _) => Dialogos.Add($"{titulo} | {mensagem}");
    }

    public ServiceProvider Services { get; }
    public UiSynchronizationContext Ui => Services.GetRequiredService<UiSynchronizationContext>();
    public NavigationController Navegacao => Services.GetRequiredService<NavigationController>();
    public MessageDialog Dialog => Services.GetRequiredService<MessageDialog>();
    public Bus Bus => Services.GetRequiredService<Bus>();
    public List<string> Dialogos { get; } = [];

    public T Resolver<T>() => Services.GetRequiredService<T>();

    /// <summary>Logs in as the example does, so the device is registered and today's session is open.</summary>
    public object Login() => Ui.Run(Navegacao.PushModelAsync(Resolver<ModeloApresentacaoInitialLoginAplicativo>(), FabricaIdentidadeAplicativo.Veiculo), TimeSpan.FromSeconds(30));

    /// <summary>Pushes a registered screen with its input and pumps until it is idle; the task ends when it pops.</summary>
    public (T Tela, Task<object> Resultado) Abrir<T>(object entrada = null) where T : IPresentationModel
    {
        var tela = Resolver<T>();
        var resultado = Navegacao.PushModelAsync(tela, entrada);
        Bombear();
        return (tela, resultado);
    }

    /// <summary>Runs a command as a view's button does and pumps until idle.</summary>
    public void Executar(ICommand comando, object parametro = null)
    {
        var assincrono = comando.GetType().GetMethod("ExecuteAsync");
        if (assincrono != null) _ = (Task)assincrono.Invoke(comando, [parametro]);
        else comando.Execute(parametro);
        Bombear();
    }

    public void Bombear() => Ui.Pump(TimeSpan.FromMilliseconds(150));

    public void Dispose() => Services.Dispose();
}
