// Stand-in for ArcObjects (ArcGIS Desktop) geometry: points and envelopes that keep their
// coordinates, and the one geographic coordinate system (WGS 1984) that ArcMapNav asks for.
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType { esriGeometryPoint = 1 }
    public enum esriSRGeoCSType { esriSRGeoCS_WGS1984 = 4326 }

    public interface ISpatialReference { string Name { get; } }
    public interface IGeographicCoordinateSystem : ISpatialReference { void SetFalseOriginAndUnits(double falseX, double falseY, double xyUnits); }
    public interface ISpatialReferenceFactory { IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType); }

    public class GeographicCoordinateSystemClass : IGeographicCoordinateSystem
    {
        public GeographicCoordinateSystemClass(string name) { Name = name; }
        public string Name { get; private set; }
        public double FalseOriginX { get; private set; }
        public double FalseOriginY { get; private set; }
        public double XYUnits { get; private set; }
        public void SetFalseOriginAndUnits(double falseX, double falseY, double xyUnits)
        {
            // The values are only stored in this stub, while ArcObjects uses them to set the
            // system's XY domain.
            FalseOriginX = falseX; FalseOriginY = falseY; XYUnits = xyUnits;
        }
    }

    public class UnknownCoordinateSystemClass : ISpatialReference { public string Name { get { return "Unknown"; } } }

    public class SpatialReferenceEnvironmentClass : ISpatialReferenceFactory
    {
        public IGeographicCoordinateSystem CreateGeographicCoordinateSystem(int gcsType)
        {
            // Only WGS 1984 is known here, and any other code throws. ArcObjects creates any of
            // its predefined geographic coordinate systems.
            if (gcsType != (int)esriSRGeoCSType.esriSRGeoCS_WGS1984)
                throw new ArgumentException("Unknown geographic coordinate system " + gcsType);
            return new GeographicCoordinateSystemClass("GCS_WGS_1984");
        }
    }

    public interface IGeometry
    {
        ISpatialReference SpatialReference { get; set; }
        IEnvelope Envelope { get; }
        void Project(ISpatialReference newReferenceSystem);
    }
    public interface IPoint : IGeometry { double X { get; set; } double Y { get; set; } void PutCoords(double X, double Y); }
    public interface IEnvelope : IGeometry
    {
        double XMin { get; set; }
        double XMax { get; set; }
        double YMin { get; set; }
        double YMax { get; set; }
        bool IsEmpty { get; }
        void Union(IEnvelope inEnvelope);
    }
    public interface IPolygon : IGeometry { }

    /// <summary>Geometry of the one coordinate system here: projecting only takes the new reference.</summary>
    public abstract class GeometryBase : IGeometry
    {
        public ISpatialReference SpatialReference { get; set; }
        public abstract IEnvelope Envelope { get; }
        public void Project(ISpatialReference newReferenceSystem) { SpatialReference = newReferenceSystem; }
    }

    public class Point : GeometryBase, IPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public void PutCoords(double X, double Y) { this.X = X; this.Y = Y; }
        public override IEnvelope Envelope
        {
            get { return new EnvelopeClass { XMin = X, XMax = X, YMin = Y, YMax = Y, SpatialReference = SpatialReference }; }
        }
        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }
    public class PointClass : Point { }

    public class EnvelopeClass : GeometryBase, IEnvelope, IClone
    {
        private double m_xMin, m_xMax, m_yMin, m_yMax;
        public bool IsEmpty { get; private set; } = true;
        public double XMin { get { return m_xMin; } set { m_xMin = value; IsEmpty = false; } }
        public double XMax { get { return m_xMax; } set { m_xMax = value; IsEmpty = false; } }
        public double YMin { get { return m_yMin; } set { m_yMin = value; IsEmpty = false; } }
        public double YMax { get { return m_yMax; } set { m_yMax = value; IsEmpty = false; } }
        public override IEnvelope Envelope { get { return (IEnvelope)Clone(); } }
        public void Union(IEnvelope inEnvelope)
        {
            if (inEnvelope == null || inEnvelope.IsEmpty) return;
            bool empty = IsEmpty;
            XMin = empty ? inEnvelope.XMin : Math.Min(m_xMin, inEnvelope.XMin);
            XMax = empty ? inEnvelope.XMax : Math.Max(m_xMax, inEnvelope.XMax);
            YMin = empty ? inEnvelope.YMin : Math.Min(m_yMin, inEnvelope.YMin);
            YMax = empty ? inEnvelope.YMax : Math.Max(m_yMax, inEnvelope.YMax);
        }
        public IClone Clone() { return (IClone)MemberwiseClone(); }
    }
}
