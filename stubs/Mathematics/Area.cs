// Stand-in for the maker's mathematics library (Solribex.Mathematics.Model.Dimensions.Area): areas
// in hectares and in square metres, and the conversion the field registration uses.
namespace Solribex.Mathematics.Model.Dimensions
{
    public static class Area
    {
        /// <summary>An area in hectares (10 000 m²).</summary>
        public readonly record struct Hectare(double Value)
        {
            public static readonly Hectare Zero = new(0);
        }

        /// <summary>An area in square metres.</summary>
        public readonly record struct SquareMetre(double Value);

        public static class Conversion
        {
            public static Hectare ToHectare(SquareMetre area) => new(area.Value / 10_000d);
        }
    }
}
