// Stand-in for the message contracts of the VRP Transmissão boards
// (Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao):
// the queries and the command the board settings screen sends, the board with its configuration and
// identity, and the events of its registration and change.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao.Dados;

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao
{
    /// <summary>Answers about VRP Transmissão boards. A query that succeeds carries Nenhum.</summary>
    public enum AvisosVrpTransmissao
    {
        Nenhum = 0,
        AplicadaConfiguracaoComSucesso,
        MicrocontroladorNaoEncontrado,
        ConfiguracaoInvalida
    }

    /// <summary>The VRP Transmissão boards registered for the device on its open links.</summary>
    public sealed class ObterTodosVrpTransmissao(IdentidadeDispositivo identidadeDispositivo) : Message<Result<VrpTransmissao[], AvisosVrpTransmissao>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
    }

    /// <summary>
    /// One registered board with its configuration. ForcarLeitura asks the board itself instead of
    /// the last answer kept; the stand-in board answers from its own memory either way.
    /// </summary>
    public sealed class ObterVrpTransmissao(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, bool forcarLeitura)
        : Message<Result<VrpTransmissao, AvisosVrpTransmissao>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public bool ForcarLeitura { get; } = forcarLeitura;
    }

    /// <summary>Writes a configuration into a registered board; AplicadaConfiguracaoComSucesso when it took it.</summary>
    public sealed class ConfigurarVrpTransmissao(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoVrpTransmissao configuracao)
        : Message<AvisosVrpTransmissao>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public ConfiguracaoVrpTransmissao Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao.Dados
{
    /// <summary>Which VRP Transmissão board this is among the boards of its kind.</summary>
    public sealed record IdentidadeVrpTransmissao(IdentidadeVrpTransmissao.Tipo Valor)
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
    public sealed class ConfiguracaoVrpTransmissao
    {
        public IdentidadeVrpTransmissao Identidade { get; set; }
        public TipoSerial Serial1 { get; set; }
        public TipoSerial Serial2 { get; set; }
    }

    /// <summary>A VRP Transmissão board found on a link: its microcontroller, its identity, its name and its configuration.</summary>
    public sealed record VrpTransmissao(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, IdentidadeVrpTransmissao IdentidadeVrpTransmissao, string Nome, ConfiguracaoVrpTransmissao Configuracao);
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Transmissao.Eventos
{
    /// <summary>A VRP Transmissão board answered on a link that was opened and is now registered for the device.</summary>
    public sealed class VrpTransmissaoCadastrada(VrpTransmissao vrpTransmissao) : EventMessage
    {
        public VrpTransmissao VrpTransmissao { get; } = vrpTransmissao;
    }

    /// <summary>A VRP Transmissão board took a new configuration.</summary>
    public sealed class VrpTransmissaoAlterada(VrpTransmissao vrpTransmissao) : EventMessage
    {
        public VrpTransmissao VrpTransmissao { get; } = vrpTransmissao;
    }
}
