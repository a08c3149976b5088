// Stand-in for GMap.NET.WindowsForms (GMapControl, GMapOverlay, GMapRoute, GMapPolygon, GMapMarker)
// and GMap.NET.WindowsForms.Markers (GMapMarkerCross). The control shows no map tiles; it keeps
// its provider, zoom, position and overlays so they can be read back.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsForms
{
    public class GMapControl : UserControl
    {
        double mZoom;

        public GMapControl()
        {
            Overlays = new List<GMapOverlay>();
        }

        public GMapProvider MapProvider { get; set; }
        public bool CanDragMap { get; set; }
        public MouseButtons DragButton { get; set; }
        public bool ShowTileGridLines { get; set; }
        public int MinZoom { get; set; }
        public int MaxZoom { get; set; }
        public PointLatLng Position { get; set; }
        public List<GMapOverlay> Overlays { get; private set; }

        // Held between MinZoom and MaxZoom.
        public double Zoom
        {
            get { return mZoom; }
            set { mZoom = Math.Max(MinZoom, Math.Min(MaxZoom, value)); }
        }

        // Centres the map on the routes of the overlay with this id; false when they have no points.
        public bool ZoomAndCenterRoutes(string overlayId)
        {
            List<PointLatLng> points = Overlays.Where(o => o.Id == overlayId).SelectMany(o => o.Routes).SelectMany(r => r.Points).ToList();
            if (points.Count == 0)
                return false;
            // Unlike GMap.NET, which also sets the zoom that fits the routes' bounding box, this
            // stub only moves Position to the middle of that box and leaves Zoom as it was.
            Position = new PointLatLng((points.Min(p => p.Lat) + points.Max(p => p.Lat)) / 2, (points.Min(p => p.Lng) + points.Max(p => p.Lng)) / 2);
            return true;
        }
    }

    public class GMapOverlay
    {
        public GMapOverlay(GMapControl control, string id)
        {
            Control = control;
            Id = id;
            Routes = new List<GMapRoute>();
            Polygons = new List<GMapPolygon>();
            Markers = new List<GMapMarker>();
        }

        public GMapControl Control { get; private set; }
        public string Id { get; private set; }
        public List<GMapRoute> Routes { get; private set; }
        public List<GMapPolygon> Polygons { get; private set; }
        public List<GMapMarker> Markers { get; private set; }
    }

    public class GMapRoute
    {
        public GMapRoute(List<PointLatLng> points, string name)
        {
            Points = new List<PointLatLng>(points);
            Name = name;
        }

        public string Name { get; private set; }
        public List<PointLatLng> Points { get; private set; }
        public Pen Stroke { get; set; }
    }

    public class GMapPolygon
    {
        public GMapPolygon(List<PointLatLng> points, string name)
        {
            Points = new List<PointLatLng>(points);
            Name = name;
        }

        public string Name { get; private set; }
        public List<PointLatLng> Points { get; private set; }
    }

    public abstract class GMapMarker
    {
        protected GMapMarker(PointLatLng position) { Position = position; }
        public PointLatLng Position { get; set; }
    }
}

namespace GMap.NET.WindowsForms.Markers
{
    public class GMapMarkerCross : GMapMarker
    {
        public GMapMarkerCross(PointLatLng position) : base(position) { }
        public Pen Pen { get; set; }
    }
}
