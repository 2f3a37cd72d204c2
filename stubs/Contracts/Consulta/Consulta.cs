// Stand-in for the maker's query model (Solribex.Framework.Modelo.Consulta): the page a query asks
// for and the shapes of what list and lookup queries answer.
namespace Solribex.Framework.Modelo.Consulta
{
    /// <summary>Page <see cref="Numero"/> (from 1) of <see cref="Tamanho"/> records.</summary>
    public sealed record PaginaSolicitada(int Numero, int Tamanho);

    /// <summary>The records of the page asked for, and how many records there are in all.</summary>
    public sealed record ResultadoConsulta<TRegistro>(TRegistro[] Registros, int TotalRegistros);

    /// <summary>Items from an offset (Inicio) on, at most the count asked for, and how many there are in all.</summary>
    public sealed record ResultadoPaginado<TItem>(TItem[] Itens, int Inicio, int Total);

    /// <summary>One record found by its identity.</summary>
    public sealed record RegistroConsultado<TIdentidade, TRegistro>(TIdentidade Identidade, TRegistro Registro);
}
