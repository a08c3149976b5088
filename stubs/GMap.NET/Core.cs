// Stand-in for GMap.NET core types (PointLatLng, GPoint, PureProjection) and map providers
// (GMap.NET.MapProviders). The projection is the real spherical Mercator of 256-pixel tiles;
// no provider ever contacts a tile server.
using System;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng) { Lat = lat; Lng = lng; }
        public double Lat { get; set; }
        public double Lng { get; set; }
    }

    public struct GPoint
    {
        public GPoint(long x, long y) { X = x; Y = y; }
        public long X { get; set; }
        public long Y { get; set; }
    }

    // Spherical Mercator, 256-pixel tiles, as the Bing and Google providers use.
    public class PureProjection
    {
        const double EarthRadius = 6378137.0;
        const double MinLatitude = -85.05112878, MaxLatitude = 85.05112878;

        static double MapSize(int zoom) { return 256.0 * (1L << zoom); }

        public GPoint FromLatLngToPixel(PointLatLng p, int zoom)
        {
            double lat = Math.Min(Math.Max(p.Lat, MinLatitude), MaxLatitude);
            double x = (p.Lng + 180) / 360;
            double sinLat = Math.Sin(lat * Math.PI / 180);
            double y = 0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI);
            double size = MapSize(zoom);
            return new GPoint((long)Math.Min(Math.Max(x * size + 0.5, 0), size - 1), (long)Math.Min(Math.Max(y * size + 0.5, 0), size - 1));
        }

        public PointLatLng FromPixelToLatLng(long x, long y, int zoom)
        {
            double size = MapSize(zoom);
            double xx = Math.Min(Math.Max(x, 0), size - 1) / size - 0.5;
            double yy = 0.5 - Math.Min(Math.Max(y, 0), size - 1) / size;
            return new PointLatLng(90 - 360 * Math.Atan(Math.Exp(-yy * 2 * Math.PI)) / Math.PI, 360 * xx);
        }

        // Metres per pixel at this zoom and latitude.
        public double GetGroundResolution(int zoom, double latitude)
        {
            return Math.Cos(latitude * Math.PI / 180) * 2 * Math.PI * EarthRadius / MapSize(zoom);
        }
    }
}

namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
        readonly PureProjection mProjection = new PureProjection();
        public PureProjection Projection { get { return mProjection; } }
    }

    public class BingHybridMapProvider : GMapProvider
    {
        public static readonly BingHybridMapProvider Instance = new BingHybridMapProvider();

        // Kept only; this stand-in fetches no tiles whatever it holds.
        public bool UseNetwork { get; set; }
        public string ClientKey { get; set; }
    }
}
