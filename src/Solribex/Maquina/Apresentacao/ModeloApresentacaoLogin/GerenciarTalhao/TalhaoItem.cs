/*
 * Holds one field entry. Name, farm and crop start as empty strings, while size and identity have
 * no initial value.
 */
using Solribex.Maquina.Mensagens.ModuloCapacidade.Talhoes.Dados;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoLogin.GerenciarTalhao
{
    public class TalhaoItem
    {
        public string Nome { get; set; } = string.Empty;
        public string Fazenda { get; set; } = string.Empty;
        public string Cultura { get; set; } = string.Empty;
        public IdentidadeTalhao IdentidadeTalhao { get; set; }
        public string Tamanho { get; set; }
    }
}
