using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;

namespace ArcMapNav
{
    /// <summary>
    /// GDI calls and unit conversions that VehicleMarkerSymbol draws with.
    /// </summary>
    public class Utility
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINTAPI
        {
            public int x;
            public int y;
        }

        [DllImport("gdi32.dll")]
        public static extern int CreatePen(int nPenStyle, int nWidth, int crColor);

        [DllImport("gdi32.dll")]
        public static extern int SelectObject(int hdc, int hObject);

        [DllImport("gdi32.dll")]
        public static extern int SetROP2(int hdc, int nDrawMode);

        [DllImport("gdi32.dll")]
        public static extern int Polyline(int hdc, ref POINTAPI lpPoint, int nCount);

        [DllImport("gdi32.dll")]
        public static extern int DeleteObject(int hObject);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(int hdc, int nIndex);

        /// <summary>
        /// Device coordinates of a map point; without a transformation, the point's own X and Y.
        /// </summary>
        public static void FromMapPoint(IDisplayTransformation trans, ref IPoint point, ref int X, ref int Y)
        {
            if (trans == null)
            {
                X = Convert.ToInt32(point.X);
                Y = Convert.ToInt32(point.Y);
            }
            else
            {
                trans.FromMapPoint(point, out X, out Y);
            }
        }

        public static double Radians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Twips per screen pixel across: 1440 twips an inch over the screen's pixels an inch.
        /// </summary>
        public static double TwipsPerPixelX()
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return 1440.0 / g.DpiX;
            }
        }
    }
}
