/*
 * Drives a settings screen that is run with a work-session identity, stores that identity and
 * fetches device details once through the config model. OnRunStarting passes the input into the
 * initialization method, and the back command pops this model off the navigation stack.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;

public class ModeloApresentacaoConfiguracaoDeslocamentoImplementoGps : PresentationModelBase<IdentidadeSessaoDeTrabalho, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;

    private IdentidadeSessaoDeTrabalho identidadeSessaoDeTrabalho;
    /// <summary>
    /// Null until a load succeeds, then kept for the life of this instance.
    /// </summary>
    private InformacoesDispositivo informacaoDispositivo;

    public ModeloApresentacaoConfiguracaoDeslocamentoImplementoGps(
        Bus bus,
        MessageDialog messageDialog,
        NavigationController navigationController,
        ModeloApresentacaoConfig modeloApresentacaoConfig)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        this.modeloApresentacaoConfig = modeloApresentacaoConfig;

        // The command is set only here, so its setter raises a change notification just once, when
        // the field goes from null to this command.
        ComandoVoltar = new SynchronizedCommand(async () =>
        {
            await navigationController.PopAsync<IdentidadeSessaoDeTrabalho>(this).WithSync();
        }, SynchronizationBehavior.Ignore, true);
    }

    public event Action ReiniciarControlador;

    private bool showVoltar = true;

    public bool ShowVoltar
    {
        get => showVoltar;
        set
        {
            // Returning early on an equal value means bound views are not notified when nothing
            // changed.
            if (showVoltar == value)
                return;

            showVoltar = value;
            OnPropertyChanged();
        }
    }

    private ICommand comandoVoltar;

    public ICommand ComandoVoltar
    {
        get => comandoVoltar;
        private set
        {
            if (Equals(comandoVoltar, value))
                return;

            comandoVoltar = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// OnRunStarting awaits this, so an exception here reaches the caller.
    /// </summary>
    public async Task InicializarConfiguracaoDeslocamentoImplemento(IdentidadeSessaoDeTrabalho input)
    {
        // This is replaced on every run, unlike the device details below.
        identidadeSessaoDeTrabalho = input;

        // Because of ??=, the config model is queried only while no details are stored, so a later
        // run with another session reuses the first result. If the call throws, the field stays
        // null and the next run tries again.
        informacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().NoSync();
    }

    /// <summary>
    /// Finishing a run clears nothing, so the loaded device details carry over into the next run.
    /// </summary>
    protected override Task OnRunFinishing() => Task.CompletedTask;

    /// <summary>
    /// Stores the session and waits for the device details to load.
    /// </summary>
    protected override async Task OnRunStarting(IdentidadeSessaoDeTrabalho input)
    {
        await InicializarConfiguracaoDeslocamentoImplemento(input).WithSync();
    }
}
