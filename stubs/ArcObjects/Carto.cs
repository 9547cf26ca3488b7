// Stand-in for ArcObjects (ArcMap / ArcGIS Desktop) maps and layers: a map that holds its layers
// and is its own active view; refreshing draws every visible layer through its own Draw and writes
// one line per layer on standard output.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesFile;

namespace ESRI.ArcGIS.Carto
{
    public enum esriViewDrawPhase { esriViewGeography = 2, esriViewForeground = 64 }

    public interface ILayer
    {
        void Draw(esriDrawPhase drawPhase, IDisplay Display, ITrackCancel trackCancel);
        bool ShowTips { get; set; }
        IEnvelope AreaOfInterest { get; }
        bool Visible { get; set; }
        bool Cached { get; set; }
        double MinimumScale { get; set; }
        bool Valid { get; }
        string Name { get; set; }
        double MaximumScale { get; set; }
        int SupportedDrawPhases { get; }
        ISpatialReference SpatialReference { set; }
        string get_TipText(double X, double Y, double Tolerance);
    }
    public interface ILayerGeneralProperties { double LastMaximumScale { get; } double LastMinimumScale { get; } string LayerDescription { get; set; } }
    public interface IEnumLayer { void Reset(); ILayer Next(); }
    public interface IMap
    {
        int LayerCount { get; }
        IEnumLayer get_Layers();
        void AddLayer(ILayer Layer);
        void DeleteLayer(ILayer Layer);
        ISpatialReference SpatialReference { get; set; }
    }
    public interface IActiveView
    {
        IScreenDisplay ScreenDisplay { get; }
        IEnvelope Extent { get; set; }
        short get_ScreenCacheID(esriViewDrawPhase phase, object Data);
        void PartialRefresh(esriViewDrawPhase phase, object Data, IEnvelope envelope);
        void Refresh();
    }

    public class EnumLayer : IEnumLayer
    {
        private readonly List<ILayer> m_layers;
        private int m_next;
        public EnumLayer(IEnumerable<ILayer> layers) { m_layers = new List<ILayer>(layers); }
        public void Reset() { m_next = 0; }
        public ILayer Next() { return m_next < m_layers.Count ? m_layers[m_next++] : null; }
    }

    /// <summary>The data view: the layers, top first, and the screen display that draws them.</summary>
    public class Map : IMap, IActiveView
    {
        private readonly List<ILayer> m_layers = new List<ILayer>();
        private readonly ScreenDisplayClass m_display = new ScreenDisplayClass();
        public event Action LayersChanged = delegate { };

        public Map() { m_display.Redraw = Refresh; }
        public ISpatialReference SpatialReference { get; set; }
        public int LayerCount { get { lock (m_layers) return m_layers.Count; } }
        public IEnumLayer get_Layers() { lock (m_layers) return new EnumLayer(m_layers); }
        public void AddLayer(ILayer Layer) { lock (m_layers) m_layers.Insert(0, Layer); LayersChanged(); Refresh(); }
        public void DeleteLayer(ILayer Layer) { lock (m_layers) m_layers.Remove(Layer); LayersChanged(); Refresh(); }

        public IScreenDisplay ScreenDisplay { get { return m_display; } }
        public IEnvelope Extent
        {
            get { return m_display.DisplayTransformation.VisibleBounds; }
            set { m_display.DisplayTransformation.VisibleBounds = value; }
        }
        /// <summary>
        /// Always 0 in this stub. ArcMap returns the ID of the screen cache that draws the given
        /// phase.
        /// </summary>
        public short get_ScreenCacheID(esriViewDrawPhase phase, object Data) { return 0; }
        /// <summary>
        /// Ignores phase, data and envelope and redraws every layer at once. ArcMap invalidates
        /// only that phase and area, for a later draw.
        /// </summary>
        public void PartialRefresh(esriViewDrawPhase phase, object Data, IEnvelope envelope) { Refresh(); }

        public void Refresh()
        {
            List<ILayer> layers;
            lock (m_layers) layers = new List<ILayer>(m_layers);
            lock (m_display)
            {
                // Only the geography phase is drawn, and scale ranges are never checked. ArcMap
                // also draws the other phases a layer supports, and skips layers outside their
                // MinimumScale and MaximumScale.
                for (int i = layers.Count - 1; i >= 0; i--)
                {
                    if (!layers[i].Visible) continue;
                    m_display.PointsDrawn = 0;
                    layers[i].Draw(esriDrawPhase.esriDPGeography, m_display, null);
                    Console.WriteLine("Draw layer '{0}': {1} points", layers[i].Name, m_display.PointsDrawn);
                }
            }
        }
    }

    public interface IFeatureLayer : ILayer { IFeatureClass FeatureClass { get; set; } }

    /// <summary>Draws its feature class's points with a plain marker.</summary>
    public class FeatureLayerClass : IFeatureLayer
    {
        public IFeatureClass FeatureClass { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public bool ShowTips { get; set; }
        public bool Cached { get; set; }
        public double MinimumScale { get; set; }
        public double MaximumScale { get; set; }
        public IEnvelope AreaOfInterest { get { return null; } }
        public bool Valid { get { return FeatureClass != null; } }
        public int SupportedDrawPhases { get { return (int)esriDrawPhase.esriDPGeography; } }
        public ISpatialReference SpatialReference { set { } }
        public string get_TipText(double X, double Y, double Tolerance) { return null; }
        public void Draw(esriDrawPhase drawPhase, IDisplay Display, ITrackCancel trackCancel)
        {
            ShapefileFeatureClass features = FeatureClass as ShapefileFeatureClass;
            if (features == null) return;
            // This stub draws any phase with a default plain marker. An ArcMap feature layer draws
            // through its renderer's symbols.
            Display.SetSymbol(new SimpleMarkerSymbolClass());
            foreach (IFeature feature in features.Features) Display.DrawPoint(feature.Shape);
        }
    }
}
