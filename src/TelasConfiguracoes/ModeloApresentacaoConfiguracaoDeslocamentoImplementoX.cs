/*
 * Reads and writes the X part of a controlling device's offset for a configuration screen, picking
 * one of five per-application repositories from the application type of the first controller
 * identity it receives. On run start it stores up to four identities, fetches device information
 * once and reads the current offset, passing X to the view through InicializarDeslocamento. Saving
 * takes a float from the command parameter, reads the device again, replaces X while keeping Y,
 * writes the device back and then raises ReiniciarControlador. Reading and saving both do nothing
 * until the device information and first identity are set, which the run-start sequence does
 * before its read.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;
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
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes
{
    /// <summary>
    /// Runs with an array of controller identities as input and produces no output; all reads and
    /// writes go through the bus passed to the constructor.
    /// </summary>
    public class ModeloApresentacaoConfiguracaoDeslocamentoImplementoX: PresentationModelBase<IdentidadeTipoControlador[], Void>
    {
        /// <summary>
        /// Raised after a save, so the controller can restart and pick up the new offset.
        /// </summary>
        public event Action ReiniciarControlador;

        /// <summary>
        /// Carries the raw double of the offset's X, and a save writes that number back wrapped as
        /// a Metre. It is raised only after a read that succeeds with NenhumaFalha, so after a
        /// failed read the view keeps whatever it showed.
        /// </summary>
        public event Action<double> InicializarDeslocamento;




        /// <summary>
        /// Handed as the first argument to every repository Obter and Alterar call in this class.
        /// </summary>
        private readonly Framework.Aplicacao.Messaging.Bus bus;

        private readonly MessageDialog messageDialog;

        private bool showVoltar = true;

        /// <summary>
        /// Starts true, and the setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool ShowVoltar
        {
            get => showVoltar;
            set
            {
                if (showVoltar == value)
                    return;
                showVoltar = value;
                OnPropertyChanged(nameof(ShowVoltar));
            }
        }

        /// <summary>
        /// Source of the device information, which InicializarConfiguracaoImplemento asks for at
        /// most once per instance.
        /// </summary>
        private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;
        /// <summary>
        /// Both commands are built here, so they exist before any run starts; the save command
        /// calls TaskSalvarDeslocamentoX with whatever parameter the view binds.
        /// </summary>
        public ModeloApresentacaoConfiguracaoDeslocamentoImplementoX(
            Framework.Aplicacao.Messaging.Bus bus, MessageDialog messageDialog, NavigationController navigationController, ModeloApresentacaoConfig modeloApresentacaoConfig)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            this.modeloApresentacaoConfig = modeloApresentacaoConfig;

            // Removes this screen from the navigation stack of the controller given to the
            // constructor; it does not save.
            ComandoVoltar = new SynchronizedCommand(async () => await navigationController.PopAsync(this).WithSync());
            // The command parameter must arrive as a boxed float, or the save returns without
            // doing anything.
            ComandoSalvar = new SynchronizedCommand(TaskSalvarDeslocamentoX);
        }

        /// <summary>
        /// The setter is public, so a view can swap the save command; the Equals check keeps an
        /// identical assignment from raising a change notification.
        /// </summary>
        public ICommand ComandoSalvar
        {
            get => comandoSalvar;
            set
            {
                if (Equals(comandoSalvar, value))
                    return;

                comandoSalvar = value;
                OnPropertyChanged(nameof(ComandoSalvar));
            }
        }

        public ICommand ComandoVoltar
        {
            get => comandoVoltar;
            private set
            {
                if (Equals(comandoVoltar, value)) 
                    return;

                comandoVoltar = value;
                OnPropertyChanged(nameof(ComandoVoltar));
            }
        }

        /// <summary>
        /// Set to false at the start of every offset read and every save attempt that passes the
        /// float and null checks.
        /// </summary>
        public bool IsSalvarEnabled
        {
            get => isSalvarEnabled;
            set
            {
                if (isSalvarEnabled == value)
                    return;

                isSalvarEnabled = value;
                OnPropertyChanged(nameof(IsSalvarEnabled));
            }
        }

        /// <summary>
        /// An empty array returns at once, so no device info is fetched and no offset is read; a
        /// null array throws on Length. Entries beyond the fourth are ignored. With a two-entry
        /// array only the first two fields are assigned, and the third and fourth keep whatever an
        /// earlier run stored. Only the first entry decides which repository is used.
        /// </summary>
        public async Task InicializarConfiguracaoImplemento(IdentidadeTipoControlador[] input)
        {
            if (input.Length == 0) return;

            if (input.Length > 0)
            {
                identidadeTipoDeControlador = input[0];
            }

            if (input.Length > 1)
            {
                identidadeTipoDeControlador2 = input[1];
            }

            if (input.Length > 2)
            {
                identidadeTipoDeControlador3 = input[2];
            }

            if (input.Length > 3)
            {
                identidadeTipoDeControlador4 = input[3];
            }

            // The ??= makes a later run of the same instance reuse the information fetched the
            // first time instead of asking again.
            informacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().NoSync();

            // Runs after the fetch above because the read needs informacaoDispositivo and returns
            // silently while it is null.
            await ObterDeslocamentoAtual().WithSync();
        }

        /// <summary>
        /// The first identity's IdentidadeTipoAplicacao picks the repository branch, and its Valor
        /// is cast to that application's controller type.
        /// </summary>
        private IdentidadeTipoControlador identidadeTipoDeControlador;
        private IdentidadeTipoControlador identidadeTipoDeControlador2;
        private IdentidadeTipoControlador identidadeTipoDeControlador3;
        private IdentidadeTipoControlador identidadeTipoDeControlador4;
        private InformacoesDispositivo informacaoDispositivo;
        private ICommand comandoSalvar;
        private ICommand comandoVoltar;
        private bool isSalvarEnabled;



        /// <summary>
        /// Public, so it can be called again to reload the offset after start. It returns without
        /// effect while device info or the first identity is missing, and an application type
        /// matching none of the five branches reads nothing. If Valor does not hold the controller
        /// type its branch casts to, the cast throws InvalidCastException.
        /// </summary>
        public async Task ObterDeslocamentoAtual()
        {
            if (informacaoDispositivo is not null && identidadeTipoDeControlador is not null)
            {
                IsSalvarEnabled = false;

                if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Fertil)
                {

                    var result = await RepositorioDispositivoControlandoFertil
                        .Obter(
                            bus,
                            informacaoDispositivo.Identidade,
                            informacaoDispositivo.Identidade,
                            (IdentidadeTipoControladorFertil)identidadeTipoDeControlador.Valor).WithSync();
                    // A read counts as successful only when TryGetValue returns true and the
                    // message is NenhumaFalha; in any other case no event is raised and no error
                    // is shown.
                    if (result.TryGetValue(out var dispositivo, out var mensagem)&&mensagem==AvisosDispositivoControlando.NenhumaFalha)
                    {
                        InicializarDeslocamento(dispositivo.Deslocamento.X.Value);
                    }
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo)
                {

                    // Same read as the Fertil branch, but through the vehicle repository and
                    // controller type.
                    var result = await RepositorioDispositivoControlandoVeiculo
                        .Obter(
                            bus,
                            informacaoDispositivo.Identidade,
                            informacaoDispositivo.Identidade,
                            (IdentidadeTipoControladorVeiculo)identidadeTipoDeControlador.Valor).WithSync();
                    if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                    {
                        InicializarDeslocamento?.Invoke(dispositivo.Deslocamento.X.Value);
                    }
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Pulverizacao)
                {

                    // Same read through the spraying repository and controller type.
                    var result = await RepositorioDispositivoControlandoPulverizacao
                        .Obter(
                            bus,
                            informacaoDispositivo.Identidade,
                            informacaoDispositivo.Identidade,
                            (IdentidadeTipoControladorPulverizacao)identidadeTipoDeControlador.Valor).WithSync();
                    if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                    {
                        InicializarDeslocamento.Invoke(dispositivo.Deslocamento.X.Value);
                    }
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Silvicultura)
                {

                    // Same read through the silviculture repository and controller type.
                    var result = await RepositorioDispositivoControlandoSilvicultura
                        .Obter(
                            bus,
                            informacaoDispositivo.Identidade,
                            informacaoDispositivo.Identidade,
                            (IdentidadeTipoControladorSilvicultura)identidadeTipoDeControlador.Valor).WithSync();
                    if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                    {
                        InicializarDeslocamento.Invoke(dispositivo.Deslocamento.X.Value);
                    }
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas)
                {

                    // Same read through the seedling irrigation repository and controller type.
                    var result = await RepositorioDispositivoControlandoIrrigacaoDeMudas
                        .Obter(
                            bus,
                            informacaoDispositivo.Identidade,
                            informacaoDispositivo.Identidade,
                            (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTipoDeControlador.Valor).WithSync();
                    if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                    {
                        InicializarDeslocamento.Invoke(dispositivo.Deslocamento.X.Value);
                    }
                }
            }
        }



        /// <summary>
        /// Nothing acquired during the run needs releasing, so finishing completes at once.
        /// </summary>
        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override async Task OnRunStarting(IdentidadeTipoControlador[] input)
        {
            // Awaited, so OnRunStarting completes once the device info and offset have loaded, and
            // a failure reaches the caller. The offset reaches the view through
            // InicializarDeslocamento.
            await InicializarConfiguracaoImplemento(input).WithSync();
        }

        /// <summary>
        /// Runs read, modify, write: it fetches the current device, builds a new offset, writes the
        /// whole device back and only then asks for a restart. Example: parameter 1.5f on a device
        /// whose offset has X 0.8 and Y 2.0 gives an offset of Metre(1.5) with Y 2.0, which Alterar
        /// stores; if Alterar answers NenhumaFalha, ReiniciarControlador is raised.
        /// </summary>
        private async Task TaskSalvarDeslocamentoX(object number)
        {

            // A boxed double, int or string fails this pattern, and the save then returns without
            // disabling save or touching the device.
            if (number is float value)
            {
                // Without device info or a first identity there is no device to address, so
                // nothing is read, written or raised.
                if (informacaoDispositivo != null && identidadeTipoDeControlador != null)
                {
                    IsSalvarEnabled = false;
                    // Branches follow the same order and the same five application types as
                    // ObterDeslocamentoAtual, so a save targets the same repository the offset was
                    // read from.
                    if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Fertil)
                    {

                        var result = await RepositorioDispositivoControlandoFertil
                          .Obter(
                              bus,
                              informacaoDispositivo.Identidade,
                              informacaoDispositivo.Identidade,
                              (IdentidadeTipoControladorFertil)identidadeTipoDeControlador.Valor).WithSync();
                        // The write happens only when the read succeeds and reports NenhumaFalha.
                        // Otherwise nothing is written and the save returns without the restart
                        // request below.
                        if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                        {
                            // Y comes from the device that was just read, so only X changes; every
                            // other field of the device is written back as Obter returned it.
                            dispositivo.Deslocamento = new PositionUtm2D(new Metre(value), dispositivo.Deslocamento.Y);
                            // Any answer other than NenhumaFalha returns before the restart
                            // request, leaving the stored offset as the repository left it.
                            if (await RepositorioDispositivoControlandoFertil.Alterar(
                                bus,
                                informacaoDispositivo.Identidade,
                                dispositivo)
                                .WithSync() != AvisosDispositivoControlando.NenhumaFalha) return;
                        }
                        else return;
                    }
                    else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo)
                    {

                        // Same read, modify and write as the Fertil branch, using the vehicle
                        // repository and controller type.
                        var result = await RepositorioDispositivoControlandoVeiculo
                          .Obter(
                              bus,
                              informacaoDispositivo.Identidade,
                              informacaoDispositivo.Identidade,
                              (IdentidadeTipoControladorVeiculo)identidadeTipoDeControlador.Valor).WithSync();
                        if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                        {
                            dispositivo.Deslocamento = new PositionUtm2D(new Metre(value), dispositivo.Deslocamento.Y);
                            if (await RepositorioDispositivoControlandoVeiculo.Alterar(
                                bus,
                                informacaoDispositivo.Identidade,
                                dispositivo)
                                .WithSync() != AvisosDispositivoControlando.NenhumaFalha) return;
                        }
                        else return;
                    }
                    else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Pulverizacao)
                    {

                        // Same read, modify and write using the spraying repository and controller
                        // type.
                        var result = await RepositorioDispositivoControlandoPulverizacao
                          .Obter(
                              bus,
                              informacaoDispositivo.Identidade,
                              informacaoDispositivo.Identidade,
                              (IdentidadeTipoControladorPulverizacao)identidadeTipoDeControlador.Valor).WithSync();
                        if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                        {
                            dispositivo.Deslocamento = new PositionUtm2D(new Metre(value), dispositivo.Deslocamento.Y);
                            if (await RepositorioDispositivoControlandoPulverizacao.Alterar(
                                bus,
                                informacaoDispositivo.Identidade,
                                dispositivo)
                                .WithSync() != AvisosDispositivoControlando.NenhumaFalha) return;
                        }
                        else return;
                    }
                    else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Silvicultura)
                    {

                        // Same read, modify and write using the silviculture repository and
                        // controller type.
                        var result = await RepositorioDispositivoControlandoSilvicultura
                          .Obter(
                              bus,
                              informacaoDispositivo.Identidade,
                              informacaoDispositivo.Identidade,
                              (IdentidadeTipoControladorSilvicultura)identidadeTipoDeControlador.Valor).WithSync();
                        if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                        {
                            dispositivo.Deslocamento = new PositionUtm2D(new Metre(value), dispositivo.Deslocamento.Y);
                            if (await RepositorioDispositivoControlandoSilvicultura.Alterar(
                                bus,
                                informacaoDispositivo.Identidade,
                                dispositivo)
                                .WithSync() != AvisosDispositivoControlando.NenhumaFalha) return;
                        }
                        else return;
                    }
                    else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas)
                    {

                        // Same read, modify and write using the seedling irrigation repository and
                        // controller type.
                        var result = await RepositorioDispositivoControlandoIrrigacaoDeMudas
                       .Obter(
                           bus,
                           informacaoDispositivo.Identidade,
                           informacaoDispositivo.Identidade,
                           (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTipoDeControlador.Valor).WithSync();
                        if (result.TryGetValue(out var dispositivo, out var mensagem) && mensagem == AvisosDispositivoControlando.NenhumaFalha)
                        {
                            dispositivo.Deslocamento = new PositionUtm2D(new Metre(value), dispositivo.Deslocamento.Y);
                            if (await RepositorioDispositivoControlandoIrrigacaoDeMudas.Alterar(
                                bus,
                                informacaoDispositivo.Identidade,
                                dispositivo)
                                .WithSync() != AvisosDispositivoControlando.NenhumaFalha) return;
                        }
                        else return;
                    }
                    // A failed read or a write the repository refuses returns above, without
                    // this. It is still raised for an application type matching none of the five
                    // branches.
                    ReiniciarControlador?.Invoke();
                }
            }
        }
    }
}
