// Stand-in back end, job area: the jobs (trabalhos) of each client, kept in memory (they start
// empty). A job is done on one field (and so on its farm), in one of the client's eight plannings,
// on one day. The query answers a planning's jobs in a date range, page by page; registering a job
// gives it the next free number and then publishes TrabalhoCadastrado.
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Eventos;

namespace Solribex.StandIn
{
    public sealed partial class StandInBackEnd
    {
        private readonly List<Trabalho> trabalhos = [];

        partial void RegistrarTrabalhos()
        {
            Handle<ObterTodosTrabalhosPorPlanejamento, Result<ResultadoPaginado<Trabalho>, AvisosTrabalho>>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is not { } cliente)
                    return Result<ResultadoPaginado<Trabalho>, AvisosTrabalho>.Failure(AvisosTrabalho.DispositivoNaoEncontrado);
                if (!PlanejamentoValido(m.IdentidadePlanejamento))
                    return Result<ResultadoPaginado<Trabalho>, AvisosTrabalho>.Failure(AvisosTrabalho.PlanejamentoInexistente);
                var encontrados = trabalhos.Where(t => t.Identidade.IdentidadeCliente == cliente
                    && t.IdentidadePlanejamento == m.IdentidadePlanejamento
                    && t.Data.Dias >= m.DataInicial.Dias
                    && t.Data.Dias <= m.DataFinal.Dias);
                var ordenados = m.Decrescente
                    ? encontrados.OrderByDescending(t => t.Nome, StringComparer.CurrentCulture).ThenByDescending(t => t.Identidade.Numero)
                    : encontrados.OrderBy(t => t.Nome, StringComparer.CurrentCulture).ThenBy(t => t.Identidade.Numero);
                return Result<ResultadoPaginado<Trabalho>, AvisosTrabalho>.Success(Paginar(ordenados, m.Inicio, m.Quantidade));
            });
            Handle<CadastrarTrabalho, AvisosTrabalho>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is not { } cliente) return AvisosTrabalho.DispositivoNaoEncontrado;
                if (string.IsNullOrWhiteSpace(m.Trabalho.Nome)) return AvisosTrabalho.NomeInvalido;
                if (!PlanejamentoValido(m.Trabalho.IdentidadePlanejamento)) return AvisosTrabalho.PlanejamentoInexistente;
                // The field must be one of the client's own.
                if (m.Trabalho.IdentidadeTalhao is not { } talhao
                    || talhao.IdentidadeFazenda.IdentidadeCliente != cliente
                    || talhoes.All(t => t.Identidade != talhao))
                    return AvisosTrabalho.TalhaoInexistente;
                var numero = trabalhos.Where(t => t.Identidade.IdentidadeCliente == cliente)
                    .Select(t => t.Identidade.Numero).DefaultIfEmpty(0).Max() + 1;
                var trabalho = m.Trabalho with { Identidade = new IdentidadeTrabalho(cliente, numero) };
                trabalhos.Add(trabalho);
                Publicar(new TrabalhoCadastrado(trabalho));
                return AvisosTrabalho.Nenhum;
            });
        }

        /// <summary>One of the eight plannings (an index taken from a missing name comes as 255).</summary>
        private static bool PlanejamentoValido(IdentidadePlanejamento? planejamento)
            => planejamento != null && Enum.IsDefined(planejamento.Planejamento);
    }
}
