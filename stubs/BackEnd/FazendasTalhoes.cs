// Stand-in back end, farm and field area: the farms and fields (talhões) of each client, kept in
// memory (they start empty), the next free number for a new one, listings, lookups, changes and
// removals, each command publishing its event after it succeeds.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo.Consulta;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Eventos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Eventos;

namespace Solribex.StandIn
{
    public sealed partial class StandInBackEnd
    {
        private readonly List<Fazenda> fazendas = [];
        /// <summary>Copies of the fields as stored; callers get copies, so their edits do not reach the store.</summary>
        private readonly List<Talhao> talhoes = [];

        partial void RegistrarFazendasTalhoes()
        {
            Handle<ObterTodasFazendas, Result<ResultadoPaginado<Fazenda>, AvisosFazenda>>(m =>
                ClienteDoSolicitante(m.Solicitante) is { } cliente
                    ? Result<ResultadoPaginado<Fazenda>, AvisosFazenda>.Success(Paginar(FazendasDoCliente(cliente), m.Inicio, m.Quantidade))
                    : Result<ResultadoPaginado<Fazenda>, AvisosFazenda>.Failure(AvisosFazenda.DispositivoNaoEncontrado));
            Handle<ObterTodasFazendasPorCliente, Result<ResultadoPaginado<Fazenda>, AvisosFazenda>>(m =>
                ClienteDoSolicitante(m.Solicitante) is not null
                    ? Result<ResultadoPaginado<Fazenda>, AvisosFazenda>.Success(Paginar(FazendasDoCliente(m.IdentidadeCliente), m.Inicio, m.Quantidade))
                    : Result<ResultadoPaginado<Fazenda>, AvisosFazenda>.Failure(AvisosFazenda.DispositivoNaoEncontrado));
            Handle<ObterFazenda, Result<Fazenda, AvisosFazenda>>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is null) return Result<Fazenda, AvisosFazenda>.Failure(AvisosFazenda.DispositivoNaoEncontrado);
                return fazendas.FirstOrDefault(f => f.Identidade == m.Identidade) is { } fazenda
                    ? Result<Fazenda, AvisosFazenda>.Success(fazenda)
                    : Result<Fazenda, AvisosFazenda>.Failure(AvisosFazenda.NenhumaFazendaExistente);
            });
            Handle<ConsultarFazendas, Result<ResultadoConsulta<Fazenda>, AvisosFazenda>>(m =>
            {
                var encontradas = fazendas
                    .Where(f => string.IsNullOrEmpty(m.Nome) || f.Nome.Contains(m.Nome, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f.Nome, StringComparer.CurrentCulture)
                    .ToList();
                var registros = encontradas.Skip((m.Pagina.Numero - 1) * m.Pagina.Tamanho).Take(m.Pagina.Tamanho).ToArray();
                return Result<ResultadoConsulta<Fazenda>, AvisosFazenda>.Success(new ResultadoConsulta<Fazenda>(registros, encontradas.Count));
            });
            Handle<CadastrarFazenda, AvisosFazenda>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is null) return AvisosFazenda.DispositivoNaoEncontrado;
                var cliente = m.Fazenda.Identidade.IdentidadeCliente;
                var numero = FazendasDoCliente(cliente).Select(f => f.Identidade.Numero).DefaultIfEmpty(0).Max() + 1;
                var fazenda = m.Fazenda with { Identidade = new IdentidadeFazenda(cliente, numero) };
                fazendas.Add(fazenda);
                Publicar(new FazendaCadastrada(fazenda));
                return AvisosFazenda.Nenhum;
            });
            Handle<AlterarFazenda, AvisosFazenda>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is null) return AvisosFazenda.DispositivoNaoEncontrado;
                var indice = fazendas.FindIndex(f => f.Identidade == m.Fazenda.Identidade);
                if (indice < 0) return AvisosFazenda.NenhumaFazendaExistente;
                fazendas[indice] = m.Fazenda;
                Publicar(new FazendaAlterada(m.Fazenda));
                return AvisosFazenda.Nenhum;
            });
            Handle<DescadastrarFazenda, AvisosFazenda>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is null) return AvisosFazenda.DispositivoNaoEncontrado;
                if (fazendas.RemoveAll(f => f.Identidade == m.Identidade) == 0) return AvisosFazenda.NenhumaFazendaExistente;
                Publicar(new FazendaDescadastrada(m.Identidade));
                return AvisosFazenda.Nenhum;
            });

            Handle<ObterTodosTalhoes, Result<ResultadoPaginado<Talhao>, AvisosTalhao>>(m =>
                ClienteDoSolicitante(m.Solicitante) is { } cliente
                    ? Result<ResultadoPaginado<Talhao>, AvisosTalhao>.Success(Paginar(TalhoesDoCliente(cliente), m.Inicio, m.Quantidade))
                    : Result<ResultadoPaginado<Talhao>, AvisosTalhao>.Failure(AvisosTalhao.DispositivoNaoEncontrado));
            Handle<ObterTodosTalhoesPorCliente, Result<ResultadoPaginado<Talhao>, AvisosTalhao>>(m =>
                ClienteDoSolicitante(m.Solicitante) is not null
                    ? Result<ResultadoPaginado<Talhao>, AvisosTalhao>.Success(Paginar(TalhoesDoCliente(m.IdentidadeCliente), m.Inicio, m.Quantidade))
                    : Result<ResultadoPaginado<Talhao>, AvisosTalhao>.Failure(AvisosTalhao.DispositivoNaoEncontrado));
            Handle<ObterTalhao, Result<Talhao, AvisosTalhao>>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is null) return Result<Talhao, AvisosTalhao>.Failure(AvisosTalhao.DispositivoNaoEncontrado);
                return talhoes.FirstOrDefault(t => t.Identidade == m.Identidade) is { } talhao
                    ? Result<Talhao, AvisosTalhao>.Success(Copiar(talhao))
                    : Result<Talhao, AvisosTalhao>.Failure(AvisosTalhao.TalhaoNaoEncontrado);
            });
            Handle<ConsultarTalhao, Result<RegistroConsultado<IdentidadeTalhao, Talhao>, AvisosTalhao>>(m =>
                talhoes.FirstOrDefault(t => t.Identidade == m.Identidade) is { } talhao
                    ? Result<RegistroConsultado<IdentidadeTalhao, Talhao>, AvisosTalhao>.Success(new(talhao.Identidade, Copiar(talhao)))
                    : Result<RegistroConsultado<IdentidadeTalhao, Talhao>, AvisosTalhao>.Failure(AvisosTalhao.TalhaoNaoEncontrado));
            Handle<CadastrarTalhao, AvisosTalhao>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is null) return AvisosTalhao.DispositivoNaoEncontrado;
                var fazenda = m.Talhao.Identidade.IdentidadeFazenda;
                if (fazendas.All(f => f.Identidade != fazenda)) return AvisosTalhao.FazendaNaoEncontrada;
                var numero = talhoes.Where(t => t.Identidade.IdentidadeFazenda == fazenda).Select(t => t.Identidade.Numero).DefaultIfEmpty(0).Max() + 1;
                var talhao = Copiar(m.Talhao);
                talhao.Identidade = new IdentidadeTalhao(fazenda, numero);
                talhao.DataCriacao = DateTime.Now;
                talhoes.Add(talhao);
                Publicar(new TalhaoCadastrado(Copiar(talhao)));
                return AvisosTalhao.Executado;
            });
            Handle<AlterarTalhao, AvisosTalhao>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is null) return AvisosTalhao.DispositivoNaoEncontrado;
                var indice = talhoes.FindIndex(t => t.Identidade == m.Talhao.Identidade);
                if (indice < 0) return AvisosTalhao.TalhaoNaoEncontrado;
                var talhao = Copiar(m.Talhao);
                talhao.DataCriacao = talhoes[indice].DataCriacao;
                talhoes[indice] = talhao;
                Publicar(new TalhaoAlterado(Copiar(talhao)));
                return AvisosTalhao.Executado;
            });
            Handle<DescadastrarTalhao, AvisosTalhao>(m =>
            {
                if (ClienteDoSolicitante(m.Solicitante) is null) return AvisosTalhao.DispositivoNaoEncontrado;
                if (talhoes.RemoveAll(t => t.Identidade == m.Identidade) == 0) return AvisosTalhao.TalhaoNaoEncontrado;
                Publicar(new TalhaoDescadastrado(m.Identidade));
                return AvisosTalhao.Executado;
            });
        }

        /// <summary>The client of the requesting device, or null when it is not this back end's registered device.</summary>
        private IdentidadeCliente? ClienteDoSolicitante(IdentidadeDispositivo solicitante)
            => dispositivo != null && dispositivo.Identidade == solicitante ? dispositivo.IdentidadeCliente : null;

        private IEnumerable<Fazenda> FazendasDoCliente(IdentidadeCliente cliente)
            => fazendas.Where(f => f.Identidade.IdentidadeCliente == cliente).OrderBy(f => f.Identidade.Numero);

        private IEnumerable<Talhao> TalhoesDoCliente(IdentidadeCliente cliente)
            => talhoes.Where(t => t.Identidade.IdentidadeFazenda.IdentidadeCliente == cliente)
                .OrderBy(t => t.Identidade.IdentidadeFazenda.Numero).ThenBy(t => t.Identidade.Numero).Select(Copiar);

        /// <summary>Skips <paramref name="inicio"/> items and takes at most <paramref name="quantidade"/>; Total counts them all.</summary>
        private static ResultadoPaginado<T> Paginar<T>(IEnumerable<T> itens, int inicio, int quantidade)
        {
            var todos = itens.ToList();
            return new ResultadoPaginado<T>(todos.Skip(inicio).Take(quantidade).ToArray(), inicio, todos.Count);
        }

        private static Talhao Copiar(Talhao t)
            => new(t.Identidade, t.Nome, t.Descricao, t.Tamanho, t.Contorno, t.LinhaAB) { DataCriacao = t.DataCriacao };
    }
}
