/*
 * Backs a screen that edits the number and widths of the sections shared by up to four controllers
 * of one device, and writes them back through repositories chosen by application type over the
 * bus. When the model runs, OnRunStarting passes the controller identities to
 * InicializarConfiguracaoSecao, which keeps the first four, loads the device information once and
 * reads the stored sections of the first controller only. Changing the count or the uniform width
 * rebuilds ListSecoes with equal sections, while editing one section's width updates the total
 * through the collection and item change handlers. Changes to the count, nozzle count, uniform
 * width or total turn IsSalvarEnabled on. Saving writes the same width list to every stored
 * controller and raises ReiniciarControlador for each controller whose write does not fail.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Utils;
using System.Collections.ObjectModel;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloPulverizacao.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloIrrigacaoDeMudas.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloIrrigacaoDeMudas.TiposControlador;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes
{
    /// <summary>
    /// Takes the controller identities as run input and produces no result; the same section layout
    /// is applied to every controller passed in, up to four.
    /// </summary>
    public class ModeloApresentacaoConfiguracaoSecao : PresentationModelBase<IdentidadeTipoControlador[], Void>
    {
        private readonly Bus bus;
        private readonly MessageDialog messageDialog;
        private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;
        private readonly ObservableCollection<ConfigSecao> listSecoes;
        /// <summary>
        /// Device information fetched on first initialization and reused afterwards. Its Identidade
        /// is passed as both identity arguments of every repository read and write, so loading and
        /// saving need InicializarConfiguracaoSecao to have run first.
        /// </summary>
        private InformacoesDispositivo informacaoDispositivo;

        /// <summary>
        /// The first controller decides which repository is read when loading, and saving does
        /// nothing while it is null. The other three are only written to on save and stay null when
        /// the input array is shorter.
        /// </summary>
        private IdentidadeTipoControlador identidadeTipoDeControlador;
        private IdentidadeTipoControlador identidadeTipoDeControlador2;
        private IdentidadeTipoControlador identidadeTipoDeControlador3;
        private IdentidadeTipoControlador identidadeTipoDeControlador4;

        /// <summary>
        /// Starting at one, with the width field still zero, makes the constructor's CriarList
        /// build a single section of width 0 before anything is loaded.
        /// </summary>
        private int quantidadeSecoes = 1;
        private int secoes;
        private float larguraSecoesValores;
        private double larguraAplicacao;
        private bool showVoltar = true;
        private ICommand comandoSalvar;
        private ICommand comandoVoltar;

        private bool visualizarCampoQuantidadeBicos;
        private int quantidadeBicos = 1;
        private bool visualizarSemQuantidadeBicos = true;

        /// <summary>
        /// Raised from SalvarMultiIdControlador once per controller whose save did not fail, so one
        /// save covering three controllers can raise it up to three times.
        /// </summary>
        public event Action ReiniciarControlador;

        public ModeloApresentacaoConfiguracaoSecao(
            Bus bus,
            MessageDialog messageDialog,
            InformacaoHeader informacaoHeader,
            ModeloApresentacaoConfig modeloApresentacaoConfig,
            NavigationController navigationController)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            this.modeloApresentacaoConfig = modeloApresentacaoConfig;
            InformacaoHeader = informacaoHeader;
            // Going back pops this model off the navigation stack without writing pending edits.
            ComandoVoltar = new SynchronizedCommand(async () => await navigationController.PopAsync(this).WithSync());
            ComandoSalvar = new SynchronizedCommand(FuncaoSalvar);
            listSecoes = new ObservableCollection<ConfigSecao>();
            // The initial list is built here and OnListSecoesColecaoMudada is attached next, so
            // the handler deals with sections added from then on.
            CriarList();
            ListSecoes.CollectionChanged += OnListSecoesColecaoMudada;
        }

        public InformacaoHeader InformacaoHeader { get; }

        public bool ShowVoltar
        {
            get => showVoltar;
            set
            {
                if (showVoltar == value) return;
                showVoltar = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoSalvar
        {
            get => comandoSalvar;
            set
            {
                if (Equals(comandoSalvar, value)) return;
                comandoSalvar = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoVoltar
        {
            get => comandoVoltar;
            private set
            {
                if (Equals(comandoVoltar, value)) return;
                comandoVoltar = value;
                OnPropertyChanged();
            }
        }

        public int QuantidadeSecoes
        {
            get => quantidadeSecoes;
            set
            {
                if (quantidadeSecoes == value) return;

                // The equality test above runs on the raw value, before clamping. Values below 1
                // become 0 and values above 14 become 14: setting 20 stores 14, and setting -2
                // stores 0, which leaves ListSecoes empty after CriarList.
                if (value < 1)
                {
                    value = 0;
                }
                else if (value > 14)
                {
                    value = 14;
                }

                quantidadeSecoes = value;
                OnPropertyChanged();
                // Rebuilding gives every section the current uniform width, so widths edited
                // section by section are replaced.
                CriarList();
                IsSalvarEnabled = true;
            }
        }

        /// <summary>
        /// Marks the form as changed whenever the nozzle count differs from the current one.
        /// </summary>
        public int QuantidadeBicos
        {
            get => quantidadeBicos;
            set
            {
                if (quantidadeBicos == value) return;
                quantidadeBicos = value;
                OnPropertyChanged();
                IsSalvarEnabled = true;
            }
        }

        public float LarguraSecoes
        {
            get => larguraSecoesValores;
            set
            {
                if (larguraSecoesValores == value) return;
                larguraSecoesValores = value;
                OnPropertyChanged();
                // As with a count change, a new uniform width replaces all sections; three
                // sections at 0.5 become three sections at the new width, and CriarList recomputes
                // the total.
                CriarList();
                IsSalvarEnabled = true;
            }
        }

        public double LarguraAplicacao
        {
            get => larguraAplicacao;
            set
            {
                if (larguraAplicacao == value) return;
                larguraAplicacao = value;
                OnPropertyChanged();
                // The total also moves when a single section's width is edited, so such edits
                // enable saving through this setter.
                IsSalvarEnabled = true;
            }
        }

        /// <summary>
        /// ObterQuantidadeSecoes sets this and VisualizarSemQuantidadeBicos to opposite values; the
        /// nozzle field is shown for the spraying and seedling irrigation types.
        /// </summary>
        public bool VisualizarCampoQuantidadeBicos
        {
            get => visualizarCampoQuantidadeBicos;
            set
            {
                if (visualizarCampoQuantidadeBicos == value) return;
                visualizarCampoQuantidadeBicos = value;
                OnPropertyChanged();
            }
        }

        public bool VisualizarSemQuantidadeBicos
        {
            get => visualizarSemQuantidadeBicos;
            set
            {
                if (visualizarSemQuantidadeBicos == value) return;
                visualizarSemQuantidadeBicos = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ConfigSecao> ListSecoes => listSecoes;

        private bool isSalvarEnabled;
        public bool IsSalvarEnabled
        {
            get => isSalvarEnabled;
            set
            {
                if (isSalvarEnabled == value) return;
                isSalvarEnabled = value;
                OnPropertyChanged();
            }
        }

        public int Secoes
        {
            get => secoes;
            set
            {
                if (secoes == value) return;
                secoes = value;
                OnPropertyChanged();
            }
        }

        public async Task InicializarConfiguracaoSecao(
            IdentidadeTipoControlador[] input)
        {
            // Positions past the fourth are ignored and missing positions set the matching field
            // to null; with an array of two, the third and fourth fields are cleared, so a later
            // run with fewer controllers keeps none of the earlier ones.
            identidadeTipoDeControlador = input.Length >= 1 ? input[0] : null;
            identidadeTipoDeControlador2 = input.Length >= 2 ? input[1] : null;
            identidadeTipoDeControlador3 = input.Length >= 3 ? input[2] : null;
            identidadeTipoDeControlador4 = input.Length >= 4 ? input[3] : null;

            // Device information is fetched only while the field is still null, so later runs of
            // the same model reuse the first result.
            informacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().WithSync();
            await ObterQuantidadeSecoes().WithSync();
        }

        /// <summary>
        /// Loads the stored sections of the first controller only, picking the repository from its
        /// application type; the five branches differ in repository, identity cast and which nozzle
        /// field is shown. When the first controller is null nothing changes, and an unknown type
        /// loads nothing but still recomputes the total and turns saving off.
        /// </summary>
        public async Task ObterQuantidadeSecoes()
        {
            if (identidadeTipoDeControlador is not null)
            {
                if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Fertil)
                {
                    var _resultado = await RepositorioDispositivoControlandoFertil.Obter(
                        bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorFertil)identidadeTipoDeControlador.Valor).WithSync();
                    if (_resultado.TryGetValue(out var _dispositivoAplicacao, out var _avisos))
                    {
                        // Setting the count and the uniform width may each rebuild the list
                        // through CriarList; the list is then cleared and refilled from the stored
                        // widths, so the screen shows the stored values. The count goes through
                        // the 0 to 14 clamp, while the refill follows the stored number of
                        // sections.
                        QuantidadeSecoes = _dispositivoAplicacao.Secoes.Count;
                        // A stored device with no sections loads as an empty list, and the
                        // uniform width for sections added later falls back to one metre.
                        LarguraSecoes = (float)(_dispositivoAplicacao.Secoes.FirstOrDefault()?.Largura.Value ?? 1);
                        VisualizarCampoQuantidadeBicos = false;
                        VisualizarSemQuantidadeBicos = true;
                        ListSecoes.Clear();
                        for (var _i = 0; _i < _dispositivoAplicacao.Secoes.Count; _i++)
                        {
                            // Section numbers start at 1 while the index starts at 0: stored
                            // widths 0.5 and 0.75 give sections (1, 0.5) and (2, 0.75). Each added
                            // item gets its change handler through OnListSecoesColecaoMudada.
                            ListSecoes.Add(new ConfigSecao(_i + 1, (float)_dispositivoAplicacao.Secoes[_i].Largura.Value));
                        }
                    }
                    else
                    {
                        // When the read yields no device, the screen falls back to one section one
                        // metre wide; each setter rebuilds the list only if its value differs from
                        // the current one.
                        QuantidadeSecoes = 1;
                        LarguraSecoes = 1f;
                        VisualizarCampoQuantidadeBicos = false;
                        VisualizarSemQuantidadeBicos = true;
                    }
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo)
                {
                    var _resultado = await RepositorioDispositivoControlandoVeiculo.Obter(
                        bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorVeiculo)identidadeTipoDeControlador.Valor).WithSync();
                    if (_resultado.TryGetValue(out var _dispositivoAplicacao, out var _avisos))
                    {
                        QuantidadeSecoes = _dispositivoAplicacao.Secoes.Count;
                        LarguraSecoes = (float)(_dispositivoAplicacao.Secoes.FirstOrDefault()?.Largura.Value ?? 1);
                        VisualizarCampoQuantidadeBicos = false;
                        VisualizarSemQuantidadeBicos = true;
                        ListSecoes.Clear();
                        for (var _i = 0; _i < _dispositivoAplicacao.Secoes.Count; _i++)
                        {
                            ListSecoes.Add(new ConfigSecao(_i + 1, (float)_dispositivoAplicacao.Secoes[_i].Largura.Value));
                        }
                    }
                    else
                    {
                        QuantidadeSecoes = 1;
                        LarguraSecoes = 1f;
                        VisualizarCampoQuantidadeBicos = false;
                        VisualizarSemQuantidadeBicos = true;
                    }
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Pulverizacao)
                {
                    var _resultado = await RepositorioDispositivoControlandoPulverizacao.Obter(
                        bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorPulverizacao)identidadeTipoDeControlador.Valor).WithSync();
                    if (_resultado.TryGetValue(out var _dispositivoAplicacao, out var _avisos))
                    {
                        QuantidadeSecoes = _dispositivoAplicacao.Secoes.Count;
                        LarguraSecoes = (float)(_dispositivoAplicacao.Secoes.FirstOrDefault()?.Largura.Value ?? 1);
                        // Spraying controllers show the nozzle count field instead of the plain
                        // layout.
                        VisualizarCampoQuantidadeBicos = true;
                        VisualizarSemQuantidadeBicos = false;
                        ListSecoes.Clear();
                        for (var _i = 0; _i < _dispositivoAplicacao.Secoes.Count; _i++)
                        {
                            ListSecoes.Add(new ConfigSecao(_i + 1, (float)_dispositivoAplicacao.Secoes[_i].Largura.Value));
                        }
                    }
                    else
                    {
                        QuantidadeSecoes = 1;
                        LarguraSecoes = 1f;
                        VisualizarCampoQuantidadeBicos = true;
                        VisualizarSemQuantidadeBicos = false;
                    }
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Silvicultura)
                {
                    var _resultado = await RepositorioDispositivoControlandoSilvicultura.Obter(
                        bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorSilvicultura)identidadeTipoDeControlador.Valor).WithSync();
                    if (_resultado.TryGetValue(out var _dispositivoAplicacao, out var _avisos))
                    {
                        QuantidadeSecoes = _dispositivoAplicacao.Secoes.Count;
                        LarguraSecoes = (float)(_dispositivoAplicacao.Secoes.FirstOrDefault()?.Largura.Value ?? 1);
                        VisualizarCampoQuantidadeBicos = false;
                        VisualizarSemQuantidadeBicos = true;
                        ListSecoes.Clear();
                        for (var _i = 0; _i < _dispositivoAplicacao.Secoes.Count; _i++)
                        {
                            ListSecoes.Add(new ConfigSecao(_i + 1, (float)_dispositivoAplicacao.Secoes[_i].Largura.Value));
                        }
                    }
                    else
                    {
                        QuantidadeSecoes = 1;
                        LarguraSecoes = 1f;
                        VisualizarCampoQuantidadeBicos = false;
                        VisualizarSemQuantidadeBicos = true;
                    }
                }
                else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas)
                {
                    var _resultado = await RepositorioDispositivoControlandoIrrigacaoDeMudas.Obter(
                        bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTipoDeControlador.Valor).WithSync();
                    if (_resultado.TryGetValue(out var _dispositivoAplicacao, out var _avisos))
                    {
                        QuantidadeSecoes = _dispositivoAplicacao.Secoes.Count;
                        LarguraSecoes = (float)(_dispositivoAplicacao.Secoes.FirstOrDefault()?.Largura.Value ?? 1);
                        VisualizarCampoQuantidadeBicos = true;
                        VisualizarSemQuantidadeBicos = false;
                        ListSecoes.Clear();
                        for (var _i = 0; _i < _dispositivoAplicacao.Secoes.Count; _i++)
                        {
                            ListSecoes.Add(new ConfigSecao(_i + 1, (float)_dispositivoAplicacao.Secoes[_i].Largura.Value));
                        }
                    }
                    else
                    {
                        QuantidadeSecoes = 1;
                        LarguraSecoes = 1f;
                        VisualizarCampoQuantidadeBicos = true;
                        VisualizarSemQuantidadeBicos = false;
                    }
                }
                // The setters above turned IsSalvarEnabled on while loading; resetting it after
                // the total is recomputed keeps freshly loaded data from counting as an unsaved
                // edit, and swapping these two lines would leave saving on.
                AtualizarLarguraAplicacao();
                IsSalvarEnabled = false;
            }
        }

        protected override Task OnRunFinishing() => Task.CompletedTask;

        protected override async Task OnRunStarting(IdentidadeTipoControlador[] input)
        {
            // The run start hands all loading to InicializarConfiguracaoSecao with the run input.
            await InicializarConfiguracaoSecao(input).NoSync();
        }

        /// <summary>
        /// Replaces all sections with QuantidadeSecoes equal sections of width LarguraSecoes,
        /// numbered from 1, then recomputes the total; four sections at 0.5 give a total of 2.0.
        /// </summary>
        private void CriarList()
        {
            ListSecoes.Clear();
            for (var _i = 0; _i < QuantidadeSecoes; _i++)
            {
                ListSecoes.Add(new ConfigSecao(_i + 1, LarguraSecoes));
            }
            AtualizarLarguraAplicacao();
        }

        private void OnListSecoesColecaoMudada(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // New sections are subscribed so edits to their widths update the total; removal,
            // replacement and move need no handling here.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems is null)
                        {
                            return;
                        }

                        foreach (ConfigSecao _configSecao in e.NewItems)
                        {
                            _configSecao.PropertyChanged += OnNovaSecaoPropiedadeMudada;
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        if (e.OldItems is null)
                        {
                            return;
                        }

                        foreach (ConfigSecao _configSecao in e.OldItems)
                        {
                            _configSecao.PropertyChanged -= OnNovaSecaoPropiedadeMudada;
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Any property change on a section, not only its width, triggers a full recomputation of
        /// the sum over all sections.
        /// </summary>
        private void OnNovaSecaoPropiedadeMudada(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AtualizarLarguraAplicacao();
        }

        private async Task FuncaoSalvar()
        {
            // Without a first controller nothing is written and the save flag stays as it is.
            if (identidadeTipoDeControlador is null)
            {
                return;
            }

            // Saving is turned off while the writes run; SalvarMultiIdControlador turns it back on
            // when a write fails.
            IsSalvarEnabled = false;

            // The widths are captured once, so every controller receives the same list even if
            // sections change while writes are awaited; sections at 0.5, 0.5 and 0.75 become three
            // Metre values in that order.
            Metre[] _newList = [.. ListSecoes.Select(x => new Metre(x.LarguraSecao))];

            if (identidadeTipoDeControlador is not null)
            {
                await SalvarMultiIdControlador(_newList, identidadeTipoDeControlador).WithSync();
            }

            // Controllers are written one after another; a failed write for one does not stop the
            // later ones, because SalvarMultiIdControlador only returns early from its own call.
            if (identidadeTipoDeControlador2 is not null)
            {
                await SalvarMultiIdControlador(_newList, identidadeTipoDeControlador2).WithSync();
            }

            if (identidadeTipoDeControlador3 is not null)
            {
                await SalvarMultiIdControlador(_newList, identidadeTipoDeControlador3).WithSync();
            }

            if (identidadeTipoDeControlador4 is not null)
            {
                await SalvarMultiIdControlador(_newList, identidadeTipoDeControlador4).WithSync();
            }
        }

        /// <summary>
        /// Stores the sections for one controller through the repository for its application type.
        /// A failed write raises no restart and turns saving back on. An unknown type writes
        /// nothing, yet the restart event is still raised.
        /// </summary>
        private async Task SalvarMultiIdControlador(Metre[] newList, IdentidadeTipoControlador identidadeTc)
        {
            // Each branch casts the generic Valor to the identity type of the module chosen by
            // IdentidadeTipoAplicacao and hands the width list to ObterOuInicializar together with
            // the device identity loaded at initialization.
            if (identidadeTc.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Fertil)
            {
                var _resultado = await RepositorioDispositivoControlandoFertil.ObterOuInicializar(
                    bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorFertil)identidadeTc.Valor, newList).WithSync();
                if (_resultado.IsFailure) { IsSalvarEnabled = true; return; }
            }
            else if (identidadeTc.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo)
            {
                var _resultado = await RepositorioDispositivoControlandoVeiculo.ObterOuInicializar(
                    bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorVeiculo)identidadeTc.Valor, newList).WithSync();
                if (_resultado.IsFailure) { IsSalvarEnabled = true; return; }
            }
            else if (identidadeTc.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Pulverizacao)
            {
                var _resultado = await RepositorioDispositivoControlandoPulverizacao.ObterOuInicializar(
                    bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorPulverizacao)identidadeTc.Valor, newList).WithSync();
                if (_resultado.IsFailure) { IsSalvarEnabled = true; return; }
            }
            else if (identidadeTc.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Silvicultura)
            {
                var _resultado = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(
                    bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorSilvicultura)identidadeTc.Valor, newList).WithSync();
                if (_resultado.IsFailure) { IsSalvarEnabled = true; return; }
            }
            else if (identidadeTc.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas)
            {
                var _resultado = await RepositorioDispositivoControlandoIrrigacaoDeMudas.ObterOuInicializar(
                    bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTc.Valor, newList).WithSync();
                if (_resultado.IsFailure) { IsSalvarEnabled = true; return; }
            }

            ReiniciarControlador?.Invoke();
        }

        private void AtualizarLarguraAplicacao()
        {
            // Sums the float widths into a double; 0.5 + 0.5 + 0.75 gives 1.75. Going through the
            // property raises a change notice and enables saving only when the sum differs from
            // the previous total.
            LarguraAplicacao = ListSecoes.Sum(x => x.LarguraSecao);
        }
    }
}
