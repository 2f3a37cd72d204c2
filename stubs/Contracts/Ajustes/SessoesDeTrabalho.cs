// Stand-in for the maker's message contracts of work sessions: only the identity that the
// implement-offset screen from another version (ModeloApresentacaoConfiguracaoDeslocamentoImplementoGps)
// takes as its input.
namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados
{
    /// <summary>A work session (the input of the implement-offset screen from another version).</summary>
    public sealed record IdentidadeSessaoDeTrabalho(int Valor);
}
