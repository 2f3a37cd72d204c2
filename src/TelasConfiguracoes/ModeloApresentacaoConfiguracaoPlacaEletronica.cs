/*
 * Backs a settings screen for electronic boards of seven kinds. It finds the boards through a
 * message bus, lets the user pick one, reads its configuration into an editable copy and writes
 * that copy back. OnRunStarting must run first: it fetches the device session, registers seven
 * change-event handlers in a DisposableContainer and runs discovery, and OnRunFinishing disposes
 * that container. The board kind picked from TipoPlacaEletronica sets which Show flag is true and
 * which branch the read and write commands take. The serial selectors are shared and write into
 * all seven editable configurations at once, while each identity selector writes into its own
 * kind's configuration only.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle.Eventos;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao.Dados;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao.Eventos;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;

/// <summary>
/// The behaviour lives in the two run hooks overridden below, the four commands built in the
/// constructor and the seven bus event handlers at the end; every property setter skips its change
/// notification when the new value equals the old one.
/// </summary>
public class ModeloApresentacaoConfiguracaoPlacaEletronica : PresentationModelBase<Void, Void>, IDisposable
{
    /// <summary>
    /// Carries every query, write command and event registration in this class; each Send is
    /// awaited before the next step, so within one command the requests go out strictly one after
    /// another.
    /// </summary>
    private readonly Bus _bus;
    /// <summary>
    /// Shows the outcome of every read, write and discovery, plus the short prompts that stop a
    /// command when no board of the chosen kind is selected.
    /// </summary>
    private readonly MessageDialog _messageDialog;
    /// <summary>
    /// Used only by the back command, to pop this screen.
    /// </summary>
    private readonly NavigationController _navigationController;

    /// <summary>
    /// Order matters here: the selection setter and both commands compare against
    /// TipoPlacaEletronica by index, so index 0 means no board and indexes 1 to 7 map to the seven
    /// kinds. Inserting or reordering an entry shifts which panel is shown and which bus commands
    /// are sent.
    /// </summary>
    private static readonly string[] Tipos =
        { "Nenhum", "TRC Botão", "TRC Controle", "CEC Controle", "GRV Transmissão", "GRV Controle", "VRP Transmissão", "VRP Controle" };

    /// <summary>
    /// Read-only wrapper over Tipos that the picker binds to; all the index comparisons in this
    /// class read through it, so the labels shown and the labels compared are the same strings.
    /// </summary>
    public ReadOnlyCollection<string> TipoPlacaEletronica { get; } =
        new(Tipos);

    /// <summary>
    /// Holds one of the Tipos labels or null; a value matching none of indexes 1 to 7, such as null
    /// or "Nenhum", leaves every Show flag false.
    /// </summary>
    private string? _tipoPlacaEletronicaSelecionada;

    /// <summary>
    /// Set only once the session is obtained. It stays null if the session query fails, and the
    /// read and discovery commands then do nothing.
    /// </summary>
    private IdentidadeDispositivo? _identidadeDispositivo;
    /// <summary>
    /// Assigned only after the session query succeeds; until then it holds the null forced by this
    /// initializer.
    /// </summary>
    private DisposableContainer _disposableContainer = null!;
    /// <summary>
    /// Filled through TryGetValue in OnRunStarting; discovery builds its queries from this
    /// session's device identity, which is the same value cached in _identidadeDispositivo.
    /// </summary>
    private SessaoDoDispositivo _sessaoDoDispositivo = null!;

    // Campos relacionados à configuração
    private IdentidadeTrcBotao.Tipo _tipoIdentidadeTrcBotaoSelecionada;
    /// <summary>
    /// Backing fields for the seven identity selectors, one per board kind; each starts at its
    /// enum's default value until the user or a read sets it.
    /// </summary>
    private IdentidadeTrcControle.Tipo _tipoIdentidadeTrcControleSelecionada;
    private IdentidadeCecControle.Tipo _tipoIdentidadeCecControleSelecionada;
    private IdentidadeGrvTransmissao.Tipo _tipoIdentidadeGrvTransmissaoSelecionada;
    private IdentidadeGrvControle.Tipo _tipoIdentidadeGrvControleSelecionada;
    private IdentidadeVrpTransmissao.Tipo _tipoIdentidadeVrpTransmissaoSelecionada;
    private IdentidadeVrpControle.Tipo _tipoIdentidadeVrpControleSelecionada;

    /// <summary>
    /// Backing fields for the three serial selectors shared by every board kind; the third one is
    /// copied only into the two GRV configurations.
    /// </summary>
    private TipoSerial _tipoSerialSeleccionado1;
    private TipoSerial _tipoSerialSeleccionado2;
    private TipoSerial _tipoSerialSeleccionado3;

    /// <summary>
    /// Bound to the board-kind picker; besides storing the label it recomputes all seven Show
    /// flags, so at most one of them is true after any change.
    /// </summary>
    public string? TipoPlacaEletronicaSelecionada
    {
        get => _tipoPlacaEletronicaSelecionada;
        set
        {
            // Ordinal comparison makes picking the same label again a no-op: no change
            // notification and no flag recomputation.
            if (string.Equals(_tipoPlacaEletronicaSelecionada, value, StringComparison.Ordinal))
            {
                return;
            }

            _tipoPlacaEletronicaSelecionada = value;
            OnPropertyChanged();
            // Each flag compares by string value against its own index, so only the matching flag
            // becomes true. Example: picking "GRV Controle" (index 5) sets ShowGrvControle and
            // clears the other six; "Nenhum" (index 0) or null clears all seven.
            ShowTrcBotao = _tipoPlacaEletronicaSelecionada == TipoPlacaEletronica[1];
            ShowTrcControle = _tipoPlacaEletronicaSelecionada == TipoPlacaEletronica[2];
            ShowCecControle = _tipoPlacaEletronicaSelecionada == TipoPlacaEletronica[3];
            ShowGrvTransmissao = _tipoPlacaEletronicaSelecionada == TipoPlacaEletronica[4];
            ShowGrvControle = _tipoPlacaEletronicaSelecionada == TipoPlacaEletronica[5];
            ShowVrpTransmissao = _tipoPlacaEletronicaSelecionada == TipoPlacaEletronica[6];
            ShowVrpControle = _tipoPlacaEletronicaSelecionada == TipoPlacaEletronica[7];
        }
    }


    private bool _showTrcBotao;
    /// <summary>
    /// Visibility flag for the TRC Botão panel; in this class it is assigned only by
    /// TipoPlacaEletronicaSelecionada, although the setter is public.
    /// </summary>
    public bool ShowTrcBotao
    {
        get => _showTrcBotao;
        set
        {
            // The early return keeps a recomputation that leaves the flag unchanged from raising a
            // redundant change notification; the six flags below follow the same pattern.
            if (_showTrcBotao == value)
            {
                return;
            }

            _showTrcBotao = value;
            OnPropertyChanged();
        }
    }

    private bool _showTrcControle;
    /// <summary>
    /// Flag for the TRC Controle panel, true only while index 2 is selected.
    /// </summary>
    public bool ShowTrcControle
    {
        get => _showTrcControle;
        set
        {
            if (_showTrcControle == value)
            {
                return;
            }

            _showTrcControle = value;
            OnPropertyChanged();
        }
    }

    private bool _showCecControle;
    /// <summary>
    /// Flag for the CEC Controle panel, true only while index 3 is selected.
    /// </summary>
    public bool ShowCecControle
    {
        get => _showCecControle;
        set
        {
            if (_showCecControle == value)
            {
                return;
            }

            _showCecControle = value;
            OnPropertyChanged();
        }
    }

    private bool _showGrvTransmissao;
    /// <summary>
    /// Flag for the GRV Transmissão panel, true only while index 4 is selected.
    /// </summary>
    public bool ShowGrvTransmissao
    {
        get => _showGrvTransmissao;
        set
        {
            if (_showGrvTransmissao == value)
            {
                return;
            }

            _showGrvTransmissao = value;
            OnPropertyChanged();
        }
    }

    private bool _showGrvControle;
    /// <summary>
    /// Flag for the GRV Controle panel, true only while index 5 is selected.
    /// </summary>
    public bool ShowGrvControle
    {
        get => _showGrvControle;
        set
        {
            if (_showGrvControle == value)
            {
                return;
            }

            _showGrvControle = value;
            OnPropertyChanged();
        }
    }

    private bool _showVrpTransmissao;
    /// <summary>
    /// Flag for the VRP Transmissão panel, true only while index 6 is selected.
    /// </summary>
    public bool ShowVrpTransmissao
    {
        get => _showVrpTransmissao;
        set
        {
            if (_showVrpTransmissao == value)
            {
                return;
            }

            _showVrpTransmissao = value;
            OnPropertyChanged();
        }
    }

    private bool _showVrpControle;
    /// <summary>
    /// Flag for the VRP Controle panel, true only while index 7 is selected.
    /// </summary>
    public bool ShowVrpControle
    {
        get => _showVrpControle;
        set
        {
            if (_showVrpControle == value)
            {
                return;
            }

            _showVrpControle = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Backing field; the constructor replaces this forced null with a fresh configuration before
    /// any selector can write into it.
    /// </summary>
    private ConfiguracaoTrcBotao _configuracaoEditavelTrcBotao = null!;
    /// <summary>
    /// Editable TRC Botão configuration that the panel binds to and the write command sends. It
    /// starts as a new object and, after a successful read, becomes the Configuracao object
    /// returned by the board, so later edits change that object directly.
    /// </summary>
    public ConfiguracaoTrcBotao ConfiguracaoEditavelTrcBotao
    {
        get => _configuracaoEditavelTrcBotao;
        set
        {
            // The static Equals checks reference identity first and then uses the type's own
            // Equals, so a replacement that counts as equal keeps the old instance and raises no
            // notification.
            if (Equals(_configuracaoEditavelTrcBotao, value))
            {
                return;
            }

            _configuracaoEditavelTrcBotao = value;
            OnPropertyChanged();
        }
    }

    private ConfiguracaoTrcControle _configuracaoEditavelTrcControle = null!;
    /// <summary>
    /// Same role for TRC Controle; note that the shared serial selectors also write into this
    /// object while another kind's panel is shown.
    /// </summary>
    public ConfiguracaoTrcControle ConfiguracaoEditavelTrcControle
    {
        get => _configuracaoEditavelTrcControle;
        set
        {
            if (Equals(_configuracaoEditavelTrcControle, value))
            {
                return;
            }

            _configuracaoEditavelTrcControle = value;
            OnPropertyChanged();
        }
    }

    private ConfiguracaoCecControle _configuracaoEditavelCecControle = null!;
    /// <summary>
    /// Editable CEC Controle configuration, sent by the CEC write branch and replaced by a
    /// successful CEC read.
    /// </summary>
    public ConfiguracaoCecControle ConfiguracaoEditavelCecControle
    {
        get => _configuracaoEditavelCecControle;
        set
        {
            if (Equals(_configuracaoEditavelCecControle, value))
            {
                return;
            }

            _configuracaoEditavelCecControle = value;
            OnPropertyChanged();
        }
    }

    private ConfiguracaoGrvTransmissao _configuracaoEditavelGrvTransmissao = null!;
    /// <summary>
    /// One of the two configurations that also receive the third serial; sent by the GRV
    /// Transmissão write branch.
    /// </summary>
    public ConfiguracaoGrvTransmissao ConfiguracaoEditavelGrvTransmissao
    {
        get => _configuracaoEditavelGrvTransmissao;
        set
        {
            if (Equals(_configuracaoEditavelGrvTransmissao, value))
            {
                return;
            }

            _configuracaoEditavelGrvTransmissao = value;
            OnPropertyChanged();
        }
    }

    private ConfiguracaoGrvControle _configuracaoEditavelGrvControle = null!;
    /// <summary>
    /// The other configuration with a third serial; sent by the GRV Controle write branch.
    /// </summary>
    public ConfiguracaoGrvControle ConfiguracaoEditavelGrvControle
    {
        get => _configuracaoEditavelGrvControle;
        set
        {
            if (Equals(_configuracaoEditavelGrvControle, value))
            {
                return;
            }

            _configuracaoEditavelGrvControle = value;
            OnPropertyChanged();
        }
    }

    private ConfiguracaoVrpTransmissao _configuracaoEditavelVrpTransmissao = null!;
    /// <summary>
    /// Editable VRP Transmissão configuration; it takes the first two serials from the shared
    /// selectors.
    /// </summary>
    public ConfiguracaoVrpTransmissao ConfiguracaoEditavelVrpTransmissao
    {
        get => _configuracaoEditavelVrpTransmissao;
        set
        {
            if (Equals(_configuracaoEditavelVrpTransmissao, value))
            {
                return;
            }

            _configuracaoEditavelVrpTransmissao = value;
            OnPropertyChanged();
        }
    }

    private ConfiguracaoVrpControle _configuracaoEditavelVrpControle = null!;
    /// <summary>
    /// Editable VRP Controle configuration, the last of the seven that the first two serial
    /// selectors fan out into.
    /// </summary>
    public ConfiguracaoVrpControle ConfiguracaoEditavelVrpControle
    {
        get => _configuracaoEditavelVrpControle;
        set
        {
            if (Equals(_configuracaoEditavelVrpControle, value))
            {
                return;
            }

            _configuracaoEditavelVrpControle = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// One selector drives Serial1 of all seven editable configurations, so choosing a value while
    /// TRC Botão is shown also changes what a later write of any other kind sends.
    /// </summary>
    public TipoSerial TipoSerialSeleccionado1
    {
        get => _tipoSerialSeleccionado1;
        set
        {
            if (_tipoSerialSeleccionado1 == value)
            {
                return;
            }

            _tipoSerialSeleccionado1 = value;
            OnPropertyChanged();
            // The seven fields are dereferenced without checks; they are non-null because the
            // constructor assigns every configuration before the object is handed to any binding.
            _configuracaoEditavelTrcBotao.Serial1 = _tipoSerialSeleccionado1;
            _configuracaoEditavelTrcControle.Serial1 = _tipoSerialSeleccionado1;
            _configuracaoEditavelCecControle.Serial1 = _tipoSerialSeleccionado1;
            _configuracaoEditavelGrvTransmissao.Serial1 = _tipoSerialSeleccionado1;
            _configuracaoEditavelGrvControle.Serial1 = _tipoSerialSeleccionado1;
            _configuracaoEditavelVrpTransmissao.Serial1 = _tipoSerialSeleccionado1;
            _configuracaoEditavelVrpControle.Serial1 = _tipoSerialSeleccionado1;
        }
    }

    /// <summary>
    /// Same fan-out as the first selector, onto Serial2 of all seven configurations.
    /// </summary>
    public TipoSerial TipoSerialSeleccionado2
    {
        get => _tipoSerialSeleccionado2;
        set
        {
            if (_tipoSerialSeleccionado2 == value)
            {
                return;
            }

            _tipoSerialSeleccionado2 = value;
            OnPropertyChanged();
            _configuracaoEditavelTrcBotao.Serial2 = _tipoSerialSeleccionado2;
            _configuracaoEditavelTrcControle.Serial2 = _tipoSerialSeleccionado2;
            _configuracaoEditavelCecControle.Serial2 = _tipoSerialSeleccionado2;
            _configuracaoEditavelGrvTransmissao.Serial2 = _tipoSerialSeleccionado2;
            _configuracaoEditavelGrvControle.Serial2 = _tipoSerialSeleccionado2;
            _configuracaoEditavelVrpTransmissao.Serial2 = _tipoSerialSeleccionado2;
            _configuracaoEditavelVrpControle.Serial2 = _tipoSerialSeleccionado2;
        }
    }

    /// <summary>
    /// Only the two GRV configurations have a third serial, so this selector writes into those two
    /// and nothing else.
    /// </summary>
    public TipoSerial TipoSerialSeleccionado3
    {
        get => _tipoSerialSeleccionado3;
        set
        {
            if (_tipoSerialSeleccionado3 == value)
            {
                return;
            }

            _tipoSerialSeleccionado3 = value;
            OnPropertyChanged();
            _configuracaoEditavelGrvTransmissao.Serial3 = _tipoSerialSeleccionado3;
            _configuracaoEditavelGrvControle.Serial3 = _tipoSerialSeleccionado3;
        }
    }

    /// <summary>
    /// Every TipoSerial value, in the order Enum.GetValues returns them; filled once in the
    /// constructor and not changed afterwards.
    /// </summary>
    public ObservableCollection<TipoSerial> TipoSerialTypeList { get; }


    /// <summary>
    /// Discovered TRC Botão boards. Discovery replaces the whole collection rather than adding to
    /// it, and only when its query returns at least one board.
    /// </summary>
    private ObservableCollection<TrcBotao> _listaTrcBotao = new();
    public ObservableCollection<TrcBotao> ListaTrcBotao
    {
        get => _listaTrcBotao;
        private set
        {
            // ObservableCollection compares by reference, so each collection that discovery builds
            // raises a change notification even when it holds the same boards.
            if (Equals(_listaTrcBotao, value))
            {
                return;
            }

            _listaTrcBotao = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<TrcControle> _listaTrcControle = new();
    /// <summary>
    /// Discovered TRC Controle boards, replaced under the same non-empty rule.
    /// </summary>
    public ObservableCollection<TrcControle> ListaTrcControle
    {
        get => _listaTrcControle;
        private set
        {
            if (Equals(_listaTrcControle, value))
            {
                return;
            }

            _listaTrcControle = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<CecControle> _listaCecControle = new();
    /// <summary>
    /// Discovered CEC Controle boards; discovery queries this kind first.
    /// </summary>
    public ObservableCollection<CecControle> ListaCecControle
    {
        get => _listaCecControle;
        private set
        {
            if (Equals(_listaCecControle, value))
            {
                return;
            }

            _listaCecControle = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<GrvTransmissao> _listaGrvTransmissao = new();
    /// <summary>
    /// Discovered GRV Transmissão boards, replaced under the same non-empty rule.
    /// </summary>
    public ObservableCollection<GrvTransmissao> ListaGrvTransmissao
    {
        get => _listaGrvTransmissao;
        private set
        {
            if (Equals(_listaGrvTransmissao, value))
            {
                return;
            }

            _listaGrvTransmissao = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<GrvControle> _listaGrvControle = new();
    /// <summary>
    /// Discovered GRV Controle boards, replaced under the same non-empty rule.
    /// </summary>
    public ObservableCollection<GrvControle> ListaGrvControle
    {
        get => _listaGrvControle;
        private set
        {
            if (Equals(_listaGrvControle, value))
            {
                return;
            }

            _listaGrvControle = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<VrpControle> _listaVrpControle = new();
    /// <summary>
    /// Discovered VRP Controle boards; discovery queries this kind last.
    /// </summary>
    public ObservableCollection<VrpControle> ListaVrpControle
    {
        get => _listaVrpControle;
        private set
        {
            if (Equals(_listaVrpControle, value))
            {
                return;
            }

            _listaVrpControle = value;
            OnPropertyChanged();
        }
    }

    private ObservableCollection<VrpTransmissao> _listaVrpTransmissao = new();
    /// <summary>
    /// Discovered VRP Transmissão boards, replaced under the same non-empty rule.
    /// </summary>
    public ObservableCollection<VrpTransmissao> ListaVrpTransmissao
    {
        get => _listaVrpTransmissao;
        private set
        {
            if (Equals(_listaVrpTransmissao, value))
            {
                return;
            }

            _listaVrpTransmissao = value;
            OnPropertyChanged();
        }
    }

    private TrcBotao? _trcBotaoSelecionado;
    /// <summary>
    /// Board the TRC Botão read and write address through its IdentidadeMicrocontrolador. It is set
    /// by the name picker, by a matching change event while still null, or by the object returned
    /// from a successful read or read-back.
    /// </summary>
    public TrcBotao? TrcBotaoSelecionado
    {
        get => _trcBotaoSelecionado;
        set
        {
            if (Equals(_trcBotaoSelecionado, value))
            {
                return;
            }

            _trcBotaoSelecionado = value;
            OnPropertyChanged();
        }
    }

    private string? _trcBotaoSelecionadoString;
    /// <summary>
    /// Name chosen in the UI; the setter maps it to a board in ListaTrcBotao.
    /// </summary>
    public string? TrcBotaoSelecionadoString
    {
        get => _trcBotaoSelecionadoString;
        set
        {
            if (string.Equals(_trcBotaoSelecionadoString, value, StringComparison.Ordinal))
            {
                return;
            }

            _trcBotaoSelecionadoString = value;
            OnPropertyChanged();
            // When no board's Nome matches, for example a name from a list that discovery has
            // since replaced, TrcBotaoSelecionado keeps its previous value instead of becoming
            // null.
            if (ListaTrcBotao.TryGetFirst(x => x.Nome == value, out TrcBotao? trc))
            {
                TrcBotaoSelecionado = trc;
            }
        }
    }

    private TrcControle? _trcControleSelecionado;
    public TrcControle? TrcControleSelecionado
    {
        get => _trcControleSelecionado;
        set
        {
            if (Equals(_trcControleSelecionado, value))
            {
                return;
            }

            _trcControleSelecionado = value;
            OnPropertyChanged();
        }
    }

    private string? _trcControleSelecionadoString;
    /// <summary>
    /// Works like the TRC Botão name picker: a match updates TrcControleSelecionado, and a miss
    /// leaves it as it was.
    /// </summary>
    public string? TrcControleSelecionadoString
    {
        get => _trcControleSelecionadoString;
        set
        {
            if (string.Equals(_trcControleSelecionadoString, value, StringComparison.Ordinal))
            {
                return;
            }

            _trcControleSelecionadoString = value;
            OnPropertyChanged();
            if (ListaTrcControle.TryGetFirst(x => x.Nome == value, out TrcControle? trc))
            {
                TrcControleSelecionado = trc;
            }
        }
    }

    private CecControle? _cecControleSelecionado;
    public CecControle? CecControleSelecionado
    {
        get => _cecControleSelecionado;
        set
        {
            if (Equals(_cecControleSelecionado, value))
            {
                return;
            }

            _cecControleSelecionado = value;
            OnPropertyChanged();
        }
    }

    private string? _cecControleSelecionadoString;
    /// <summary>
    /// Maps a name to a board in ListaCecControle; a miss leaves CecControleSelecionado unchanged.
    /// </summary>
    public string? CecControleSelecionadoString
    {
        get => _cecControleSelecionadoString;
        set
        {
            if (string.Equals(_cecControleSelecionadoString, value, StringComparison.Ordinal))
            {
                return;
            }

            _cecControleSelecionadoString = value;
            OnPropertyChanged();
            if (ListaCecControle.TryGetFirst(x => x.Nome == value, out CecControle? cec))
            {
                CecControleSelecionado = cec;
            }
        }
    }

    private GrvTransmissao? _grvTransmissaoSelecionado;
    public GrvTransmissao? GrvTransmissaoSelecionado
    {
        get => _grvTransmissaoSelecionado;
        set
        {
            if (Equals(_grvTransmissaoSelecionado, value))
            {
                return;
            }

            _grvTransmissaoSelecionado = value;
            OnPropertyChanged();
        }
    }

    private string? _grvTransmissaoSelecionadoString;
    /// <summary>
    /// Maps a name to a board in ListaGrvTransmissao; a miss leaves the selection unchanged.
    /// </summary>
    public string? GrvTransmissaoSelecionadoString
    {
        get => _grvTransmissaoSelecionadoString;
        set
        {
            if (string.Equals(_grvTransmissaoSelecionadoString, value, StringComparison.Ordinal))
            {
                return;
            }

            _grvTransmissaoSelecionadoString = value;
            OnPropertyChanged();
            if (ListaGrvTransmissao.TryGetFirst(x => x.Nome == value, out GrvTransmissao? grv))
            {
                GrvTransmissaoSelecionado = grv;
            }
        }
    }

    private GrvControle? _grvControleSelecionado;
    public GrvControle? GrvControleSelecionado
    {
        get => _grvControleSelecionado;
        set
        {
            if (Equals(_grvControleSelecionado, value))
            {
                return;
            }

            _grvControleSelecionado = value;
            OnPropertyChanged();
        }
    }

    private string? _grvControleSelecionadoString;
    /// <summary>
    /// Maps a name to a board in ListaGrvControle; a miss leaves the selection unchanged.
    /// </summary>
    public string? GrvControleSelecionadoString
    {
        get => _grvControleSelecionadoString;
        set
        {
            if (string.Equals(_grvControleSelecionadoString, value, StringComparison.Ordinal))
            {
                return;
            }

            _grvControleSelecionadoString = value;
            OnPropertyChanged();
            if (ListaGrvControle.TryGetFirst(x => x.Nome == value, out GrvControle? grv))
            {
                GrvControleSelecionado = grv;
            }
        }
    }

    private VrpTransmissao? _vrpTransmissaoSelecionado;
    public VrpTransmissao? VrpTransmissaoSelecionado
    {
        get => _vrpTransmissaoSelecionado;
        set
        {
            if (Equals(_vrpTransmissaoSelecionado, value))
            {
                return;
            }

            _vrpTransmissaoSelecionado = value;
            OnPropertyChanged();
        }
    }

    private string? _vrpTransmissaoSelecionadoString;
    /// <summary>
    /// Maps a name to a board in ListaVrpTransmissao; a miss leaves the selection unchanged.
    /// </summary>
    public string? VrpTransmissaoSelecionadoString
    {
        get => _vrpTransmissaoSelecionadoString;
        set
        {
            if (string.Equals(_vrpTransmissaoSelecionadoString, value, StringComparison.Ordinal))
            {
                return;
            }

            _vrpTransmissaoSelecionadoString = value;
            OnPropertyChanged();
            if (ListaVrpTransmissao.TryGetFirst(x => x.Nome == value, out VrpTransmissao? vrp))
            {
                VrpTransmissaoSelecionado = vrp;
            }
        }
    }

    private VrpControle? _vrpControleSelecionado;
    public VrpControle? VrpControleSelecionado
    {
        get => _vrpControleSelecionado;
        set
        {
            if (Equals(_vrpControleSelecionado, value))
            {
                return;
            }

            _vrpControleSelecionado = value;
            OnPropertyChanged();
        }
    }

    private string? _vrpControleSelecionadoString;
    /// <summary>
    /// Maps a name to a board in ListaVrpControle; a miss leaves the selection unchanged.
    /// </summary>
    public string? VrpControleSelecionadoString
    {
        get => _vrpControleSelecionadoString;
        set
        {
            if (string.Equals(_vrpControleSelecionadoString, value, StringComparison.Ordinal))
            {
                return;
            }

            _vrpControleSelecionadoString = value;
            OnPropertyChanged();
            if (ListaVrpControle.TryGetFirst(x => x.Nome == value, out VrpControle? vrp))
            {
                VrpControleSelecionado = vrp;
            }
        }
    }

    /// <summary>
    /// All values of IdentidadeTrcBotao.Tipo offered to the identity picker, filled once in the
    /// constructor.
    /// </summary>
    public ObservableCollection<IdentidadeTrcBotao.Tipo> TipoIdentidadeTrcBotaoList { get; }

    public IdentidadeTrcBotao.Tipo TipoIdentidadeTrcBotaoSelecionada
    {
        get => _tipoIdentidadeTrcBotaoSelecionada;
        set
        {
            if (_tipoIdentidadeTrcBotaoSelecionada == value)
            {
                return;
            }

            _tipoIdentidadeTrcBotaoSelecionada = value;
            OnPropertyChanged();
            // Builds a new identity from the chosen value and stores it in whichever configuration
            // object is current, so after a read it lands in the object returned by the board.
            // This changes a member of that object, so ConfiguracaoEditavelTrcBotao itself raises
            // no notification.
            ConfiguracaoEditavelTrcBotao.Identidade = new IdentidadeTrcBotao(value);
        }
    }

    public ObservableCollection<IdentidadeTrcControle.Tipo> TipoIdentidadeTrcControleList { get; }

    public IdentidadeTrcControle.Tipo TipoIdentidadeTrcControleSelecionada
    {
        get => _tipoIdentidadeTrcControleSelecionada;
        set
        {
            if (_tipoIdentidadeTrcControleSelecionada == value)
            {
                return;
            }

            _tipoIdentidadeTrcControleSelecionada = value;
            OnPropertyChanged();
            // Writes only into the TRC Controle configuration, unlike the serial selectors, which
            // write into every kind.
            ConfiguracaoEditavelTrcControle.Identidade = new IdentidadeTrcControle(value);
        }
    }

    public ObservableCollection<IdentidadeCecControle.Tipo> TipoIdentidadeCecControleList { get; }

    public IdentidadeCecControle.Tipo TipoIdentidadeCecControleSelecionada
    {
        get => _tipoIdentidadeCecControleSelecionada;
        set
        {
            if (_tipoIdentidadeCecControleSelecionada == value)
            {
                return;
            }

            _tipoIdentidadeCecControleSelecionada = value;
            OnPropertyChanged();
            ConfiguracaoEditavelCecControle.Identidade = new IdentidadeCecControle(value);
        }
    }

    public ObservableCollection<IdentidadeGrvTransmissao.Tipo> TipoIdentidadeGrvTransmissaoList { get; }

    public IdentidadeGrvTransmissao.Tipo TipoIdentidadeGrvTransmissaoSelecionada
    {
        get => _tipoIdentidadeGrvTransmissaoSelecionada;
        set
        {
            if (_tipoIdentidadeGrvTransmissaoSelecionada == value)
            {
                return;
            }

            _tipoIdentidadeGrvTransmissaoSelecionada = value;
            OnPropertyChanged();
            // The GRV Transmissão identity goes into its own configuration, which is the object
            // sent by the matching write branch.
            ConfiguracaoEditavelGrvTransmissao.Identidade = new IdentidadeGrvTransmissao(value);
        }
    }

    public ObservableCollection<IdentidadeGrvControle.Tipo> TipoIdentidadeGrvControleList { get; }

    public IdentidadeGrvControle.Tipo TipoIdentidadeGrvControleSelecionada
    {
        get => _tipoIdentidadeGrvControleSelecionada;
        set
        {
            if (_tipoIdentidadeGrvControleSelecionada == value)
            {
                return;
            }

            _tipoIdentidadeGrvControleSelecionada = value;
            OnPropertyChanged();
            ConfiguracaoEditavelGrvControle.Identidade = new IdentidadeGrvControle(value);
        }
    }

    public ObservableCollection<IdentidadeVrpTransmissao.Tipo> TipoIdentidadeVrpTransmissaoList { get; }

    public IdentidadeVrpTransmissao.Tipo TipoIdentidadeVrpTransmissaoSelecionada
    {
        get => _tipoIdentidadeVrpTransmissaoSelecionada;
        set
        {
            if (_tipoIdentidadeVrpTransmissaoSelecionada == value)
            {
                return;
            }

            _tipoIdentidadeVrpTransmissaoSelecionada = value;
            OnPropertyChanged();
            ConfiguracaoEditavelVrpTransmissao.Identidade = new IdentidadeVrpTransmissao(value);
        }
    }

    public ObservableCollection<IdentidadeVrpControle.Tipo> TipoIdentidadeVrpControleList { get; }

    public IdentidadeVrpControle.Tipo TipoIdentidadeVrpControleSelecionada
    {
        get => _tipoIdentidadeVrpControleSelecionada;
        set
        {
            if (_tipoIdentidadeVrpControleSelecionada == value)
            {
                return;
            }

            _tipoIdentidadeVrpControleSelecionada = value;
            OnPropertyChanged();
            // Last of the seven identity pickers; each one writes into its own kind's
            // configuration and no other.
            ConfiguracaoEditavelVrpControle.Identidade = new IdentidadeVrpControle(value);
        }
    }

    private ICommand _comandoVoltar = null!;
    /// <summary>
    /// All four commands are assigned once in the constructor, so the private setters notify only
    /// on that first assignment.
    /// </summary>
    public ICommand ComandoVoltar
    {
        get => _comandoVoltar;
        private set
        {
            if (Equals(_comandoVoltar, value))
            {
                return;
            }

            _comandoVoltar = value;
            OnPropertyChanged();
        }
    }

    private ICommand _comandoLerConfiguracao = null!;
    /// <summary>
    /// Reads the selected board's configuration into the editable copy through TaskLerConfiguracao.
    /// </summary>
    public ICommand ComandoLerConfiguracao
    {
        get => _comandoLerConfiguracao;
        private set
        {
            if (Equals(_comandoLerConfiguracao, value))
            {
                return;
            }

            _comandoLerConfiguracao = value;
            OnPropertyChanged();
        }
    }

    private ICommand _comandoAlterarConfiguracao = null!;
    /// <summary>
    /// Sends the editable copy to the selected board and reads it back through
    /// TaskAlterarConfiguracao.
    /// </summary>
    public ICommand ComandoAlterarConfiguracao
    {
        get => _comandoAlterarConfiguracao;
        private set
        {
            if (Equals(_comandoAlterarConfiguracao, value))
            {
                return;
            }

            _comandoAlterarConfiguracao = value;
            OnPropertyChanged();
        }
    }

    private ICommand _comandoObterMicrocontroladores = null!;
    /// <summary>
    /// Reruns discovery of all seven kinds on demand; OnRunStarting runs the same method once at
    /// start.
    /// </summary>
    public ICommand ComandoObterMicrocontroladores
    {
        get => _comandoObterMicrocontroladores;
        private set
        {
            if (Equals(_comandoObterMicrocontroladores, value))
            {
                return;
            }

            _comandoObterMicrocontroladores = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Only wires up the commands and local state; no bus call happens until OnRunStarting, so the
    /// screen starts with empty lists and fresh configurations.
    /// </summary>
    public ModeloApresentacaoConfiguracaoPlacaEletronica(Bus bus, MessageDialog messageDialog, NavigationController navigationController)
    {
        _bus = bus;
        _messageDialog = messageDialog;
        _navigationController = navigationController;

        // Each of the four commands wraps one private async method in the framework's
        // SynchronizedCommand.
        ComandoVoltar = new SynchronizedCommand(TaskComandoVoltar);
        ComandoLerConfiguracao = new SynchronizedCommand(TaskLerConfiguracao);
        ComandoAlterarConfiguracao = new SynchronizedCommand(TaskAlterarConfiguracao);
        ComandoObterMicrocontroladores = new SynchronizedCommand(TaskObterTodosMicrocontroladores);

        // The selector lists are snapshots of each enum's values and are never added to or cleared
        // in this class.
        TipoSerialTypeList = new(Enum.GetValues<TipoSerial>()
                                        .ToList());

        // Each configuration is created here, before the selectors are used, so the serial
        // setters, which write into all seven, find no null field.
        ConfiguracaoEditavelTrcBotao = new ConfiguracaoTrcBotao();
        TipoIdentidadeTrcBotaoList = new(Enum.GetValues<IdentidadeTrcBotao.Tipo>()
                                             .ToList());

        ConfiguracaoEditavelTrcControle = new ConfiguracaoTrcControle();
        TipoIdentidadeTrcControleList = new(Enum.GetValues<IdentidadeTrcControle.Tipo>()
                                                .ToList());

        ConfiguracaoEditavelCecControle = new ConfiguracaoCecControle();
        TipoIdentidadeCecControleList = new(Enum.GetValues<IdentidadeCecControle.Tipo>()
                                                .ToList());

        ConfiguracaoEditavelGrvTransmissao = new ConfiguracaoGrvTransmissao();
        TipoIdentidadeGrvTransmissaoList = new(Enum.GetValues<IdentidadeGrvTransmissao.Tipo>()
                                                   .ToList());

        ConfiguracaoEditavelGrvControle = new ConfiguracaoGrvControle();
        TipoIdentidadeGrvControleList = new(Enum.GetValues<IdentidadeGrvControle.Tipo>()
                                                .ToList());

        ConfiguracaoEditavelVrpTransmissao = new ConfiguracaoVrpTransmissao();
        TipoIdentidadeVrpTransmissaoList = new(Enum.GetValues<IdentidadeVrpTransmissao.Tipo>()
                                                   .ToList());

        ConfiguracaoEditavelVrpControle = new ConfiguracaoVrpControle();
        TipoIdentidadeVrpControleList = new(Enum.GetValues<IdentidadeVrpControle.Tipo>()
                                                .ToList());
    }

    /// <summary>
    /// Setup runs in a fixed order: the session first, because reading and discovery need its
    /// device identity; then the seven event handlers, registered before discovery starts; then the
    /// board kind reset and a first discovery.
    /// </summary>
    protected override async Task OnRunStarting(Void input)
    {
        Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo> consulta =
            await _bus.Send(new ObterSessaoDoDispositivo()).WithSync();
        // When the query fails, its warning is shown and the method returns, so no handlers are
        // registered, no kind is selected and no discovery runs.
        if (!consulta.TryGetValue(out _sessaoDoDispositivo!, out AvisosSessaoDoDispositivo aviso))
        {
            await _messageDialog.ShowAsync("Sessao do Dispositivo fechada", aviso.ToString()).WithSync();
            return;
        }

        // Cached for the read and discovery commands, which return early while this is null.
        _identidadeDispositivo = _sessaoDoDispositivo.Identidade.IdentidadeDispositivo;

        // Each registration returns a disposable that goes into this container, so one Dispose in
        // OnRunFinishing releases all seven registrations together.
        _disposableContainer = new DisposableContainer();
        _disposableContainer.Add(_bus.RegisterEventHandler<TrcBotaoAlterada>(EventoTrcBotaoAlterada));
        _disposableContainer.Add(_bus.RegisterEventHandler<TrcControleAlterada>(EventoTrcControleAlterada));
        _disposableContainer.Add(_bus.RegisterEventHandler<CecControleAlterada>(EventoCecControleAlterada));
        _disposableContainer.Add(_bus.RegisterEventHandler<GrvTransmissaoAlterada>(EventoGrvTransmissaoAlterada));
        _disposableContainer.Add(_bus.RegisterEventHandler<GrvControleAlterada>(EventoGrvControleAlterada));
        _disposableContainer.Add(_bus.RegisterEventHandler<VrpTransmissaoAlterada>(EventoVrpTransmissaoAlterada));
        _disposableContainer.Add(_bus.RegisterEventHandler<VrpControleAlterada>(EventoVrpControleAlterada));

        // Starts with "Nenhum", which hides all seven panels and leaves read and write on their
        // paths for no kind selected.
        TipoPlacaEletronicaSelecionada = TipoPlacaEletronica[0];
        // The first discovery, including its closing dialog, is awaited before OnRunStarting
        // completes.
        await TaskObterTodosMicrocontroladores().WithSync();
    }

    protected override Task OnRunFinishing()
    {
        // Null when OnRunStarting stopped before the container was created (no session).
        _disposableContainer?.Dispose();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Queries the seven board kinds one after another, each awaited, and replaces a list only when
    /// its query succeeds with at least one board. A failed or empty query leaves that list, and
    /// any selection taken from it, as an earlier discovery left it.
    /// </summary>
    private async Task TaskObterTodosMicrocontroladores()
    {
        if (_identidadeDispositivo is null)
        {
            return;
        }

        // Starts true and becomes false as soon as any query in this run returns boards; it picks
        // which of the two dialogs is shown.
        bool nenhumMicrocontroladorEncontrado = true;

        // Each query is built from the session's device identity; a failed query's warning is
        // discarded and the next kind is still queried.
        ObterTodasCecControle comandoBuscaTodosCecControle = new(_sessaoDoDispositivo.Identidade.IdentidadeDispositivo);
        Result<CecControle[], AvisosCecControle> retornoObterTodosCecControle
            = await _bus.Send(comandoBuscaTodosCecControle).WithSync();
        if (retornoObterTodosCecControle.TryGetValue(out CecControle[]? paginaResultadoCec,
                                                     out AvisosCecControle _)
            && paginaResultadoCec.Length > 0)
        {
            ListaCecControle = new ObservableCollection<CecControle>(paginaResultadoCec);
            nenhumMicrocontroladorEncontrado = false;
        }

        ObterTodasGrvControle comandoBuscaTodosGrvControle = new(_sessaoDoDispositivo.Identidade.IdentidadeDispositivo);
        Result<GrvControle[], AvisosGrvControle> retornoObterTodosGrvControle
            = await _bus.Send(comandoBuscaTodosGrvControle).WithSync();
        if (retornoObterTodosGrvControle.TryGetValue(out GrvControle[]? paginaResultadoGrvControle,
                                                     out AvisosGrvControle _)
            && paginaResultadoGrvControle.Length > 0)
        {
            ListaGrvControle = new ObservableCollection<GrvControle>(paginaResultadoGrvControle);
            nenhumMicrocontroladorEncontrado = false;
        }

        ObterTodasGrvTransmissao comandoBuscaTodosGrvTransmissao = new(_sessaoDoDispositivo.Identidade.IdentidadeDispositivo);
        Result<GrvTransmissao[], AvisosGrvTransmissao> retornoObterTodosGrvTransmissao
            = await _bus.Send(comandoBuscaTodosGrvTransmissao).WithSync();
        if (retornoObterTodosGrvTransmissao.TryGetValue(out GrvTransmissao[]? paginaResultadoGrvTransmissao,
                                                        out AvisosGrvTransmissao _)
            && paginaResultadoGrvTransmissao.Length > 0)
        {
            ListaGrvTransmissao = new ObservableCollection<GrvTransmissao>(paginaResultadoGrvTransmissao);
            nenhumMicrocontroladorEncontrado = false;
        }

        ObterTodasTrcBotao comandoBuscaTodosTrcBotao = new(_sessaoDoDispositivo.Identidade.IdentidadeDispositivo);
        Result<TrcBotao[], AvisosTrcBotao> retornoObterTodosTrcBotao
            = await _bus.Send(comandoBuscaTodosTrcBotao).WithSync();
        if (retornoObterTodosTrcBotao.TryGetValue(out TrcBotao[]? paginaResultadoTrcBotao,
                                                  out AvisosTrcBotao _)
            && paginaResultadoTrcBotao.Length > 0)
        {
            ListaTrcBotao = new ObservableCollection<TrcBotao>(paginaResultadoTrcBotao);
            nenhumMicrocontroladorEncontrado = false;
        }

        ObterTodasTrcControle comandoBuscaTodosTrcControle = new(_sessaoDoDispositivo.Identidade.IdentidadeDispositivo);
        Result<TrcControle[], AvisosTrcControle> retornoObterTodosTrcControle
            = await _bus.Send(comandoBuscaTodosTrcControle).WithSync();
        if (retornoObterTodosTrcControle.TryGetValue(out TrcControle[]? paginaResultadoTrcControle,
                                                     out AvisosTrcControle _)
            && paginaResultadoTrcControle.Length > 0)
        {
            ListaTrcControle = new ObservableCollection<TrcControle>(paginaResultadoTrcControle);
            nenhumMicrocontroladorEncontrado = false;
        }

        ObterTodosVrpTransmissao comandoBuscaTodosVrpTransmissao = new(_sessaoDoDispositivo.Identidade.IdentidadeDispositivo);
        Result<VrpTransmissao[], AvisosVrpTransmissao> retornoObterTodosVrpTransmissao
            = await _bus.Send(comandoBuscaTodosVrpTransmissao).WithSync();
        if (retornoObterTodosVrpTransmissao.TryGetValue(out VrpTransmissao[]? paginaResultadoVrpTransmissao,
                                                        out AvisosVrpTransmissao _)
            && paginaResultadoVrpTransmissao.Length > 0)
        {
            ListaVrpTransmissao = new ObservableCollection<VrpTransmissao>(paginaResultadoVrpTransmissao);
            nenhumMicrocontroladorEncontrado = false;
        }

        ObterTodosVrpControle comandoBuscaTodosVrpControle = new(_sessaoDoDispositivo.Identidade.IdentidadeDispositivo);
        Result<VrpControle[], AvisosVrpControle> retornoObterTodosVrpControle
            = await _bus.Send(comandoBuscaTodosVrpControle).WithSync();
        if (retornoObterTodosVrpControle.TryGetValue(out VrpControle[]? paginaResultadoVrpControle,
                                                     out AvisosVrpControle _)
            && paginaResultadoVrpControle.Length > 0)
        {
            ListaVrpControle = new ObservableCollection<VrpControle>(paginaResultadoVrpControle);
            nenhumMicrocontroladorEncontrado = false;
        }

        // The total counts all seven lists as they stand now, including lists kept from an earlier
        // discovery. Example: a first run finds 2 CEC Controle boards; a second run finds none of
        // those but 1 TRC Botão, so the total is 2 + 1 = 3 and the dialog reads "3 encontrados".
        int qtdMicrocontroladores = ListaCecControle.Count
                                    + ListaGrvControle.Count
                                    + ListaGrvTransmissao.Count
                                    + ListaTrcBotao.Count
                                    + ListaTrcControle.Count
                                    + ListaVrpTransmissao.Count
                                    + ListaVrpControle.Count;
        // Decided by this run's queries alone: when none returned boards, the "Nenhum micro
        // controlador encontrado" dialog is shown even if lists from an earlier run still hold
        // boards.
        if (nenhumMicrocontroladorEncontrado)
        {
            await _messageDialog.ShowAsync("Nenhum micro controlador encontrado", "Eletronica desconectada").WithSync();
        }
        else
        {
            // A fixed first line is joined with either the count or a hint to check the port,
            // chosen by whether the total is zero.
            await _messageDialog
                  .ShowAsync("Todos os microcontroladores foram rastreados.\n"
                             + (qtdMicrocontroladores == 0
                                    ? "Mas nenhum foi detectado, verifique se a porta está correta."
                                    : $"{qtdMicrocontroladores} encontrados"),
                             "Eletronica conectada")
                  .WithSync();
        }
    }

    /// <summary>
    /// Pops this screen through the navigation controller, passing this instance.
    /// </summary>
    private async Task TaskComandoVoltar()
    {
        await _navigationController.PopAsync(this).WithSync();
    }

    /// <summary>
    /// Reads the configuration of the selected board of the chosen kind and ends with one dialog.
    /// The title starts as an error and switches to a success text only when the read succeeds,
    /// while the message shows the warning's type name and value in both cases.
    /// </summary>
    private async Task TaskLerConfiguracao()
    {
        if (_identidadeDispositivo is null)
        {
            return;
        }

        // Defaults for when no branch matches, that is when the kind is "Nenhum" or null: an error
        // that asks the user to pick a board kind.
        string titulo = "Erro";
        string mensagem = "Selecione um tipo de placa";
        if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[1])
        {
            // A missing board selection gets its own short prompt and ends the command before the
            // closing dialog.
            if (TrcBotaoSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione TrcBotao").WithSync();
                return;
            }

            titulo = "Erro Leitura Configuração TrcBotao";
            // Addresses the board by the device identity plus the selected board's
            // IdentidadeMicrocontrolador; every read in this class passes false as the third
            // argument.
            ObterTrcBotao comando = new(_identidadeDispositivo, TrcBotaoSelecionado.IdentidadeMicrocontrolador, false);
            Result<TrcBotao, AvisosTrcBotao> obterResultado
                = await _bus.Send(comando).WithSync();
            // On success both the selection and the editable configuration are replaced by what
            // the board returned, and the serial and identity selectors show its values. Edits
            // made before the read are lost.
            if (obterResultado.TryGetValue(out TrcBotao? trcBotao, out AvisosTrcBotao avisos))
            {
                TrcBotaoSelecionado = trcBotao;
                ConfiguracaoEditavelTrcBotao = trcBotao.Configuracao;
                // Order matters: the configuration is replaced before the selectors are set, so
                // their setters write into the object just read. Since the serial selectors fan
                // out, they also copy these serials into the other six configurations, though only
                // when the value differs from the current selector.
                TipoSerialSeleccionado1 = trcBotao.Configuracao.Serial1;
                TipoSerialSeleccionado2 = trcBotao.Configuracao.Serial2;
                // Setting the identity selector stores a new identity built from the same value
                // back into the configuration just assigned, unless the selector already held that
                // value.
                TipoIdentidadeTrcBotaoSelecionada = trcBotao.Configuracao.Identidade.Valor;
                titulo = "Leitura Configuração TrcBotao bem sucedida";
            }

            // Built from avisos whether the read succeeded or failed, so the dialog text reads
            // like "AvisosTrcBotao: " followed by the warning's text.
            mensagem = $"{avisos.GetType().Name}: {avisos}";
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[2])
        {
            if (TrcControleSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione TrcControle").WithSync();
                return;
            }

            titulo = "Erro Leitura Configuração TrcControle";
            ObterTrcControle comando = new(_identidadeDispositivo, TrcControleSelecionado.IdentidadeMicrocontrolador, false);
            Result<TrcControle, AvisosTrcControle> obterResultado
                = await _bus.Send(comando).WithSync();
            // Same sequence as the TRC Botão branch, using TRC Controle's command, result and
            // selectors.
            if (obterResultado.TryGetValue(out TrcControle? trcControle, out AvisosTrcControle avisos))
            {
                TrcControleSelecionado = trcControle;
                ConfiguracaoEditavelTrcControle = trcControle.Configuracao;
                TipoSerialSeleccionado1 = trcControle.Configuracao.Serial1;
                TipoSerialSeleccionado2 = trcControle.Configuracao.Serial2;
                TipoIdentidadeTrcControleSelecionada = trcControle.Configuracao.Identidade.Valor;
                titulo = "Leitura Configuração TrcControle bem sucedida";
            }

            mensagem = $"{avisos.GetType().Name}: {avisos}";
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[3])
        {
            if (CecControleSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione CecControle").WithSync();
                return;
            }

            titulo = "Erro Leitura Configuração CecControle";
            ObterCecControle comando = new(_identidadeDispositivo, CecControleSelecionado.IdentidadeMicrocontrolador, false);
            Result<CecControle, AvisosCecControle> obterResultado
                = await _bus.Send(comando).WithSync();
            // Same sequence for CEC Controle: replace the selection and configuration, then set
            // two serials and the identity.
            if (obterResultado.TryGetValue(out CecControle? cecControle, out AvisosCecControle avisos))
            {
                CecControleSelecionado = cecControle;
                ConfiguracaoEditavelCecControle = cecControle.Configuracao;
                TipoSerialSeleccionado1 = cecControle.Configuracao.Serial1;
                TipoSerialSeleccionado2 = cecControle.Configuracao.Serial2;
                TipoIdentidadeCecControleSelecionada = cecControle.Configuracao.Identidade.Valor;
                titulo = "Leitura Configuração CecControle bem sucedida";
            }

            mensagem = $"{avisos.GetType().Name}: {avisos}";
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[4])
        {
            if (GrvTransmissaoSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione GrvTransmissao").WithSync();
                return;
            }

            titulo = "Erro Leitura Configuração GrvTransmissao";
            ObterGrvTransmissao comando = new(_identidadeDispositivo, GrvTransmissaoSelecionado.IdentidadeMicrocontrolador, false);
            Result<GrvTransmissao, AvisosGrvTransmissao> obterResultado
                = await _bus.Send(comando).WithSync();
            // Both GRV branches also set the third serial selector, since only GRV configurations
            // carry Serial3.
            if (obterResultado.TryGetValue(out GrvTransmissao? grvTransmissao, out AvisosGrvTransmissao avisos))
            {
                GrvTransmissaoSelecionado = grvTransmissao;
                ConfiguracaoEditavelGrvTransmissao = grvTransmissao.Configuracao;
                TipoSerialSeleccionado1 = grvTransmissao.Configuracao.Serial1;
                TipoSerialSeleccionado2 = grvTransmissao.Configuracao.Serial2;
                TipoSerialSeleccionado3 = grvTransmissao.Configuracao.Serial3;
                TipoIdentidadeGrvTransmissaoSelecionada = grvTransmissao.Configuracao.Identidade.Valor;
                titulo = "Leitura Configuração GrvTransmissao bem sucedida";
            }

            mensagem = $"{avisos.GetType().Name}: {avisos}";
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[5])
        {
            if (GrvControleSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione GrvControle").WithSync();
                return;
            }

            titulo = "Erro Leitura Configuração GrvControle";
            ObterGrvControle comando = new(_identidadeDispositivo, GrvControleSelecionado.IdentidadeMicrocontrolador, false);
            Result<GrvControle, AvisosGrvControle> obterResultado
                = await _bus.Send(comando).WithSync();
            // GRV Controle follows the GRV Transmissão branch, three serials included.
            if (obterResultado.TryGetValue(out GrvControle? grvControle, out AvisosGrvControle avisos))
            {
                GrvControleSelecionado = grvControle;
                ConfiguracaoEditavelGrvControle = grvControle.Configuracao;
                TipoSerialSeleccionado1 = grvControle.Configuracao.Serial1;
                TipoSerialSeleccionado2 = grvControle.Configuracao.Serial2;
                TipoSerialSeleccionado3 = grvControle.Configuracao.Serial3;
                TipoIdentidadeGrvControleSelecionada = grvControle.Configuracao.Identidade.Valor;
                titulo = "Leitura Configuração GrvControle bem sucedida";
            }

            mensagem = $"{avisos.GetType().Name}: {avisos}";
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[6])
        {
            if (VrpTransmissaoSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione VrpTransmissao").WithSync();
                return;
            }

            titulo = "Erro Leitura Configuração VrpTransmissao";
            ObterVrpTransmissao comando = new(_identidadeDispositivo, VrpTransmissaoSelecionado.IdentidadeMicrocontrolador, false);
            Result<VrpTransmissao, AvisosVrpTransmissao> obterResultado
                = await _bus.Send(comando).WithSync();
            // The VRP branches set two serial selectors, as the TRC and CEC branches do.
            if (obterResultado.TryGetValue(out VrpTransmissao? vrpTransmissao, out AvisosVrpTransmissao avisos))
            {
                VrpTransmissaoSelecionado = vrpTransmissao;
                ConfiguracaoEditavelVrpTransmissao = vrpTransmissao.Configuracao;
                TipoSerialSeleccionado1 = vrpTransmissao.Configuracao.Serial1;
                TipoSerialSeleccionado2 = vrpTransmissao.Configuracao.Serial2;
                TipoIdentidadeVrpTransmissaoSelecionada = vrpTransmissao.Configuracao.Identidade.Valor;
                titulo = "Leitura Configuração VrpTransmissao bem sucedida";
            }

            mensagem = $"{avisos.GetType().Name}: {avisos}";
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[7])
        {
            if (VrpControleSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione VrpControle").WithSync();
                return;
            }

            titulo = "Erro Leitura Configuração VrpControle";
            ObterVrpControle comando = new(_identidadeDispositivo, VrpControleSelecionado.IdentidadeMicrocontrolador, false);
            Result<VrpControle, AvisosVrpControle> obterResultado
                = await _bus.Send(comando).WithSync();
            if (obterResultado.TryGetValue(out VrpControle? vrpControle, out AvisosVrpControle avisos))
            {
                VrpControleSelecionado = vrpControle;
                ConfiguracaoEditavelVrpControle = vrpControle.Configuracao;
                TipoSerialSeleccionado1 = vrpControle.Configuracao.Serial1;
                TipoSerialSeleccionado2 = vrpControle.Configuracao.Serial2;
                TipoIdentidadeVrpControleSelecionada = vrpControle.Configuracao.Identidade.Valor;
                titulo = "Leitura Configuração VrpControle bem sucedida";
            }

            mensagem = $"{avisos.GetType().Name}: {avisos}";
        }

        // One closing dialog for every branch that got past its selection check, and for the case
        // where no kind is selected.
        await _messageDialog.ShowAsync(mensagem, titulo).WithSync();
    }

    /// <summary>
    /// Writes the chosen kind's editable configuration to the selected board and, when the board
    /// answers AplicadaConfiguracaoComSucesso, reads it back. A branch runs only when its kind is
    /// selected and discovery has found at least one board of it; otherwise the dialog shows the
    /// two empty strings set here.
    /// </summary>
    private async Task TaskAlterarConfiguracao()
    {
        string titulo = string.Empty;
        string mensagem = string.Empty;
        if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[1] && ListaTrcBotao.Count > 0)
        {
            if (TrcBotaoSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione TrcBotao").WithSync();
                return;
            }

            titulo = "Erro em Alterar Configuracao TrcBotao";
            // Sends the editable copy as it stands, including the serials that the shared
            // selectors wrote into it.
            ConfigurarTrcBotao comandoConfiguracao
                = new(_identidadeDispositivo, TrcBotaoSelecionado.IdentidadeMicrocontrolador, ConfiguracaoEditavelTrcBotao);
            AvisosTrcBotao resultadoComandoConfiguracao =
                await _bus.Send(comandoConfiguracao).WithSync();

            // The write returns a warning value directly rather than a Result; only the success
            // value leads to the read-back.
            if (resultadoComandoConfiguracao == AvisosTrcBotao.AplicadaConfiguracaoComSucesso)
            {
                ObterTrcBotao comandoLeitura
                    = new(_identidadeDispositivo, TrcBotaoSelecionado.IdentidadeMicrocontrolador, false);
                Result<TrcBotao, AvisosTrcBotao> resultadoLeitura =
                    await _bus.Send(comandoLeitura).WithSync();
                // The read's warning is stored in the same variable, so after a read-back the
                // message reports the read's outcome, not the write's. Example: the write succeeds
                // and the read fails, so the title stays "Erro em Alterar Configuracao TrcBotao"
                // and the message names the read's warning.
                if (resultadoLeitura.TryGetValue(out TrcBotao? trc,
                        out resultadoComandoConfiguracao))
                {
                    // Only the selected board is refreshed from the read; the editable copy and
                    // the selectors keep what was sent.
                    TrcBotaoSelecionado = trc;
                    titulo = "Configuracao TrcBotao alterada";
                }
            }

            // The enum's type name and the warning value are joined into one string for the
            // closing dialog.
            mensagem = resultadoComandoConfiguracao.GetType().Name + resultadoComandoConfiguracao;
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[2] && ListaTrcControle.Count > 0)
        {
            if (TrcControleSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione TrcControle").WithSync();
                return;
            }

            titulo = "Erro em Alterar Configuracao TrcControle";
            // TRC Controle follows the same write, check and read-back sequence as TRC Botão.
            ConfigurarTrcControle comandoConfiguracao
                = new(_identidadeDispositivo, TrcControleSelecionado.IdentidadeMicrocontrolador,
                      ConfiguracaoEditavelTrcControle);
            AvisosTrcControle resultadoComandoConfiguracao =
                await _bus.Send(comandoConfiguracao).WithSync();

            if (resultadoComandoConfiguracao == AvisosTrcControle.AplicadaConfiguracaoComSucesso)
            {
                ObterTrcControle comandoLeitura
                    = new(_identidadeDispositivo, TrcControleSelecionado.IdentidadeMicrocontrolador, false);
                Result<TrcControle, AvisosTrcControle> resultadoLeitura =
                    await _bus.Send(comandoLeitura).WithSync();
                if (resultadoLeitura.TryGetValue(out TrcControle? trcControle,
                        out resultadoComandoConfiguracao))
                {
                    TrcControleSelecionado = trcControle;
                    titulo = "Configuracao TrcControle alterada";
                }
            }

            mensagem = resultadoComandoConfiguracao.GetType().Name + resultadoComandoConfiguracao;
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[3] && ListaCecControle.Count > 0)
        {
            if (CecControleSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione CecControle").WithSync();
                return;
            }

            titulo = "Erro em Alterar Configuracao CecControle";
            // CEC Controle write: same sequence, with the CEC configuration as edited.
            ConfigurarCecControle comandoConfiguracao
                = new(_identidadeDispositivo, CecControleSelecionado.IdentidadeMicrocontrolador, ConfiguracaoEditavelCecControle);
            AvisosCecControle resultadoComandoConfiguracao =
                await _bus.Send(comandoConfiguracao).WithSync();

            if (resultadoComandoConfiguracao == AvisosCecControle.AplicadaConfiguracaoComSucesso)
            {
                ObterCecControle comandoLeitura
                    = new(_identidadeDispositivo, CecControleSelecionado.IdentidadeMicrocontrolador, false);
                Result<CecControle, AvisosCecControle> resultadoLeitura =
                    await _bus.Send(comandoLeitura).WithSync();
                if (resultadoLeitura.TryGetValue(out CecControle? cecControle,
                        out resultadoComandoConfiguracao))
                {
                    CecControleSelecionado = cecControle;
                    titulo = "Configuracao CecControle alterada";
                }
            }

            mensagem = resultadoComandoConfiguracao.GetType().Name + resultadoComandoConfiguracao;
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[4] && ListaGrvTransmissao.Count > 0)
        {
            if (GrvTransmissaoSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione GrvTransmissao").WithSync();
                return;
            }

            titulo = "Erro em Alterar Configuracao GrvTransmissao";
            // The GRV Transmissão write sends the third serial as last set through
            // TipoSerialSeleccionado3.
            ConfigurarGrvTransmissao comandoConfiguracao
                = new(_identidadeDispositivo, GrvTransmissaoSelecionado.IdentidadeMicrocontrolador,
                      ConfiguracaoEditavelGrvTransmissao);
            AvisosGrvTransmissao resultadoComandoConfiguracao =
                await _bus.Send(comandoConfiguracao).WithSync();

            if (resultadoComandoConfiguracao == AvisosGrvTransmissao.AplicadaConfiguracaoComSucesso)
            {
                ObterGrvTransmissao comandoLeitura
                    = new(_identidadeDispositivo, GrvTransmissaoSelecionado.IdentidadeMicrocontrolador, false);
                Result<GrvTransmissao, AvisosGrvTransmissao> resultadoLeitura =
                    await _bus.Send(comandoLeitura).WithSync();
                if (resultadoLeitura.TryGetValue(out GrvTransmissao? grvTransmissao,
                        out resultadoComandoConfiguracao))
                {
                    GrvTransmissaoSelecionado = grvTransmissao;
                    titulo = "Configuracao GrvTransmissao alterada";
                }
            }

            mensagem = resultadoComandoConfiguracao.GetType().Name + resultadoComandoConfiguracao;
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[5] && ListaGrvControle.Count > 0)
        {
            if (GrvControleSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione GrvControle").WithSync();
                return;
            }

            titulo = "Erro em Alterar Configuracao GrvControle";
            // The GRV Controle write likewise includes the third serial.
            ConfigurarGrvControle comandoConfiguracao
                = new(_identidadeDispositivo, GrvControleSelecionado.IdentidadeMicrocontrolador,
                      ConfiguracaoEditavelGrvControle);
            AvisosGrvControle resultadoComandoConfiguracao =
                await _bus.Send(comandoConfiguracao).WithSync();

            if (resultadoComandoConfiguracao == AvisosGrvControle.AplicadaConfiguracaoComSucesso)
            {
                ObterGrvControle comandoLeitura
                    = new(_identidadeDispositivo, GrvControleSelecionado.IdentidadeMicrocontrolador, false);
                Result<GrvControle, AvisosGrvControle> resultadoLeitura =
                    await _bus.Send(comandoLeitura).WithSync();
                if (resultadoLeitura.TryGetValue(out GrvControle? grvControle,
                        out resultadoComandoConfiguracao))
                {
                    GrvControleSelecionado = grvControle;
                    titulo = "Configuracao GrvControle alterada";
                }
            }

            mensagem = resultadoComandoConfiguracao.GetType().Name + resultadoComandoConfiguracao;
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[6] && ListaVrpTransmissao.Count > 0)
        {
            if (VrpTransmissaoSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione VrpTransmissao").WithSync();
                return;
            }

            titulo = "Erro em Alterar Configuracao VrpTransmissao";
            // VRP Transmissão write: same sequence, two serials.
            ConfigurarVrpTransmissao comandoConfiguracao
                = new(_identidadeDispositivo, VrpTransmissaoSelecionado.IdentidadeMicrocontrolador,
                      ConfiguracaoEditavelVrpTransmissao);
            AvisosVrpTransmissao resultadoComandoConfiguracao =
                await _bus.Send(comandoConfiguracao).WithSync();

            if (resultadoComandoConfiguracao == AvisosVrpTransmissao.AplicadaConfiguracaoComSucesso)
            {
                ObterVrpTransmissao comandoLeitura
                    = new(_identidadeDispositivo, VrpTransmissaoSelecionado.IdentidadeMicrocontrolador, false);
                Result<VrpTransmissao, AvisosVrpTransmissao> resultadoLeitura =
                    await _bus.Send(comandoLeitura).WithSync();
                if (resultadoLeitura.TryGetValue(out VrpTransmissao? vrpTransmissao,
                        out resultadoComandoConfiguracao))
                {
                    VrpTransmissaoSelecionado = vrpTransmissao;
                    titulo = "Configuracao VrpTransmissao alterada";
                }
            }

            mensagem = resultadoComandoConfiguracao.GetType().Name + resultadoComandoConfiguracao;
        }
        else if (TipoPlacaEletronicaSelecionada == TipoPlacaEletronica[7] && ListaVrpControle.Count > 0)
        {
            if (VrpControleSelecionado is null)
            {
                await _messageDialog.ShowAsync("Selecione VrpControle").WithSync();
                return;
            }

            titulo = "Erro em Alterar Configuracao VrpControle";
            // VRP Controle write, the last branch; when no branch runs, the empty title and
            // message reach the dialog below.
            ConfigurarVrpControle comandoConfiguracao
                = new(_identidadeDispositivo, VrpControleSelecionado.IdentidadeMicrocontrolador,
                      ConfiguracaoEditavelVrpControle);
            AvisosVrpControle resultadoComandoConfiguracao =
                await _bus.Send(comandoConfiguracao).WithSync();

            if (resultadoComandoConfiguracao == AvisosVrpControle.AplicadaConfiguracaoComSucesso)
            {
                ObterVrpControle comandoLeitura
                    = new(_identidadeDispositivo, VrpControleSelecionado.IdentidadeMicrocontrolador, false);
                Result<VrpControle, AvisosVrpControle> resultadoLeitura =
                    await _bus.Send(comandoLeitura).WithSync();
                if (resultadoLeitura.TryGetValue(out VrpControle? vrpControle,
                        out resultadoComandoConfiguracao))
                {
                    VrpControleSelecionado = vrpControle;
                    titulo = "Configuracao VrpControle alterada";
                }
            }

            mensagem = resultadoComandoConfiguracao.GetType().Name + resultadoComandoConfiguracao;
        }

        // One closing dialog for every branch that got past its selection check, and for the case
        // where no branch ran.
        await _messageDialog.ShowAsync(mensagem, titulo).WithSync();
    }

    /// <summary>
    /// Handles TrcBotaoAlterada from the bus. It only fills an empty selection, matching a
    /// discovered board on both IdentidadeMicrocontrolador and IdentidadeTrcBotao, and never
    /// replaces an existing one; nothing is awaited.
    /// </summary>
    private Task EventoTrcBotaoAlterada(TrcBotaoAlterada notification, CancellationToken cancellationtoken)
    {
        if (TrcBotaoSelecionado is null)
        {
            // With no match, for example when the event arrives before discovery has filled the
            // list, the selection stays empty.
            TrcBotaoSelecionado
                = ListaTrcBotao.FirstOrDefault(x => x.IdentidadeMicrocontrolador == notification.TrcBotao.IdentidadeMicrocontrolador &&
                                           x.IdentidadeTrcBotao == notification.TrcBotao.IdentidadeTrcBotao);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same rule for TRC Controle: the event fills an empty selection only, matching on both
    /// identities.
    /// </summary>
    private Task EventoTrcControleAlterada(TrcControleAlterada notification, CancellationToken cancellationToken)
    {
        if (TrcControleSelecionado is null)
        {
            TrcControleSelecionado
                = ListaTrcControle.FirstOrDefault(x => x.IdentidadeMicrocontrolador == notification.TrcControle.IdentidadeMicrocontrolador &&
                                              x.IdentidadeTrcControle == notification.TrcControle.IdentidadeTrcControle);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same rule for CEC Controle, matching on IdentidadeMicrocontrolador and
    /// IdentidadeCecControle.
    /// </summary>
    private Task EventoCecControleAlterada(CecControleAlterada notification, CancellationToken cancellationToken)
    {
        if (CecControleSelecionado is null)
        {
            CecControleSelecionado
                = ListaCecControle.FirstOrDefault(x => x.IdentidadeMicrocontrolador == notification.CecControle.IdentidadeMicrocontrolador &&
                                              x.IdentidadeCecControle == notification.CecControle.IdentidadeCecControle);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same rule for GRV Transmissão; an existing selection is left untouched.
    /// </summary>
    private Task EventoGrvTransmissaoAlterada(GrvTransmissaoAlterada notification, CancellationToken cancellationToken)
    {
        if (GrvTransmissaoSelecionado is null)
        {
            GrvTransmissaoSelecionado
                = ListaGrvTransmissao.FirstOrDefault(x => x.IdentidadeMicrocontrolador == notification.GrvTransmissao.IdentidadeMicrocontrolador &&
                                                 x.IdentidadeGrvTransmissao == notification.GrvTransmissao.IdentidadeGrvTransmissao);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same rule for GRV Controle; with no matching board in the list the selection stays null.
    /// </summary>
    private Task EventoGrvControleAlterada(GrvControleAlterada notification, CancellationToken cancellationToken)
    {
        if (GrvControleSelecionado is null)
        {
            GrvControleSelecionado
                = ListaGrvControle.FirstOrDefault(x => x.IdentidadeMicrocontrolador == notification.GrvControle.IdentidadeMicrocontrolador &&
                                              x.IdentidadeGrvControle == notification.GrvControle.IdentidadeGrvControle);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same rule for VRP Transmissão, matching on both identities.
    /// </summary>
    private Task EventoVrpTransmissaoAlterada(VrpTransmissaoAlterada notification, CancellationToken cancellationToken)
    {
        if (VrpTransmissaoSelecionado is null)
        {
            VrpTransmissaoSelecionado
                = ListaVrpTransmissao.FirstOrDefault(x => x.IdentidadeMicrocontrolador == notification.VrpTransmissao.IdentidadeMicrocontrolador &&
                                                 x.IdentidadeVrpTransmissao == notification.VrpTransmissao.IdentidadeVrpTransmissao);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Last of the seven handlers; all seven are released together when the container is disposed
    /// in OnRunFinishing.
    /// </summary>
    private Task EventoVrpControleAlterada(VrpControleAlterada notification, CancellationToken cancellationToken)
    {
        if (VrpControleSelecionado is null)
        {
            VrpControleSelecionado
                = ListaVrpControle.FirstOrDefault(x => x.IdentidadeMicrocontrolador == notification.VrpControle.IdentidadeMicrocontrolador &&
                                              x.IdentidadeVrpControle == notification.VrpControle.IdentidadeVrpControle);
        }

        return Task.CompletedTask;
    }
}
