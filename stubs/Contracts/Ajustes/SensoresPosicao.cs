// Stand-in for the maker's message contracts of the embedded components: the position sensor
// (GPS receiver) and the precise position sensor behind a controller's position-sensor component,
// read and configured by the component's identity (antenna offset, filters F and K, minimum speed).
namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados
{
    /// <summary>An embedded component of a device.</summary>
    public sealed record IdentidadeComponente(int Valor);

    /// <summary>A component as a controller refers to it.</summary>
    public sealed record ComponenteTeorico(IdentidadeComponente IdentidadeComponente);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados
{
    using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
    using Solribex.Mathematics.Model.Dimensions.Speed;
    using Solribex.Mathematics.Model.Geographic;

    /// <summary>The kinds of GPS antenna.</summary>
    public enum TipoSensorPosicao
    {
        AntenaGps,
        AntenaGpsGlonass,
        AntenaRtk
    }

    /// <summary>
    /// A position sensor's configuration: antenna type, update rate in hertz, antenna offset
    /// (metres), filters F and K (0 to 1) and the minimum speed below which positions are not used.
    /// </summary>
    public sealed record ConfiguracaoSensorPosicao(
        TipoSensorPosicao Tipo, int Frequencia, PositionUtm2D Deslocamento, float FilterF, float FilterK, KilometrePerHour VelocidadeMinima);

    public sealed record SensorPosicao(IdentidadeComponente Identidade, ConfiguracaoSensorPosicao Configuracao);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;

    public enum AvisosSensorPosicao
    {
        Ok = 0,
        SensorPosicaoNaoEncontrado
    }

    /// <summary>
    /// The position sensor that is the component; not found when the component is a precise
    /// sensor or no sensor. The stand-in answers from the stored configuration whatever the two
    /// flags (the callers pass false for both).
    /// </summary>
    public sealed class ObterSensorPosicao(IdentidadeDispositivo solicitante, IdentidadeComponente identidade, bool lerDoComponente, bool incluirEstado) : Message<Result<SensorPosicao, AvisosSensorPosicao>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeComponente Identidade { get; } = identidade;
        public bool LerDoComponente { get; } = lerDoComponente;
        public bool IncluirEstado { get; } = incluirEstado;
    }

    /// <summary>Stores a position sensor's new configuration.</summary>
    public sealed class ConfigurarSensorPosicao(IdentidadeDispositivo solicitante, IdentidadeComponente identidade, ConfiguracaoSensorPosicao configuracao) : Message<AvisosSensorPosicao>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeComponente Identidade { get; } = identidade;
        public ConfiguracaoSensorPosicao Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados
{
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
    using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
    using Solribex.Mathematics.Model.Dimensions.Speed;
    using Solribex.Mathematics.Model.Geographic;

    /// <summary>A precise (RTK) position sensor's configuration, with the same fields as a plain one's.</summary>
    public sealed record ConfiguracaoSensorPosicaoPreciso(
        TipoSensorPosicao Tipo, int Frequencia, PositionUtm2D Deslocamento, float FilterF, float FilterK, KilometrePerHour VelocidadeMinima);

    public sealed record SensorPosicaoPreciso(IdentidadeComponente Identidade, ConfiguracaoSensorPosicaoPreciso Configuracao);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso
{
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;

    public enum AvisosSensorPosicaoPreciso
    {
        Ok = 0,
        SensorPosicaoPrecisoNaoEncontrado
    }

    /// <summary>
    /// The precise position sensor that is the component; not found when the component is a plain
    /// sensor or no sensor. The stand-in answers from the stored configuration whatever the two
    /// flags (the callers pass false for both).
    /// </summary>
    public sealed class ObterSensorPosicaoPreciso(IdentidadeDispositivo solicitante, IdentidadeComponente identidade, bool lerDoComponente, bool incluirEstado) : Message<Result<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeComponente Identidade { get; } = identidade;
        public bool LerDoComponente { get; } = lerDoComponente;
        public bool IncluirEstado { get; } = incluirEstado;
    }

    /// <summary>Stores a precise position sensor's new configuration.</summary>
    public sealed class ConfigurarSensorPosicaoPreciso(IdentidadeDispositivo solicitante, IdentidadeComponente identidade, ConfiguracaoSensorPosicaoPreciso configuracao) : Message<AvisosSensorPosicaoPreciso>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeComponente Identidade { get; } = identidade;
        public ConfiguracaoSensorPosicaoPreciso Configuracao { get; } = configuracao;
    }
}
