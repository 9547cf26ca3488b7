// Stand-in for ArcObjects (ArcGIS Desktop) display: colours, symbols, the display
// transformation between the host's map area in pixels and the visible extent, and a screen
// display that draws points through their symbols and reports each draw on standard output.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    public enum esriRasterOpCode { esriROPCopyPen = 13 }
    public enum esriSimpleLineStyle { esriSLSSolid = 0 }

    public interface IColor { int RGB { get; set; } }
    public interface IRgbColor : IColor { int Red { get; set; } int Green { get; set; } int Blue { get; set; } }

    /// <summary>RGB is the Windows colour value: red in the low byte, blue in the third.</summary>
    public class RgbColorClass : IRgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
        public int RGB
        {
            get { return Red | (Green << 8) | (Blue << 16); }
            set { Red = value & 0xFF; Green = (value >> 8) & 0xFF; Blue = (value >> 16) & 0xFF; }
        }
    }

    public interface ITransformation { }
    public interface IDisplayTransformation : ITransformation
    {
        IEnvelope VisibleBounds { get; set; }
        IEnvelope FittedBounds { get; }
        double Rotation { get; }
        double Resolution { get; }
        double ReferenceScale { get; }
        double ScaleRatio { get; }
        IPoint ToMapPoint(int x, int y);
        void FromMapPoint(IPoint mapPoint, out int x, out int y);
        double FromPoints(double points);
    }

    /// <summary>Maps the visible extent (the whole world until set) onto the device frame in pixels.</summary>
    public class DisplayTransformationClass : IDisplayTransformation
    {
        private const double MetresPerDegree = 111319.49;
        public int DeviceWidth = 800, DeviceHeight = 600;
        public IEnvelope VisibleBounds { get; set; } = new EnvelopeClass { XMin = -180, XMax = 180, YMin = -90, YMax = 90 };
        public IEnvelope FittedBounds { get { return VisibleBounds; } }
        public double Rotation { get { return 0; } }
        /// <summary>
        /// Fixed at 96 here, whereas ArcMap reports the resolution of the device it draws on.
        /// </summary>
        public double Resolution { get { return 96; } }
        public double ReferenceScale { get { return 0; } }
        /// <summary>
        /// X and Y scale separately, so the extent is stretched to fill the device frame. ArcMap
        /// fits the extent to the frame's aspect ratio, keeping one scale on both axes, and
        /// FittedBounds here is just VisibleBounds.
        /// </summary>
        private double UnitsPerPixelX { get { return (VisibleBounds.XMax - VisibleBounds.XMin) / DeviceWidth; } }
        private double UnitsPerPixelY { get { return (VisibleBounds.YMax - VisibleBounds.YMin) / DeviceHeight; } }
        public double ScaleRatio { get { return UnitsPerPixelX * MetresPerDegree / (0.0254 / Resolution); } }
        public IPoint ToMapPoint(int x, int y)
        {
            PointClass point = new PointClass();
            point.PutCoords(VisibleBounds.XMin + x * UnitsPerPixelX, VisibleBounds.YMax - y * UnitsPerPixelY);
            return point;
        }
        public void FromMapPoint(IPoint mapPoint, out int x, out int y)
        {
            x = (int)Math.Round((mapPoint.X - VisibleBounds.XMin) / UnitsPerPixelX);
            y = (int)Math.Round((VisibleBounds.YMax - mapPoint.Y) / UnitsPerPixelY);
        }
        public double FromPoints(double points) { return points / 72.0 * Resolution * UnitsPerPixelX; }
    }

    public interface ISymbol
    {
        void Draw(IGeometry Geometry);
        void QueryBoundary(int hDC, ITransformation displayTransform, IGeometry Geometry, IPolygon boundary);
        esriRasterOpCode ROP2 { get; set; }
        void ResetDC();
        void SetupDC(int hDC, ITransformation Transformation);
    }
    public interface IMarkerSymbol { double Size { get; set; } double XOffset { get; set; } double YOffset { get; set; } double Angle { get; set; } IColor Color { get; set; } }
    public interface ISymbolRotation { bool RotateWithTransform { get; set; } }
    public interface IMapLevel { int MapLevel { get; set; } }
    public interface IMarkerMask { void QueryMarkerMask(int hDC, ITransformation transform, IGeometry Geometry, IPolygon boundary); }
    public interface IDisplayName { string NameString { get; } }
    public interface ISimpleLineSymbol { IColor Color { get; set; } esriSimpleLineStyle Style { get; set; } }

    /// <summary>Plain symbols: the screen display counts what they draw and renders nothing.</summary>
    public abstract class PlainSymbol : ISymbol
    {
        public IColor Color { get; set; }
        public esriRasterOpCode ROP2 { get; set; } = esriRasterOpCode.esriROPCopyPen;
        public void Draw(IGeometry Geometry) { }
        public void QueryBoundary(int hDC, ITransformation displayTransform, IGeometry Geometry, IPolygon boundary) { }
        public void ResetDC() { }
        public void SetupDC(int hDC, ITransformation Transformation) { }
    }
    public class SimpleMarkerSymbolClass : PlainSymbol, IMarkerSymbol
    {
        public double Size { get; set; } = 8;
        public double XOffset { get; set; }
        public double YOffset { get; set; }
        public double Angle { get; set; }
    }
    public class SimpleLineSymbol : PlainSymbol, ISimpleLineSymbol
    {
        public esriSimpleLineStyle Style { get; set; }
    }

    public interface IDisplay
    {
        int hDC { get; }
        IDisplayTransformation DisplayTransformation { get; }
        void SetSymbol(ISymbol sym);
        void DrawPoint(IGeometry Geometry);
    }
    public interface IScreenDisplay : IDisplay { void UpdateWindow(); }

    /// <summary>
    /// Draws a point through its symbol as ArcMap does (SetupDC, Draw, ResetDC) and writes a line
    /// for each point drawn with a symbol other than the plain ones; Redraw repaints the view.
    /// </summary>
    public class ScreenDisplayClass : IScreenDisplay
    {
        private ISymbol m_symbol;
        internal Action Redraw = delegate { };
        /// <summary>
        /// A fixed dummy value in this stub. ArcMap gives the window's real device context, so GDI
        /// calls made with this handle reach no window here.
        /// </summary>
        public int hDC { get { return 1; } }
        public IDisplayTransformation DisplayTransformation { get; } = new DisplayTransformationClass();
        public int PointsDrawn { get; set; }
        public void SetSymbol(ISymbol sym) { m_symbol = sym; }
        /// <summary>
        /// Works without StartDrawing and FinishDrawing, which ArcMap's display requires around
        /// drawing calls.
        /// </summary>
        public void DrawPoint(IGeometry Geometry)
        {
            // As ArcMap's display does, a missing geometry is an error.
            if (Geometry == null) throw new ArgumentNullException("Geometry");
            IPoint point = Geometry as IPoint;
            if (point == null || m_symbol == null) return;
            PointsDrawn++;
            if (m_symbol is PlainSymbol) return;
            m_symbol.SetupDC(hDC, DisplayTransformation);
            m_symbol.Draw(point);
            m_symbol.ResetDC();
            IMarkerSymbol marker = m_symbol as IMarkerSymbol;
            Console.WriteLine("DrawPoint {0} {1} size={2} angle={3} color={4:X6}", point, m_symbol.GetType().Name,
                marker == null ? 0 : marker.Size, marker == null ? 0 : marker.Angle,
                marker == null || marker.Color == null ? 0 : marker.Color.RGB);
        }
        /// <summary>
        /// Does nothing here, whereas ArcMap repaints the window's invalid region at once.
        /// </summary>
        public void UpdateWindow() { }
    }

    public interface IInvalidArea3 { IScreenDisplay Display { get; set; } void Add(object item); void InvalidateEx(short cacheID, double dilation); }

    /// <summary>Collects what changed; invalidating repaints the display's view.</summary>
    public class InvalidArea : IInvalidArea3
    {
        private readonly List<object> m_items = new List<object>();
        public IScreenDisplay Display { get; set; }
        public void Add(object item) { m_items.Add(item); }
        /// <summary>
        /// Ignores the cache ID, the dilation and the added items, and redraws the whole view
        /// synchronously. ArcMap only invalidates the added items' area, grown by the dilation, in
        /// that cache, for a later repaint.
        /// </summary>
        public void InvalidateEx(short cacheID, double dilation)
        {
            m_items.Clear();
            ScreenDisplayClass display = Display as ScreenDisplayClass;
            if (display != null) display.Redraw();
        }
    }

    public interface INewLineFeedback { ISymbol Symbol { get; } IScreenDisplay Display { get; set; } void Start(IPoint Point); void MoveTo(IPoint Point); }

    /// <summary>The rubber-band line: keeps its start and current end point.</summary>
    public class NewLineFeedbackClass : INewLineFeedback
    {
        public ISymbol Symbol { get; } = new SimpleLineSymbol();
        public IScreenDisplay Display { get; set; }
        public IPoint StartPoint { get; private set; }
        public IPoint EndPoint { get; private set; }
        /// <summary>
        /// Start and MoveTo draw nothing in this stub. ArcMap's feedback draws and erases the
        /// rubber-band line on its display.
        /// </summary>
        public void Start(IPoint Point) { StartPoint = Point; EndPoint = Point; }
        public void MoveTo(IPoint Point) { EndPoint = Point; }
    }
}
