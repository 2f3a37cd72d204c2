// Stand-in for the message contracts of the TRC Controle boards
// (Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle):
// the queries and the command the board settings screen sends, the board with its configuration and
// identity, and the events of its registration and change.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados;

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle
{
    /// <summary>Answers about TRC Controle boards. A query that succeeds carries Nenhum.</summary>
    public enum AvisosTrcControle
    {
        Nenhum = 0,
        AplicadaConfiguracaoComSucesso,
        MicrocontroladorNaoEncontrado,
        ConfiguracaoInvalida
    }

    /// <summary>The TRC Controle boards registered for the device on its open links.</summary>
    public sealed class ObterTodasTrcControle(IdentidadeDispositivo identidadeDispositivo) : Message<Result<TrcControle[], AvisosTrcControle>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
    }

    /// <summary>
    /// One registered board with its configuration. ForcarLeitura asks the board itself instead of
    /// the last answer kept; the stand-in board answers from its own memory either way.
    /// </summary>
    public sealed class ObterTrcControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, bool forcarLeitura)
        : Message<Result<TrcControle, AvisosTrcControle>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public bool ForcarLeitura { get; } = forcarLeitura;
    }

    /// <summary>Writes a configuration into a registered board; AplicadaConfiguracaoComSucesso when it took it.</summary>
    public sealed class ConfigurarTrcControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoTrcControle configuracao)
        : Message<AvisosTrcControle>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public ConfiguracaoTrcControle Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Dados
{
    /// <summary>Which TRC Controle board this is among the boards of its kind.</summary>
    public sealed record IdentidadeTrcControle(IdentidadeTrcControle.Tipo Valor)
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
    public sealed class ConfiguracaoTrcControle
    {
        public IdentidadeTrcControle Identidade { get; set; }
        public TipoSerial Serial1 { get; set; }
        public TipoSerial Serial2 { get; set; }
    }

    /// <summary>A TRC Controle board found on a link: its microcontroller, its identity, its name and its configuration.</summary>
    public sealed record TrcControle(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, IdentidadeTrcControle IdentidadeTrcControle, string Nome, ConfiguracaoTrcControle Configuracao);
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Controle.Eventos
{
    /// <summary>A TRC Controle board answered on a link that was opened and is now registered for the device.</summary>
    public sealed class TrcControleCadastrada(TrcControle trcControle) : EventMessage
    {
        public TrcControle TrcControle { get; } = trcControle;
    }

    /// <summary>A TRC Controle board took a new configuration.</summary>
    public sealed class TrcControleAlterada(TrcControle trcControle) : EventMessage
    {
        public TrcControle TrcControle { get; } = trcControle;
    }
}
