/*
 * Defines the four PortaStatus values; Nenhum, listed first, is the enum's default.
 */
namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Models
{
    public enum PortaStatus
    {
        Nenhum,
        Carregando,
        Aberta,
        Fechada
    }
}
