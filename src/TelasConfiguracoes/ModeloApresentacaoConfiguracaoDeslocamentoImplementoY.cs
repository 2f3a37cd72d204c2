/*
 * Lets a user view and change the lateral (Y) offset stored for a controller on the device, and
 * signals for a controller restart after a save. When a run starts, OnRunStarting passes the input
 * array to InicializarConfiguracaoImplemento, which keeps its first four entries, loads the device
 * information once and calls ObterDeslocamentoAtual. That method picks a repository by the first
 * entry's application type, reads the controller and raises InicializarDeslocamento with the
 * stored Y. The save command reads the same controller again, replaces only Y, writes it back and
 * raises ReiniciarControlador. Both the read and the save depend on informacaoDispositivo and
 * identidadeTipoDeControlador, so initialisation has to run before either.
 */
using Solribex.Framework.Aplicacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Mathematics.Model;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloIrrigacaoDeMudas.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloIrrigacaoDeMudas.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;


namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes
{
    /// <summary>
    /// The input is an array of controller type identities, but every read and write in this class
    /// uses only the first of them.
    /// </summary>
    public class ModeloApresentacaoConfiguracaoDeslocamentoImplementoY : PresentationModelBase<IdentidadeTipoControlador[], Void>
    {

        /// <summary>
        /// Message bus handed to every repository read and write.
        /// </summary>
        private readonly Bus bus;
        private readonly MessageDialog messageDialog;
        /// <summary>
        /// Supplies the device information whose identity is passed to every repository call.
        /// </summary>
        private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;
        /// <summary>
        /// Starts true, so the back control is shown unless a caller sets ShowVoltar to false.
        /// </summary>
        private bool _showVoltar = true;
        private ICommand _ComandoSalvar;
        private ICommand _ComandoVoltar;
        /// <summary>
        /// This class only ever sets it to false, after a load and at the start of a save. Making
        /// save available again is left to the public setter.
        /// </summary>
        private bool _isSalvarEnabled;

        /// <summary>
        /// navigationController is not stored in a field; only the back command's closure keeps it,
        /// to pop this model off the navigation stack.
        /// </summary>
        public ModeloApresentacaoConfiguracaoDeslocamentoImplementoY(Bus bus, MessageDialog messageDialog, NavigationController navigationController, ModeloApresentacaoConfig modeloApresentacaoConfig,
                        InformacaoHeader informacaoHeader)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            this.modeloApresentacaoConfig = modeloApresentacaoConfig;
            InformacaoHeader = informacaoHeader;
            ComandoVoltar = new SynchronizedCommand(async () =>
            {
               await navigationController.PopAsync<IdentidadeTipoControlador[]>(this).WithSync();
            });
            // The save method takes an object and returns true or false, and something is written
            // only when that object is a boxed float.
            ComandoSalvar = new SynchronizedCommand(TaskSalvarDeslocamentoImplemento);
        }

        /// <summary>
        /// Set from input[0]. Its application type selects the repository in both the load and the
        /// save, and its Valor is cast to that repository's controller identity type.
        /// </summary>
        private IdentidadeTipoControlador identidadeTipoDeControlador;
        /// <summary>
        /// This and the next two fields are set from input[1], input[2] and input[3] when present.
        /// With a shorter array they keep whatever they held before.
        /// </summary>
        private IdentidadeTipoControlador identidadeTipoDeControlador2;
        private IdentidadeTipoControlador identidadeTipoDeControlador3;
        private IdentidadeTipoControlador identidadeTipoDeControlador4;
        /// <summary>
        /// Loaded once per instance by the ??= in InicializarConfiguracaoImplemento and reused on
        /// later runs. Its Identidade is passed as both identity arguments of every Obter call.
        /// </summary>
        private InformacoesDispositivo informacaoDispositivo;
        /// <summary>
        /// Raised with no arguments just before the save returns true, so subscribers can restart
        /// the controller with the new offset.
        /// </summary>
        public event Action? ReiniciarControlador;
        /// <summary>
        /// Carries the stored Y offset as a double, the Value of the metre quantity, each time a
        /// read in ObterDeslocamentoAtual succeeds.
        /// </summary>
        public event Action<double>? InicializarDeslocamento;
        public InformacaoHeader InformacaoHeader { get; }
        public bool ShowVoltar
        {
            get => _showVoltar;
            set
            {
                // Equal values return early, so a set that changes nothing raises no change
                // notification. The other setters follow the same pattern.
                if (_showVoltar == value) return;
                _showVoltar = value;
                OnPropertyChanged(nameof(ShowVoltar));
            }
        }
        public ICommand ComandoSalvar
        {
            get => _ComandoSalvar;
            set
            {
                // object.Equals handles null on either side, so assigning null twice raises only
                // one notification.
                if (object.Equals(_ComandoSalvar, value)) return;
                _ComandoSalvar = value;
                OnPropertyChanged(nameof(ComandoSalvar));
            }
        }
        /// <summary>
        /// The setter is private, so only the constructor assigns the back command.
        /// </summary>
        public ICommand ComandoVoltar { get => _ComandoVoltar; private set
            {
                if (object.Equals(_ComandoVoltar, value)) return;
                _ComandoVoltar = value;
                OnPropertyChanged(nameof(ComandoVoltar));
            }
        }
        public bool IsSalvarEnabled
        {
            get => _isSalvarEnabled;
            set
            {
                if (_isSalvarEnabled == value) return;
                _isSalvarEnabled = value;
                OnPropertyChanged(nameof(IsSalvarEnabled));
            }
        }

        /// <summary>
        /// OnRunStarting awaits this, so the run starts once the offset has loaded and an exception
        /// reaches the caller. With an empty array it returns at once, so informacaoDispositivo may
        /// stay null, and a later save then returns false.
        /// </summary>
        public async Task InicializarConfiguracaoImplemento(IdentidadeTipoControlador[] input)
        {
            if (input.Length == 0) return;
            // After the early return this check always holds. Each later check copies one more
            // entry, so a two-element array sets the first two fields and leaves the third and
            // fourth untouched.
            if (input.Length >= 1)
            {
                identidadeTipoDeControlador = input[0];
            }

            if (input.Length >= 2)
            {
                identidadeTipoDeControlador2 = input[1];
            }

            if (input.Length >= 3)
            {
                identidadeTipoDeControlador3 = input[2];
            }

            // Entries past index 3 are ignored, so a six-element array still fills only four
            // fields.
            if (input.Length >= 4)
            {
                identidadeTipoDeControlador4 = input[3];
            }

            // ??= skips the fetch when the device information is already present, as on a later
            // run of the same instance.
            informacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().NoSync();
            // Runs only after the device information is available, because each branch of
            // ObterDeslocamentoAtual dereferences informacaoDispositivo.
            await ObterDeslocamentoAtual().WithSync();
        }

        /// <summary>
        /// Dispatches on the first identity's application type among five types. If the read fails,
        /// returns any notice other than RealizadoComSucesso, or the type matches no branch, no
        /// event is raised.
        /// </summary>
        public async Task ObterDeslocamentoAtual()
        {
            // Precondition: identidadeTipoDeControlador and informacaoDispositivo must already be
            // set, because this method dereferences both without a null check.
            if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Fertil)
            {
                // The device identity goes in twice, as both identity arguments of Obter.
                var resultControlador = await RepositorioDispositivoControlandoFertil.Obter(
                    bus,
                    informacaoDispositivo.Identidade,
                    informacaoDispositivo.Identidade,
                    (IdentidadeTipoControladorFertil)identidadeTipoDeControlador.Valor)
                    .WithSync();
                // Both conditions are required. TryGetValue must yield a controller, and the
                // returned notice must be RealizadoComSucesso, before the offset is read.
                if (resultControlador.TryGetValue(out var controlador, out var error) &&
                    error == AvisosDispositivoControlando.RealizadoComSucesso)
                {
                    // Only the Y component is sent. For a stored offset of X 0.4 m and Y 1.2 m,
                    // subscribers receive 1.2.
                    InicializarDeslocamento?.Invoke(controlador.Deslocamento.Y.Value);
                }
            }
            else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo)
            {
                // Same read-and-notify steps as the fertil branch, against the vehicle repository
                // and its controller identity type.
                var resultControlador = await RepositorioDispositivoControlandoVeiculo.Obter(
                    bus,
                    informacaoDispositivo.Identidade,
                    informacaoDispositivo.Identidade,
                    (IdentidadeTipoControladorVeiculo)identidadeTipoDeControlador.Valor)
                    .WithSync();
                if (resultControlador.TryGetValue(out var controlador, out var error) &&
                    error == AvisosDispositivoControlando.RealizadoComSucesso)
                {
                    InicializarDeslocamento?.Invoke(controlador.Deslocamento.Y.Value);
                }
            }
            else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Pulverizacao)
            {
                var resultControlador = await RepositorioDispositivoControlandoPulverizacao.Obter(
                    bus,
                    informacaoDispositivo.Identidade,
                    informacaoDispositivo.Identidade,
                    (IdentidadeTipoControladorPulverizacao)identidadeTipoDeControlador.Valor)
                    .WithSync();
                if (resultControlador.TryGetValue(out var controlador, out var error) &&
                    error == AvisosDispositivoControlando.RealizadoComSucesso)
                {
                    InicializarDeslocamento?.Invoke(controlador.Deslocamento.Y.Value);
                }
            }
            else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Silvicultura)
            {
                var resultControlador = await RepositorioDispositivoControlandoSilvicultura.Obter(
                    bus,
                    informacaoDispositivo.Identidade,
                    informacaoDispositivo.Identidade,
                    (IdentidadeTipoControladorSilvicultura)identidadeTipoDeControlador.Valor)
                    .WithSync();
                if (resultControlador.TryGetValue(out var controlador, out var error) &&
                    error == AvisosDispositivoControlando.RealizadoComSucesso)
                {
                    InicializarDeslocamento?.Invoke(controlador.Deslocamento.Y.Value);
                }
            }
            else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas)
            {
                // The last of the five types. Any other application type skips every branch and
                // goes straight to disabling save.
                var resultControlador = await RepositorioDispositivoControlandoIrrigacaoDeMudas.Obter(
                        bus,
                        informacaoDispositivo.Identidade,
                        informacaoDispositivo.Identidade,
                        (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTipoDeControlador.Valor)
                    .WithSync();
                if (resultControlador.TryGetValue(out var controlador, out var error) &&
                    error == AvisosDispositivoControlando.RealizadoComSucesso)
                {
                    InicializarDeslocamento?.Invoke(controlador.Deslocamento.Y.Value);
                }
            }

            // Runs on every path, including when no value arrived, so save starts disabled after
            // each load.
            IsSalvarEnabled = false;
        }

        /// <summary>
        /// This method saves a new lateral (Y) offset for the current controller and returns true
        /// when the write succeeded. It returns false for a parameter that is not a float, for
        /// missing state, or for a failed read or write.
        /// </summary>
        public async Task<bool> TaskSalvarDeslocamentoImplemento(object number)
        {
            // The parameter must be a boxed float. A boxed double 1.5 or int 2 fails the pattern
            // and reaches the final return false with nothing written.
            if(number is float f)
            {
                // If InicializarConfiguracaoImplemento returned early on an empty array, both
                // fields can still be null, and this returns false before anything is read.
                if (informacaoDispositivo == null || identidadeTipoDeControlador == null) return false;
                // Cleared before the first await, so a control bound to it is disabled while the
                // save runs. No return path below sets it back.
                IsSalvarEnabled = false;
                if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Fertil)
                {
                    // Reads the stored controller again instead of reusing the loaded value, so
                    // the write carries its current fields and changes only the offset.
                    var resultControlador = await RepositorioDispositivoControlandoFertil.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorFertil)identidadeTipoDeControlador.Valor).WithSync();
                    if (resultControlador.TryGetValue(out var controlador, out var error) && error == AvisosDispositivoControlando.RealizadoComSucesso)
                    {
                        // Keeps X and replaces Y. A stored offset of X 0.4 and Y 1.2 saved with f
                        // = 0.8 becomes X 0.4 and Y 0.8, with f wrapped in a Metre.
                        controlador.Deslocamento = new PositionUtm2D(controlador.Deslocamento.X, new Metre(f));
                        // A write the repository refuses returns false, without the restart
                        // request.
                        if (await RepositorioDispositivoControlandoFertil.Alterar(bus, informacaoDispositivo.Identidade, controlador).WithSync() != AvisosDispositivoControlando.RealizadoComSucesso) return false;
                    }
                    else return false;
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo)
                {
                    var resultControlador = await RepositorioDispositivoControlandoVeiculo.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorVeiculo)identidadeTipoDeControlador.Valor).WithSync();
                    // If the read fails or returns any other notice, the else branch returns false
                    // before any write is attempted.
                    if (resultControlador.TryGetValue(out var controlador, out var error) && error == AvisosDispositivoControlando.RealizadoComSucesso)
                    {
                        controlador.Deslocamento = new PositionUtm2D(controlador.Deslocamento.X, new Metre(f));
                        // Alterar takes the device identity once, unlike Obter, which takes it
                        // twice. Any notice other than RealizadoComSucesso returns false.
                        if (await RepositorioDispositivoControlandoVeiculo.Alterar(bus, informacaoDispositivo.Identidade, controlador).WithSync() != AvisosDispositivoControlando.RealizadoComSucesso) return false;
                    }
                    else return false;
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Pulverizacao)
                {
                    var resultControlador = await RepositorioDispositivoControlandoPulverizacao.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorPulverizacao)identidadeTipoDeControlador.Valor).WithSync();
                    if (resultControlador.TryGetValue(out var controlador, out var error) && error == AvisosDispositivoControlando.RealizadoComSucesso)
                    {
                        // Same X-preserving replacement as in the other branches, so a sprayer
                        // controller's X offset is kept.
                        controlador.Deslocamento = new PositionUtm2D(controlador.Deslocamento.X, new Metre(f));
                        if (await RepositorioDispositivoControlandoPulverizacao.Alterar(bus, informacaoDispositivo.Identidade, controlador).WithSync() != AvisosDispositivoControlando.RealizadoComSucesso) return false;
                    }
                    else return false;
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Silvicultura)
                {
                    var resultControlador = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorSilvicultura)identidadeTipoDeControlador.Valor).WithSync();
                    if (resultControlador.TryGetValue(out var controlador, out var error) && error == AvisosDispositivoControlando.RealizadoComSucesso)
                    {
                        // Only the Deslocamento field of the freshly read forestry controller
                        // changes before it is written back.
                        controlador.Deslocamento = new PositionUtm2D(controlador.Deslocamento.X, new Metre(f));
                        if (await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, informacaoDispositivo.Identidade, controlador).WithSync() != AvisosDispositivoControlando.RealizadoComSucesso) return false;
                    }
                    else return false;
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas)
                {
                    var resultControlador = await RepositorioDispositivoControlandoIrrigacaoDeMudas.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTipoDeControlador.Valor).WithSync();
                    if (resultControlador.TryGetValue(out var controlador, out var error) && error == AvisosDispositivoControlando.RealizadoComSucesso)
                    {
                        // The seedling irrigation branch follows the same read, replace Y, write
                        // order. A failed step returns false and raises no restart.
                        controlador.Deslocamento = new PositionUtm2D(controlador.Deslocamento.X, new Metre(f));
                        if (await RepositorioDispositivoControlandoIrrigacaoDeMudas.Alterar(bus, informacaoDispositivo.Identidade, controlador).WithSync() != AvisosDispositivoControlando.RealizadoComSucesso) return false;
                    }
                    else return false;
                }

                // A restart is requested only after a successful write. It is also
                // requested when the application type matched no branch, because that path writes
                // nothing and still falls through to here.
                ReiniciarControlador?.Invoke();
                return true;
            }

            // Reached only when number is not a float; no repository is touched.
            return false;
        }

        /// <summary>
        /// Nothing happens when the run finishes, so an offset that was not saved through the
        /// command is not written.
        /// </summary>
        protected override Task OnRunFinishing() => Task.CompletedTask;

        /// <summary>
        /// Awaits initialisation with each run's input, so the offset has been read before the run
        /// continues.
        /// </summary>
        protected override async Task OnRunStarting(IdentidadeTipoControlador[] input)
        {
            await InicializarConfiguracaoImplemento(input).WithSync();
        }
        
        
        
    }
}
