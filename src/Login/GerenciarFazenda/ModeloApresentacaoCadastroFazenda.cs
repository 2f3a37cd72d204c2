namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarFazenda
{
    /// <summary>
    /// Screen model for creating or editing one farm. The input identity is null for a new farm and
    /// set for an edit, which loads the stored farm first. Save is enabled by ValidarCampos, and the
    /// screen goes back once the server has accepted the save.
    /// </summary>
    public class ModeloApresentacaoCadastroFazenda : Presentation.View.UseCase.PresentationModelBase<Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.IdentidadeFazenda, Void>, IDisposable
    {
        private readonly Framework.Aplicacao.Messaging.Bus bus;

        private readonly Presentation.View.NavigationController navigationController;
        private readonly System.Threading.SynchronizationContext synchronizationContext;
        private System.Threading.Timer timer;

        public ModeloApresentacaoCadastroFazenda(Framework.Aplicacao.Messaging.Bus bus, Presentation.View.NavigationController navigationController,
            System.Threading.SynchronizationContext synchronizationContext)
        {
            this.bus = bus;
            this.navigationController = navigationController;
            this.synchronizationContext = synchronizationContext;

            TituloCadastro = "Nova Fazenda";
            PopupMensagem = string.Empty;
            PopupTitle = "Atenção";
            Nome = string.Empty;
            Hectares = string.Empty;

            // Set here so the clock shows a value before the timer's first tick.
            CurrentTime = DateTime.Now;
        }

        public bool Processando
        {
            get => emMemoriaProcessando;
            set
            {
                if (emMemoriaProcessando == value)
                    return;

                emMemoriaProcessando = value;

                OnPropertyChanged(nameof(Processando));
            }
        }

        public string TituloCadastro
        {
            get => emMemoriaTituloCadastro;
            set
            {
                if (string.Equals(emMemoriaTituloCadastro, value, System.StringComparison.Ordinal))
                    return;

                emMemoriaTituloCadastro = value;

                OnPropertyChanged(nameof(TituloCadastro));
            }
        }

        public string PopupMensagem
        {
            get => emMemoriaPopupMensagem;
            set
            {
                if (string.Equals(emMemoriaPopupMensagem, value, System.StringComparison.Ordinal))
                    return;

                emMemoriaPopupMensagem = value;

                OnPropertyChanged(nameof(PopupMensagem));
            }
        }

        public string PopupTitle
        {
            get => emMemoriaPopupTitle;
            set
            {
                if (string.Equals(emMemoriaPopupTitle, value, System.StringComparison.Ordinal))
                    return;

                emMemoriaPopupTitle = value;

                OnPropertyChanged(nameof(PopupTitle));
            }
        }

        public bool PopupExecuteGoBack
        {
            get => emMemoriaPopupExecuteGoBack;
            set
            {
                if (emMemoriaPopupExecuteGoBack == value)
                    return;

                emMemoriaPopupExecuteGoBack = value;

                OnPropertyChanged(nameof(PopupExecuteGoBack));
            }
        }

        public System.Windows.Input.ICommand ComandoSalvar
        {
            get => emMemoriaComandoSalvar;
            set
            {
                if (Equals(emMemoriaComandoSalvar, value))
                    return;

                emMemoriaComandoSalvar = value;

                OnPropertyChanged(nameof(ComandoSalvar));
            }
        }

        public System.Windows.Input.ICommand ComandoVoltar
        {
            get => emMemoriaComandoVoltar;
            set
            {
                if (Equals(emMemoriaComandoVoltar, value))
                    return;

                emMemoriaComandoVoltar = value;

                OnPropertyChanged(nameof(ComandoVoltar));
            }
        }

        /// <summary>
        /// The farm's name; each change checks the fields again.
        /// </summary>
        public string Nome
        {
            get => emMemoriaNome;
            set
            {
                if (string.Equals(emMemoriaNome, value, System.StringComparison.Ordinal))
                    return;

                emMemoriaNome = value;

                OnPropertyChanged(nameof(Nome));
                ValidarCampos();
            }
        }

        /// <summary>
        /// The farm's size as typed, read with DefaultThreadCurrentCulture; each change checks the
        /// fields again.
        /// </summary>
        public string Hectares
        {
            get => emMemoriaHectares;
            set
            {
                if (string.Equals(emMemoriaHectares, value, System.StringComparison.Ordinal))
                    return;

                emMemoriaHectares = value;

                OnPropertyChanged(nameof(Hectares));
                ValidarCampos();
            }
        }

        public bool BotaoSalvarHabilitado
        {
            get => emMemoriaBotaoSalvarHabilitado;
            set
            {
                if (emMemoriaBotaoSalvarHabilitado == value)
                    return;

                emMemoriaBotaoSalvarHabilitado = value;

                OnPropertyChanged(nameof(BotaoSalvarHabilitado));
            }
        }

        public DateTime CurrentTime
        {
            get => emMemoriaCurrentTime;
            private set
            {
                if (DateTime.Equals(emMemoriaCurrentTime, value))
                    return;

                emMemoriaCurrentTime = value;

                OnPropertyChanged(nameof(CurrentTime));
            }
        }

        private Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados.InformacoesDispositivo InformacaoDispositivo { get; set; }

        /// <summary>
        /// Null while creating a new farm. Set only after an existing farm has been loaded, and
        /// then it is what makes Salvar send an update.
        /// </summary>
        private Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.Fazenda FazendaCarregada { get; set; }

        #region Disposable

        /// <summary>
        /// Runs Destroi, so popup listeners and the clock timer are released.
        /// </summary>
        public void Dispose()
        {
            Destroi();
        }

        #endregion

        #region Propriedades

        bool emMemoriaProcessando;
        string emMemoriaTituloCadastro;
        string emMemoriaPopupMensagem;
        string emMemoriaPopupTitle;
        bool emMemoriaPopupExecuteGoBack;
        System.Windows.Input.ICommand emMemoriaComandoSalvar;
        System.Windows.Input.ICommand emMemoriaComandoVoltar;
        string emMemoriaNome;
        string emMemoriaHectares;
        bool emMemoriaBotaoSalvarHabilitado;
        DateTime emMemoriaCurrentTime;

        public event EventHandler ShowMessageEvent;

        #endregion

        #region Metodos

        public async Task GoBack()
        {
            // Tear down before navigating away, so a late timer tick cannot update a screen that
            // is no longer shown.
            Destroi();

            await navigationController.PopAsync(this, default(Void)).WithSync();
        }

        /// <summary>
        /// Save is enabled only when the name has at least 3 characters and Hectares parses to a
        /// positive number.
        /// </summary>
        public void ValidarCampos()
        {
            var nomeInformado = !string.IsNullOrEmpty(Nome) && Nome.Length >= 3;

            bool areaInformada =
              !string.IsNullOrEmpty(Hectares)
              && double.TryParse(Hectares, System.Globalization.CultureInfo.DefaultThreadCurrentCulture, out var hectares)
              && hectares > 0;

            BotaoSalvarHabilitado = nomeInformado && areaInformada;
        }

        #endregion

        #region Override

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override async Task OnRunStarting(Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.IdentidadeFazenda input)
        {
            Processando = true;

            var comandoInformacaoDispositivo = new Maquina.Mensagens.ModuloCapacidade.Dispositivos.ConsultarInformacoesDispositivo();
            var resultInformacaoDispositivo = await bus.Send(comandoInformacaoDispositivo).WithSync();
            if (resultInformacaoDispositivo.IsFailure) await ShowMessage($"Erro ao obter informações do Dispositivo: {resultInformacaoDispositivo.Error} (1)", "Erro", true).WithSync();
            else
            {
                InformacaoDispositivo = resultInformacaoDispositivo.Value;

                // A null input means a new farm. Otherwise the stored farm is loaded and the
                // screen switches to edit mode.
                if (input is not null)
                {
                    var comandoBuscaFazenda = new Maquina.Mensagens.ModuloCapacidade.Fazendas.ObterFazenda(InformacaoDispositivo.Identidade, input);
                    var resultadoBuscaFazenda = await bus.Send(comandoBuscaFazenda).WithSync();
                    if (resultadoBuscaFazenda.IsFailure) await ShowMessage($"Erro ao retornar Fazenda: {resultadoBuscaFazenda.Error} (2)", resultadoBuscaFazenda.Error.mensagem, true).WithSync();
                    else
                    {
                        FazendaCarregada = resultadoBuscaFazenda.Value;
                        TituloCadastro = "Editar Fazenda";
                        Nome = FazendaCarregada.Nome;
                        // Formatted with DefaultThreadCurrentCulture, the same provider TryParse uses
                        // in ValidarCampos and Salvar, so the text parses back.
                        Hectares = FazendaCarregada.Tamanho.Value.ToString(System.Globalization.CultureInfo.DefaultThreadCurrentCulture);
                    }
                }
            }

            // Commands are created only after loading finishes, so they are unavailable while the
            // screen is still starting.
            ComandoVoltar = Presentation.View.Commands.ComandoSimples.Executar(async () => await GoBack());
            ComandoSalvar = Presentation.View.Commands.ComandoSimples.Executar(async () => await Salvar());

            // The first tick fires at once (due time 0), then every 5000 ms.
            timer = new(TimerElapsed, null, 0, 5000);
            GC.SuppressFinalize(this);

            // Cleared only when every step completes. An earlier failure popup has already cleared
            // it through ShowMessage.
            Processando = false;
        }

        /// <summary>
        /// Runs Destroi, so disposing through the base class also releases listeners and the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Destroi();

            GC.SuppressFinalize(this);
        }

        #endregion

        #region Helpers

        private void TimerElapsed(object state)
        {
            synchronizationContext.Post(_ => CurrentTime = DateTime.Now, null);
        }

        private async Task Salvar()
        {
            // Returns silently, with no popup, when the device information failed to load.
            if (InformacaoDispositivo == null) return;

            if (string.IsNullOrEmpty(Nome) || Nome.Length < 3)
            {
                await ShowMessage("Informe o nome da Fazenda (min. 3 letras).", "Validação de dados").WithSync();
                return;
            }

            // Rechecks the same area rule as ValidarCampos, because the text may have changed
            // since the button was enabled.
            if (string.IsNullOrEmpty(Hectares) || !double.TryParse(Hectares, System.Globalization.CultureInfo.DefaultThreadCurrentCulture, out var hectares) || hectares <= 0)
            {
                await ShowMessage("Informe os Hectares, valor deve ser maior do que 0.", "Validação de dados").WithSync();
                return;
            }

            Processando = true;
            var tamanho = new Mathematics.Model.Dimensions.Area.Hectare(hectares);

            Maquina.Mensagens.ModuloCapacidade.Fazendas.AvisosFazenda resultado;
            if (FazendaCarregada == null)
            {
                // A new farm is sent under the device's client with 0 as its number; the server
                // gives it the next free one.
                var identidade = new Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.IdentidadeFazenda(InformacaoDispositivo.IdentidadeCliente, 0);
                var registro = new Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.Fazenda(identidade, Nome, tamanho, null);
                resultado = await bus.Send(new Maquina.Mensagens.ModuloCapacidade.Fazendas.CadastrarFazenda(InformacaoDispositivo.Identidade, registro)).WithSync();

                if (resultado != Maquina.Mensagens.ModuloCapacidade.Fazendas.AvisosFazenda.Nenhum)
                {
                    await ShowMessage($"Erro ao cadastrar fazenda: {resultado}").WithSync();
                    return;
                }
            }
            else
            {
                // An edit keeps the identity and the contour of the loaded farm.
                var registro = FazendaCarregada with { Nome = Nome, Tamanho = tamanho };
                resultado = await bus.Send(new Maquina.Mensagens.ModuloCapacidade.Fazendas.AlterarFazenda(InformacaoDispositivo.Identidade, registro)).WithSync();

                if (resultado != Maquina.Mensagens.ModuloCapacidade.Fazendas.AvisosFazenda.Nenhum)
                {
                    await ShowMessage($"Erro ao alterar fazenda: {resultado}").WithSync();
                    return;
                }
            }

            // The farm list reloads from the FazendaCadastrada or FazendaAlterada event.
            Processando = false;
            await GoBack().WithSync();
        }

        /// <summary>
        /// Shared popup path. It always clears Processando, so any failure message also releases
        /// the busy state. Title, text and the go-back flag are all set before the event is raised.
        /// </summary>
        private Task ShowMessage(string mensagem, string title = "Atenção", bool goBack = false)
        {
            Processando = false;
            PopupMensagem = mensagem;
            PopupExecuteGoBack = goBack;
            PopupTitle = title;
            // Destroi sets this event to null, so after leaving the screen no further popups are
            // raised.
            ShowMessageEvent?.Invoke(this, new EventArgs());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops everything that can call back into this model: popup listeners and the clock
        /// timer.
        /// </summary>
        private void Destroi()
        {
            ShowMessageEvent = null;
            timer?.Dispose();
        }

        #endregion

    }
}
