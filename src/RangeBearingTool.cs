/*
 * Lets the user press and drag on the map in Data View to measure the geodesic range and true
 * bearing between two points on the WGS84 ellipsoid. Mouse-down starts a red rubber-band line and
 * stops the timers of the ROV and ship realtime navigation layers, when those layers exist. Each
 * move with the left button held recomputes range and bearing and shows them in the status bar.
 * Mouse-up shows the start and end positions in a dialog, restarts the timers and redraws the
 * view. The three mouse handlers share the feedback object, the two drag points and the message
 * text.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Carto;

namespace ArcMapNav
{
	[Guid("f5ef1e03-2abe-4ff7-b62c-735382112a22")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ArcMapNav.RangeBearingTool")]
	public sealed class RangeBearingTool : BaseTool
	{
		#region Class Factory Methods

		[ComRegisterFunction()]
		[ComVisible(false)]
		static void RegisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryRegistration(registerType);
		}

		[ComUnregisterFunction()]
		[ComVisible(false)]
		static void UnregisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryUnregistration(registerType);
		}

		private static void ArcGISCategoryRegistration(Type registerType)
		{
			// Doubled braces in the format emit literal braces, so the key reads
			// HKEY_CLASSES_ROOT\CLSID\{f5ef1e03-...}. The tool is then listed in both the ArcMap
			// command category and the controls command category.
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommands.Register(regKey);
			ControlsCommands.Register(regKey);
		}

		private static void ArcGISCategoryUnregistration(Type registerType)
		{
			// Builds the same key as registration, so both category entries are removed.
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommands.Unregister(regKey);
			ControlsCommands.Unregister(regKey);
		}

		#endregion

		private IApplication m_application;
		private IHookHelper m_hookHelper;

		/// <summary>
		/// Set on a press in Data View and cleared when the press is elsewhere; OnMouseMove and
		/// OnMouseUp do nothing while it is null.
		/// </summary>
		private INewLineFeedback _newLineFeedback = null;
		private IPoint endPoint = null;

		private IScreenDisplay feedbackScreenDisplay = null;

		ISimpleLineSymbol feedbackLineSymbol = null;

        /// <summary>
        /// Map-coordinate start point and latest point of the drag. The range calculation and the
        /// dialog text treat X and Y as longitude and latitude in degrees.
        /// </summary>
        ESRI.ArcGIS.Geometry.Point feedbackStartPoint = null;        
        ESRI.ArcGIS.Geometry.Point feedbackMovePoint = null;

		/// <summary>
		/// Pieces of the latest readout: OnMouseMove builds messageStr and OnMouseUp extends it
		/// with the positions.
		/// </summary>
		string rangeStr;
		string rangeNmStr;
		string bearingStr;
		string messageStr;

		IInvalidArea3 m_invalidArea;
		IPoint m_point;

		public RangeBearingTool()
		{
			m_hookHelper = null;
			m_invalidArea = null;
			m_point = null;
			
			base.m_category = "ArcMapNav"; //localizable text 
			base.m_caption = "Show Range and Bearing";  //localizable text 
			base.m_message = "Show Range and Bearing";  //localizable text 
			base.m_toolTip = "Show Range and Bearing";  //localizable text 
			base.m_name = base.m_category + "_" + base.m_caption;   //unique id, non-localizable (e.g. "MyCategory_ArcMapTool")
			try
			{
				// The bitmap is read from an embedded resource named RangeBearingTool.bmp, located
				// relative to this type's namespace. If it is missing, the exception also skips
				// the next line, so the cross cursor is not set.
				string bitmapResourceName = GetType().Name + ".bmp";
				base.m_bitmap = new Bitmap(GetType().Assembly.GetManifestResourceStream(GetType(), bitmapResourceName));
				m_cursor = System.Windows.Forms.Cursors.Cross;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(ex.Message + "\n" + ex.StackTrace);
			}
		}

		#region Overridden Class Methods

		/// <summary>
		/// Occurs when this tool is created
		/// </summary>
		/// <param name="hook">Instance of the application</param>
		public override void OnCreate(object hook)
		{
			try
			{
				m_hookHelper = new HookHelperClass();
				m_hookHelper.Hook = hook;
				// Without an active view the helper is dropped, which leaves the tool disabled
				// below.
				if (m_hookHelper.ActiveView == null)
				{
					m_hookHelper = null;
				}
				  // When the hook is not an IApplication the invalid area is not set up, and the tool
				  // is enabled only if a view was found.
				  m_application = hook as IApplication;
				if (m_application != null)
				{
					m_invalidArea = new InvalidArea();
					m_invalidArea.Display = m_hookHelper.ActiveView.ScreenDisplay;
					m_point = new PointClass();
				}
			}
			catch
			{
				m_hookHelper = null;
			}

			// The enabled state is decided once, here, from whether a usable hook helper remains.
			if (m_hookHelper == null)
				base.m_enabled = false;
			else
				base.m_enabled = true;
		}

		/// <summary>
		/// Occurs when this tool is clicked
		/// </summary>
		public override void OnClick()
		{
		}

		public override void OnMouseDown(int Button, int Shift, int X, int Y)
        {
            IActiveView activeView = m_hookHelper.ActiveView;
            // Layout view is rejected. Clearing the feedback makes the following move and up
            // events do nothing.
            if (!(activeView is ESRI.ArcGIS.Carto.Map))
            {
                MessageBox.Show("Range and Bearing tool works only in Data View");
                _newLineFeedback = null;
                return;
            }

            // The realtime layers' timers stay stopped for the length of the drag and are
            // restarted in OnMouseUp after the dialog closes.
            if (AddROVRealtimeNavLayer.getRovRealtimeNavLayer() != null)
            {
                AddROVRealtimeNavLayer.getRovRealtimeNavLayer().m_timer.Enabled = false;
            }
            if (AddShipRealtimeNavLayer.getShipRealtimeNavLayer() != null)
            {
                AddShipRealtimeNavLayer.getShipRealtimeNavLayer().m_timer.Enabled = false;
            }

            endPoint = new PointClass();
            feedbackStartPoint = new ESRI.ArcGIS.Geometry.Point();
            feedbackMovePoint = new ESRI.ArcGIS.Geometry.Point();

            feedbackLineSymbol = new SimpleLineSymbol();
            feedbackScreenDisplay = m_hookHelper.ActiveView.ScreenDisplay;
			
            _newLineFeedback = new NewLineFeedbackClass();
            ISimpleLineSymbol pSimpleLineSymbol = _newLineFeedback.Symbol as ISimpleLineSymbol;
            // Pure red, solid style for the rubber-band line drawn on the screen display.
            IRgbColor rgbColor = new RgbColorClass();
            rgbColor.Red = 255;
            rgbColor.Green = 0;
            rgbColor.Blue = 0;
            pSimpleLineSymbol.Color = rgbColor;
            pSimpleLineSymbol.Style = esriSimpleLineStyle.esriSLSSolid;
            _newLineFeedback.Display = feedbackScreenDisplay;
			
            // Converts screen pixels to map coordinates; this point becomes the fixed start of
            // both the feedback line and the measurement.
            feedbackStartPoint = feedbackScreenDisplay.DisplayTransformation.ToMapPoint(X, Y) as ESRI.ArcGIS.Geometry.Point;

            _newLineFeedback.Start(feedbackStartPoint);
            // The readout starts at the press point, so a click without a drag measures no distance.
            OnMouseMove(1, Shift, X, Y);
        }

		public override void OnMouseMove(int Button, int Shift, int X, int Y)
        {
            // Only left-button drags with an active measurement update the readout.
            if (Button == 1 && _newLineFeedback != null)
            {
                feedbackMovePoint = feedbackScreenDisplay.DisplayTransformation.ToMapPoint(X, Y) as ESRI.ArcGIS.Geometry.Point;

                _newLineFeedback.MoveTo(feedbackMovePoint);

                double dRange = 0.0;
                double dAzimuth12 = 0.0;
                double dAzimuth21 = 0.0;

                ProjectionEngine pProjectionEngine = ProjectionEngineExplorer.GetInstance();
                // Geodesic inverse on the WGS84 ellipsoid from the start point to the current
                // point, with inputs converted to radians. dRange comes back in metres and
                // dAzimuth12 is the forward azimuth from start to end.
                pProjectionEngine.GetGeodesicDistance(ProjectionEngine.WGS84SEMIMAJORAXIS, ProjectionEngine.WGS84ECCENTRICITY,
                    ProjectionEngine.ToRadians(feedbackStartPoint.X), ProjectionEngine.ToRadians(feedbackStartPoint.Y),
                    ProjectionEngine.ToRadians(feedbackMovePoint.X), ProjectionEngine.ToRadians(feedbackMovePoint.Y),
                    out dRange, out dAzimuth12, out dAzimuth21);

                rangeStr = string.Format("{0:######.#}", dRange);
                // Uses 1852 metres per nautical mile; for example, 2500 m gives 1.35 nm.
                rangeNmStr = string.Format("{0:####.##}", dRange / 1852.0);
                double bearing = ProjectionEngine.ToDegrees(dAzimuth12);
                // A negative azimuth is shifted into 0 to 360; for example, -30 becomes 330.
                bearing = bearing < 0 ? bearing + 360.0 : bearing;
                bearingStr = string.Format("{0:###.#}", bearing);

                messageStr = String.Concat("Range: ", rangeStr, " m (", rangeNmStr, " nm)    Bearing: ", bearingStr, " true");
                // Only the desktop application has a status bar.
                if (m_application != null) m_application.StatusBar.set_Message(0, messageStr);
            }
        }

		public override void OnMouseUp(int Button, int Shift, int X, int Y)
        {
            if (_newLineFeedback == null)
                return;

            double lonDeg;
            double latDeg;
            // The int cast truncates toward zero and keeps the sign, giving whole degrees. For
            // example, X = -70.5 gives -70 degrees, and Abs(-0.5) * 60 = 30 minutes.
            lonDeg = (int)feedbackStartPoint.X;
            latDeg = (int)feedbackStartPoint.Y;

            string lonMin = string.Format("{0:##.###}", Math.Abs(feedbackStartPoint.X - lonDeg) * 60.0);
            string latMin = string.Format("{0:##.###}", (feedbackStartPoint.Y - latDeg) * 60.0);

            // Appends the start position in degrees and decimal minutes below the range and
            // bearing text left by the last OnMouseMove.
            messageStr = messageStr + "\n\nStart: " + lonDeg + "° " + lonMin + "'  " + latDeg + " " + latMin + "'";

            lonDeg = (int)feedbackMovePoint.X;
            latDeg = (int)feedbackMovePoint.Y;

            lonMin = string.Format("{0:##.###}", Math.Abs(feedbackMovePoint.X - lonDeg) * 60.0);
            latMin = string.Format("{0:##.###}", (feedbackMovePoint.Y - latDeg) * 60.0);

            messageStr = messageStr + "\nEnd:   " + lonDeg + "° " + lonMin + "'  " + latDeg + " " + latMin + "'";

            // Decimal-degree positions follow the degrees-and-minutes lines.
            messageStr = messageStr + "\n\nStart: " +
                string.Format("{0:####.######}", feedbackStartPoint.X) + "  " +
                string.Format("{0:###.######}", feedbackStartPoint.Y);
            messageStr = messageStr + "\nEnd:   " +
                string.Format("{0:####.######}", feedbackMovePoint.X) + "  " +
                string.Format("{0:####.######}", feedbackMovePoint.Y);
            // The dialog is modal, so the timers below restart only after the user closes it.
            MessageBox.Show(messageStr, "Range & Bearing");

            if (AddROVRealtimeNavLayer.getRovRealtimeNavLayer() != null)
            {
                AddROVRealtimeNavLayer.getRovRealtimeNavLayer().m_timer.Enabled = true;
            }
            if (AddShipRealtimeNavLayer.getShipRealtimeNavLayer() != null)
            {
                AddShipRealtimeNavLayer.getShipRealtimeNavLayer().m_timer.Enabled = true;
            }

            // Forces a full redraw of the view and pushes it to the window at once.
            m_hookHelper.ActiveView.Refresh();
            m_hookHelper.ActiveView.ScreenDisplay.UpdateWindow();
        }

		/// <summary>
		/// Returning true lets the application switch away from this tool whenever asked.
		/// </summary>
		public override bool Deactivate()
		{
			return true;
		}

		#endregion
	}
}
