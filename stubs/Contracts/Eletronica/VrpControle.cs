// Stand-in for the message contracts of the VRP Controle boards
// (Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle):
// the queries and the command the board settings screen sends, the board with its configuration and
// identity, and the events of its registration and change.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle.Dados;

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle
{
    /// <summary>Answers about VRP Controle boards. A query that succeeds carries Nenhum.</summary>
    public enum AvisosVrpControle
    {
        Nenhum = 0,
        AplicadaConfiguracaoComSucesso,
        MicrocontroladorNaoEncontrado,
        ConfiguracaoInvalida
    }

    /// <summary>The VRP Controle boards registered for the device on its open links.</summary>
    public sealed class ObterTodosVrpControle(IdentidadeDispositivo identidadeDispositivo) : Message<Result<VrpControle[], AvisosVrpControle>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
    }

    /// <summary>
    /// One registered board with its configuration. ForcarLeitura asks the board itself instead of
    /// the last answer kept; the stand-in board answers from its own memory either way.
    /// </summary>
    public sealed class ObterVrpControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, bool forcarLeitura)
        : Message<Result<VrpControle, AvisosVrpControle>>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public bool ForcarLeitura { get; } = forcarLeitura;
    }

    /// <summary>Writes a configuration into a registered board; AplicadaConfiguracaoComSucesso when it took it.</summary>
    public sealed class ConfigurarVrpControle(IdentidadeDispositivo identidadeDispositivo, IdentidadeMicrocontrolador identidadeMicrocontrolador, ConfiguracaoVrpControle configuracao)
        : Message<AvisosVrpControle>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public IdentidadeMicrocontrolador IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
        public ConfiguracaoVrpControle Configuracao { get; } = configuracao;
    }
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle.Dados
{
    /// <summary>Which VRP Controle board this is among the boards of its kind.</summary>
    public sealed record IdentidadeVrpControle(IdentidadeVrpControle.Tipo Valor)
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
    public sealed class ConfiguracaoVrpControle
    {
        public IdentidadeVrpControle Identidade { get; set; }
        public TipoSerial Serial1 { get; set; }
        public TipoSerial Serial2 { get; set; }
    }

    /// <summary>A VRP Controle board found on a link: its microcontroller, its identity, its name and its configuration.</summary>
    public sealed record VrpControle(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, IdentidadeVrpControle IdentidadeVrpControle, string Nome, ConfiguracaoVrpControle Configuracao);
}

namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens.ModuloVrp.Controle.Eventos
{
    /// <summary>A VRP Controle board answered on a link that was opened and is now registered for the device.</summary>
    public sealed class VrpControleCadastrada(VrpControle vrpControle) : EventMessage
    {
        public VrpControle VrpControle { get; } = vrpControle;
    }

    /// <summary>A VRP Controle board took a new configuration.</summary>
    public sealed class VrpControleAlterada(VrpControle vrpControle) : EventMessage
    {
        public VrpControle VrpControle { get; } = vrpControle;
    }
}
