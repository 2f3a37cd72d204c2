/*
 * Holds one spray section's number, display label and width for binding. Every setter raises
 * PropertyChanged only when the value actually changes.
 */
using System;
using System.ComponentModel;

namespace Solribex.Maquina.Apresentacao.ModeloApresentacaoAplicativos.Utils;

public class ConfigSecao : INotifyPropertyChanged
{
    private int numSecao;

    private double larguraSecao;

    private string numSecaoString;

    public ConfigSecao(int numSecao, double larguraSecao)
    {
        // The number is capped at 14, so 20 becomes 14, while 5 and any negative value are kept as
        // given.
        NumSecao = numSecao < 14 ? numSecao : 14;
        // The label is built from the constructor argument itself. For example, 3 becomes "03", 12
        // becomes "12", 20 becomes "20", and -1 skips the padding and is formatted with the
        // current culture.
        NumSecaoString = numSecao is < 10 and >= 0 ? string.Concat("0", numSecao) : numSecao.ToString(System.Globalization.CultureInfo.CurrentCulture);
        LarguraSecao = larguraSecao;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public int NumSecao
    {
        get => numSecao;
        set
        {
            if (numSecao == value) return;
            numSecao = value;
            OnPropertyChanged(nameof(NumSecao));
        }
    }

    public string NumSecaoString
    {
        get => numSecaoString;
        set
        {
            // An ordinal comparison treats two identical labels as equal, so setting the same
            // label again raises no events.
            if (string.Equals(numSecaoString, value, StringComparison.Ordinal)) return;
            numSecaoString = value;
            OnPropertyChanged(nameof(NumSecaoString));
            OnPropertyChanged(nameof(numSecaoString));
        }
    }

    public double LarguraSecao
    {
        get => larguraSecao;
        set
        {
            // An exact double comparison is used, so any bit-level difference in the width counts
            // as a change.
            if (larguraSecao == value) return;
            larguraSecao = value;
            OnPropertyChanged(nameof(LarguraSecao));
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
