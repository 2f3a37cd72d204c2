/*
 * Adds an AddRange extension for ObservableCollection that appends items one by one, so each item
 * raises its own change notification.
 */
using System.Collections.ObjectModel;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos
{
    public static class ModeloApresentacaoExtensions
    {
        public static void AddRange<T>(this System.Collections.ObjectModel.ObservableCollection<T> observableCollection, System.Collections.Generic.IEnumerable<T> itens)
        {
            foreach (var item in itens)
                observableCollection.Add(item);
        }
    }
}
