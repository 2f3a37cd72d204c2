// Stand-in for the message contracts of the GRV Controle boards
// (Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle):
// the queries and the command the board settings screen sends, the board with its configuration and
// identity, and the events of its registration and change.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Dados;

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle
{
    /// <summary>Answers about GRV Controle boards. A query that succeeds carries Nenhum.</summary>
    public enum AvisosGrvControle
    {
        Nenhum = 0,
        AplicadaConfiguracaoComSucesso,
        MicrocontroladorNaoEncontrado,
        ConfiguracaoInvalida
    }

    /// <summary>The GRV Controle boards registered for the device on its open links.</summary>
    public sealed class ObterTodasGrvControle(IdentidadeDispositivo identidadeDispositivo) : Message<Result<GrvControle[], AvisosGrvControle>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
    }

    /// <summary>
    /// One registered board with its configuration. ForcarLeitura asks the board itself instead of
    /// the last answer kept; the stand-in board answers from its own memory either way.
    /// </summary>
    public sealed class ObterGrvControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, bool forcarLeitura)
        : Message<Result<GrvControle, AvisosGrvControle>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public bool ForcarLeitura { get; } = forcarLeitura;
    }

    /// <summary>Writes a configuration into a registered board; AplicadaConfiguracaoComSucesso when it took it.</summary>
    public sealed class ConfigurarGrvControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoGrvControle configuracao)
        : Message<AvisosGrvControle>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public ConfiguracaoGrvControle Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Dados
{
    /// <summary>Which GRV Controle board this is among the boards of its kind.</summary>
    public sealed record IdentidadeGrvControle(IdentidadeGrvControle.Tipo Valor)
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
    public sealed class ConfiguracaoGrvControle
    {
        public IdentidadeGrvControle Identidade { get; set; }
        public TipoSerial Serial1 { get; set; }
        public TipoSerial Serial2 { get; set; }
        public TipoSerial Serial3 { get; set; }
    }

    /// <summary>A GRV Controle board found on a link: its microcontroller, its identity, its name and its configuration.</summary>
    public sealed record GrvControle(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, IdentidadeGrvControle IdentidadeGrvControle, string Nome, ConfiguracaoGrvControle Configuracao);
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloGrv.Controle.Eventos
{
    /// <summary>A GRV Controle board answered on a link that was opened and is now registered for the device.</summary>
    public sealed class GrvControleCadastrada(GrvControle grvControle) : EventMessage
    {
        public GrvControle GrvControle { get; } = grvControle;
    }

    /// <summary>A GRV Controle board took a new configuration.</summary>
    public sealed class GrvControleAlterada(GrvControle grvControle) : EventMessage
    {
        public GrvControle GrvControle { get; } = grvControle;
    }
}
