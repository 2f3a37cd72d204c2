/*
 * Acts as a menu screen that opens the machine's configuration screens and returns to the previous
 * screen. The constructor stores one presenter factory per target screen and binds each public
 * command to a private handler. When the model runs, OnRunStarting stores the incoming
 * IdentidadeAplicativo, and the GPS handler later forwards it. Each open handler builds its
 * presenter from the factory on the first click and reuses it afterwards. It then pushes that
 * presenter onto the shared NavigationController with a fixed or stored input. The back command
 * pops this model off the same controller.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos
{
    /// <summary>
    /// Run input is the application identity that the GPS screen needs; the output type is Void, so
    /// callers receive no result when this screen is popped.
    /// </summary>
    public sealed class ModeloApresentacaoSelecaoTelaConfiguracao : PresentationModelBase<IdentidadeAplicativo, Void>
    {
        /// <summary>
        /// This one controller handles every push and the pop done by this model, so all screens
        /// opened here stack on top of it.
        /// </summary>
        private readonly NavigationController navigationController;
        /// <summary>
        /// Each factory is called only while its matching cached presenter field is still null, so
        /// each one runs at most once per instance of this model.
        /// </summary>
        private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracoesGps, IdentidadeAplicativo, Void>> fabricaConfiguracaoGps;
        private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoPlacaEletronica, Void, Void>> fabricaConfiguracaoPlacaEletronica;
        private readonly Factory<PresenterBase<ModeloApresentacaoProtocoloLocal, Void, Void>> fabricaProtocoloLocal;
        private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps, IdentidadeTipoControlador, Void>> fabricaConfiguracaoDeslocamentoAntenaGps;
        private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoImplementoY, IdentidadeTipoControlador[], Void>> fabricaConfiguracaoDeslocamentoImplementoY;
        private readonly Factory<PresenterBase<ModeloApresentacaoConfiguracaoSecao, IdentidadeTipoControlador[], Void>> fabricaConfiguracaoSecaoManual;
        private readonly Factory<PresenterBase<ModeloApresentacaoSecaoCentral, IdentidadeTipoControlador, Void>> fabricaConfiguracaoSecaoCentral;
        private readonly Factory<PresenterBase<Login.GerenciarTrabalho.ModeloApresentacaoGerenciamentoTrabalho, Void, Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados.IdentidadeTrabalho>> fabricaGerenciarTrabalho;

        /// <summary>
        /// These fields start null and are filled by the open handlers through ??=. Opening the
        /// same screen again pushes the same presenter instance instead of a new one.
        /// </summary>
        private PresenterBase<ModeloApresentacaoConfiguracoesGps, IdentidadeAplicativo, Void> apresentacaoConfiguracaoGps;
        private PresenterBase<ModeloApresentacaoConfiguracaoPlacaEletronica, Void, Void> apresentacaoConfiguracaoPlacaEletronica;
        private PresenterBase<ModeloApresentacaoProtocoloLocal, Void, Void> apresentacaoProtocoloLocal;
        private PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps, IdentidadeTipoControlador, Void> apresentacaoConfiguracaoDeslocamentoAntenaGps;
        private PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoImplementoY, IdentidadeTipoControlador[], Void> apresentacaoConfiguracaoDeslocamentoImplementoY;
        private PresenterBase<ModeloApresentacaoConfiguracaoSecao, IdentidadeTipoControlador[], Void> apresentacaoConfiguracaoSecaoManual;
        private PresenterBase<ModeloApresentacaoSecaoCentral, IdentidadeTipoControlador, Void> apresentacaoConfiguracaoSecaoCentral;
        private PresenterBase<Login.GerenciarTrabalho.ModeloApresentacaoGerenciamentoTrabalho, Void, Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados.IdentidadeTrabalho> apresentacaoGerenciarTrabalho;

        /// <summary>
        /// Identidade do aplicativo atual para envio à tela de configurações GPS.
        /// </summary>
        private IdentidadeAplicativo identidadeAplicativo;

        /// <summary>
        /// All dependencies are injected and stored without checks. A null factory would only fail
        /// when its screen is first opened, not here.
        /// </summary>
        public ModeloApresentacaoSelecaoTelaConfiguracao(
            NavigationController navigationController,
            Factory<PresenterBase<ModeloApresentacaoConfiguracoesGps, IdentidadeAplicativo, Void>> fabricaConfiguracaoGps,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoPlacaEletronica, Void, Void>> fabricaConfiguracaoPlacaEletronica,
            Factory<PresenterBase<ModeloApresentacaoProtocoloLocal, Void, Void>> fabricaProtocoloLocal,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps, IdentidadeTipoControlador, Void>> fabricaConfiguracaoDeslocamentoAntenaGps,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoDeslocamentoImplementoY, IdentidadeTipoControlador[], Void>> fabricaConfiguracaoDeslocamentoImplementoY,
            Factory<PresenterBase<ModeloApresentacaoConfiguracaoSecao, IdentidadeTipoControlador[], Void>> fabricaConfiguracaoSecaoManual,
            Factory<PresenterBase<ModeloApresentacaoSecaoCentral, IdentidadeTipoControlador, Void>> fabricaConfiguracaoSecaoCentral,
            Factory<PresenterBase<Login.GerenciarTrabalho.ModeloApresentacaoGerenciamentoTrabalho, Void, Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados.IdentidadeTrabalho>> fabricaGerenciarTrabalho)
        {
            this.navigationController = navigationController;
            this.fabricaConfiguracaoGps = fabricaConfiguracaoGps;
            this.fabricaConfiguracaoPlacaEletronica = fabricaConfiguracaoPlacaEletronica;
            this.fabricaProtocoloLocal = fabricaProtocoloLocal;
            this.fabricaConfiguracaoDeslocamentoAntenaGps = fabricaConfiguracaoDeslocamentoAntenaGps;
            this.fabricaConfiguracaoDeslocamentoImplementoY = fabricaConfiguracaoDeslocamentoImplementoY;
            this.fabricaConfiguracaoSecaoManual = fabricaConfiguracaoSecaoManual;
            this.fabricaConfiguracaoSecaoCentral = fabricaConfiguracaoSecaoCentral;
            this.fabricaGerenciarTrabalho = fabricaGerenciarTrabalho;

            // Each command is created once here and bound to its handler. Because the instances
            // never change afterwards, the setters below raise no further notifications unless
            // code elsewhere assigns a different command.
            ComandoVoltar = new SynchronizedCommand(FuncaoVoltar);
            ComandoTelaGps = new SynchronizedCommand(AbrirTelaGps);
            ComandoTelaTrcBotao = new SynchronizedCommand(AbrirTelaTrcBotao);
            ComandoTelaProtocoloLocal = new SynchronizedCommand(AbrirTelaProtocoloLocal);
            ComandoTelaSecao = new SynchronizedCommand(AbrirTelaSecao);
            ComandoTelaDeslocamentoAntena = new SynchronizedCommand(AbrirTelaDeslocamentoAntena);
            ComandoTelaDeslocamentoImplemento = new SynchronizedCommand(AbrirTelaDeslocamentoImplemento);
            ComandoTelaSecaoCentral = new SynchronizedCommand(AbrirTelaSecaoCentral);
            ComandoTelaGerenciarTrabalho = new SynchronizedCommand(AbrirTelaGerenciarTrabalho);
        }

        private ICommand comandoVoltar;

        /// <summary>
        /// Gets or sets the comando voltar.
        /// </summary>
        /// <value>
        /// The comando voltar.
        /// </value>
        public ICommand ComandoVoltar
        {
            get => comandoVoltar;
            set
            {
                // This guard skips the assignment and the PropertyChanged event when the same
                // command instance is set again. Every command property below uses the same
                // pattern.
                if (Equals(comandoVoltar, value)) return;
                comandoVoltar = value;
                OnPropertyChanged(nameof(ComandoVoltar));
            }
        }

        private ICommand comandoTelaGps;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaGps
        {
            get => comandoTelaGps;
            set
            {
                if (Equals(comandoTelaGps, value)) return;
                comandoTelaGps = value;
                OnPropertyChanged(nameof(ComandoTelaGps));
            }
        }

        private ICommand comandoTelaTrcBotao;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaTrcBotao
        {
            get => comandoTelaTrcBotao;
            set
            {
                if (Equals(comandoTelaTrcBotao, value)) return;
                comandoTelaTrcBotao = value;
                OnPropertyChanged(nameof(ComandoTelaTrcBotao));
            }
        }

        private ICommand comandoTelaProtocoloLocal;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaProtocoloLocal
        {
            get => comandoTelaProtocoloLocal;
            set
            {
                if (Equals(comandoTelaProtocoloLocal, value)) return;
                comandoTelaProtocoloLocal = value;
                OnPropertyChanged(nameof(ComandoTelaProtocoloLocal));
            }
        }

        /// <summary>
        /// This backing field has the same setter pattern as the others but is not assigned in the
        /// constructor.
        /// </summary>
        private ICommand comandoTelaSecaoAutomatica;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaSecaoAutomatica
        {
            get => comandoTelaSecaoAutomatica;
            set
            {
                if (Equals(comandoTelaSecaoAutomatica, value)) return;
                comandoTelaSecaoAutomatica = value;
                OnPropertyChanged(nameof(ComandoTelaSecaoAutomatica));
            }
        }

        private ICommand comandoTelaSecao;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaSecao
        {
            get => comandoTelaSecao;
            set
            {
                if (Equals(comandoTelaSecao, value)) return;
                comandoTelaSecao = value;
                OnPropertyChanged(nameof(ComandoTelaSecao));
            }
        }

        private ICommand comandoTelaDeslocamentoAntena;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaDeslocamentoAntena
        {
            get => comandoTelaDeslocamentoAntena;
            set
            {
                if (Equals(comandoTelaDeslocamentoAntena, value)) return;
                comandoTelaDeslocamentoAntena = value;
                OnPropertyChanged(nameof(ComandoTelaDeslocamentoAntena));
            }
        }

        private ICommand comandoTelaDeslocamentoImplemento;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaDeslocamentoImplemento
        {
            get => comandoTelaDeslocamentoImplemento;
            set
            {
                if (Equals(comandoTelaDeslocamentoImplemento, value)) return;
                comandoTelaDeslocamentoImplemento = value;
                OnPropertyChanged(nameof(ComandoTelaDeslocamentoImplemento));
            }
        }

        private ICommand comandoTelaSecaoCentral;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaSecaoCentral
        {
            get => comandoTelaSecaoCentral;
            set
            {
                if (Equals(comandoTelaSecaoCentral, value)) return;
                comandoTelaSecaoCentral = value;
                OnPropertyChanged(nameof(ComandoTelaSecaoCentral));
            }
        }

        private ICommand comandoTelaGerenciarTrabalho;

        /// <summary>
        /// Gets or sets the comando.
        /// </summary>
        /// <value>
        /// The comando.
        /// </value>
        public ICommand ComandoTelaGerenciarTrabalho
        {
            get => comandoTelaGerenciarTrabalho;
            set
            {
                if (Equals(comandoTelaGerenciarTrabalho, value)) return;
                comandoTelaGerenciarTrabalho = value;
                OnPropertyChanged(nameof(ComandoTelaGerenciarTrabalho));
            }
        }
        /// <summary>
        /// The stored identity is read later by AbrirTelaGps. That screen therefore receives
        /// whatever this method saved on the latest run, or the field's default value if it is
        /// opened before any run.
        /// </summary>
        protected override Task OnRunStarting(IdentidadeAplicativo input)
        {
            identidadeAplicativo = input;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is released on finish; the cached presenters stay in their fields and are reused
        /// if the model runs again.
        /// </summary>
        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }


        /// <summary>
        /// The handler is async void because the command invokes it as a plain action. The push is
        /// awaited inside it, so the click returns before navigation completes.
        /// </summary>
        private async void AbrirTelaGps()
        {
            // On the first call the factory creates the presenter; on later calls the cached one
            // is used.
            apresentacaoConfiguracaoGps ??= fabricaConfiguracaoGps.Create();
            // The identity captured in OnRunStarting is passed as the screen's input. The result
            // is discarded because the GPS screen's output type is Void.
            _ = await navigationController.PushAsync<ModeloApresentacaoConfiguracoesGps, IdentidadeAplicativo>(apresentacaoConfiguracaoGps, identidadeAplicativo).WithSync();
        }

        private async void AbrirTelaTrcBotao()
        {
            apresentacaoConfiguracaoPlacaEletronica ??= fabricaConfiguracaoPlacaEletronica.Create();
            // This screen takes no input, so the overload with only the model type is used.
            _ = await navigationController.PushAsync<ModeloApresentacaoConfiguracaoPlacaEletronica>(apresentacaoConfiguracaoPlacaEletronica).WithSync();
        }

        private async void AbrirTelaProtocoloLocal()
        {
            apresentacaoProtocoloLocal ??= fabricaProtocoloLocal.Create();
            _ = await navigationController.PushAsync<ModeloApresentacaoProtocoloLocal>(apresentacaoProtocoloLocal).WithSync();
        }

        /// <summary>
        /// This is the only handler that returns Task, so its SynchronizedCommand receives an
        /// awaitable function.
        /// </summary>
        private async Task FuncaoVoltar()
        {
            // Popping this model returns to the screen that pushed it. Because this model's output
            // is Void, the awaited result is discarded.
            _ = await navigationController.PopAsync(this).WithSync();
        }
        private async void AbrirTelaDeslocamentoImplemento()
        {
            // A new one-element array holding Pulverizacao with 2 is built on every open. It is
            // the same value that AbrirTelaSecao sends to the section screen.
            IdentidadeTipoControlador[] lista = [new (FabricaIdentidadeTipoAplicacao.Pulverizacao, 2)];
            // The presenter is created on the first open and cached afterwards, as in the other
            // handlers.
            apresentacaoConfiguracaoDeslocamentoImplementoY ??= fabricaConfiguracaoDeslocamentoImplementoY.Create();
            _ = await navigationController.PushAsync<ModeloApresentacaoConfiguracaoDeslocamentoImplementoY, IdentidadeTipoControlador[]>(apresentacaoConfiguracaoDeslocamentoImplementoY, lista).WithSync();
        }
        private async void AbrirTelaDeslocamentoAntena()
        {
            // A fixed identity of Veiculo with 1 is built on each open. It matches the value that
            // AbrirTelaSecaoCentral sends.
            IdentidadeTipoControlador identidadeTipoControlador = new(FabricaIdentidadeTipoAplicacao.Veiculo, 1);
            
            apresentacaoConfiguracaoDeslocamentoAntenaGps ??= fabricaConfiguracaoDeslocamentoAntenaGps.Create();
            _ = await navigationController.PushAsync<ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps, IdentidadeTipoControlador>(apresentacaoConfiguracaoDeslocamentoAntenaGps, identidadeTipoControlador).WithSync();
        }
        private async void AbrirTelaSecao()
        {
            // This builds the same one-element Pulverizacao, 2 array as
            // AbrirTelaDeslocamentoImplemento. It is passed as the array input that
            // ModeloApresentacaoConfiguracaoSecao expects.
            IdentidadeTipoControlador[] lista = [new(FabricaIdentidadeTipoAplicacao.Pulverizacao, 2)];

            apresentacaoConfiguracaoSecaoManual ??= fabricaConfiguracaoSecaoManual.Create();
            _ = await navigationController.PushAsync<ModeloApresentacaoConfiguracaoSecao, IdentidadeTipoControlador[]>(apresentacaoConfiguracaoSecaoManual, lista).WithSync();
        }

        private async void AbrirTelaSecaoCentral()
        {
            // This uses the single Veiculo, 1 identity, because the central section screen takes
            // one controller identity rather than an array.
            IdentidadeTipoControlador identidadeTipoControlador = new(FabricaIdentidadeTipoAplicacao.Veiculo, 1);

            apresentacaoConfiguracaoSecaoCentral ??= fabricaConfiguracaoSecaoCentral.Create();
            _ = await navigationController.PushAsync<ModeloApresentacaoSecaoCentral, IdentidadeTipoControlador>(apresentacaoConfiguracaoSecaoCentral, identidadeTipoControlador).WithSync();
        }

        /// <summary>
        /// This screen takes no input (Void) and returns an IdentidadeTrabalho. The generic
        /// arguments to PushAsync therefore name the output type rather than an input type.
        /// </summary>
        private async void AbrirTelaGerenciarTrabalho()
        {
            apresentacaoGerenciarTrabalho ??= fabricaGerenciarTrabalho.Create();
            
            // The push completes with the IdentidadeTrabalho that the job-management screen
            // produces when it is popped, and that value is held in trabalho.
            var trabalho = await navigationController.PushAsync<Login.GerenciarTrabalho.ModeloApresentacaoGerenciamentoTrabalho, Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados.IdentidadeTrabalho>(apresentacaoGerenciarTrabalho).WithSync();
        }
    }
}
