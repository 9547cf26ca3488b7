/*
 * Draws a ship or ROV outline as a seven-point GDI polyline at a map point, as a custom ArcObjects
 * marker symbol exposed to COM. The host calls SetupDC with a device context and transformation.
 * SetupDC works out the device ratio and map rotation, creates a pen from Color and the line
 * width, and saves the DC's previous raster op and pen. Draw is then called for each point: it
 * converts the point to device pixels, lays out the outline around it scaled by Size, and rotates
 * it by Angle plus the map rotation. ResetDC restores the saved pen and raster op and deletes the
 * created pen, and all of this state lives in instance fields shared between those calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ArcMapNav
{
    /// <summary>
    /// The fixed Guid and ProgId register the class for COM, and ClassInterfaceType.None exposes it
    /// only through the listed interfaces.
    /// </summary>
    [Guid("2d7b00ae-ab42-44b7-b5f2-33accbe0efa7"), ClassInterface(ClassInterfaceType.None), ProgId("ArcMapNav.VehicleMarkerSymbol")]
    public class VehicleMarkerSymbol : ISymbol, IMarkerSymbol, ISymbolRotation, IMapLevel, IMarkerMask, IDisplayName
    {
        #region private members
        /// <summary>
        /// Index 0 is the anchor point in device pixels and the pivot for rotation; indices 1 to 7
        /// are the outline vertices passed to Polyline, rebuilt by ShipCoords or RovCoords on each
        /// Draw.
        /// </summary>
        private Utility.POINTAPI[] m_coords = new Utility.POINTAPI[8];
        private const string m_sDisplayName = "Logo Marker Symbol C#";
        private IDisplayTransformation m_trans;
        /// <summary>
        /// Together with m_lOldPen, holds the raster op and pen that were selected in the DC before
        /// SetupDC, kept so ResetDC can put them back.
        /// </summary>
        private esriRasterOpCode m_lROP2Old;

        private int m_lhDC;
        private int m_lOldPen;
        private int m_lPen;
        /// <summary>
        /// Device pixels per point, set by SetupDeviceRatio.
        /// </summary>
        private double m_dDeviceRatio;
        private double m_dDeviceXOffset;
        private double m_dDeviceYOffset;
        private esriRasterOpCode m_lROP2;
        private double m_vSize;
        private double m_dXOffset;
        private double m_dYOffset;
        private double m_vAngle;
        private string m_vehicleType;
        private int m_vehicleLineWidth;
        private IColor m_vColor;
        private bool m_bRotWithTrans;
        /// <summary>
        /// Display rotation captured in SetupDC when m_bRotWithTrans is true, else 0; RotateCoords
        /// adds it to m_vAngle.
        /// </summary>
        private double m_dMapRotation;
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vehicleType">"Ship" or "ROV"</param>
        /// <param name="lineWidth">Line width of vehcile marker</param>
        public VehicleMarkerSymbol(string vehicleType, int lineWidth)
        {
            // Draw compares vehicleType case-sensitively to "Ship" and "ROV"; any other value
            // leaves m_coords as it was.
            m_vehicleType = vehicleType;
            m_vehicleLineWidth = lineWidth;

            m_lhDC = 0;
            m_lOldPen = 0;
            m_lPen = 0;

            m_trans = null;
            m_lROP2 = esriRasterOpCode.esriROPCopyPen;
            // Size 10 gives a layout scale of 1 in ShipCoords and RovCoords.
            m_vSize = 10;
            m_vAngle = 0.0;
            m_dXOffset = 0.0;
            m_dYOffset = 0.0;
            m_bRotWithTrans = true;
        }

        #region ISymbol Members

        public void Draw(IGeometry Geometry)
        {
            if (Geometry == null)
                return;
            // Do not draw a null or noninitialized marker.
            if (!(Geometry is IPoint))
                return;
            // This only operates on Points.

            IPoint pPoint = (IPoint)Geometry;
            // Convert the point to device- based x,y coordinates
            int X = 0, Y = 0;

            // Fills X and Y with the device position of the map point, using the transformation
            // saved by SetupDC, so SetupDC must come first.
            Utility.FromMapPoint(m_trans, ref pPoint, ref X, ref Y);
            double dY = Convert.ToDouble(Y);

            // An unrecognized vehicle type skips the layout, so the initial zeros or the previous
            // call's rotated outline are rotated again and drawn.
            if ("Ship".Equals(m_vehicleType))
            {
                ShipCoords(Convert.ToDouble(X), ref dY);
            }
            else if ("ROV".Equals(m_vehicleType))
            {
                RovCoords(Convert.ToDouble(X), ref dY);
            }
            // Rotation runs on freshly built coordinates, so for a known vehicle type angles do
            // not build up between Draw calls.
            RotateCoords();

            Utility.SelectObject(m_lhDC, m_lPen);
            // Draws seven connected points starting at index 1, so the anchor at index 0 is not
            // drawn; it uses the pen created in SetupDC, which ResetDC later deletes.
            Utility.Polyline(m_lhDC, ref m_coords[1], (m_coords.Length - 1));
        }

        public void QueryBoundary(int hDC, ITransformation displayTransform, IGeometry Geometry, IPolygon boundary)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public esriRasterOpCode ROP2
        {
            get { return m_lROP2; }
            set
            {
                // Values below 1 fall back to copy pen; the value only reaches the DC at the next
                // SetupDC.
                if (Convert.ToInt32(value) < 1)
                    m_lROP2 = esriRasterOpCode.esriROPCopyPen;
                else
                    m_lROP2 = value;
            }
        }

        public void ResetDC()
        {
            // Restores in reverse order of SetupDC: the old raster op and pen go back into the DC
            // before the created pen is deleted, so the pen is not deleted while still selected.
            Utility.SetROP2(m_lhDC, Convert.ToInt32(m_lROP2Old));
            Utility.SelectObject(m_lhDC, m_lOldPen);
            Utility.DeleteObject(m_lPen);
        }

        public void SetupDC(int hDC, ITransformation Transformation)
        {
            // A transformation that is not an IDisplayTransformation gives null here, and then
            // reading m_trans.Rotation below throws while rotation with the map is on.
            m_trans = Transformation as IDisplayTransformation;

            m_lhDC = hDC;
            SetupDeviceRatio(m_lhDC, m_trans);

            // Apply device ratio offsets to the marker definition and original angle.
            m_dDeviceXOffset = m_dXOffset * m_dDeviceRatio;
            m_dDeviceYOffset = m_dYOffset * m_dDeviceRatio;

            // If the symbol rotates with the map, the display's rotation must be captured.
            if (m_bRotWithTrans)
                m_dMapRotation = m_trans.Rotation;
            else
                m_dMapRotation = 0.0;

            // Color must be set before SetupDC, since its RGB value is read here; the pen uses
            // style 0 and the configured line width.
            m_lPen =
            Utility.CreatePen(0, m_vehicleLineWidth, Convert.ToInt32(m_vColor.RGB));

            // The previous raster op and pen are stored here, and ResetDC restores them before it
            // deletes the pen.
            m_lROP2Old =
            (esriRasterOpCode)Utility.SetROP2(hDC,
            Convert.ToInt32(m_lROP2));
            m_lOldPen = Utility.SelectObject(hDC, m_lPen);
        }
        #endregion

        #region IVehicleMarkerSymbol Members
        public interface IVehicleMarkerSymbol
        {
            IColor Color { get; set; }
            double size { get; set; }
        }
        #endregion

        #region IMarkerSymbol Members

        /// <summary>
        /// Size (in points) of the marker symbol.
        /// </summary>
        public double Size
        {
            get
            {
                return m_vSize;
            }
            set
            {
                m_vSize = value;
            }
        }

        /// <summary>
        /// Horizontal offset (in device coordinates).
        /// </summary>
        public double XOffset
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// Vertical offset (in device coordinates).
        /// </summary>
        public double YOffset
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        #endregion
        #region IMarkerSymbol Members

        public double Angle
        {
            get
            {
                return m_vAngle;
            }
            set
            {
                // Only values above 360 are reduced, and Convert.ToInt32 rounds the quotient to
                // the nearest whole number: 725 gives 725/360 = 2.01, rounded to 2, so 5 is
                // stored. Values of 360 or less, negatives included, are stored unchanged.
                if (value > 360)
                    value -= Convert.ToInt32(value / 360) * 360;

                m_vAngle = value;
            }
        }

        public IColor Color
        {
            get
            {
                return this.m_vColor;
            }
            set
            {
                this.m_vColor = value;
                }

        }
        #endregion

        #region ISymbolRotation Members

        public bool RotateWithTransform
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        #endregion
        #region IMapLevel Members
        public int MapLevel
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        #endregion

        #region IMarkerMask Members

        public void QueryMarkerMask(int hDC, ITransformation transform, IGeometry Geometry, IPolygon boundary)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion

        #region IDisplayName Members

        public string NameString
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        #endregion

        #region Private Members

        private void RotateCoords()
        {
            // Rotate a polygon about its first point, the origin.
            double dAngle = 0;
            short shIndex = 0;

            //Convert rotation interval to 0-360
            dAngle = 360.0 - (m_vAngle + m_dMapRotation);
            Utility.POINTAPI pxi;
            pxi = new Utility.POINTAPI();

            // Index 0 is skipped because it is the pivot.
            for (shIndex = 1; shIndex < 8; shIndex++)
            {
                // x = cx + (x2-cx)cos q - (y2-cy)sin q
                pxi = m_coords[shIndex];
                // Each product is rounded to an integer separately, so rotated vertices can land a
                // pixel away from the exact result.
                m_coords[shIndex].x = m_coords[0].x +
                    Convert.ToInt32((pxi.x - m_coords[0].x) *
                    Math.Cos(Utility.Radians(dAngle))) -
                    Convert.ToInt32((pxi.y - m_coords[0].y) *
                    Math.Sin(Utility.Radians(dAngle)));
                // y = cy + (x2-cx)sin q + (y2-cy)cos q
                m_coords[shIndex].y = m_coords[0].y +
                    Convert.ToInt32((pxi.x - m_coords[0].x) *
                    Math.Sin(Utility.Radians(dAngle))) +
                    Convert.ToInt32((pxi.y - m_coords[0].y) *
                    Math.Cos(Utility.Radians(dAngle)));

            }
        }

        private void ShipCoords(double x, ref double y)
        {

            // The layout is in device pixels with y increasing downward. For Size 10 the scale is
            // 1: the bow sits 30 above the anchor, the sides run 10 to either side and the stern
            // lies 70 below. Vertex 7 repeats vertex 2, so the polyline closes the hull.
            double dScale = m_vSize / 10;
            m_coords[0].x = Convert.ToInt32(x);
            m_coords[0].y = Convert.ToInt32(y);

            // The casts truncate toward zero; for example, Size 15 gives scale 1.5 and offsets of
            // 15, 105 and 45.
            m_coords[1].x = m_coords[0].x - (int)(dScale * 10);
            m_coords[1].y = m_coords[0].y + (int)(dScale * 70);

            m_coords[2].x = m_coords[0].x - (int)(dScale * 10);
            m_coords[2].y = m_coords[0].y;

            m_coords[3].x = m_coords[0].x;
            m_coords[3].y = m_coords[0].y - (int)(dScale * 30);

            m_coords[4].x = m_coords[0].x + (int)(dScale * 10);
            m_coords[4].y = m_coords[0].y;

            m_coords[5].x = m_coords[0].x + (int)(dScale * 10);
            m_coords[5].y = m_coords[0].y + (int)(dScale * 70);

            m_coords[6].x = m_coords[0].x - (int)(dScale * 10);
            m_coords[6].y = m_coords[0].y + (int)(dScale * 70);

            m_coords[7].x = m_coords[0].x - (int)(dScale * 10);
            m_coords[7].y = m_coords[0].y;
        }

        private void RovCoords(double x, ref double y)
        {

            // For Size 10 the ROV outline is a box 20 wide reaching 20 below the anchor, with a
            // tapered top running from the side corners to two vertices 5 either side of centre
            // and 10 above; vertex 7 repeats vertex 1 to close it.
            double dScale = m_vSize / 10;
            m_coords[0].x = Convert.ToInt32(x);
            m_coords[0].y = Convert.ToInt32(y);

            m_coords[1].x = m_coords[0].x - (int)(dScale * 10);
            m_coords[1].y = m_coords[0].y + (int)(dScale * 20);

            m_coords[2].x = m_coords[0].x - (int)(dScale * 10);
            m_coords[2].y = m_coords[0].y;

            m_coords[3].x = m_coords[0].x - (int)(dScale * 5);
            m_coords[3].y = m_coords[0].y - (int)(dScale * 10);

            m_coords[4].x = m_coords[0].x + (int)(dScale * 5);
            m_coords[4].y = m_coords[0].y - (int)(dScale * 10);

            m_coords[5].x = m_coords[0].x + (int)(dScale * 10);
            m_coords[5].y = m_coords[0].y;

            m_coords[6].x = m_coords[0].x + (int)(dScale * 10);
            m_coords[6].y = m_coords[0].y + (int)(dScale * 20);

            m_coords[7].x = m_coords[0].x - (int)(dScale * 10);
            m_coords[7].y = m_coords[0].y + (int)(dScale * 20);
        }
        private void SetupDeviceRatio(int hDC, IDisplayTransformation displayTransform)
        {

            //ArcView 8.X
            if (!(displayTransform == null))
            {
                // A zero Resolution leaves m_dDeviceRatio at its previous value, which is 0 on the
                // first call.
                if (displayTransform.Resolution != 0)
                {
                    // For example, 96 dpi gives 96/72 = 1.333, and with a reference scale of 10000
                    // viewed at 20000 this halves to 0.667.
                    m_dDeviceRatio = displayTransform.Resolution / 72;
                    if (displayTransform.ReferenceScale != 0)
                        m_dDeviceRatio = m_dDeviceRatio *
                            displayTransform.ReferenceScale /
                            displayTransform.ScaleRatio;
                }
            }

            //ArcView 3.x
            else if (hDC != 0)
            {
                //* 72 DPI vs. Usual 96 or 120 DPI
                m_dDeviceRatio =
                    Convert.ToDouble(Utility.GetDeviceCaps(hDC, 88)) / 72;
            }

            // For ArcView 3X, may not have DC.  Use ratio of meters to pixels.
            else
            {
                // Reached only when there is neither a transformation nor a DC.
                m_dDeviceRatio = 1 / (Utility.TwipsPerPixelX() / 20);
            }


        }

        /// <summary>
        /// Without a transformation the point size is scaled by the device ratio from
        /// SetupDeviceRatio, so that must have run first; otherwise the transformation's FromPoints
        /// does the conversion.
        /// </summary>
        private double PointsToMap(ITransformation displayTransform,
            double dPointSize)
        {
            // Convert Points value to map units using the transformation settings.

            double PointsToMapRet = 0;
            IDisplayTransformation dispTrans = null;

            if (displayTransform == null)
                PointsToMapRet = dPointSize * m_dDeviceRatio;
            else
            {
                // A transformation that does not implement IDisplayTransformation throws
                // InvalidCastException here.
                dispTrans =
                    (IDisplayTransformation)displayTransform;
                PointsToMapRet = dispTrans.FromPoints(
                    dPointSize);
            }
            return PointsToMapRet;
        }

        #endregion
    }
}
