/*
 * Adds each item from one collection to another, in order, through ICollection.Add.
 */
using System.Collections.Generic;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Utils
{
    public static class TelasExtensions
    {
        public static void AddRange<T>(this ICollection<T> destination, IEnumerable<T> source)
        {
            // If either collection is null, the method returns without adding anything and without
            // throwing.
            if (source is null || destination is null)
                return;

            foreach (T item in source)
            {
                destination.Add(item);
            }
        }
    }
}
