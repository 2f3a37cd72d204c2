// Stand-in for the maker's farm contracts (Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas):
// the farm record and its identity, the farm queries and commands the screens send, their warnings
// and the events published after each command succeeds.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using static Solribex.Mathematics.Model.Dimensions.Area;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados
{
    /// <summary>A farm of a client; a new farm is sent with number 0 and the back end gives the next free one.</summary>
    public sealed record IdentidadeFazenda(IdentidadeCliente IdentidadeCliente, int Numero);

    /// <summary>A farm: its name, its size and, when known, its contour.</summary>
    public sealed record Fazenda(IdentidadeFazenda Identidade, string Nome, Hectare Tamanho, GeoPolygon2D? Contorno);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas
{
    public enum AvisosFazenda
    {
        Nenhum = 0,
        /// <summary>No farm has the identity asked for.</summary>
        NenhumaFazendaExistente,
        /// <summary>The requester is not a known device.</summary>
        DispositivoNaoEncontrado
    }

    /// <summary>The farms of the requester's client, ordered by number, from Inicio, at most Quantidade.</summary>
    public sealed class ObterTodasFazendas(IdentidadeDispositivo solicitante, int inicio, int quantidade)
        : Message<Result<ResultadoPaginado<Fazenda>, AvisosFazenda>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public int Inicio { get; } = inicio;
        public int Quantidade { get; } = quantidade;
    }

    /// <summary>The farms of the client named, ordered by number, from Inicio, at most Quantidade.</summary>
    public sealed class ObterTodasFazendasPorCliente(IdentidadeDispositivo solicitante, IdentidadeCliente identidadeCliente, int inicio, int quantidade)
        : Message<Result<ResultadoPaginado<Fazenda>, AvisosFazenda>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeCliente IdentidadeCliente { get; } = identidadeCliente;
        public int Inicio { get; } = inicio;
        public int Quantidade { get; } = quantidade;
    }

    public sealed class ObterFazenda(IdentidadeDispositivo solicitante, IdentidadeFazenda identidade)
        : Message<Result<Fazenda, AvisosFazenda>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeFazenda Identidade { get; } = identidade;
    }

    /// <summary>
    /// One page of all stored farms whose name contains Nome (ignoring case; null or empty: all),
    /// ordered by name.
    /// </summary>
    public sealed class ConsultarFazendas(string nome, PaginaSolicitada pagina)
        : Message<Result<ResultadoConsulta<Fazenda>, AvisosFazenda>>
    {
        public string Nome { get; } = nome;
        public PaginaSolicitada Pagina { get; } = pagina;
    }

    /// <summary>Registers a new farm (its identity's number is 0); the back end gives it the next free number.</summary>
    public sealed class CadastrarFazenda(IdentidadeDispositivo solicitante, Fazenda fazenda) : Message<AvisosFazenda>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public Fazenda Fazenda { get; } = fazenda;
    }

    /// <summary>Replaces the stored farm of the same identity.</summary>
    public sealed class AlterarFazenda(IdentidadeDispositivo solicitante, Fazenda fazenda) : Message<AvisosFazenda>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public Fazenda Fazenda { get; } = fazenda;
    }

    public sealed class DescadastrarFazenda(IdentidadeDispositivo solicitante, IdentidadeFazenda identidade) : Message<AvisosFazenda>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeFazenda Identidade { get; } = identidade;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Eventos
{
    /// <summary>Published after CadastrarFazenda stored a farm; carries the farm as stored (with its number).</summary>
    public sealed class FazendaCadastrada(Fazenda fazenda) : EventMessage
    {
        public Fazenda Fazenda { get; } = fazenda;
    }

    /// <summary>Published after AlterarFazenda changed a farm; carries the farm as stored.</summary>
    public sealed class FazendaAlterada(Fazenda fazenda) : EventMessage
    {
        public Fazenda Fazenda { get; } = fazenda;
    }

    /// <summary>Published after DescadastrarFazenda removed a farm.</summary>
    public sealed class FazendaDescadastrada(IdentidadeFazenda identidade) : EventMessage
    {
        public IdentidadeFazenda Identidade { get; } = identidade;
    }
}

namespace Solribex.Maquina
{
    /// <summary>
    /// The text of a farm warning, for popup titles (the field registration reads
    /// AvisosFazenda.NenhumaFazendaExistente.mensagem). Declared in Solribex.Maquina so the machine's
    /// modules see it without a using.
    /// </summary>
    public static class AvisosFazendaMensagens
    {
        extension(AvisosFazenda aviso)
        {
            public string mensagem => aviso switch
            {
                AvisosFazenda.Nenhum => string.Empty,
                AvisosFazenda.NenhumaFazendaExistente => "Nenhuma fazenda existente",
                AvisosFazenda.DispositivoNaoEncontrado => "Dispositivo não encontrado",
                _ => aviso.ToString()
            };
        }
    }
}
