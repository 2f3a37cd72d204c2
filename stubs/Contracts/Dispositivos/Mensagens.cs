// Stand-in for the maker's message contracts (device, client and session commands, queries and
// events) that the stand-in back end answers.
namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

    public enum AvisosDispositivo
    {
        Nenhum = 0,
        NenhumErro = 0,
        DispositivoNaoEncontrado,
        DispositivoJaCadastrado,
        ClienteNaoEncontrado,
        SenhaInvalida
    }

    /// <summary>Turns the link with the server on or off.</summary>
    public sealed class InicializarSincronizacao(bool habilitar) : Message<AvisosDispositivo>
    {
        public bool Habilitar { get; } = habilitar;
    }

    public sealed class AlterarSincronizacao(IdentidadeDispositivo solicitante, IdentidadeDispositivo destinatario, bool habilitada, bool enviarComandos, bool receberComandos) : Message<AvisosDispositivo>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeDispositivo Destinatario { get; } = destinatario;
        public bool Habilitada { get; } = habilitada;
        public bool EnviarComandos { get; } = enviarComandos;
        public bool ReceberComandos { get; } = receberComandos;
    }

    public sealed class ObterNumeroSerieDoDispositivo : Message<Result<NumeroSerieDoDispositivo, AvisosDispositivo>>;

    public sealed class ObterInformacoesDispositivoPorNumeroSerie(IdentidadeCliente identidadeCliente, string numeroSerie, string senha) : Message<Result<InformacoesDispositivo, AvisosDispositivo>>
    {
        public IdentidadeCliente IdentidadeCliente { get; } = identidadeCliente;
        public string NumeroSerie { get; } = numeroSerie;
        public string Senha { get; } = senha;
    }

    /// <summary>This device's information.</summary>
    public sealed class ConsultarInformacoesDispositivo : Message<Result<InformacoesDispositivo, AvisosDispositivo>>;

    public sealed class CadastrarDispositivo(IdentidadeCliente identidadeCliente, Dispositivo dispositivo) : Message<AvisosDispositivo>
    {
        public IdentidadeCliente IdentidadeCliente { get; } = identidadeCliente;
        public Dispositivo Dispositivo { get; } = dispositivo;
    }

    public sealed class ObterDispositivo(IdentidadeDispositivo solicitante, IdentidadeDispositivo identidade) : Message<Result<Dispositivo, AvisosDispositivo>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeDispositivo Identidade { get; } = identidade;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Eventos
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

    public sealed class SincronizacaoInicializada(IdentidadeDispositivo identidadeDispositivo, bool estaFinalizado) : EventMessage
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public bool EstaFinalizado { get; } = estaFinalizado;
    }

    public sealed class ServicosDisponiveisInformado(IdentidadeDispositivo identidadeDispositivo, bool estaConectado) : EventMessage
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public bool EstaConectado { get; } = estaConectado;
    }

    public sealed class StatusSincronizacaoAtualizado(StatusSincronizacao statusSincronizacao) : EventMessage
    {
        public StatusSincronizacao StatusSincronizacao { get; } = statusSincronizacao;
    }

    public sealed class MensagemDispositivoRecebida(IdentidadeDispositivo solicitante, IdentidadeDispositivo destinatario, string mensagem) : EventMessage
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeDispositivo Destinatario { get; } = destinatario;
        public string Mensagem { get; } = mensagem;
    }

    public sealed class TesteSincronismoRecebido(IdentidadeDispositivo solicitante, IdentidadeDispositivo destinatario, TesteSincronizacao testeSincronizacao) : EventMessage
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeDispositivo Destinatario { get; } = destinatario;
        public TesteSincronizacao TesteSincronizacao { get; } = testeSincronizacao;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Clientes.Dados;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

    public enum AvisosCliente
    {
        Nenhum,
        ClienteNaoEncontrado
    }

    public sealed class ObterClientePorEmail(string email, string senha) : Message<Result<IdentidadeCliente, AvisosCliente>>
    {
        public string Email { get; } = email;
        public string Senha { get; } = senha;
    }

    public sealed class ObterCliente(IdentidadeDispositivo solicitante, IdentidadeCliente identidade) : Message<Result<Cliente, AvisosCliente>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeCliente Identidade { get; } = identidade;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo
{
    using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
    using Solribex.Dominio.Mensagens.ModuloOperacao;
    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
    using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;

    public enum AvisosSessaoDoDispositivo
    {
        Nenhum = 0,
        NenhumErro = 0,
        SessaoNaoEncontrada,
        SessaoJaIniciada
    }

    /// <summary>A session by identity; without arguments, the session in course.</summary>
    public sealed class ObterSessaoDoDispositivo(IdentidadeDispositivo? solicitante, IdentidadeSessaoDoDispositivo? identidade) : Message<Result<SessaoDoDispositivo, AvisosSessaoDoDispositivo>>
    {
        public ObterSessaoDoDispositivo() : this(null, null) { }

        public IdentidadeDispositivo? Solicitante { get; } = solicitante;
        public IdentidadeSessaoDoDispositivo? Identidade { get; } = identidade;
    }

    public sealed class IniciarSessaoDoDispositivo(IdentidadeDispositivo solicitante, IdentidadeSessaoDoDispositivo identidade) : Message<AvisosSessaoDoDispositivo>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeSessaoDoDispositivo Identidade { get; } = identidade;
    }
}
