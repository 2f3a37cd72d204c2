// Stand-in for the message contracts of the CEC Controle boards
// (Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle):
// the queries and the command the board settings screen sends, the board with its configuration and
// identity, and the events of its registration and change.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle.Dados;

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle
{
    /// <summary>Answers about CEC Controle boards. A query that succeeds carries Nenhum.</summary>
    public enum AvisosCecControle
    {
        Nenhum = 0,
        AplicadaConfiguracaoComSucesso,
        MicrocontroladorNaoEncontrado,
        ConfiguracaoInvalida
    }

    /// <summary>The CEC Controle boards registered for the device on its open links.</summary>
    public sealed class ObterTodasCecControle(IdentidadeDispositivo identidadeDispositivo) : Message<Result<CecControle[], AvisosCecControle>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
    }

    /// <summary>
    /// One registered board with its configuration. ForcarLeitura asks the board itself instead of
    /// the last answer kept; the stand-in board answers from its own memory either way.
    /// </summary>
    public sealed class ObterCecControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, bool forcarLeitura)
        : Message<Result<CecControle, AvisosCecControle>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public bool ForcarLeitura { get; } = forcarLeitura;
    }

    /// <summary>Writes a configuration into a registered board; AplicadaConfiguracaoComSucesso when it took it.</summary>
    public sealed class ConfigurarCecControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoCecControle configuracao)
        : Message<AvisosCecControle>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public ConfiguracaoCecControle Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle.Dados
{
    /// <summary>Which CEC Controle board this is among the boards of its kind.</summary>
    public sealed record IdentidadeCecControle(IdentidadeCecControle.Tipo Valor)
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
    public sealed class ConfiguracaoCecControle
    {
        public IdentidadeCecControle Identidade { get; set; }
        public TipoSerial Serial1 { get; set; }
        public TipoSerial Serial2 { get; set; }
    }

    /// <summary>A CEC Controle board found on a link: its microcontroller, its identity, its name and its configuration.</summary>
    public sealed record CecControle(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, IdentidadeCecControle IdentidadeCecControle, string Nome, ConfiguracaoCecControle Configuracao);
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloCec.Controle.Eventos
{
    /// <summary>A CEC Controle board answered on a link that was opened and is now registered for the device.</summary>
    public sealed class CecControleCadastrada(CecControle cecControle) : EventMessage
    {
        public CecControle CecControle { get; } = cecControle;
    }

    /// <summary>A CEC Controle board took a new configuration.</summary>
    public sealed class CecControleAlterada(CecControle cecControle) : EventMessage
    {
        public CecControle CecControle { get; } = cecControle;
    }
}
