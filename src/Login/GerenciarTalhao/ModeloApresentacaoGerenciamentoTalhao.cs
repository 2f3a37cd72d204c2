using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoLogin.GerenciarTalhao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Eventos;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Threading;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Login.GerenciarTalhao
{
    /// <summary>
    /// The run input is the farm filter, and the Talhao passed to PopAsync in SelecionarTalhao is
    /// the result handed back to the caller.
    /// </summary>
    public sealed class ModeloApresentacaoGerenciamentoTalhao : PresentationModelBase<IdentidadeFazenda, Talhao>,IDisposable
    {
        private readonly Bus bus;
        private readonly NavigationController navigationController;
        private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;
        private readonly SynchronizationContext synchronizationContext;
        private readonly Factory<PresenterBase<ModeloApresentacaoCadastroTalhao,IdentidadeTalhao,Void>> fabricaCriacaoTalhao;
        /// <summary>
        /// Holds the bus handler registrations made in OnRunStarting, so that Destroi removes all
        /// of them in a single call.
        /// </summary>
        private readonly DisposableContainer disposable;
        
        /// <summary>
        /// Replaced by Novo and Editar each time one of them runs, so it only holds the most
        /// recently pushed editor.
        /// </summary>
        private PresenterBase<ModeloApresentacaoCadastroTalhao,IdentidadeTalhao,Void> apresentacaoCriacaoTalhao;
        /// <summary>
        /// The full loaded list, after the farm filter and before the search filter. Ordenar sorts
        /// it and BuscaPaginacao reads it.
        /// </summary>
        private List<TalhaoItem> todosTalhoes;
        /// <summary>
        /// BuscaPaginacao first stores the search-filtered list here and then overwrites it with
        /// the slice for the current page.
        /// </summary>
        private List<TalhaoItem> paginaAtual;
        private Timer timer;
        /// <summary>
        /// Set by OnCapturarCadastro and read by the next ObterTalhoes, which puts the matching
        /// item first and sets this back to null.
        /// </summary>
        private Talhao talhaoCadastrado;
        /// <summary>
        /// Set by OnCapturaAlterado and read by Ordenar, which jumps to the page that holds the
        /// changed item and then clears it.
        /// </summary>
        private Talhao talhaoAlterado;
        /// <summary>
        /// Null means items from every farm are listed; otherwise only items of this farm are kept.
        /// </summary>
        private IdentidadeFazenda idFazenda;
        private string textoBusca;
        /// <summary>
        /// Page size. It is fixed at 6 in the constructor and used by both BuscaPaginacao and
        /// Ordenar.
        /// </summary>
        private readonly int itensPorPagina;

        /// <summary>
        /// Raised by ShowMessage only after PopupMensagem, PopupTitle and PopupExecuteGoBack have
        /// been set, so handlers read the new values.
        /// </summary>
        public event EventHandler ShowMessageEvent;
        
        public ModeloApresentacaoGerenciamentoTalhao(
            Bus bus,
            NavigationController navigationController,
            ModeloApresentacaoConfig modeloApresentacaoConfig,
            SynchronizationContext synchronizationContext,
            Factory<PresenterBase<ModeloApresentacaoCadastroTalhao, IdentidadeTalhao, Void>> fabricaCriacaoTalhao)
        {
            this.bus = bus;
            this.navigationController = navigationController;
            this.modeloApresentacaoConfig = modeloApresentacaoConfig;
            this.synchronizationContext = synchronizationContext;
            this.fabricaCriacaoTalhao = fabricaCriacaoTalhao;
            
            disposable = new DisposableContainer();
            itensPorPagina = 6;
            todosTalhoes = new List<TalhaoItem>();
            paginaAtual = new List<TalhaoItem>();
            textoBusca = string.Empty;
            popupMensagem = string.Empty;
            popupTitle = "Atenção";
            agora = DateTime.Now;
            paginaAtualNum = 1;
            ordemCrescente = true;
            currentTime = DateTime.Now;
        }
        
        /// <summary>
        /// True while a load runs. ShowMessage sets it back to false, so a popup is never shown
        /// together with the busy state.
        /// </summary>
        public bool Processando
        {
            get => processando;
            set
            {
                if (processando == value) return;
                processando = value;
                OnPropertyChanged();
            }
        }
        private bool processando;
        
        public string PopupMensagem
        {
            get => popupMensagem;
            set
            {
                if (string.Equals(popupMensagem, value, StringComparison.Ordinal)) return;
                popupMensagem = value;
                OnPropertyChanged();
            }
        }
        private string popupMensagem;

        public string PopupTitle
        {
            get => popupTitle;
            set
            {
                if (string.Equals(popupTitle, value, StringComparison.Ordinal)) return;
                popupTitle = value;
                OnPropertyChanged();
            }
        }
        private string popupTitle;
        
        /// <summary>
        /// Set to true only by the "Erro na base de dados" messages, which are shown when device
        /// information can't be obtained.
        /// </summary>
        public bool PopupExecuteGoBack
        {
            get => popupExecuteGoBack;
            set
            {
                if (popupExecuteGoBack == value) return;
                popupExecuteGoBack = value;
                OnPropertyChanged();
            }
        }
        private bool popupExecuteGoBack;
        
        public ICommand ComandoBuscar
        {
            get => comandoBuscar;
            private set
            {
                if (Equals(comandoBuscar, value)) return;
                comandoBuscar = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoBuscar;
        
        public ICommand ComandoOrdenar
        {
            get => comandoOrdenar;
            private set
            {
                if (Equals(comandoOrdenar, value)) return;
                comandoOrdenar = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoOrdenar;
        
        public ICommand ComandoNovo
        {
            get => comandoNovo;
            private set
            {
                if (Equals(comandoNovo, value)) return;
                comandoNovo = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoNovo;
        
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
        private ICommand comandoVoltar;
        
        public ICommand ComandoEditar
        {
            get => comandoEditar;
            private set
            {
                if (Equals(comandoEditar, value)) return;
                comandoEditar = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoEditar;
        
        public ICommand ComandoPrimeiraPage
        {
            get => comandoPrimeiraPage;
            private set
            {
                if (Equals(comandoPrimeiraPage, value)) return;
                comandoPrimeiraPage = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoPrimeiraPage;
        
        public ICommand ComandoAnteriorPage
        {
            get => comandoAnteriorPage;
            private set
            {
                if (Equals(comandoAnteriorPage, value)) return;
                comandoAnteriorPage = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoAnteriorPage;
        
        public ICommand ComandoProximaPage
        {
            get => comandoProximaPage;
            private set
            {
                if (Equals(comandoProximaPage, value)) return;
                comandoProximaPage = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoProximaPage;
        
        public ICommand ComandoUltimaPage
        {
            get => comandoUltimaPage;
            private set
            {
                if (Equals(comandoUltimaPage, value)) return;
                comandoUltimaPage = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoUltimaPage;
        
        public ICommand ComandoOrdenarAlfabeticamente
        {
            get => comandoOrdenarAlfabeticamente;
            private set
            {
                if (Equals(comandoOrdenarAlfabeticamente, value)) return;
                comandoOrdenarAlfabeticamente = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoOrdenarAlfabeticamente;
        
        public ICommand ComandoSelecionar
        {
            get => comandoSelecionar;
            private set
            {
                if (Equals(comandoSelecionar, value)) return;
                comandoSelecionar = value;
                OnPropertyChanged();
            }
        }
        private ICommand comandoSelecionar;

        public string Nome
        {
            get => nome;
            set
            {
                if (string.Equals(nome, value, StringComparison.Ordinal)) return;
                nome = value;
                OnPropertyChanged();
            }
        }
        private string nome;

        /// <summary>
        /// HasTalhao is derived from this list, so its change is raised together with the list's
        /// change.
        /// </summary>
        public ReadOnlyCollection<TalhaoItem> ListaTalhoes
        {
            get => listaTalhoes;
            private set
            {
                if (Equals(listaTalhoes, value)) return;
                listaTalhoes = value;
                OnPropertyChanged(nameof(HasTalhao));
                OnPropertyChanged();
            }
        }
        private ReadOnlyCollection<TalhaoItem> listaTalhoes;

        public ReadOnlyCollection<Fazenda> Fazendas
        {
            get => fazendas;
            private set
            {
                if (Equals(fazendas, value)) return;
                fazendas = value;
                OnPropertyChanged();
            }
        }
        private ReadOnlyCollection<Fazenda> fazendas;

        /// <summary>
        /// Every change starts ObterTalhoes without awaiting it, so the setter returns before the
        /// reload ends. The new text is already stored when BuscaPaginacao filters by it.
        /// </summary>
        public string TextoBusca
        {
            get => textoBusca;
            set
            {
                if (textoBusca != value)
                {
                    textoBusca = value;
                    // Because each keystroke starts its own load, several loads can overlap. Each
                    // load keeps its items in its own list, as explained in ObterTalhoes.
                    ObterTalhoes().WithSync();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Changing the selection also raises IsSelecionarHabilitado, which depends on it.
        /// </summary>
        public TalhaoItem TalhaoSelecionado
        {
            get => talhaoSelecionado;
            set
            {
                if (Equals(talhaoSelecionado, value)) return;
                talhaoSelecionado = value;
                OnPropertyChanged(nameof(IsSelecionarHabilitado));
                OnPropertyChanged();
            }
        }

        private TalhaoItem talhaoSelecionado;

        public bool IsSelecionarHabilitado => TalhaoSelecionado != null;

        public bool ButtonsUnactive
        {
            get => buttonsUnactive;
            set
            {
                if (buttonsUnactive == value) return;
                buttonsUnactive = value;
                OnPropertyChanged();
            }
        }
        private bool buttonsUnactive;
        
        public string TextoRenomearTrabalho
        {
            get => textoRenomearTrabalho;
            set
            {
                if (string.Equals(textoRenomearTrabalho, value, StringComparison.Ordinal)) return;
                textoRenomearTrabalho = value;
                OnPropertyChanged();
            }
        }
        private string textoRenomearTrabalho;

        public bool IsOnline
        {
            get => isOnline;
            set
            {
                if (isOnline == value) return;
                isOnline = value;
                OnPropertyChanged();
            }
        }
        private bool isOnline;
        
        public DateTime Agora
        {
            get => agora;
            set
            {
                if (DateTime.Equals(agora, value)) return;
                agora = value;
                OnPropertyChanged();
            }
        }
        private DateTime agora;
        
        /// <summary>
        /// Page numbers start at 1. TextoPaginacao is raised here because it shows this value.
        /// </summary>
        public int PaginaAtual
        {
            get => paginaAtualNum;
            set
            {
                if (paginaAtualNum == value) return;
                paginaAtualNum = value;
                OnPropertyChanged(nameof(TextoPaginacao));
                OnPropertyChanged();
            }
        }
        private int paginaAtualNum;

        /// <summary>
        /// Stays at 0 until the first BuscaPaginacao runs, and from then on it is at least 1, so
        /// MostrarPaginacao becomes true after the first load.
        /// </summary>
        public int TotalPaginas
        {
            get => totalPaginas;
            set
            {
                if (totalPaginas == value) return;
                totalPaginas = value;
                OnPropertyChanged(nameof(MostrarPaginacao));
                OnPropertyChanged(nameof(TextoPaginacao));
                OnPropertyChanged();
            }
        }
        private int totalPaginas;
        
        public bool OrdenAscendente
        {
            get => ordemCrescente;
            set
            {
                if (ordemCrescente == value) return;
                ordemCrescente = value;
                OnPropertyChanged(nameof(AnguloRotacionIcono));
                OnPropertyChanged();
            }
        }
        private bool ordemCrescente;
        public bool HasTalhao => ListaTalhoes?.Count > 0;
        
        /// <summary>
        /// The sort icon turns 180 degrees when the order is descending.
        /// </summary>
        public double AnguloRotacionIcono =>  OrdenAscendente ? 0 : 180;
        public bool MostrarPaginacao => TotalPaginas > 0;
        /// <summary>
        /// For example, page 3 of 12 gives "Página 03 de 12"; the "00" format pads both numbers to
        /// two digits.
        /// </summary>
        public string TextoPaginacao => $"Página {PaginaAtual:00} de {TotalPaginas:00}";

        public DateTime CurrentTime
        {
            get => currentTime;
            private set
            {
                if (DateTime.Equals(currentTime, value)) return;
                currentTime = value;
                OnPropertyChanged();
            }
        }
        private DateTime currentTime;
        
        /// <summary>
        /// Cached after the first successful lookup. The ??= in each loader asks
        /// modeloApresentacaoConfig again only while this is still null.
        /// </summary>
        private InformacoesDispositivo InformacaoDispositivo
        {
            get => informacaoDispositivo;
            set
            {
                if (informacaoDispositivo == value) return;
                informacaoDispositivo = value;
                OnPropertyChanged();
            }
        }
        private InformacoesDispositivo informacaoDispositivo;

        /// <summary>
        /// Destroi runs before the pop, so no bus handler or timer tick reaches this model after it
        /// leaves the stack.
        /// </summary>
        public async Task GoBack()
        {
            Destroi();
            await navigationController.PopAsync(this, null).WithSync();
        }
        
        /// <summary>
        /// Loads all items and rebuilds the visible page. The steps run in a fixed order: device
        /// check, request, farm filter, name lookup per item, then sort (or keep a new item first),
        /// then paginate.
        /// </summary>
        public async Task ObterTalhoes()
        {
            Processando = true;
            try
            {
                InformacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().WithSync();
                if (InformacaoDispositivo == null)
                {
                    await ShowMessage("Erro na base de dados", goBack: true).WithSync();
                    return;
                }
                
                // The list is replaced, not cleared, before the request. If the request fails, the
                // list stays empty. Items go into this load's own list, so a reload started by a
                // later keystroke never mixes its fields into it.
                var talhoes = todosTalhoes = new List<TalhaoItem>();
                // Only this single request is listed; no further pages are requested.
                var resultadoBuscaTalhoes = await bus.Send(new ObterTodosTalhoes(InformacaoDispositivo.Identidade, 0, 100)).WithSync();
                // A result is used only if it has a value and its warning is AvisosTalhao.Nenhum.
                // Otherwise the list stays empty and the warning is shown below.
                if (resultadoBuscaTalhoes.TryGetValue(out var resultado, out var avisoTalhao) && avisoTalhao == AvisosTalhao.Nenhum)
                {
                    var isOrdering = true;
                    if (resultado.Itens.Length > 0 )
                    {
                        foreach (var talhao in resultado.Itens)
                        {
                            // With a farm filter, only items whose identity belongs to that farm
                            // are kept.
                            if (idFazenda == null || idFazenda == talhao.Identidade.IdentidadeFazenda)
                            {
                                // One ObterFazenda request is sent for each kept item, and each is
                                // awaited in turn. Ten items mean ten requests, one after another,
                                // before the page appears.
                                var fazenda = await ObtemFazenda(talhao.Identidade.IdentidadeFazenda).WithSync();
                                var talhaoitem = new TalhaoItem
                                {
                                    IdentidadeTalhao = talhao.Identidade,
                                    Nome = talhao.Nome,
                                    Cultura = talhao.Descricao,
                                    Fazenda = fazenda,
                                    Tamanho = talhao.Tamanho.Value.ToString(CultureInfo.DefaultThreadCurrentCulture),
                                };
                                // An item that was just created goes to index 0 and page 1 is
                                // shown. Sorting is skipped so the item stays at the top.
                                if (talhaoCadastrado != null && talhao.Identidade == talhaoCadastrado.Identidade)
                                {
                                    isOrdering = false;
                                    talhoes.Insert(0, talhaoitem);
                                    PaginaAtual = 1;
                                    talhaoCadastrado = null;
                                }
                                else
                                {
                                    talhoes.Add(talhaoitem); 
                                }
                            }
                        }
                    }
                    todosTalhoes = talhoes;
                    if(isOrdering) await Ordenar().WithSync();
                    await BuscaPaginacao().WithSync();
                }
                // Runs whether or not the value was read, so any warning other than Nenhum is
                // shown as "avisoTalhao: <warning>".
                if (avisoTalhao != AvisosTalhao.Nenhum)
                {
                    await ShowMessage($"{nameof(avisoTalhao)}: {avisoTalhao}").WithSync();
                }
            }
            finally
            {
                // Clears the busy flag even when the request throws an exception.
                Processando = false;
            }
        }

        /// <summary>
        /// Runs fully synchronously and returns a completed task. An empty search keeps every item;
        /// otherwise it keeps names that contain the text, ignoring case.
        /// </summary>
        public Task BuscaPaginacao()
        {
            paginaAtual = todosTalhoes
                .Where(t => string.IsNullOrEmpty(textoBusca) || t.Nome.Contains(textoBusca, StringComparison.OrdinalIgnoreCase))
                .ToList();
            var total = paginaAtual.Count;
            // Example: 13 matching items give ceil(13 / 6) = 3 pages. With no items the count is
            // kept at 1, so the label reads "Página 01 de 01" and not "de 00".
            TotalPaginas = total == 0 ? 1 : (int)Math.Ceiling(total / (double)itensPorPagina);
            // A narrower search can leave the current page past the end, so it moves to the last
            // page.
            if (PaginaAtual > TotalPaginas) PaginaAtual = TotalPaginas;
            // Example: page 2 skips 6 items and takes the next 6, so it shows items 7 to 12. Page
            // 3 of 13 items shows only item 13.
            paginaAtual = paginaAtual.Skip((PaginaAtual - 1) * itensPorPagina).Take(itensPorPagina).ToList();
            ListaTalhoes = new ReadOnlyCollection<TalhaoItem>(paginaAtual);
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Ordenar and BuscaPaginacao both finish synchronously, so the list is already re-sorted
        /// and re-paged when this returns.
        /// </summary>
        public Task AlterarOrdenacao()
        {
            OrdenAscendente = !OrdenAscendente;
            Ordenar().WithSync();
            BuscaPaginacao().WithSync();
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null item does nothing. This method does not reload the list; the reload happens in
        /// OnDescadastraTalhao when the bus raises TalhaoDescadastrado.
        /// </summary>
        public async Task ExcluirTalhao(TalhaoItem talhao)
        {
            if (talhao == null) return;
            
            Processando = true;
            var resultadoExcluir = await bus.Send(new DescadastrarTalhao(InformacaoDispositivo.Identidade, talhao.IdentidadeTalhao)).WithSync();
            if (resultadoExcluir != AvisosTalhao.Nenhum)
            {
                // ShowMessage also clears Processando on this error path.
                await ShowMessage($"Problemas ao excluir talhão - Erro: {resultadoExcluir}").WithSync();
                return;
            }
        }
        
        /// <summary>
        /// Sets up the screen for a run. The farm filter is stored first, because the ObterTalhoes
        /// call below reads it.
        /// </summary>
        protected override async Task OnRunStarting(IdentidadeFazenda input)
        {
            Processando = true;
            idFazenda = input;
            ButtonsUnactive = true;
            InformacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().WithSync();
            // Returns with no commands, handlers or timer created; the popup clears Processando
            // and takes the user back.
            if (InformacaoDispositivo == null)
            {
                await ShowMessage("Erro na base de dados", goBack: true).WithSync();
                return;
            }

            var resultadoObterFazendas = await bus.Send(new ObterTodasFazendas(InformacaoDispositivo.Identidade, 0, 100)).WithSync();
            // When the farms can't be read, Fazendas stays as it was and no message is shown.
            if (resultadoObterFazendas.TryGetValue(out var paginaResultado, out var avisoFazenda) &&
                paginaResultado != null && avisoFazenda == AvisosFazenda.Nenhum)
            {
                var lista = paginaResultado.Itens.ToList();
                // A prompt entry labelled "Selecione a Fazenda" is put at index 0, ahead of the
                // real farms.
                lista.Insert(0, new Fazenda(new IdentidadeFazenda(new Solribex.Dominio.Mensagens.ModuloCapacidade.Dados.IdentidadeCliente(0), 0), "Selecione a Fazenda", new(0), null));
                Fazendas = new ReadOnlyCollection<Fazenda>(lista);
            }
            // Items load before the commands are created, so all command properties are still null
            // during this first load.
            await ObterTalhoes().WithSync();
            
            ComandoBuscar = new SynchronizedCommand(Buscar, SynchronizationBehavior.Asynchronous);
            ComandoOrdenar = new SynchronizedCommand(async () => { await Ordenar(); await BuscaPaginacao(); }, SynchronizationBehavior.Asynchronous);
            ComandoNovo = new SynchronizedCommand(Novo, SynchronizationBehavior.Asynchronous);
            ComandoVoltar = new SynchronizedCommand(Voltar, SynchronizationBehavior.Asynchronous);
            ComandoEditar = new SynchronizedCommand(Editar, SynchronizationBehavior.Asynchronous);
            ComandoPrimeiraPage = new SynchronizedCommand(PaginacaoPrimeiroAsync, SynchronizationBehavior.Asynchronous);
            ComandoAnteriorPage = new SynchronizedCommand(PaginacaoAnteriorAsync, SynchronizationBehavior.Asynchronous);
            ComandoProximaPage = new SynchronizedCommand(PaginacaoProximoAsync, SynchronizationBehavior.Asynchronous);
            ComandoUltimaPage = new SynchronizedCommand(PaginacaoUltimo, SynchronizationBehavior.Asynchronous);
            ComandoOrdenarAlfabeticamente = new SynchronizedCommand(AlterarOrdenacao, SynchronizationBehavior.Asynchronous);
            ComandoSelecionar = new SynchronizedCommand(SelecionarTalhao, SynchronizationBehavior.Asynchronous);
            
            // Each registration goes into disposable, so the handlers stop when Destroi disposes
            // it.
            disposable.Add(bus.RegisterEventHandler<TalhaoCadastrado>(OnCapturarCadastro));
            disposable.Add(bus.RegisterEventHandler<TalhaoAlterado>(OnCapturaAlterado));
            disposable.Add(bus.RegisterEventHandler<TalhaoDescadastrado>(OnDescadastraTalhao));
            
            // Started without awaiting. It only checks that the device's client can be read and
            // shows a message if it can't.
            InicializarDados();
            // Due time zero makes the first tick fire at once, then once per second on a timer
            // thread. CurrentTime is set on the captured synchronization context.
            timer = new Timer(TimerElapsed, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            Processando = false;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Calls the base disposal first and then Destroi, which stops the timer and the bus
        /// handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Destroi();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs on a timer thread. The Post sends the CurrentTime update to the captured context,
        /// where property change notifications are raised.
        /// </summary>
        private void TimerElapsed(object state)
        {
            synchronizationContext.Post(_ => CurrentTime = DateTime.Now, null);
        }

        /// <summary>
        /// Returns the farm's name, or "N/A" when the value can't be read. Any warning from the
        /// request is ignored.
        /// </summary>
        private async Task<string> ObtemFazenda(IdentidadeFazenda identidadeFazenda)
        {
            var resultadoFazenda = await bus.Send(new ObterFazenda(InformacaoDispositivo.Identidade, identidadeFazenda)).WithSync();
            if (resultadoFazenda.TryGetValue(out var resultado, out _))
            {
                return resultado.Nome;
            }

            return "N/A";
        }
        
        private Task Buscar()
        {
            if (string.IsNullOrWhiteSpace(TextoBusca))
            {
                return Task.CompletedTask;
            }
            
            if (ListaTalhoes.Count == 0) return Task.CompletedTask;
            ListaTalhoes = new ReadOnlyCollection<TalhaoItem>(ListaTalhoes.Where(x => x.Nome.Contains(TextoBusca, StringComparison.OrdinalIgnoreCase)).ToList());
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Reads the client only to check it. The result is not stored, and a failure or warning
        /// ends up as a popup message.
        /// </summary>
        private async Task InicializarDados()
        {
            InformacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().WithSync();
            if (InformacaoDispositivo == null)
            {
                await ShowMessage("Erro na base de dados", goBack: true).WithSync();
                return;
            }
            
            var obterCliente = await bus.Send(new ObterCliente(InformacaoDispositivo.Identidade, InformacaoDispositivo.IdentidadeCliente)).WithSync();
            if (!obterCliente.TryGetValue(out var cliente, out var mensagemCliente) || mensagemCliente != AvisosCliente.Nenhum)
            {
                await ShowMessage($"{nameof(mensagemCliente)}: {mensagemCliente}").WithSync();
            }
        }

        /// <summary>
        /// Sorts by Nome with the default string comparison, ascending or descending, then keeps
        /// the list that BuscaPaginacao slices.
        /// </summary>
        private Task Ordenar()
        {
            if (todosTalhoes == null) return Task.CompletedTask;
            todosTalhoes = OrdenAscendente ? todosTalhoes.OrderBy(f => f.Nome).ToList() : todosTalhoes.OrderByDescending(f => f.Nome).ToList();

            if (talhaoAlterado != null)
            {
                var talhaoalt = todosTalhoes.FirstOrDefault(f => f.IdentidadeTalhao == talhaoAlterado.Identidade);
                if (talhaoalt != null)
                {
                    var index = todosTalhoes.IndexOf(talhaoalt);
                    if (index >= 0)
                    {
                        // Example: a changed item at index 13 gives 13 / 6 = 2 with integer
                        // division, so page 3 is shown.
                        PaginaAtual = (index / itensPorPagina) + 1;
                    }
                }

                // Cleared even when the item is not found, so a later sort doesn't jump to it.
                talhaoAlterado = null;
            }
            
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Creates a new editor from the factory and pushes it with no identity. Editar does the
        /// same but passes the selected item's identity.
        /// </summary>
        private async Task Novo()
        {
            apresentacaoCriacaoTalhao = fabricaCriacaoTalhao.Create();
            await navigationController.PushAsync(apresentacaoCriacaoTalhao, null).WithSync();
        }

        private async Task Voltar()
        {
            await GoBack().WithSync();
        }

        /// <summary>
        /// Calls Destroi before anything else. It then reads the full Talhao for the selection and
        /// pops with it; with no selection or a failed lookup, the result is null.
        /// </summary>
        private async void SelecionarTalhao()
        {
            Destroi();
            Talhao talhaoSelecionado = null;
            if (TalhaoSelecionado != null)
            {
                var resultadoObterTalhao = await bus.Send(new ObterTalhao(InformacaoDispositivo.Identidade, TalhaoSelecionado.IdentidadeTalhao)).WithSync();
                if (resultadoObterTalhao.TryGetValue(out var talhao, out var aviso))
                {
                    talhaoSelecionado = talhao;
                }
            }
            await navigationController.PopAsync(this, talhaoSelecionado).WithSync();
        }
        
        /// <summary>
        /// Sets the popup fields before raising the event, so subscribers read this message. The
        /// title defaults to "Atenção".
        /// </summary>
        private Task ShowMessage(string mensagem, string title = "Atenção", bool goBack = false)
        {
            Processando = false;
            PopupMensagem = mensagem;
            PopupTitle = title;
            PopupExecuteGoBack = goBack;
            ShowMessageEvent?.Invoke(this, new EventArgs());
            return Task.CompletedTask;
        }

        private async void Editar()
        {
            // Does nothing when no item is selected.
            if (TalhaoSelecionado == null) return;
            apresentacaoCriacaoTalhao = fabricaCriacaoTalhao.Create();
            await navigationController.PushAsync(apresentacaoCriacaoTalhao, TalhaoSelecionado.IdentidadeTalhao).WithSync();
        }

        /// <summary>
        /// Switches to the captured context before it changes any state. talhaoCadastrado is stored
        /// before the reload so that ObterTalhoes can put the new item first.
        /// </summary>
        private async Task OnCapturarCadastro(TalhaoCadastrado notification, CancellationToken cancellationToken)
        {
            await ContextSwitcher.SwitchTo(synchronizationContext);
            talhaoCadastrado = notification.Talhao;
            await ObterTalhoes().WithSync();
        }

        /// <summary>
        /// Stores the changed item before the reload so that Ordenar can jump to its page.
        /// </summary>
        private async Task OnCapturaAlterado(TalhaoAlterado notification, CancellationToken cancellationToken)
        {
            await ContextSwitcher.SwitchTo(synchronizationContext);
            talhaoAlterado = notification.Talhao;
            await ObterTalhoes().WithSync();
        }
        /// <summary>
        /// Shows the success message and then reloads, so the list is rebuilt without the removed
        /// item.
        /// </summary>
        private async Task OnDescadastraTalhao(TalhaoDescadastrado notification, CancellationToken cancellationToken)
        {
            await ContextSwitcher.SwitchTo(synchronizationContext);
            await ShowMessage("Talhão excluído com sucesso.").WithSync();
            await ObterTalhoes().WithSync();
        }
        
        /// <summary>
        /// Each paging command keeps PaginaAtual between 1 and TotalPaginas and then re-pages, even
        /// when the page number does not change.
        /// </summary>
        private async void PaginacaoUltimo()
        {                
            if(PaginaAtual < TotalPaginas)
                PaginaAtual = TotalPaginas;
            await BuscaPaginacao().WithSync();
        }
        
        private async Task PaginacaoProximoAsync()
        {
            if (PaginaAtual < TotalPaginas)
                PaginaAtual++;
            await BuscaPaginacao().WithSync();
        }
        
        private async Task PaginacaoAnteriorAsync()
        {
            if (PaginaAtual > 1)
                PaginaAtual--;
            await BuscaPaginacao().WithSync();
        }
        
        private async Task PaginacaoPrimeiroAsync()
        {
            if (PaginaAtual > 1)
                PaginaAtual = 1;
            await BuscaPaginacao().WithSync();
        }
        
        /// <summary>
        /// Removes every ShowMessageEvent subscriber, disposes the bus registrations and stops the
        /// clock timer. GoBack, SelecionarTalhao and Dispose call it.
        /// </summary>
        private void Destroi()
        {
            ShowMessageEvent = null;
            disposable?.Dispose();
            timer?.Dispose();
        }

        /// <summary>
        /// The explicit IDisposable.Dispose forwards to the base class's Dispose().
        /// </summary>
        void IDisposable.Dispose() => base.Dispose();
    }
}
