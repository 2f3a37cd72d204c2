// Stand-in for the maker's mathematics library (Solribex.Mathematics.Model.TimeDate): a calendar day
// counted from the maker's epoch.
namespace Solribex.Mathematics.Model.TimeDate
{
    /// <summary>A day, as days since 2000-01-01.</summary>
    public readonly record struct SolribexEpochDate(int Dias)
    {
        private static readonly DateTime Epoch = new(2000, 1, 1);

        public static SolribexEpochDate Today => FromDateTime(DateTime.Today);

        public static SolribexEpochDate FromDateTime(DateTime date) => new((int)(date.Date - Epoch).TotalDays);
    }
}

namespace Solribex.Mathematics.Model.TimeDate
{
    public readonly record struct Ano(int Value);

    /// <summary>An instant, as milliseconds since 2000-01-01.</summary>
    public readonly record struct SolribexEpochTime(long Milissegundos)
    {
        private static readonly DateTime Epoch = new(2000, 1, 1);

        public Ano Year => new(ToDateTime().Year);

        public DateTime ToDateTime() => Epoch.AddMilliseconds(Milissegundos);
    }
}
