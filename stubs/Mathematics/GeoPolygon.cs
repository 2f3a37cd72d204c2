// Stand-in for the maker's mathematics library (Solribex.Mathematics.Model.Geographic): polygons and
// polylines of geographic points in degrees, their projection to UTM (over ProjNET) and the area of a
// projected polygon.
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using static Solribex.Mathematics.Model.Dimensions.Area;

namespace Solribex.Mathematics.Model.Geographic
{
    /// <summary>A point on the WGS84 ellipsoid, in degrees.</summary>
    public readonly record struct GeoPoint2D(double Latitude, double Longitude);

    /// <summary>A closed contour of geographic points (the last point joins the first).</summary>
    public readonly record struct GeoPolygon2D(GeoPoint2D[] Points)
    {
        public static readonly GeoPolygon2D Zero = new([]);
    }

    /// <summary>An open line of geographic points (e.g. a field's A-B line).</summary>
    public readonly record struct GeoPolyLine2D(GeoPoint2D[] Points)
    {
        public static readonly GeoPolyLine2D Zero = new([]);
    }

    /// <summary>A polygon projected to one UTM zone; coordinates in metres (easting, northing).</summary>
    public sealed class PolygonUtm2D
    {
        private readonly (double X, double Y)[] vertices;

        internal PolygonUtm2D((double X, double Y)[] vertices) => this.vertices = vertices;

        /// <summary>The enclosed area (shoelace formula), whatever the direction of the points.</summary>
        public SquareMetre Area()
        {
            var twice = 0d;
            for (var i = 0; i < vertices.Length; i++)
            {
                var (x1, y1) = vertices[i];
                var (x2, y2) = vertices[(i + 1) % vertices.Length];
                twice += x1 * y2 - x2 * y1;
            }
            return new SquareMetre(Math.Abs(twice) / 2);
        }
    }

    public static class UtmConversions
    {
        /// <summary>
        /// Projects the polygon to the UTM zone of its mean longitude (north or south by its mean
        /// latitude).
        /// </summary>
        public static PolygonUtm2D ToUtm(GeoPolygon2D polygon)
        {
            var points = polygon.Points ?? [];
            var longitude = points.Length == 0 ? 0 : points.Average(p => p.Longitude);
            var latitude = points.Length == 0 ? 0 : points.Average(p => p.Latitude);
            var zone = Math.Clamp((int)Math.Floor((longitude + 180) / 6) + 1, 1, 60);
            var north = latitude >= 0;

            var transform = new CoordinateTransformationFactory().CreateFromCoordinateSystems(
                GeographicCoordinateSystem.WGS84, ProjectedCoordinateSystem.WGS84_UTM(zone, north)).MathTransform;
            var vertices = points.Select(p => transform.Transform(p.Longitude, p.Latitude)).ToArray();
            return new PolygonUtm2D(vertices);
        }
    }
}
