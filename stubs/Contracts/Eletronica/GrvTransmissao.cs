// Stand-in for the message contracts of the GRV Transmissão boards
// (Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao):
// the queries and the command the board settings screen sends, the board with its configuration and
// identity, and the events of its registration and change.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao.Dados;

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao
{
    /// <summary>Answers about GRV Transmissão boards. A query that succeeds carries Nenhum.</summary>
    public enum AvisosGrvTransmissao
    {
        Nenhum = 0,
        AplicadaConfiguracaoComSucesso,
        MicrocontroladorNaoEncontrado,
        ConfiguracaoInvalida
    }

    /// <summary>The GRV Transmissão boards registered for the device on its open links.</summary>
    public sealed class ObterTodasGrvTransmissao(IdentidadeDispositivo identidadeDispositivo) : Message<Result<GrvTransmissao[], AvisosGrvTransmissao>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
    }

    /// <summary>
    /// One registered board with its configuration. ForcarLeitura asks the board itself instead of
    /// the last answer kept; the stand-in board answers from its own memory either way.
    /// </summary>
    public sealed class ObterGrvTransmissao(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, bool forcarLeitura)
        : Message<Result<GrvTransmissao, AvisosGrvTransmissao>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public bool ForcarLeitura { get; } = forcarLeitura;
    }

    /// <summary>Writes a configuration into a registered board; AplicadaConfiguracaoComSucesso when it took it.</summary>
    public sealed class ConfigurarGrvTransmissao(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoGrvTransmissao configuracao)
        : Message<AvisosGrvTransmissao>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public ConfiguracaoGrvTransmissao Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao.Dados
{
    /// <summary>Which GRV Transmissão board this is among the boards of its kind.</summary>
    public sealed record IdentidadeGrvTransmissao(IdentidadeGrvTransmissao.Tipo Valor)
    {
        public enum Tipo
        {
            Placa1,
            Placa2,
            Placa3,
            Placa4
        }
    }

    /// <summary>What the screen edits and sends: the identity the board takes and the kind of each of its serials.</summary>
    public sealed class ConfiguracaoGrvTransmissao
    {
        public IdentidadeGrvTransmissao Identidade { get; set; }
        public TipoSerial Serial1 { get; set; }
        public TipoSerial Serial2 { get; set; }
        public TipoSerial Serial3 { get; set; }
    }

    /// <summary>A GRV Transmissão board found on a link: its microcontroller, its identity, its name and its configuration.</summary>
    public sealed record GrvTransmissao(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, IdentidadeGrvTransmissao IdentidadeGrvTransmissao, string Nome, ConfiguracaoGrvTransmissao Configuracao);
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Transmissao.Eventos
{
    /// <summary>A GRV Transmissão board answered on a link that was opened and is now registered for the device.</summary>
    public sealed class GrvTransmissaoCadastrada(GrvTransmissao grvTransmissao) : EventMessage
    {
        public GrvTransmissao GrvTransmissao { get; } = grvTransmissao;
    }

    /// <summary>A GRV Transmissão board took a new configuration.</summary>
    public sealed class GrvTransmissaoAlterada(GrvTransmissao grvTransmissao) : EventMessage
    {
        public GrvTransmissao GrvTransmissao { get; } = grvTransmissao;
    }
}
