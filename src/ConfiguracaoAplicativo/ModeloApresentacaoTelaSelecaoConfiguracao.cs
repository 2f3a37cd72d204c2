/*
 * Shows a menu screen whose title comes from the run input and whose four commands all close it.
 * Each command pops the screen with its own BotaoClickado value, so the screen that pushed it
 * learns which button was pressed and chooses what to open next.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo
{
    /// <summary>
    /// Result of the selection screen; there is one value for each of its four commands.
    /// </summary>
    public enum BotaoClickado
    {

        Voltar,

        ConfigurarAplicativo,

        Placa,

        Protocolo
    }
    public class ModeloApresentacaoTelaSelecaoConfiguracao :
        PresentationModelBase<string, BotaoClickado>
    {
        private readonly NavigationController navigationController;
        public ModeloApresentacaoTelaSelecaoConfiguracao(
       NavigationController navigationController, InformacaoHeader informacaoHeader)
        {
            InformacaoHeader = informacaoHeader;
            this.navigationController = navigationController;
            ComandoVoltar = new SynchronizedCommand(Voltar);
            BtnConfigurarAplicativo = new SynchronizedCommand(FuncaoBtnConfigurarAplicativo);
            BtnPlaca = new SynchronizedCommand(FuncaoBtnPlaca);
            BtnProtocolo = new SynchronizedCommand(FuncaoBtnProtocolo);
        }

        public InformacaoHeader InformacaoHeader { get; }

        public ICommand ComandoVoltar { get; set; }

        public ICommand BtnConfigurarAplicativo { get; set; }

        public ICommand BtnPlaca { get; set; }

        public ICommand BtnProtocolo { get; set; }

        public string TituloConfigurar { get; set; }
        /// <summary>
        /// The input is used only as the displayed title.
        /// </summary>
        protected override Task OnRunStarting(string input)
        {
            TituloConfigurar = input;
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Going back also returns a value, Voltar, so the caller can tell it apart from the three
        /// choices.
        /// </summary>
        private async void Voltar() => await navigationController.PopAsync(this, BotaoClickado.Voltar);

        private async void FuncaoBtnConfigurarAplicativo() => await navigationController.PopAsync(this, BotaoClickado.ConfigurarAplicativo);

        private async void FuncaoBtnPlaca() => await navigationController.PopAsync(this, BotaoClickado.Placa);

        private async void FuncaoBtnProtocolo() => await navigationController.PopAsync(this, BotaoClickado.Protocolo);
    }
}
