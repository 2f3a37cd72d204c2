// Stand-in for the maker's field contracts (Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes):
// the field (talhão) record and its identity, the field queries and commands the screens send,
// their warnings and the events published after each command succeeds.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;
using static Solribex.Mathematics.Model.Dimensions.Area;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados
{
    /// <summary>A field of a farm; a new field is sent with number 0 and the back end gives the next free one.</summary>
    public sealed record IdentidadeTalhao(IdentidadeFazenda IdentidadeFazenda, int Numero);

    /// <summary>
    /// A field: name, description (the crop), size, contour and A-B line. The registration screen
    /// fills an empty one field by field, so it is a class with setters.
    /// </summary>
    public sealed class Talhao
    {
        public Talhao()
        {
        }

        public Talhao(IdentidadeTalhao identidade, string nome, string descricao, Hectare tamanho, GeoPolygon2D? contorno, GeoPolyLine2D? linhaAB)
        {
            Identidade = identidade;
            Nome = nome;
            Descricao = descricao;
            Tamanho = tamanho;
            Contorno = contorno;
            LinhaAB = linhaAB;
        }

        public IdentidadeTalhao Identidade { get; set; }
        public string Nome { get; set; }
        public string Descricao { get; set; }
        public Hectare Tamanho { get; set; }
        public GeoPolygon2D? Contorno { get; set; }
        public GeoPolyLine2D? LinhaAB { get; set; }
        /// <summary>Set by the back end when the field is registered.</summary>
        public DateTime DataCriacao { get; set; }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes
{
    public enum AvisosTalhao
    {
        Nenhum = 0,
        Executado = 0,
        /// <summary>No field has the identity asked for.</summary>
        TalhaoNaoEncontrado,
        /// <summary>The field's farm does not exist.</summary>
        FazendaNaoEncontrada,
        /// <summary>The requester is not a known device.</summary>
        DispositivoNaoEncontrado
    }

    /// <summary>The fields of the requester's client, ordered by farm and number, from Inicio, at most Quantidade.</summary>
    public sealed class ObterTodosTalhoes(IdentidadeDispositivo solicitante, int inicio, int quantidade)
        : Message<Result<ResultadoPaginado<Talhao>, AvisosTalhao>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public int Inicio { get; } = inicio;
        public int Quantidade { get; } = quantidade;
    }

    /// <summary>The fields of the client named, ordered by farm and number, from Inicio, at most Quantidade.</summary>
    public sealed class ObterTodosTalhoesPorCliente(IdentidadeDispositivo solicitante, IdentidadeCliente identidadeCliente, int inicio, int quantidade)
        : Message<Result<ResultadoPaginado<Talhao>, AvisosTalhao>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeCliente IdentidadeCliente { get; } = identidadeCliente;
        public int Inicio { get; } = inicio;
        public int Quantidade { get; } = quantidade;
    }

    public sealed class ObterTalhao(IdentidadeDispositivo solicitante, IdentidadeTalhao identidade)
        : Message<Result<Talhao, AvisosTalhao>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeTalhao Identidade { get; } = identidade;
    }

    /// <summary>Looks a field up by its identity alone.</summary>
    public sealed class ConsultarTalhao(IdentidadeTalhao identidade)
        : Message<Result<RegistroConsultado<IdentidadeTalhao, Talhao>, AvisosTalhao>>
    {
        public IdentidadeTalhao Identidade { get; } = identidade;
    }

    /// <summary>Registers a new field (its identity's number is 0) on an existing farm; the back end gives it the next free number.</summary>
    public sealed class CadastrarTalhao(IdentidadeDispositivo solicitante, Talhao talhao) : Message<AvisosTalhao>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public Talhao Talhao { get; } = talhao;
    }

    /// <summary>Replaces the stored field of the same identity (its creation date is kept).</summary>
    public sealed class AlterarTalhao(IdentidadeDispositivo solicitante, Talhao talhao) : Message<AvisosTalhao>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public Talhao Talhao { get; } = talhao;
    }

    public sealed class DescadastrarTalhao(IdentidadeDispositivo solicitante, IdentidadeTalhao identidade) : Message<AvisosTalhao>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeTalhao Identidade { get; } = identidade;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Eventos
{
    /// <summary>Published after CadastrarTalhao stored a field; carries the field as stored (with its number).</summary>
    public sealed class TalhaoCadastrado(Talhao talhao) : EventMessage
    {
        public Talhao Talhao { get; } = talhao;
    }

    /// <summary>Published after AlterarTalhao changed a field; carries the field as stored.</summary>
    public sealed class TalhaoAlterado(Talhao talhao) : EventMessage
    {
        public Talhao Talhao { get; } = talhao;
    }

    /// <summary>Published after DescadastrarTalhao removed a field.</summary>
    public sealed class TalhaoDescadastrado(IdentidadeTalhao identidade) : EventMessage
    {
        public IdentidadeTalhao Identidade { get; } = identidade;
    }
}
