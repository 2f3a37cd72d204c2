/*
 * Gives a settings screen section two commands: a back command that removes this model from the
 * navigation stack, and a save command that runs FuncaoSalvar. Both are wrapped in
 * SynchronizedCommand with the same options and are assigned through property setters in the
 * constructor. Each property raises PropertyChanged only when its value actually changes. The run
 * start and finish hooks complete at once.
 */
namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;

using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

public class ModeloApresentacaoSecaoCentral : PresentationModelBase<IdentidadeTipoControlador, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;

    /// <summary>
    /// Starts as true, so the back option is visible until ShowVoltar is set to false.
    /// </summary>
    private bool showVoltar = true;

    private ICommand comandoSalvar;
    private ICommand comandoVoltar;

    public ModeloApresentacaoSecaoCentral(
        Bus bus,
        MessageDialog messageDialog,
        ModeloApresentacaoConfig modeloApresentacaoConfig,
        NavigationController navigationController)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        this.modeloApresentacaoConfig = modeloApresentacaoConfig;

        // The navigation controller is captured by this lambda, not stored in a field. Running the
        // command pops this model and awaits the pop through WithSync.
        this.ComandoVoltar =
          new SynchronizedCommand(
            async () =>
            {
                await navigationController.PopAsync(this).WithSync();
            },
            SynchronizationBehavior.Ignore,
            true);

        this.ComandoSalvar =
          new SynchronizedCommand(
            this.FuncaoSalvar,
            SynchronizationBehavior.Ignore,
            true);
    }

    public bool ShowVoltar
    {
        get { return this.showVoltar; }

        set
        {
            // The early return on an equal value keeps PropertyChanged from firing when nothing
            // has changed.
            if (this.showVoltar == value)
            {
                return;
            }

            this.showVoltar = value;

            this.OnPropertyChanged(nameof(this.ShowVoltar));
        }
    }

    public ICommand ComandoSalvar
    {
        get
        {
            return this.comandoSalvar;
        }

        set
        {
            if (object.Equals(this.comandoSalvar, value))
            {
                //Ignore equivalent property value.
                return;
            }

            this.comandoSalvar = value;

            this.OnPropertyChanged(nameof(this.ComandoSalvar));
        }
    }

    public ICommand ComandoVoltar
    {
        get
        {
            return this.comandoVoltar;
        }

        // The private setter means only this class can replace the back command, while
        // ComandoSalvar can be replaced from outside.
        private set
        {
            if (object.Equals(this.comandoVoltar, value))
            {
                //Ignore equivalent property value.
                return;
            }

            this.comandoVoltar = value;

            this.OnPropertyChanged(nameof(this.ComandoVoltar));
        }
    }

    protected override async Task OnRunFinishing()
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// The input is not read here.
    /// </summary>
    protected override async Task OnRunStarting(IdentidadeTipoControlador input)
    {
        await Task.CompletedTask;
    }

    private void FuncaoSalvar()
    {
    }
}
