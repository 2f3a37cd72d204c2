// Stand-in for the maker's mathematics library (Solribex.Mathematics.Model.Dimensions): lengths in
// metres and centimetres with their conversion and sum, and speeds in kilometres per hour.
namespace Solribex.Mathematics.Model.Dimensions.Length
{
    /// <summary>A length in metres.</summary>
    public readonly record struct Metre(double Value)
    {
        public static Metre operator +(Metre a, Metre b) => new(a.Value + b.Value);
    }

    /// <summary>A length in centimetres.</summary>
    public readonly record struct Centimetre(double Value);

    public static class Conversion
    {
        public static Metre ToMetre(Centimetre length) => new(length.Value / 100.0);
    }
}

namespace Solribex.Mathematics.Model.Dimensions.Speed
{
    /// <summary>A speed in kilometres per hour.</summary>
    public readonly record struct KilometrePerHour(float Value);
}
