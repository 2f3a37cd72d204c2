/*
 * Drives the screen that creates or edits one field record and its farm, contour and area.
 * OnRunStarting loads the farm list, the field when an identity is passed in, and the device
 * information, all through the bus. It then wires the commands, starts the clock timer and
 * subscribes to the created and altered events. Loading a contour computes hectares, and
 * ValidarCampos enables saving. Salvar sends a create or an alter command, depending on whether an
 * identity was loaded. Success popups come back from the bus events. Destroi releases the popup
 * listeners, subscriptions and timer.
 */
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Eventos;
namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarTalhao
{
    /// <summary>
    /// The input is a field identity, and a null input opens the screen for a new field. GoBack
    /// pops this model through the navigation controller.
    /// </summary>
    public class ModeloApresentacaoCadastroTalhao : Presentation.View.UseCase.PresentationModelBase<Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.IdentidadeTalhao, Void>, IDisposable
    {
        /// <summary>
        /// The bus carries the farm, field and device queries and the create and alter commands.
        /// The two event registrations are also made on it.
        /// </summary>
        private readonly Framework.Aplicacao.Messaging.Bus bus;

        private readonly Presentation.View.NavigationController navigationController;
        /// <summary>
        /// The timer callback posts to this context, and the bus event handlers switch to it, so
        /// property changes from those paths are raised on it.
        /// </summary>
        private readonly System.Threading.SynchronizationContext synchronizationContext;
        private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;
        /// <summary>
        /// Created in OnRunStarting to hold the two bus registrations. It is null before that,
        /// which is why Destroi uses a null-conditional call.
        /// </summary>
        private DisposableContainer disposable;
        /// <summary>
        /// Stays null until OnRunStarting creates it.
        /// </summary>
        private System.Threading.Timer timer;

        /// <summary>
        /// Sets display defaults only; nothing is sent on the bus until the run starts.
        /// GeoPoligonos starts empty, so CarregarArquivos shows its warning until polygons are
        /// assigned.
        /// </summary>
        public ModeloApresentacaoCadastroTalhao(Framework.Aplicacao.Messaging.Bus bus, Presentation.View.NavigationController navigationController,
            System.Threading.SynchronizationContext synchronizationContext, ModeloApresentacaoConfig modeloApresentacaoConfig)
        {
            this.bus = bus;
            this.navigationController = navigationController;
            this.synchronizationContext = synchronizationContext;
            this.modeloApresentacaoConfig = modeloApresentacaoConfig;

            TituloCadastro = "Novo Talhão";
            PopupMensagem = string.Empty;
            PopupTitle = "Atenção";

            RegistroTalhao = new();
            Agora = DateTime.Now;

            GeoPoligonos = Array.Empty<Mathematics.Model.Geographic.GeoPolygon2D>();
            ArquivoContorno = "Selecione o arquivo";

            CurrentTime = DateTime.Now;
        }

        /// <summary>
        /// Every setter in this class follows one pattern. It compares the new value with the
        /// stored one and returns early when they match, so PropertyChanged fires only on a real
        /// change. Strings are compared ordinally and reference types with Equals. Processando is
        /// set true by OnRunStarting and Salvar, and ShowMessage sets it back to false.
        /// </summary>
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
        /// <summary>
        /// Set by ShowMessage and true only for the success popups raised from the bus event
        /// handlers. Nothing in this class reads it back.
        /// </summary>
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

        /// <summary>
        /// This and the other three commands stay null until OnRunStarting assigns them, after all
        /// loading is done.
        /// </summary>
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

        public System.Windows.Input.ICommand ComandoLimpar
        {
            get => emMemoriaComandoLimpar;
            set
            {
                if (Equals(emMemoriaComandoLimpar, value))
                    return;

                emMemoriaComandoLimpar = value;

                OnPropertyChanged(nameof(ComandoLimpar));
            }
        }

        public System.Windows.Input.ICommand ComandoCarregarArquivos
        {
            get => emMemoriaComandoCarregarArquivos;
            set
            {
                if (Equals(emMemoriaComandoCarregarArquivos, value))
                    return;

                emMemoriaComandoCarregarArquivos = value;

                OnPropertyChanged(nameof(ComandoCarregarArquivos));
            }
        }

        /// <summary>
        /// The edit path copies individual values into this instance instead of replacing it.
        /// Salvar reads Nome, Descricao, Tamanho and LinhaAB from it.
        /// </summary>
        public Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.Talhao RegistroTalhao
        {
            get => emMemoriaRegistroTalhao;
            set
            {
                if (Equals(emMemoriaRegistroTalhao, value))
                    return;

                emMemoriaRegistroTalhao = value;

                OnPropertyChanged(nameof(RegistroTalhao));
            }
        }

        /// <summary>
        /// Assigned only when the farm query succeeds with at least one record. Otherwise it stays
        /// null, which the farm lookup in OnRunStarting tolerates with a null-conditional call.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.Fazenda> ListaFazenda
        {
            get => emMemoriaListaFazenda;
            private set
            {
                if (Equals(emMemoriaListaFazenda, value))
                    return;

                emMemoriaListaFazenda = value;

                OnPropertyChanged(nameof(ListaFazenda));
            }
        }

        /// <summary>
        /// Required by both ValidarCampos and Salvar. Its Identidade becomes the farm part of a new
        /// field's identity.
        /// </summary>
        public Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.Fazenda FazendaSelecionada
        {
            get => emMemoriaFazendaSelecionada;
            set
            {
                if (Equals(emMemoriaFazendaSelecionada, value))
                    return;

                emMemoriaFazendaSelecionada = value;

                OnPropertyChanged(nameof(FazendaSelecionada));
            }
        }

        public bool IsOnline
        {
            get => emMemoriaIsOnline;
            set
            {
                if (emMemoriaIsOnline == value)
                    return;

                emMemoriaIsOnline = value;

                OnPropertyChanged(nameof(IsOnline));
            }
        }

        public DateTime Agora
        {
            get => emMemoriaAgora;
            set
            {
                if (DateTime.Equals(emMemoriaAgora, value))
                    return;

                emMemoriaAgora = value;

                OnPropertyChanged(nameof(Agora));
            }
        }

        /// <summary>
        /// Nullable, so the setter compares with Nullable.Equals. CalcularHectares returns early
        /// when it is null, and Salvar substitutes GeoPolygon2D.Zero.
        /// </summary>
        public Mathematics.Model.Geographic.GeoPolygon2D? Contorno
        {
            get => emMemoriaContorno;
            set
            {
                if (Nullable.Equals(emMemoriaContorno, value))
                    return;

                emMemoriaContorno = value;

                OnPropertyChanged(nameof(Contorno));
            }
        }

        /// <summary>
        /// CarregarArquivos uses only the element at index 0.
        /// </summary>
        public Mathematics.Model.Geographic.GeoPolygon2D[] GeoPoligonos
        {
            get => emMemoriaGeoPoligonos;
            set
            {
                if (Equals(emMemoriaGeoPoligonos, value))
                    return;

                emMemoriaGeoPoligonos = value;

                OnPropertyChanged(nameof(GeoPoligonos));
            }
        }

        /// <summary>
        /// The area is kept as text, formatted and parsed with
        /// CultureInfo.DefaultThreadCurrentCulture. If that property is null, formatting and
        /// parsing fall back to the current culture. Example: 12.35 reads "12,35" under a
        /// comma-decimal culture.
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
            }
        }

        /// <summary>
        /// CarregarArquivos copies this into ArquivoContorno once polygons are present.
        /// </summary>
        public string NomeArquivoShape
        {
            get => emMemoriaNomeArquivoShape;
            set
            {
                if (string.Equals(emMemoriaNomeArquivoShape, value, System.StringComparison.Ordinal))
                    return;

                emMemoriaNomeArquivoShape = value;

                OnPropertyChanged(nameof(NomeArquivoShape));
            }
        }

        public string ArquivoContorno
        {
            get => emMemoriaArquivoContorno;
            set
            {
                if (string.Equals(emMemoriaArquivoContorno, value, System.StringComparison.Ordinal))
                    return;

                emMemoriaArquivoContorno = value;

                OnPropertyChanged(nameof(ArquivoContorno));
            }
        }

        /// <summary>
        /// The setter also raises ButtonTrashColor, because that property is computed from this
        /// flag and has no setter of its own.
        /// </summary>
        public bool ArquivoValido
        {
            get => emMemoriaArquivoValido;
            set
            {
                if (emMemoriaArquivoValido == value)
                    return;

                emMemoriaArquivoValido = value;

                OnPropertyChanged(nameof(ButtonTrashColor));
                OnPropertyChanged(nameof(ArquivoValido));
            }
        }

        /// <summary>
        /// Returns one of two color strings chosen by ArquivoValido.
        /// </summary>
        public string ButtonTrashColor => ArquivoValido ? "#FF575D" : "#66FF575D";

        /// <summary>
        /// Written only by ValidarCampos.
        /// </summary>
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

        /// <summary>
        /// Refreshed by the timer through the synchronization context.
        /// </summary>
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

        /// <summary>
        /// While this is null, Salvar returns without doing anything. Its Identidade is sent with
        /// both the create and the alter command.
        /// </summary>
        private Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados.InformacoesDispositivo InformacaoDispositivo
        {
            get => emMemoriaInformacaoDispositivo;
            set
            {
                if (emMemoriaInformacaoDispositivo == value)
                    return;

                emMemoriaInformacaoDispositivo = value;

                OnPropertyChanged(nameof(InformacaoDispositivo));
            }
        }

        /// <summary>
        /// Null means Salvar creates a new field, and a value means it alters one. It is set only
        /// when the field lookup in OnRunStarting succeeds.
        /// </summary>
        private Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.IdentidadeTalhao IdentidadeTalhao
        {
            get => emMemoriaIdentidadeTalhao;
            set
            {
                if (emMemoriaIdentidadeTalhao == value)
                    return;

                emMemoriaIdentidadeTalhao = value;

                OnPropertyChanged(nameof(IdentidadeTalhao));
            }
        }

        #region Disposable

        /// <summary>
        /// Runs Destroi, so popup listeners, bus subscriptions and the clock timer are released.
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
        System.Windows.Input.ICommand emMemoriaComandoLimpar;
        System.Windows.Input.ICommand emMemoriaComandoCarregarArquivos;
        Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.Talhao emMemoriaRegistroTalhao;
        System.Collections.ObjectModel.ReadOnlyCollection<Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.Fazenda> emMemoriaListaFazenda;
        Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados.Fazenda emMemoriaFazendaSelecionada;
        bool emMemoriaIsOnline;
        DateTime emMemoriaAgora;
        Mathematics.Model.Geographic.GeoPolygon2D? emMemoriaContorno;
        Mathematics.Model.Geographic.GeoPolygon2D[] emMemoriaGeoPoligonos;
        string emMemoriaHectares;
        string emMemoriaNomeArquivoShape;
        string emMemoriaArquivoContorno;
        bool emMemoriaArquivoValido;
        bool emMemoriaBotaoSalvarHabilitado;
        DateTime emMemoriaCurrentTime;
        Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados.InformacoesDispositivo emMemoriaInformacaoDispositivo;
        Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.IdentidadeTalhao emMemoriaIdentidadeTalhao;

        /// <summary>
        /// Raised by ShowMessage after the popup properties are set. Destroi clears it, dropping
        /// every listener.
        /// </summary>
        public event EventHandler ShowMessageEvent;

        #endregion

        #region Metodos

        /// <summary>
        /// Converts the contour to UTM and takes its area. It converts that area to hectares and
        /// rounds to two decimals with Math.Round's default to-even mode. Example: 12.3456 ha
        /// becomes 12.35 and is then formatted as text.
        /// </summary>
        public void CalcularHectares()
        {
            if (Contorno is null) return;

            var hectares = Mathematics.Model.Dimensions.Area.Conversion.ToHectare(Mathematics.Model.Geographic.UtmConversions.ToUtm(Contorno.Value).Area());
            Hectares = Math.Round(hectares.Value, 2).ToString(System.Globalization.CultureInfo.DefaultThreadCurrentCulture);
            // A computed area counts as a valid file, so validation is rerun to update the save
            // button.
            ArquivoValido = true;
            ValidarCampos();
        }

        /// <summary>
        /// Releases the timer, subscriptions and listeners before popping, so none of them fire
        /// while the page is leaving.
        /// </summary>
        public async Task GoBack()
        {
            Destroi();

            await navigationController.PopAsync<Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.IdentidadeTalhao>(this)
                .WithSync();
        }

        public void ValidarCampos()
        {
            // Name and description each need at least 3 characters, and a farm must be selected.
            // Example: Nome "AB" makes this false even when everything else is filled.
            var naoVazio = (!string.IsNullOrEmpty(RegistroTalhao.Nome) && !string.IsNullOrEmpty(RegistroTalhao.Descricao) && RegistroTalhao.Nome.Length >= 3 && RegistroTalhao.Descricao.Length >= 3 && FazendaSelecionada is not null);

            // Empty text and the literal "0" are rejected directly. Text that fails to parse, such
            // as "abc", is rejected by TryParse. A parsed value such as "0,0" is rejected by the >
            // 0 check.
            bool areaInformada =
              !string.IsNullOrEmpty(Hectares)
              && Hectares != "0"
              && double.TryParse(Hectares, System.Globalization.CultureInfo.DefaultThreadCurrentCulture, out var hectares)
              && hectares > 0;

            BotaoSalvarHabilitado = naoVazio && areaInformada;
        }

        #endregion

        #region Override               

        /// <summary>
        /// Nothing needs finishing when the run ends.
        /// </summary>
        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The order matters: the farms load first because the edit branch matches the field's farm
        /// against ListaFazenda. A failed query shows a popup, which clears Processando, but the
        /// method still continues to the later steps.
        /// </summary>
        protected override async Task OnRunStarting(Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.IdentidadeTalhao input)
        {
            Processando = true;
            // Asks for page 1 with a page size of short.MaxValue (32767), so a single page holds
            // up to that many farms.
            var comandoListaFazenda = new Maquina.Mensagens.ModuloCapacidade.Fazendas.ConsultarFazendas(null, new Framework.Modelo.Consulta.PaginaSolicitada(1, short.MaxValue));
            var resultadoListaFazenda = await bus.Send(comandoListaFazenda).WithSync();
            if (resultadoListaFazenda.IsFailure) await ShowMessage($"Erro ao retornar Lista de Fazendas: {resultadoListaFazenda.Value} (1)", Maquina.Mensagens.ModuloCapacidade.Fazendas.AvisosFazenda.NenhumaFazendaExistente.mensagem).WithSync();
            else if (resultadoListaFazenda.IsSuccess && resultadoListaFazenda.Value.Registros.Length > 0) ListaFazenda = resultadoListaFazenda.Value.Registros.AsReadOnly();

            // With a null input the screen keeps the "Novo Talhão" title and IdentidadeTalhao
            // stays null.
            if (input is not null)
            {
                var comandoBuscaTalhao = new Maquina.Mensagens.ModuloCapacidade.Talhoes.ConsultarTalhao(input);
                var resultadoBuscaTalhao = await bus.Send(comandoBuscaTalhao).WithSync();
                if (resultadoBuscaTalhao.IsFailure) await ShowMessage($"Erro ao retornar Talhão: {resultadoBuscaTalhao.Value} (2)", Maquina.Mensagens.ModuloCapacidade.Fazendas.AvisosFazenda.NenhumaFazendaExistente.mensagem).WithSync();
                else
                {
                    IdentidadeTalhao = resultadoBuscaTalhao.Value.Identidade;
                    var registro = resultadoBuscaTalhao.Value.Registro;
                    TituloCadastro = "Editar Talhão";
                    RegistroTalhao.Nome = registro.Nome;
                    RegistroTalhao.Descricao = registro.Descricao;
                    RegistroTalhao.LinhaAB = registro.LinhaAB;
                    RegistroTalhao.DataCriacao = registro.DataCriacao;
                    Contorno = registro.Contorno;
                    // The stored size is formatted without rounding, unlike the computed area in
                    // CalcularHectares.
                    Hectares = registro.Tamanho.Value.ToString(System.Globalization.CultureInfo.DefaultThreadCurrentCulture);
                    // Matches the field's farm identity against the loaded list. If it is not
                    // found, or no farm was loaded, no farm is selected.
                    FazendaSelecionada = ListaFazenda?.FirstOrDefault(f => f.Identidade == registro.Identidade.IdentidadeFazenda);
                }
            }

            // The device information must load for Salvar to do anything, because Salvar returns
            // early while it is null.
            var comandoInformacaoDispositivo = new Maquina.Mensagens.ModuloCapacidade.Dispositivos.ConsultarInformacoesDispositivo();
            var resultInformacaoDispositivo = await bus.Send(comandoInformacaoDispositivo).WithSync();
            if (resultInformacaoDispositivo.IsFailure) await ShowMessage($"Erro ao obter informações do Dispositivo: {resultInformacaoDispositivo.Value} (2)", Maquina.Mensagens.ModuloCapacidade.Fazendas.AvisosFazenda.NenhumaFazendaExistente.mensagem).WithSync();
            else
            {
                InformacaoDispositivo = resultInformacaoDispositivo.Value;
            }

            // Limpar and CarregarArquivos are synchronous. GoBack and Salvar are wrapped in async
            // lambdas.
            ComandoLimpar = Presentation.View.Commands.ComandoSimples.Executar(Limpar);
            ComandoCarregarArquivos = Presentation.View.Commands.ComandoSimples.Executar(CarregarArquivos);
            ComandoVoltar = Presentation.View.Commands.ComandoSimples.Executar(async () => await GoBack());
            ComandoSalvar = Presentation.View.Commands.ComandoSimples.Executar(async () => await Salvar());

            // The first tick fires at once (due time 0), then every 5000 ms. The callback runs on
            // a thread-pool thread and posts the new time to the captured synchronization context.
            timer = new(TimerElapsed, null, 0, 5000);
            GC.SuppressFinalize(this);
            disposable = new();
            // Both registrations are added to the container, so disposing it in Destroi removes
            // them together.
            bus.Register<TalhaoCadastrado>(OnCapturarCadastro).DisposeWith(disposable);
            bus.Register<TalhaoAlterado>(OnCapturarAlteracao).DisposeWith(disposable);

            // Clears the busy state set at the start of the method. A ShowMessage call during
            // loading has already cleared it.
            Processando = false;
        }

        /// <summary>
        /// Runs the base disposal first, then releases this model's own listeners, subscriptions
        /// and timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Destroi();

            GC.SuppressFinalize(this); 
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The timer callback runs on a thread-pool thread. Post queues the assignment, so
        /// CurrentTime and its change notification run on the captured context.
        /// </summary>
        private void TimerElapsed(object state)
        {
            synchronizationContext.Post(_ => CurrentTime = DateTime.Now, null);
        }

        /// <summary>
        /// Resets only the contour and area state. It does not call ValidarCampos, so
        /// BotaoSalvarHabilitado keeps whatever value it had before.
        /// </summary>
        private void Limpar()
        {
            ArquivoContorno = "Selecione o arquivo";
            ArquivoValido = false;
            Hectares = string.Empty;
            Contorno = null;
        }

        /// <summary>
        /// The polygons and NomeArquivoShape must already be assigned by whoever sets those
        /// properties. When the list is empty, the warning popup is shown and no state changes.
        /// </summary>
        private void CarregarArquivos()
        {
            if (GeoPoligonos.Length == 0)
            {
                ShowMessage("Arquivo de Contorno não foi carregado.");
            }
            else
            {
                ArquivoContorno = NomeArquivoShape;
                Contorno = GeoPoligonos[0];
                CalcularHectares();
            }
        }

        /// <summary>
        /// Returns silently when the record or the device information is missing. It then checks
        /// the farm, the name length and the area in that order, stopping at the first failure with
        /// a popup. Unlike ValidarCampos, it does not check the description.
        /// </summary>
        private async Task Salvar()
        {
            if (RegistroTalhao is null || InformacaoDispositivo == null) return;

            if (FazendaSelecionada is null)
            {
                await ShowMessage("Selecione a Fazenda", "Validação de dados").WithSync();
                return;
            }

            if (string.IsNullOrEmpty(RegistroTalhao.Nome) || RegistroTalhao.Nome.Length < 3)
            {
                await ShowMessage("Informe o nome do Talhão (min. 3 letras).", "Validação de dados").WithSync();
                return;
            }

            if (string.IsNullOrEmpty(Hectares) || !double.TryParse(Hectares, System.Globalization.CultureInfo.DefaultThreadCurrentCulture, out var hectares) || hectares <= 0)
            {
                await ShowMessage("Informe os Hectares, valor deve ser maior do que 0.", "Validação de dados").WithSync();
                return;
            }

            Processando = true;
            // The parsed area is written into the record before the branch, so both the create and
            // alter commands carry it.
            RegistroTalhao.Tamanho = new Mathematics.Model.Dimensions.Area.Hectare(hectares);

            // Whether an identity was loaded in OnRunStarting decides between the create and the
            // alter path.
            if (IdentidadeTalhao == null)
            {
                // Builds a fresh identity from the selected farm with 0 as the second argument.
                var identidade = new Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.IdentidadeTalhao(FazendaSelecionada.Identidade, 0);
                // A new field gets GeoPolyLine2D.Zero as its line. The alter path instead keeps
                // the LinhaAB copied in during loading.
                var registro = new Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.Talhao(identidade, RegistroTalhao.Nome, RegistroTalhao.Descricao, RegistroTalhao.Tamanho, Contorno ?? Mathematics.Model.Geographic.GeoPolygon2D.Zero, Mathematics.Model.Geographic.GeoPolyLine2D.Zero);
                var resultadoCadastro = await bus.Send(new Maquina.Mensagens.ModuloCapacidade.Talhoes.CadastrarTalhao(InformacaoDispositivo.Identidade, registro)).WithSync();

                // Any result other than Executado shows an error. On success nothing happens here,
                // because the success popup comes from the TalhaoCadastrado handler. Processando
                // stays true until some ShowMessage call clears it.
                if (resultadoCadastro != Maquina.Mensagens.ModuloCapacidade.Talhoes.AvisosTalhao.Executado)
                {
                    await ShowMessage($"Erro ao cadastrar talhão : {resultadoCadastro}").WithSync();
                }
            }
            else
            {
                var identidade = IdentidadeTalhao;
                var registro = new Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados.Talhao(identidade, RegistroTalhao.Nome, RegistroTalhao.Descricao, RegistroTalhao.Tamanho, Contorno ?? Mathematics.Model.Geographic.GeoPolygon2D.Zero, RegistroTalhao.LinhaAB);
                var resultadoAlteracao = await bus.Send(new Maquina.Mensagens.ModuloCapacidade.Talhoes.AlterarTalhao(InformacaoDispositivo.Identidade, registro)).WithSync();

                // The same rule applies on the alter path: success is reported by the
                // TalhaoAlterado handler, not here.
                if (resultadoAlteracao != Maquina.Mensagens.ModuloCapacidade.Talhoes.AvisosTalhao.Executado)
                {
                    await ShowMessage($"Erro ao alterar talhão: {resultadoAlteracao}").WithSync();
                }
            }
        }

        /// <summary>
        /// Switches to the captured context before touching bound properties. It then shows the
        /// success popup with goBack set to true.
        /// </summary>
        private async Task OnCapturarCadastro(Maquina.Mensagens.ModuloCapacidade.Talhoes.Eventos.TalhaoCadastrado notification, System.Threading.CancellationToken cancellationToken)
        {
            await synchronizationContext.SwitchTo();
            await ShowMessage("Cadastro realizado com sucesso", "Cadastro Talhão", true).WithSync();
        }

        /// <summary>
        /// Mirrors OnCapturarCadastro for alterations, switching context before setting the popup
        /// properties.
        /// </summary>
        private async Task OnCapturarAlteracao(Maquina.Mensagens.ModuloCapacidade.Talhoes.Eventos.TalhaoAlterado notification, System.Threading.CancellationToken cancellationToken)
        {
            await synchronizationContext.SwitchTo();
            await ShowMessage("Alteração realizada com sucesso", "Alteração Talhão", true).WithSync();
        }        

        /// <summary>
        /// Runs synchronously and returns a completed task. Every popup property is set before the
        /// event is raised, so listeners read the final values. It also clears Processando, so any
        /// popup ends the busy state.
        /// </summary>
        private Task ShowMessage(string mensagem, string title = "Atenção", bool goBack = false)
        {
            Processando = false;
            PopupMensagem = mensagem;
            PopupExecuteGoBack = goBack;
            PopupTitle = title;
            ShowMessageEvent?.Invoke(this, new EventArgs());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses null-conditional calls because the container and timer exist only after
        /// OnRunStarting. It can run from GoBack, Dispose and Dispose(bool).
        /// </summary>
        private void Destroi()
        {
            ShowMessageEvent = null;
            disposable?.Dispose();
            timer?.Dispose();
        }

        #endregion

    }
}
