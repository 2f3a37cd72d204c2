/*
 * Presentation model for a screen that chooses whether a device's vehicle application defaults to
 * the 2D or the 3D guide configuration. When the run starts, it asks the bus for the
 * device-application record and ticks the matching checkbox from the stored default. Saving
 * fetches the record again, overwrites its default from the checked flag and sends an alteration
 * message. On success it pops the screen; otherwise it shows the warning in a dialog. The device
 * identity stored at run start is shared state that Salvar depends on.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;

public class ModeloApresentacaoConfiguracaoAplicativoGuia : PresentationModelBase<IdentidadeDispositivo, Void>
{
    /// <summary>
    /// Compared with ConfiguracaoPadrao.Valor when loading, and written back as the configuration
    /// number when saving.
    /// </summary>
    private const ushort ConfiguracaoGuia2D = 1;
    private const ushort ConfiguracaoGuia3D = 2;

    private readonly Bus bus;
    private readonly NavigationController navigationController;
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Assigned only in OnRunStarting, so Salvar needs the run to have started first.
    /// </summary>
    private IdentidadeDispositivo identidadeDispositivo;
    /// <summary>
    /// Fixed application identity, paired with the device to form the
    /// IdentidadeDispositivoAplicativo key used by both queries.
    /// </summary>
    private readonly IdentidadeAplicativo identidadeAplicativo = FabricaIdentidadeAplicativo.Veiculo;
    public InformacaoHeader InformacaoHeader { get; }

    public ModeloApresentacaoConfiguracaoAplicativoGuia(Bus bus, NavigationController navigationController, MessageDialog messageDialog, InformacaoHeader informacaoHeader)
    {
        InformacaoHeader = informacaoHeader;
        this.bus = bus;
        this.navigationController = navigationController;
        this.messageDialog = messageDialog;
        // Voltar returns a Task and is wrapped in a lambda, while Salvar is passed as a method
        // group.
        ComandoVoltar = new SynchronizedCommand(() => Voltar());
        ComandoSalvar = new SynchronizedCommand(Salvar);
    }

    private ICommand comandoVoltar;
    public ICommand ComandoVoltar
    {
        get => comandoVoltar;
        set
        {
            if (Equals(comandoVoltar, value))
                return;
            comandoVoltar = value;
            OnPropertyChanged();
        }
    }
    private ICommand comandoSalvar;

    public ICommand ComandoSalvar
    {
        get => comandoSalvar;
        set
        {
            if (Equals(comandoSalvar, value))
                return;
            comandoSalvar = value;
            OnPropertyChanged();
        }
    }

    private bool isSalvarEnabled;
    public bool IsSalvarEnabled
    {
        get => isSalvarEnabled;
        set
        {
            if (isSalvarEnabled == value)
                return;
            isSalvarEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The two guide flags are independent setters, and neither clears the other, so both can be
    /// true at once.
    /// </summary>
    private bool isGuia2DChecked;
    public bool IsGuia2DChecked
    {
        get => isGuia2DChecked;
        set
        {
            if (isGuia2DChecked == value)
                return;
            isGuia2DChecked = value;
            OnPropertyChanged();
        }
    }

    private bool isGuia3DChecked;
    public bool IsGuia3DChecked
    {
        get => isGuia3DChecked;
        set
        {
            if (isGuia3DChecked == value)
                return;
            isGuia3DChecked = value;
            OnPropertyChanged();
        }
    }

    protected override async Task OnRunStarting(IdentidadeDispositivo input)
    {
        identidadeDispositivo = input;
        IdentidadeDispositivoAplicativo idDispositivoAplicativo = new(identidadeDispositivo, identidadeAplicativo);
        Result<DispositivoAplicativo, AvisosDispositivoAplicativo> consultaCfg = await bus.Send(new ObterDispositivoAplicativo(identidadeDispositivo, idDispositivoAplicativo)).WithSync();
        IsSalvarEnabled = false;
        // The checkboxes change only when the query yields a value and the warning is Nenhum. For
        // example, Valor 2 sets IsGuia3DChecked. Any value other than 1 or 2 leaves both
        // unchecked.
        if (consultaCfg.TryGetValue(out var dispositivoAplicativo, out var avisoDispApp) && avisoDispApp == AvisosDispositivoAplicativo.Nenhum)
        {
            if (dispositivoAplicativo.ConfiguracaoPadrao.Valor == ConfiguracaoGuia2D)
            {
                IsGuia2DChecked = true;   
            }
            else if (dispositivoAplicativo.ConfiguracaoPadrao.Valor == ConfiguracaoGuia3D)
            {
                IsGuia3DChecked = true;   
            }
        }
    }

    /// <summary>
    /// Nothing is held that needs releasing when the run ends.
    /// </summary>
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }
    
    private async Task Voltar()
    {
        await navigationController.PopAsync(this).WithSync();
    }
    
    /// <summary>
    /// The record is re-queried instead of reusing the loaded one, so its other fields are sent
    /// back as currently stored. If the query fails or returns a warning, nothing is sent and no
    /// dialog appears.
    /// </summary>
    private async void Salvar()
    {
        IsSalvarEnabled = false;
        IdentidadeDispositivoAplicativo idDispositivoAplicativo = new(identidadeDispositivo, identidadeAplicativo);
        Result<DispositivoAplicativo, AvisosDispositivoAplicativo> consultaCfg = await bus.Send(new ObterDispositivoAplicativo(identidadeDispositivo, idDispositivoAplicativo)).WithSync();
        if (consultaCfg.TryGetValue(out var dispositivoAplicativo, out var avisoDispApp) && avisoDispApp == AvisosDispositivoAplicativo.Nenhum)
        {
            // 2D takes precedence when both flags are set. If neither is set, the fetched default
            // is kept but the record is still sent.
            if(IsGuia2DChecked)
            {
                dispositivoAplicativo.ConfiguracaoPadrao = new IdentidadeConfiguracaoAplicativo(identidadeAplicativo, ConfiguracaoGuia2D);
            }
            else if(IsGuia3DChecked)
            {
                dispositivoAplicativo.ConfiguracaoPadrao = new IdentidadeConfiguracaoAplicativo(identidadeAplicativo, ConfiguracaoGuia3D);
            }
            // The alteration returns only a warning value, and Nenhum means the change was
            // accepted.
            AvisosDispositivoAplicativo resultDispApp = await bus.Send(new AlterarDispositivoAplicativo(identidadeDispositivo, dispositivoAplicativo)).WithSync();
            if (resultDispApp != AvisosDispositivoAplicativo.Nenhum)
            {
                // The dialog text is the warning's enum name, and the early return keeps the user
                // on this screen.
                await messageDialog.ShowAsync(
                        "Dispositivo Aplicativo Nao Alterado",
                        resultDispApp.ToString(),
                        EventLevel.Error)
                    .WithSync();
                return;
            }
            // Navigation back happens only after a successful alteration.
            await Voltar().WithSync();
        }
    }
}
