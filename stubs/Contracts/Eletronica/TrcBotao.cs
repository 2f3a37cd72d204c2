// Stand-in for the message contracts of the TRC Botão boards
// (Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao):
// the queries and the command the board settings screen sends, the board with its configuration and
// identity, and the events of its registration and change.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Dados;

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao
{
    /// <summary>Answers about TRC Botão boards. A query that succeeds carries Nenhum.</summary>
    public enum AvisosTrcBotao
    {
        Nenhum = 0,
        AplicadaConfiguracaoComSucesso,
        MicrocontroladorNaoEncontrado,
        ConfiguracaoInvalida
    }

    /// <summary>The TRC Botão boards registered for the device on its open links.</summary>
    public sealed class ObterTodasTrcBotao(IdentidadeDispositivo identidadeDispositivo) : Message<Result<TrcBotao[], AvisosTrcBotao>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
    }

    /// <summary>
    /// One registered board with its configuration. ForcarLeitura asks the board itself instead of
    /// the last answer kept; the stand-in board answers from its own memory either way.
    /// </summary>
    public sealed class ObterTrcBotao(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, bool forcarLeitura)
        : Message<Result<TrcBotao, AvisosTrcBotao>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public bool ForcarLeitura { get; } = forcarLeitura;
    }

    /// <summary>Writes a configuration into a registered board; AplicadaConfiguracaoComSucesso when it took it.</summary>
    public sealed class ConfigurarTrcBotao(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoTrcBotao configuracao)
        : Message<AvisosTrcBotao>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public ConfiguracaoTrcBotao Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Dados
{
    /// <summary>Which TRC Botão board this is among the boards of its kind.</summary>
    public sealed record IdentidadeTrcBotao(IdentidadeTrcBotao.Tipo Valor)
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
    public sealed class ConfiguracaoTrcBotao
    {
        public IdentidadeTrcBotao Identidade { get; set; }
        public TipoSerial Serial1 { get; set; }
        public TipoSerial Serial2 { get; set; }
    }

    /// <summary>A TRC Botão board found on a link: its microcontroller, its identity, its name and its configuration.</summary>
    public sealed record TrcBotao(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, IdentidadeTrcBotao IdentidadeTrcBotao, string Nome, ConfiguracaoTrcBotao Configuracao);
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloTrc.Botao.Eventos
{
    /// <summary>A TRC Botão board answered on a link that was opened and is now registered for the device.</summary>
    public sealed class TrcBotaoCadastrada(TrcBotao trcBotao) : EventMessage
    {
        public TrcBotao TrcBotao { get; } = trcBotao;
    }

    /// <summary>A TRC Botão board took a new configuration.</summary>
    public sealed class TrcBotaoAlterada(TrcBotao trcBotao) : EventMessage
    {
        public TrcBotao TrcBotao { get; } = trcBotao;
    }
}
