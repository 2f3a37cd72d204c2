/*
 * Holds one farm entry: its display name, its area as text, and the farm's identity.
 */
using Solribex.Maquina.Mensagens.ModuloCapacidade.Fazendas.Dados;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoLogin.GerenciarFazenda
{
    public class FazendaItem
    {
        public string Nome { get; set; }
        public string Ha { get; set; }
        public IdentidadeFazenda Identidade { get; set; }
    }
}
