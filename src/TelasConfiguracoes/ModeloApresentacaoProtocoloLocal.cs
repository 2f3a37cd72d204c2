/*
 * Drives a settings screen that opens and closes three serial links of the current device session:
 * the device link, Eletronica1 and Eletronica2. When the screen starts, it asks the bus for the
 * session and the device, subscribes to board-registration events and to every event message, and
 * then refreshes the list of ports. Each open or close command sends ConectarRedeEletronica or
 * DesconectarRedeEletronica with the selected port and baud rate, then sets the three PortaStatus
 * properties so that at most one of them reads Aberta. Bound state is changed on the UI
 * synchronization context, and the subscriptions made at start are disposed in OnRunFinishing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Models;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao.Eventos;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using ObterSessaoDoDispositivo = Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.ObterSessaoDoDispositivo;
using AvisosSessaoDoDispositivo = Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.AvisosSessaoDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;
using Solribex.Framework.Infraestrutura.Native;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes
{
    public partial class ModeloApresentacaoProtocoloLocal : PresentationModelBase<Void, Void>
    {
        // monitoring
        [ObservableProperty] public partial string? ConsoleMessages { get; set; }
        [ObservableProperty] public partial System.Windows.Input.ICommand ComandoVoltar { get; set; }
        [ObservableProperty] public partial System.Windows.Input.ICommand ComandoAtualizarPortas { get; set; }
        [ObservableProperty] public partial uint BaudrateSelecionado { get; set; }
        /// <summary>
        /// Filled by AtualizarPortas, which rebuilds it on the UI context from the serial port
        /// names.
        /// </summary>
        public ObservableCollection<string> Ports { get; } = new ObservableCollection<string>();
        /// <summary>
        /// Fixed in the constructor; the selected baud rate defaults to its index 5, which is
        /// 115200.
        /// </summary>
        public Collection<uint> BaudrateList { get; }
        /// <summary>
        /// Status of the Tipo.Dispositivo link: Aberta after Abrir1 succeeds, Fechada after Abrir1
        /// fails validation, and Nenhum otherwise.
        /// </summary>
        [ObservableProperty] public partial PortaStatus PortaDispositivo { get; set; } = PortaStatus.Nenhum;
        /// <summary>
        /// Status of the Eletronica1 link, driven by Abrir2 and Fechar2, and reset to Nenhum when
        /// either of the other links is opened or closed.
        /// </summary>
        [ObservableProperty] public partial PortaStatus PortaElectronica1 { get; set; } = PortaStatus.Nenhum;
        /// <summary>
        /// Status of the Eletronica2 link, driven by Abrir3 and Fechar3, and reset to Nenhum by the
        /// other links the same way.
        /// </summary>
        [ObservableProperty] public partial PortaStatus PortaElectronica2 { get; set; } = PortaStatus.Nenhum;
        /// <summary>
        /// Port used by Abrir1; AtualizarPortas fills it in from the device's NomeRedeEletronica0
        /// when that name is among the listed ports.
        /// </summary>
        [ObservableProperty] public partial string PortaSelecionada1 { get; set; } = string.Empty;
        [ObservableProperty] public partial string PortaSelecionada2 { get; set; } = string.Empty;
        [ObservableProperty] public partial string PortaSelecionada3 { get; set; } = string.Empty;
        /// <summary>
        /// Set just before the connect request is sent, and cleared by the matching Fechar.
        /// </summary>
        [ObservableProperty] public partial bool AbrindoPorta1 { get; set; } = false;
        [ObservableProperty] public partial bool AbrindoPorta2 { get; set; } = false;
        [ObservableProperty] public partial bool AbrindoPorta3 { get; set; } = false;
        /// <summary>
        /// Cleared when any Abrir starts. It is set back to true by a failed connect, by any
        /// Fechar, or by a board-registration event arriving through CapturarPlacaCadastrada.
        /// </summary>
        [ObservableProperty] public partial bool ButtonsEnabled { get; set; } = true;
        [ObservableProperty] public partial bool ShowVoltar { get; set; } = true;
        /// <summary>
        /// Each read of these properties builds a new SynchronizedCommand around the matching
        /// method.
        /// </summary>
        public System.Windows.Input.ICommand ComandoAbrir1 => new SynchronizedCommand(Abrir1);
        public System.Windows.Input.ICommand ComandoFechar1 => new SynchronizedCommand(Fechar1);
        public System.Windows.Input.ICommand ComandoAbrir2 => new SynchronizedCommand(Abrir2);
        public System.Windows.Input.ICommand ComandoFechar2 => new SynchronizedCommand(Fechar2);
        public System.Windows.Input.ICommand ComandoAbrir3 => new SynchronizedCommand(Abrir3);
        public System.Windows.Input.ICommand ComandoFechar3 => new SynchronizedCommand(Fechar3);

        private readonly Bus bus;
        private readonly MessageDialog messageDialog;
        private readonly SynchronizationContext synchronizationContext;
        private readonly SerialPortFactory serialPortFactory;
        /// <summary>
        /// Stays null until OnRunStarting gets a session; every Abrir and Fechar does nothing while
        /// it is null.
        /// </summary>
        private SessaoDoDispositivo? sessaoDoDispositivo;
        /// <summary>
        /// May stay unset when ObterDispositivo fails, so AtualizarPortas checks it for null before
        /// using the configured port names.
        /// </summary>
        private Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados.Dispositivo dispositivo;
        /// <summary>
        /// Holds the bus subscriptions of the current run so they can be released when the run ends
        /// or starts again.
        /// </summary>
        private DisposableContainer? disposable;

        public ModeloApresentacaoProtocoloLocal(
            Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizationContext,
            NavigationController navigationController,
            SerialPortFactory serialPortFactory)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            this.synchronizationContext = synchronizationContext;
            this.serialPortFactory = serialPortFactory;

            BaudrateList = [9600, 14400, 19200, 38400, 57600, 115200, 230400];
            BaudrateSelecionado = BaudrateList[5];

            // Runs AtualizarPortas through Task.Run without awaiting it, so reading the port names
            // happens off the calling thread; the method switches back to the UI context before it
            // touches Ports.
            ComandoAtualizarPortas = new SynchronizedCommand(() => { Task.Run(AtualizarPortas); });
            ComandoVoltar = new SynchronizedCommand(async () => await navigationController.PopAsync(this));
        }

         protected override async Task OnRunStarting(Void input)
        {
            // If the session lookup fails, a dialog is shown and the method returns before any
            // subscription or port refresh, leaving sessaoDoDispositivo null.
            Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consulta = await bus.Send(new ObterSessaoDoDispositivo());
            if (!consulta.TryGetValue(out sessaoDoDispositivo!, out var aviso))
            {
                await messageDialog.ShowAsync("Sessao do Dispositivo fechada", aviso.ToString(), EventLevel.Error);
                return;
            }

            // The session's device identity is passed as both arguments. A failure here shows a
            // dialog but does not return, so the ports are still listed.
            var resultadoObter = await bus.Send(new ObterDispositivo(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, sessaoDoDispositivo.Identidade.IdentidadeDispositivo));
            if (!resultadoObter.TryGetValue(out dispositivo!, out var retorno))
            {
                await messageDialog.ShowAsync("Sessao do Dispositivo fechada", retorno.ToString(), EventLevel.Error);
            }

            // Starts the event log empty for this run.
            ConsoleMessages = string.Empty;

            var disposableContainer = new DisposableContainer();
            // eventos da gestão de placas
            disposableContainer.Add(bus.RegisterEventHandler<TrcBotaoCadastrada>(CapturarPlacaCadastrada));
            // All seven board-registration events go to the same handler, which only re-enables
            // the buttons.
            disposableContainer.Add(bus.RegisterEventHandler<TrcControleCadastrada>(CapturarPlacaCadastrada));
            disposableContainer.Add(bus.RegisterEventHandler<CecControleCadastrada>(CapturarPlacaCadastrada));
            disposableContainer.Add(bus.RegisterEventHandler<GrvTransmissaoCadastrada>(CapturarPlacaCadastrada));
            disposableContainer.Add(bus.RegisterEventHandler<GrvControleCadastrada>(CapturarPlacaCadastrada));
            disposableContainer.Add(bus.RegisterEventHandler<VrpTransmissaoCadastrada>(CapturarPlacaCadastrada));
            disposableContainer.Add(bus.RegisterEventHandler<VrpControleCadastrada>(CapturarPlacaCadastrada));
            //eventos gerais


            disposableContainer.Add(bus.RegisterEventHandler<EventMessage>(CapturaTodosEventos));


            // Releases the subscriptions of any earlier run before keeping the new ones, so a
            // restarted screen does not receive each event twice.
            disposable?.Dispose();
            disposable = disposableContainer;

            // Starts the port refresh without waiting for it; OnRunStarting can finish before
            // Ports is filled.
            ComandoAtualizarPortas.Execute(null);
        }

        protected override Task OnRunFinishing()
        {
            disposable?.Dispose();
            return Task.CompletedTask;
        }

        private async Task AtualizarPortas()
        {
            List<string> listaPortas = new List<string>();
            listaPortas.AddRange(serialPortFactory.GetPortNames());

            // Everything after this point runs on the UI context, because Ports and the
            // selected-port properties are bound.
            await ContextSwitcher.SwitchTo(synchronizationContext);
            Ports.Clear();

            Ports.AddRange(listaPortas);

            if (dispositivo != null)
            {
                // Prefills a slot only when the configured name is among the listed ports;
                // otherwise the slot keeps its previous value. With ports COM1 and COM3, a
                // NomeRedeEletronica0 of "COM3" selects COM3 for slot 1, while a
                // NomeRedeEletronica1 of "COM5" leaves slot 2 as it was.
                if (Ports.Contains(dispositivo.NomeRedeEletronica0))
                {
                    PortaSelecionada1 = dispositivo.NomeRedeEletronica0;
                }

                if (Ports.Contains(dispositivo.NomeRedeEletronica1))
                {
                    PortaSelecionada2 = dispositivo.NomeRedeEletronica1;
                }

                if (Ports.Contains(dispositivo.NomeRedeEletronica2))
                {
                    PortaSelecionada3 = dispositivo.NomeRedeEletronica2;
                }
            }

            // New lines are added at the front, so the log reads newest first.
            ConsoleMessages = "Portas Atualizadas\n" + ConsoleMessages;
        }
        private async Task Abrir1()
        {

            // The request needs a port, a session and a non-zero baud rate. If any is missing, the
            // status is marked Fechada and a prompt is shown.
            if (string.IsNullOrEmpty(PortaSelecionada1) || sessaoDoDispositivo == null || BaudrateSelecionado == 0)
            {
                PortaDispositivo = PortaStatus.Fechada;
                await messageDialog.ShowAsync("Selecione Porta e Baudrate");
                return;
            }
            // Clears the log so it shows only what happens after this connect.
            ConsoleMessages = string.Empty;
            ButtonsEnabled = false;
            AbrindoPorta1 = true;

            // The bus replies with an AvisosSessaoDoDispositivo, and only Nenhum counts as
            // success.
            AvisosSessaoDoDispositivo resultConexao = await bus.Send(new ConectarRedeEletronica(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, new RedeDispositivo(RedeDispositivo.Tipo.Dispositivo), PortaSelecionada1, BaudrateSelecionado, true));
            // On failure, the buttons are re-enabled and the link statuses are left unchanged.
            if (resultConexao != AvisosSessaoDoDispositivo.Nenhum)
            {
                await messageDialog.ShowAsync(resultConexao.ToString());
                ButtonsEnabled = true;
                return;
            }

            // On success, this link reads Aberta and the other two read Nenhum; no disconnect is
            // sent for the other links.
            PortaDispositivo = PortaStatus.Aberta;
            PortaElectronica1 = PortaStatus.Nenhum;
            PortaElectronica2 = PortaStatus.Nenhum;
        }

        private async Task Fechar1()
        {
            if (sessaoDoDispositivo == null)
            {
                return;
            }

            // The buttons are re-enabled before the disconnect is sent, so they are usable while
            // the request is still pending.
            ButtonsEnabled = true;
            AbrindoPorta1 = false;

            AvisosSessaoDoDispositivo resultConexao = await bus.Send(new DesconectarRedeEletronica(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, new RedeDispositivo(RedeDispositivo.Tipo.Dispositivo)));
            if (resultConexao != AvisosSessaoDoDispositivo.Nenhum)
            {
                await messageDialog.ShowAsync(resultConexao.ToString());
                ButtonsEnabled = true;
            }

            // All three statuses go back to Nenhum, even when the disconnect replied with a
            // warning.
            PortaDispositivo = PortaStatus.Nenhum;
            PortaElectronica1 = PortaStatus.Nenhum;
            PortaElectronica2 = PortaStatus.Nenhum;
        }

        /// <summary>
        /// Same flow as Abrir1, for the Eletronica1 link and PortaSelecionada2.
        /// </summary>
        private async Task Abrir2()
        {
            if (string.IsNullOrEmpty(PortaSelecionada2) || sessaoDoDispositivo == null || BaudrateSelecionado == 0)
            {
                PortaElectronica1 = PortaStatus.Fechada;
                await messageDialog.ShowAsync("Selecione Porta e Baudrate");
                return;
            }
            ConsoleMessages = string.Empty;
            ButtonsEnabled = false;
            AbrindoPorta2 = true;

            AvisosSessaoDoDispositivo resultConexao = await bus.Send(new ConectarRedeEletronica(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, new RedeDispositivo(RedeDispositivo.Tipo.Eletronica1), PortaSelecionada2, BaudrateSelecionado, true));
            if (resultConexao != AvisosSessaoDoDispositivo.Nenhum)
            {
                await messageDialog.ShowAsync(resultConexao.ToString());
                ButtonsEnabled = true;
                return;
            }

            PortaDispositivo = PortaStatus.Nenhum;
            PortaElectronica1 = PortaStatus.Aberta;
            PortaElectronica2 = PortaStatus.Nenhum;
        }

        /// <summary>
        /// Same flow as Fechar1, for the Eletronica1 link.
        /// </summary>
        private async Task Fechar2()
        {
            if (sessaoDoDispositivo == null)
            {
                return;
            }

            ButtonsEnabled = true;
            AbrindoPorta2 = false;

            AvisosSessaoDoDispositivo resultConexao = await bus.Send(new DesconectarRedeEletronica(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, new RedeDispositivo(RedeDispositivo.Tipo.Eletronica1)));
            if (resultConexao != AvisosSessaoDoDispositivo.Nenhum)
            {
                await messageDialog.ShowAsync(resultConexao.ToString());
                ButtonsEnabled = true;
            }

            PortaDispositivo = PortaStatus.Nenhum;
            PortaElectronica1 = PortaStatus.Nenhum;
            PortaElectronica2 = PortaStatus.Nenhum;
        }

        /// <summary>
        /// Same flow as Abrir1, for the Eletronica2 link and PortaSelecionada3.
        /// </summary>
        private async Task Abrir3()
        {
            if (string.IsNullOrEmpty(PortaSelecionada3) || sessaoDoDispositivo == null || BaudrateSelecionado == 0)
            {
                PortaElectronica2 = PortaStatus.Fechada;
                await messageDialog.ShowAsync("Selecione Porta e Baudrate");
                return;
            }
            ConsoleMessages = string.Empty;
            ButtonsEnabled = false;
            AbrindoPorta3 = true;

            AvisosSessaoDoDispositivo resultConexao = await bus.Send(new ConectarRedeEletronica(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, new RedeDispositivo(RedeDispositivo.Tipo.Eletronica2), PortaSelecionada3, BaudrateSelecionado, true));
            if (resultConexao != AvisosSessaoDoDispositivo.Nenhum)
            {
                await messageDialog.ShowAsync(resultConexao.ToString());
                ButtonsEnabled = true;
                return;
            }

            PortaDispositivo = PortaStatus.Nenhum;
            PortaElectronica1 = PortaStatus.Nenhum;
            PortaElectronica2 = PortaStatus.Aberta;
        }

        /// <summary>
        /// Same flow as Fechar1, for the Eletronica2 link.
        /// </summary>
        private async Task Fechar3()
        {
            if (sessaoDoDispositivo == null)
            {
                return;
            }

            ButtonsEnabled = true;
            AbrindoPorta3 = false;

            AvisosSessaoDoDispositivo resultConexao = await bus.Send(new DesconectarRedeEletronica(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, new RedeDispositivo(RedeDispositivo.Tipo.Eletronica2)));
            if (resultConexao != AvisosSessaoDoDispositivo.Nenhum)
            {
                await messageDialog.ShowAsync(resultConexao.ToString());
                ButtonsEnabled = true;
            }

            PortaDispositivo = PortaStatus.Nenhum;
            PortaElectronica1 = PortaStatus.Nenhum;
            PortaElectronica2 = PortaStatus.Nenhum;
        }


        /// <summary>
        /// Runs for each board-registration event and switches to the UI context before setting the
        /// bound ButtonsEnabled.
        /// </summary>
        private async Task CapturarPlacaCadastrada(EventMessage notification, CancellationToken cancellationtoken)
        {
            await ContextSwitcher.SwitchTo(synchronizationContext);
            ButtonsEnabled = true;
        }

        private async Task CapturaTodosEventos(EventMessage notification, CancellationToken cancellationtoken)
        {
            // Keeps the last dot-separated part of the event's text. For example,
            // "A.B.StatusSincronizacaoAtualizado" gives "StatusSincronizacaoAtualizado", and text
            // with no dot is kept whole.
            string[] partes = notification.ToString()!.Split('.');
            string message = partes[partes.Length - 1];
            // Synchronization-status events are dropped here, before the context switch, so they
            // never reach the log.
            if (message == "StatusSincronizacaoAtualizado") return;
            // The log is bound, so it is read and written on the UI context.
            await ContextSwitcher.SwitchTo(synchronizationContext);
            ConsoleMessages = message + "\n" + ConsoleMessages;
        }


    }
}
