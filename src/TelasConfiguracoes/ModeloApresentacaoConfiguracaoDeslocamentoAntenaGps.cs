/*
 * Backs a settings screen for the GPS antenna's sideways offset and its position filters, for
 * whichever controller type the screen is opened with. OnRunStarting stores that type and loads
 * the device information once. ObterDeslocamentoAtual then finds the position sensor and reads its
 * settings into the bindable properties. TaskSalvarDeslocamentoAntenaX writes them back through
 * the bus. Both methods pick the repository by application type and share RealinhamentoAtual,
 * which is subtracted from the offset on read and added back on save. Editing a filter or speed
 * value enables saving, unless an earlier lookup failed to find a sensor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.ConfiguracaoAplicativo;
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
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.TelasConfiguracoes;

public class ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps : PresentationModelBase<IdentidadeTipoControlador, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    private readonly ModeloApresentacaoConfig modeloApresentacaoConfig;

    /// <summary>
    /// Both fields are set by InicializarConfiguracaoDeslocamentoAntenaGps; while either is null,
    /// reading returns at once and saving returns false.
    /// </summary>
    private IdentidadeTipoControlador identidadeTipoDeControlador;
    private InformacoesDispositivo informacaoDispositivo;

    /// <summary>
    /// Backing field for ComandoVoltar, which is only assigned in the constructor.
    /// </summary>
    private System.Windows.Input.ICommand comandoVoltar;

    /// <summary>
    /// The initial 0.01 bypasses the property setters, so it is never clamped or rounded; it stays
    /// until a read from the sensor or an edit replaces it.
    /// </summary>
    private float valorFiltroF = 0.01f;
    private float valorFiltroK = 0.01f;

    private bool showVoltar = true;
    private bool isSalvarEnabled;
    /// <summary>
    /// Set when a lookup fails to find a sensor, and cleared only at the end of a successful read;
    /// while set, IsSalvarEnabled can't become true.
    /// </summary>
    private bool sensorDePosicaoNaoEncontrado;
    private float valorVelocidadeMinima = 1.0f;
    /// <summary>
    /// Starts at zero, so unless a caller sets it, offsets pass between the sensor and the screen
    /// unchanged.
    /// </summary>
    private PositionUtm2D realinhamentoAtual = PositionUtm2D.Zero;

    /// <summary>
    /// Raised only after a successful save, with a null-conditional call, so having no subscriber
    /// is allowed.
    /// </summary>
    public event Action ReiniciarControlador;
    /// <summary>
    /// Receives the offset to show, computed as the sensor's X offset minus RealinhamentoAtual.X.
    /// </summary>
    public event Action<double> InicializarDeslocamento;

    public InformacaoHeader InformacaoHeader { get; }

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

    public System.Windows.Input.ICommand ComandoVoltar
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
    /// Stored as given, with no range check; on save it is wrapped as kilometres per hour.
    /// </summary>
    public float ValorVelocidadeMinima
    {
        get => valorVelocidadeMinima;
        set
        {
            if (valorVelocidadeMinima == value)
                return;
            valorVelocidadeMinima = value;
            OnPropertyChanged(nameof(ValorVelocidadeMinima));
            // Any real change counts as an edit and turns saving on, including changes made while
            // loading from the sensor; the read resets this afterwards.
            IsSalvarEnabled = true;
        }
    }

    /// <summary>
    /// The value is clamped to [0, 1] and otherwise rounded to one decimal, so 1.2 becomes 1, -0.5
    /// becomes 0 and 0.37 becomes 0.4.
    /// </summary>
    public float ValorFiltroK
    {
        get => valorFiltroK;
        set
        {
            // The early return compares the raw input with the stored, rounded value. Setting 0.37
            // when 0.4 is stored still raises PropertyChanged and enables saving.
            if (valorFiltroK == value)
                return;
            switch (value)
            {
                case >= 1:
                    valorFiltroK = 1;
                    break;
                case <= 0:
                    valorFiltroK = 0;
                    break;
                default:
                    // Math.Round works here on the float widened to double, with its default
                    // midpoint rule.
                    valorFiltroK = (float)Math.Round(value, 1);
                    break;
            }

            OnPropertyChanged(nameof(ValorFiltroK));
            IsSalvarEnabled = true;
        }
    }

    /// <summary>
    /// Same clamping and rounding as ValorFiltroK: anything ≥ 1 is stored as 1, anything ≤ 0 as 0,
    /// and the rest is rounded to one decimal.
    /// </summary>
    public float ValorFiltroF
    {
        get => valorFiltroF;
        set
        {
            if (valorFiltroF == value)
                return;
            switch (value)
            {
                case >= 1:
                    valorFiltroF = 1;
                    break;
                case <= 0:
                    valorFiltroF = 0;
                    break;
                default:
                    valorFiltroF = (float)Math.Round(value, 1);
                    break;
            }

            OnPropertyChanged(nameof(ValorFiltroF));
            IsSalvarEnabled = true;
        }
    }

    /// <summary>
    /// Controls whether saving is offered; it is gated by whether the last sensor lookup succeeded.
    /// </summary>
    public bool IsSalvarEnabled
    {
        get => isSalvarEnabled;
        set
        {
            // The check uses the requested value, not the masked one. Asking for true while no
            // sensor was found stores false but still raises PropertyChanged.
            if (isSalvarEnabled == value)
                return;
            // After a failed lookup, every request resolves to false; after a successful read it
            // follows the request.
            isSalvarEnabled = !sensorDePosicaoNaoEncontrado && value;
            OnPropertyChanged(nameof(IsSalvarEnabled));
        }
    }

    /// <summary>
    /// Added to the entered offset when saving and subtracted when reading. Changing it does not
    /// reload or re-save the offset.
    /// </summary>
    public PositionUtm2D RealinhamentoAtual
    {
        get => realinhamentoAtual;
        set
        {
            // Uses the type's default equality, so setting an equal position raises no
            // notification.
            if(EqualityComparer<PositionUtm2D>.Default.Equals(realinhamentoAtual, value))
                return;
            realinhamentoAtual = value;
            OnPropertyChanged(nameof(RealinhamentoAtual));
        }
    }

    public ModeloApresentacaoConfiguracaoDeslocamentoAntenaGps(Bus bus, MessageDialog messageDialog, NavigationController navigationController,ModeloApresentacaoConfig modeloApresentacaoConfig, InformacaoHeader informacaoHeader)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        this.modeloApresentacaoConfig = modeloApresentacaoConfig;
        InformacaoHeader = informacaoHeader;
        // Back removes this model from the navigation stack and completes its run; the lambda is
        // synchronized back to the caller's context.
        ComandoVoltar = new SynchronizedCommand(async () => 
            await navigationController.PopAsync<IdentidadeTipoControlador>(this).WithSync());
    }

    /// <summary>
    /// Replaces the controller identity on every call, but fetches the device information only the
    /// first time, because of the ??=.
    /// </summary>
    public async Task InicializarConfiguracaoDeslocamentoAntenaGps(IdentidadeTipoControlador input)
    {
        identidadeTipoDeControlador = input;
        informacaoDispositivo ??= await modeloApresentacaoConfig.InformacoesDispositivo().NoSync();
    }

    /// <summary>
    /// Does nothing until initialization has stored both the device and the controller identity.
    /// </summary>
    public async Task ObterDeslocamentoAtual()
    {
        if(informacaoDispositivo is null || identidadeTipoDeControlador is null)
            return;
        
        IdentidadeComponente identificador = null;
        
        // The branches run the same lookup through each application's repository, with Valor cast
        // to that application's controller identity. If the type matches none of them,
        // identificador stays null and the error below is shown.
        if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Fertil)
        {
            var result = await RepositorioDispositivoControlandoFertil.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorFertil)identidadeTipoDeControlador.Valor).WithSync();
            // A result counts only if it has a value and its warnings equal Ok; otherwise the code
            // falls back to ObterOuInicializar.
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
            {
                // The fallback may create the controlling device, so opening the screen can
                // initialize one that was missing.
                var resultadoInicializado = await RepositorioDispositivoControlandoFertil.ObterOuInicializar(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorFertil)identidadeTipoDeControlador.Valor).WithSync();
                if (resultadoInicializado.TryGetValue(out var dispositivoInicializado, out var avisosInicializado) && avisosInicializado == AvisosDispositivoControlando.Ok)
                    identificador = dispositivoInicializado.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            }
        }
        else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo)
        {
            var result = await RepositorioDispositivoControlandoVeiculo.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorVeiculo)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
            {
                var resultadoInicializado = await RepositorioDispositivoControlandoVeiculo.ObterOuInicializar(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorVeiculo)identidadeTipoDeControlador.Valor).WithSync();
                if (resultadoInicializado.TryGetValue(out var dispositivoInicializado, out var avisosInicializado) && avisosInicializado == AvisosDispositivoControlando.Ok)
                    identificador = dispositivoInicializado.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            }
        }
        else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Pulverizacao)
        {
            var result = await RepositorioDispositivoControlandoPulverizacao.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorPulverizacao)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
            {
                var resultadoInicializado = await RepositorioDispositivoControlandoPulverizacao.ObterOuInicializar(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorPulverizacao)identidadeTipoDeControlador.Valor).WithSync();
                if (resultadoInicializado.TryGetValue(out var dispositivoInicializado, out var avisosInicializado) && avisosInicializado == AvisosDispositivoControlando.Ok)
                    identificador = dispositivoInicializado.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            }
        }
        else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Silvicultura)
        {
            var result = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorSilvicultura)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
            {
                var resultadoInicializado = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorSilvicultura)identidadeTipoDeControlador.Valor).WithSync();
                if (resultadoInicializado.TryGetValue(out var dispositivoInicializado, out var avisosInicializado) && avisosInicializado == AvisosDispositivoControlando.Ok)
                    identificador = dispositivoInicializado.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            }
        }
        else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas)
        {
            var result = await RepositorioDispositivoControlandoIrrigacaoDeMudas.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
            {
                var resultadoInicializado = await RepositorioDispositivoControlandoIrrigacaoDeMudas.ObterOuInicializar(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTipoDeControlador.Valor).WithSync();
                if (resultadoInicializado.TryGetValue(out var dispositivoInicializado, out var avisosInicializado) && avisosInicializado == AvisosDispositivoControlando.Ok)
                    identificador = dispositivoInicializado.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            }
        }
        
        // Reached when the application type is unknown or both lookups failed. Setting the flag
        // here keeps saving disabled.
        if (identificador == null)
        {
            await messageDialog.ShowAsync("Erro: Não foi possivel encontrar Sensor de Posição").WithSync();
            sensorDePosicaoNaoEncontrado = true; 
            return;
        }
        
        // The precise sensor is tried first; if it has no value, the plain sensor is queried
        // instead.
        var consultadoPreciso = await bus.Send(new ObterSensorPosicaoPreciso(informacaoDispositivo.Identidade, identificador, false, false)).NoSync();
        if (consultadoPreciso.TryGetValue(out var posicaoPreciso, out _))
        {
            // Worked example: a stored X of 1.5 with RealinhamentoAtual.X of 0.2 passes 1.3 to
            // InicializarDeslocamento.
            InicializarDeslocamento.Invoke(posicaoPreciso.Configuracao.Deslocamento.X.Value - RealinhamentoAtual.X.Value);
            // Each assignment goes through its setter, so the filters are clamped and rounded, and
            // saving is switched on as a side effect.
            ValorFiltroF = posicaoPreciso.Configuracao.FilterF;
            ValorFiltroK = posicaoPreciso.Configuracao.FilterK;
            ValorVelocidadeMinima = posicaoPreciso.Configuracao.VelocidadeMinima.Value;
        }
        else
        {
            var consultado = await bus.Send(new ObterSensorPosicao(informacaoDispositivo.Identidade, identificador, false, false)).NoSync();
            // Only when neither sensor kind answers is this counted as a missing sensor.
            if (!consultado.TryGetValue(out var posicao, out _))
            {
                await messageDialog.ShowAsync("Erro: Não foi possivel encontrar Sensor de Posição").WithSync();
                sensorDePosicaoNaoEncontrado = true; 
                return;
            }
                    
            InicializarDeslocamento.Invoke(posicao.Configuracao.Deslocamento.X.Value - RealinhamentoAtual.X.Value);
            ValorFiltroF = posicao.Configuracao.FilterF;
            ValorFiltroK = posicao.Configuracao.FilterK;
            ValorVelocidadeMinima = posicao.Configuracao.VelocidadeMinima.Value;
        }

        // Undoes the enablement caused by loading, so only later edits turn saving on. This runs
        // before the flag is cleared, while the setter may still mask the value.
        IsSalvarEnabled = false;
        sensorDePosicaoNaoEncontrado = false;
    }
    /// <summary>
    /// Takes the X offset in centimetres, writes it with the current filters and minimum speed, and
    /// returns true only when the sensor accepts the configuration.
    /// </summary>
    public async Task<bool> TaskSalvarDeslocamentoAntenaX(float number)
    {
        if(informacaoDispositivo is null || identidadeTipoDeControlador is null)
            return false;

        // Saving is disabled before any await, which blocks a second save while this one runs. It
        // stays off after a failure until the next edit.
        IsSalvarEnabled = false;
        IdentidadeComponente identificador = null;
    
        // Unlike the read, there is no ObterOuInicializar fallback: if the controlling device is
        // missing or has warnings, the save fails without creating it.
        if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Fertil)
        {
            var result = await RepositorioDispositivoControlandoFertil.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorFertil)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
                return false;
        }
        else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo)
        {
            var result = await RepositorioDispositivoControlandoVeiculo.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorVeiculo)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
                return false;
        }
        else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Pulverizacao)
        {
            var result = await RepositorioDispositivoControlandoPulverizacao.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorPulverizacao)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
                return false;
        }
        else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Silvicultura)
        {
            var result = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorSilvicultura)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
                return false;
        }
        else if (identidadeTipoDeControlador.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.IrrigacaoDeMudas)
        {
            var result = await RepositorioDispositivoControlandoIrrigacaoDeMudas.Obter(bus, informacaoDispositivo.Identidade, informacaoDispositivo.Identidade, (IdentidadeTipoControladorIrrigacaoDeMudas)identidadeTipoDeControlador.Valor).WithSync();
            if (result.TryGetValue(out var dispositivo, out var avisos) && avisos == AvisosDispositivoControlando.Ok)
                identificador = dispositivo.ComponenteTeoricoSensorPosicao.IdentidadeComponente;
            else
                return false;
        }

        // Reached only when the application type matched none of the branches, since every failed
        // lookup has already returned false.
        if (identificador == null)
        {
            await messageDialog.ShowAsync("Erro: Não foi possivel encontrar Sensor de Posição").WithSync();
            return false;
        }

        // The order is the reverse of the read: the plain sensor is tried first, and the precise
        // one only if the plain one has no value.
        var consultado = await bus.Send(new ObterSensorPosicao(informacaoDispositivo.Identidade, identificador, false, false)).NoSync();
        if (consultado.TryGetValue(out var posicao, out _))
        {
            // The centimetres are converted to metres and RealinhamentoAtual.X is added; Y is
            // copied from the current configuration. For example, 130 with RealinhamentoAtual.X of
            // 0.2 gives 1.3 + 0.2 = 1.5, which a later read shows as 1.5 − 0.2 = 1.3 again.
            PositionUtm2D deslocamentoAposCalculoDeSoma = new (Mathematics.Model.Dimensions.Length.Conversion.ToMetre(new Centimetre(number)) + RealinhamentoAtual.X, posicao.Configuracao.Deslocamento.Y);

            // Type and frequency are carried over from the sensor as read, so only the offset, the
            // filters and the minimum speed change.
            var configurarSensorPosicao = new ConfigurarSensorPosicao(informacaoDispositivo.Identidade, identificador,
                new Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados.ConfiguracaoSensorPosicao
                    (posicao.Configuracao.Tipo, posicao.Configuracao.Frequencia, deslocamentoAposCalculoDeSoma, ValorFiltroF, ValorFiltroK, new KilometrePerHour(ValorVelocidadeMinima)));
            var configurado = await bus.Send(configurarSensorPosicao).NoSync();

            // Any answer other than Ok makes the save fail; ReiniciarControlador is raised only
            // after an accepted write.
            if (configurado is not AvisosSensorPosicao.Ok)
                return false;
        }
        else
        {
            var consultadoPreciso = await bus.Send(new ObterSensorPosicaoPreciso(informacaoDispositivo.Identidade, identificador, false, false)).NoSync();
            if (!consultadoPreciso.TryGetValue(out var posicaoPreciso, out _))
                return false;

            // Same calculation as for the plain sensor, with Y taken from the precise sensor's
            // configuration.
            PositionUtm2D deslocamentoAposCalculoDeSoma = new (Mathematics.Model.Dimensions.Length.Conversion.ToMetre(new Centimetre(number)) + RealinhamentoAtual.X, posicaoPreciso.Configuracao.Deslocamento.Y);

            var configurarSensorPosicao = new ConfigurarSensorPosicaoPreciso(informacaoDispositivo.Identidade, identificador,
                new Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados.ConfiguracaoSensorPosicaoPreciso
                    (posicaoPreciso.Configuracao.Tipo, posicaoPreciso.Configuracao.Frequencia, deslocamentoAposCalculoDeSoma, ValorFiltroF, ValorFiltroK, new KilometrePerHour(ValorVelocidadeMinima)));
            
            var configuradoPreciso = await bus.Send(configurarSensorPosicao).NoSync();

            // Checked against the precise sensor's own warning type.
            if (configuradoPreciso is not AvisosSensorPosicaoPreciso.Ok)
                return false;
        }
        
        // Signals that the controller should restart so the new configuration applies; it fires
        // only on the success path.
        ReiniciarControlador?.Invoke();
        return true;
    }

    /// <summary>
    /// There is no state to release when the run ends.
    /// </summary>
    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs before the screen is used. It only stores the input and loads the device information,
    /// so ObterDeslocamentoAtual must be called separately to fill the fields.
    /// </summary>
    protected override async Task OnRunStarting(IdentidadeTipoControlador input)
    {
        // Awaited, so the run starts once the device information has loaded, and a failure
        // reaches the caller.
        await InicializarConfiguracaoDeslocamentoAntenaGps(input).WithSync();
    }
}
