// Stand-in for what the board contracts share (Solribex.Maquina.Embarcado.Microcontroladores.Mensagens):
// the identity of a board's microcontroller and the kind of device on each of a board's serials.
namespace Solribex.Maquina.Embarcado.Microcontroladores.Mensagens
{
    /// <summary>The microcontroller of one board, by the serial number it answers with on its link.</summary>
    public sealed record IdentidadeMicrocontrolador(uint NumeroSerie);

    /// <summary>What a board's serial is used for; the screen offers every value, in this order.</summary>
    public enum TipoSerial
    {
        Nenhuma,
        Rs232,
        Rs485,
        Ttl
    }
}
