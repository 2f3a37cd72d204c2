/*
 * Edits the vehicle application's default configuration for one device as a choice between two
 * flags, IsGuia2DChecked and IsGuia3DChecked. OnRunStarting stores the device identity it
 * receives, asks the bus for that device's record for this application, and sets the flag that
 * matches the stored value. Salvar reads the record again, builds a new configuration from the
 * flags, and either goes back with no change, sends an alteration and goes back, or shows a dialog
 * with the warning. Salvar depends on the device identity stored by OnRunStarting, so a run must
 * start before a save.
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

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo
{
    public class ModeloApresentacaoConfiguracaoAplicativoVeiculo :
        PresentationModelBase<IdentidadeDispositivo, Void>
    {
        private readonly Bus bus;
        private readonly NavigationController navigationController;
        private readonly MessageDialog messageDialog;
        /// <summary>
        /// Always the Veiculo application; paired with the device identity, it addresses the same
        /// record in both the start query and the save.
        /// </summary>
        private readonly IdentidadeAplicativo identidadeAplicativo = FabricaIdentidadeAplicativo.Veiculo;
        /// <summary>
        /// Set only in OnRunStarting and read again by Salvar.
        /// </summary>
        private IdentidadeDispositivo identidadeDispositivo;

        public ModeloApresentacaoConfiguracaoAplicativoVeiculo(
            Bus bus,
            NavigationController navigationController,
            MessageDialog messageDialog, InformacaoHeader informacaoHeader)
        {
            InformacaoHeader = informacaoHeader;
            this.bus = bus;
            this.navigationController = navigationController;
            this.messageDialog = messageDialog;

            ComandoVoltar = new SynchronizedCommand(Voltar);
            ComandoSalvar = new SynchronizedCommand(Salvar);
        }

        public InformacaoHeader InformacaoHeader { get; }

        public ICommand ComandoVoltar { get; set; }

        public ICommand ComandoSalvar { get; set; }

        /// <summary>
        /// Salvar tests this flag first, so if both flags are true the saved value is 1.
        /// </summary>
        public bool IsGuia2DChecked { get; set; }

        public bool IsGuia3DChecked { get; set; }

        protected override async Task OnRunStarting(IdentidadeDispositivo input)
        {
            identidadeDispositivo = input;

            var idDispositivoAplicativo = new IdentidadeDispositivoAplicativo(identidadeDispositivo, identidadeAplicativo);
            var consultaCfg = await bus.Send(new ObterDispositivoAplicativo(identidadeDispositivo, idDispositivoAplicativo));

            // When the query fails or the warning is not OK, no flag is set and the screen opens
            // with the flags' current values.
            if (consultaCfg.TryGetValue(out var dispositivoAplicativo, out var avisoDispApp) &&
                avisoDispApp == AvisosDispositivoAplicativo.OK)
            {
                // Value 1 selects IsGuia2DChecked and value 2 selects IsGuia3DChecked; any other
                // value leaves both flags unchanged.
                if (dispositivoAplicativo!.ConfiguracaoPadrao.Valor == 1)
                {
                    IsGuia2DChecked = true;
                }
                else if (dispositivoAplicativo!.ConfiguracaoPadrao.Valor == 2)
                {
                    IsGuia3DChecked = true;
                }
            }
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        private async Task Voltar() => await navigationController.PopAsync(this);

        /// <summary>
        /// Queries the record again instead of keeping the one read at start, then changes only its
        /// ConfiguracaoPadrao before sending it back.
        /// </summary>
        private async void Salvar()
        {
            var idDispositivoAplicativo = new IdentidadeDispositivoAplicativo(identidadeDispositivo, identidadeAplicativo);
            var consultaCfg = await bus.Send(
                new ObterDispositivoAplicativo(identidadeDispositivo, idDispositivoAplicativo));

            if (consultaCfg.TryGetValue(out var dispositivoAplicativo, out var avisoDispApp) &&
                avisoDispApp == AvisosDispositivoAplicativo.OK)
            {
                // Kept when neither flag is set, so a save with no option chosen compares against
                // and writes this default-constructed configuration.
                var configuracaoAplicativo = new IdentidadeConfiguracaoAplicativo();
                if (IsGuia2DChecked)
                {
                    configuracaoAplicativo = new IdentidadeConfiguracaoAplicativo(identidadeAplicativo, 1);
                }
                else if (IsGuia3DChecked)
                {
                    configuracaoAplicativo = new IdentidadeConfiguracaoAplicativo(identidadeAplicativo, 2);
                }
                // An unchanged choice sends no alteration message and just leaves the screen.
                if (dispositivoAplicativo!.ConfiguracaoPadrao == configuracaoAplicativo)
                {
                    await Voltar();
                    return;
                }

                dispositivoAplicativo.ConfiguracaoPadrao = configuracaoAplicativo;

                var resultDispApp = await
                    bus.Send(new AlterarDispositivoAplicativo(identidadeDispositivo, dispositivoAplicativo));
                // On a non-OK result the dialog shows the warning's name and the screen stays open
                // so the user can retry.
                if (resultDispApp != AvisosDispositivoAplicativo.OK)
                {
                    await messageDialog.ShowAsync(
                        "Dispositivo Aplicativo Nao Alterado", resultDispApp.ToString());
                    return;
                }
                await Voltar();
            }
            else
            {
                // The query itself failed or did not return OK, so nothing is sent and the screen
                // stays open.
                await messageDialog.ShowAsync("Dispositivo Aplicativo Nao Alterado", avisoDispApp.ToString());
            }

        }
    }
}
