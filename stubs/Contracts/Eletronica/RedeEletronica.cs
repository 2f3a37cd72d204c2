// Stand-in for the commands that open and close the device's electronics links
// (Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo) and for the name of a link
// (Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados.RedeDispositivo).
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo
{
    /// <summary>
    /// Opens one link of the device on a serial port at a baud rate. With CadastrarMicrocontroladores
    /// the boards that answer on it are registered for the device, each with its *Cadastrada event.
    /// </summary>
    public sealed class ConectarRedeEletronica(IdentidadeDispositivo identidadeDispositivo, RedeDispositivo rede, string porta, uint baudrate, bool cadastrarMicrocontroladores)
        : Message<AvisosSessaoDoDispositivo>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public RedeDispositivo Rede { get; } = rede;
        public string Porta { get; } = porta;
        public uint Baudrate { get; } = baudrate;
        public bool CadastrarMicrocontroladores { get; } = cadastrarMicrocontroladores;
    }

    /// <summary>Closes one link of the device; its boards are no longer registered.</summary>
    public sealed class DesconectarRedeEletronica(IdentidadeDispositivo identidadeDispositivo, RedeDispositivo rede)
        : Message<AvisosSessaoDoDispositivo>
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public RedeDispositivo Rede { get; } = rede;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados
{
    /// <summary>One of the device's three serial links: its own, and the two electronics links.</summary>
    public sealed record RedeDispositivo(RedeDispositivo.Tipo Valor)
    {
        /// <summary>The value is the index of the link's port name in the device record (NomeRedeEletronica0..2).</summary>
        public enum Tipo
        {
            Dispositivo,
            Eletronica1,
            Eletronica2
        }
    }
}
