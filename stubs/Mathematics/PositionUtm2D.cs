// Stand-in for the maker's mathematics library (Solribex.Mathematics.Model.Geographic): a position
// or offset in the UTM plane, X and Y in metres.
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Mathematics.Model.Geographic
{
    public readonly record struct PositionUtm2D(Metre X, Metre Y)
    {
        public static PositionUtm2D Zero { get; } = new(new Metre(0), new Metre(0));
    }
}
