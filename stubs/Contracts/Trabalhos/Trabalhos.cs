// Stand-in for the maker's job contracts (Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos):
// the job record, its identity, the planning it belongs to, the query of a planning's jobs in a
// date range, the command that registers a job and the event that follows it.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados
{
    /// <summary>A job of a client; a new job is sent with number 0 and the back end gives the next free one.</summary>
    public sealed record IdentidadeTrabalho(IdentidadeCliente IdentidadeCliente, int Numero);

    /// <summary>One of the client's eight plannings, by its position among the client's planning names.</summary>
    public sealed record IdentidadePlanejamento(IdentidadePlanejamento.PlanejamentoCliente Planejamento)
    {
        public enum PlanejamentoCliente : byte
        {
            Planejamento1,
            Planejamento2,
            Planejamento3,
            Planejamento4,
            Planejamento5,
            Planejamento6,
            Planejamento7,
            Planejamento8
        }
    }

    /// <summary>A job: done on one field (and so on its farm), in one planning, on one day.</summary>
    public sealed record Trabalho(
        IdentidadeTrabalho Identidade,
        string Nome,
        IdentidadeTalhao IdentidadeTalhao,
        IdentidadePlanejamento IdentidadePlanejamento,
        SolribexEpochDate Data);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos
{
    public enum AvisosTrabalho
    {
        Nenhum = 0,
        DispositivoNaoEncontrado,
        PlanejamentoInexistente,
        TalhaoInexistente,
        NomeInvalido
    }

    /// <summary>
    /// The jobs of the requester's client in one planning whose day lies from DataInicial to DataFinal
    /// (both included), ordered by name (descending when Decrescente), skipping Inicio and taking at
    /// most Quantidade.
    /// </summary>
    public sealed class ObterTodosTrabalhosPorPlanejamento(
        IdentidadeDispositivo solicitante,
        IdentidadePlanejamento identidadePlanejamento,
        SolribexEpochDate dataInicial,
        SolribexEpochDate dataFinal,
        int inicio,
        int quantidade,
        bool decrescente) : Message<Result<ResultadoPaginado<Trabalho>, AvisosTrabalho>>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadePlanejamento IdentidadePlanejamento { get; } = identidadePlanejamento;
        public SolribexEpochDate DataInicial { get; } = dataInicial;
        public SolribexEpochDate DataFinal { get; } = dataFinal;
        public int Inicio { get; } = inicio;
        public int Quantidade { get; } = quantidade;
        public bool Decrescente { get; } = decrescente;
    }

    /// <summary>Registers a new job (its identity's number is 0); the back end gives it the next free number.</summary>
    public sealed class CadastrarTrabalho(IdentidadeDispositivo solicitante, Trabalho trabalho) : Message<AvisosTrabalho>
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public Trabalho Trabalho { get; } = trabalho;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Eventos
{
    /// <summary>Published after CadastrarTrabalho stored a job; carries the job as stored.</summary>
    public sealed class TrabalhoCadastrado(Trabalho trabalho) : EventMessage
    {
        public Trabalho Trabalho { get; } = trabalho;
    }
}
