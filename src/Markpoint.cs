using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using Trace = System.Diagnostics.Trace;
using ESRI.ArcGIS.esriSystem;

namespace ArcMapNav {
    /// <summary>
    /// Keeps one shared instance per day's markpoint file. Position data and the document are held
    /// in statics, so every instance reads the same session state.
    /// </summary>
    class Markpoint {
        static PositionSingleton m_pos;
        static Markpoint instance = null;
        static readonly object padlock = new object();
        IFeatureClass m_featureClass;
        IFeatureLayer m_featureLayer;
        /* Specific MxDocument to the Application work on. */
        static IMxDocument m_mxDocument;
        IApplication m_application;
        IMxApplication m_mxApplication;

        static string m_markpointFileName;
        static string m_oldPath = "";

        IHookHelper m_hookHelper = null;

        /// <summary>
        /// The order matters here. m_pos must be set before constructDayMarkpointFileName runs,
        /// because that method returns null while m_pos is null.
        /// </summary>
        public Markpoint(IHookHelper hookHelper) {
            // Get the PositionSingleton that is common to the entire session.
            m_pos = PositionSingleton.Instance;
            m_hookHelper = hookHelper;
            m_application = (IApplication)hookHelper.Hook;
            if (m_application is IMxApplication) {
                m_mxApplication = (IMxApplication)m_application;
            }
            else {
                // The error is only logged and construction goes on. m_mxApplication stays null in
                // that case.
                Trace.TraceError("Can be run only as an ArcMap plugin.");
            }
            m_mxDocument = (IMxDocument)(m_application.Document);
            /* This is so it can be reused when reopening the Markpoint window. */
            m_markpointFileName = constructDayMarkpointFileName();
        }

        /***
         * Get the Markpoint object
         */
        public static Markpoint getInstance(IHookHelper hookHelper) {
            lock (padlock) {
                if (instance == null) {
                    // the first call, make a new tracking object.
                    instance = new Markpoint(hookHelper);
                }
                // Checked on every call, so the first call after midnight UTC, or after the ROV
                // name changes its first letter, builds a fresh instance tied to the new file
                // name. Because the constructor updates the static m_markpointFileName, the check
                // only matches again after that rebuild.
                if (!constructDayMarkpointFileName().Equals(m_markpointFileName)) {
                    instance = new Markpoint(hookHelper);
                }
                return instance;
            }
        }

        /* Return the IFeatureClass that has been either constructed by checking for the existence of a shape
         * file conforming to the day's Markpoint filename and opening it if it exists and constructing
         * it if it doesn't, or by just returning the this m_featureClass if it has been set already.  */
        public IFeatureClass getFeatureClass(ILayer markpointLayer) {
            // The directory comes from user settings on every call, so a changed setting takes
            // effect the next time a feature class is requested.
            String fullDir = Properties.Settings.Default.markpointDir;
            // A null layer forces a create-or-open even when a feature class is cached. This lets
            // callers re-add the layer after it was removed from the map.
            if (m_featureClass == null || markpointLayer == null) {
                m_featureClass = createNewShapeFile(fullDir, constructDayMarkpointFileName());
            }
            else {
                // Switching to a new file happens only when the day's name or the directory
                // differs from what was used last. Otherwise the cached feature class is reused
                // and no duplicate layer is added.
                if (m_markpointFileName.Equals(constructDayMarkpointFileName())) {
                    if (m_oldPath.Equals(fullDir)) {
                    }
                    else {
                        m_featureClass = createNewShapeFile(fullDir, constructDayMarkpointFileName());
                    }
                }
                else {
                    m_featureClass = createNewShapeFile(fullDir, constructDayMarkpointFileName());
                }
            }
            // Recorded after every call so the next call can detect a directory change. This
            // happens even when createNewShapeFile returned null.
            m_oldPath = fullDir;
            return m_featureClass;
        }

        /**
         * This sets the point in the featureClass using the most recent position, if the position argument is null.
         * The most recent position is pulled from the singleton of all position data.
         * If the position argument is not null, then that position is used.
         */
        public static void addMarkpoint(IFeatureClass featureClass, IPoint point, String comment) {
            // Writes MARK_SRC with a placeholder first. It is always overwritten below by the
            // vehicle name or USERPOINT.
            IFeature ifeature = featureClass.CreateFeature(); /* i.e. the new row.  */
            ifeature.set_Value(featureClass.FindField("MARK_SRC"), "FOO");
            // Get the data as of the time of receipt for the vehicle that owns this Markpoint
            // Each vehicle block writes only to fields that createFields added under the same name
            // test. The matching test must stay the same in both methods, or FindField returns -1
            // for missing fields.
            if ("Ventana".Equals(m_pos.RovName)) {
                ifeature.set_Value(featureClass.FindField("VENT_LON"), m_pos.RovLon);
                ifeature.set_Value(featureClass.FindField("VENT_LAT"), m_pos.RovLat);
                ifeature.set_Value(featureClass.FindField("VENT_HEAD"), m_pos.RovHeading);
                ifeature.set_Value(featureClass.FindField("VENT_DEPTH"), m_pos.RovDepth);
                ifeature.set_Value(featureClass.FindField("VENT_ISODA"), isoDate());
            }

            if ("Rachel Carson".Equals(m_pos.ShipName)) {
                ifeature.set_Value(featureClass.FindField("POIN_LON"), m_pos.ShipLon);
                ifeature.set_Value(featureClass.FindField("POIN_LAT"), m_pos.ShipLat);
                ifeature.set_Value(featureClass.FindField("POIN_HEAD"), m_pos.ShipHeading);
                ifeature.set_Value(featureClass.FindField("POIN_ISODA"), isoDate());
            }

            if ("Doc Ricketts".Equals(m_pos.RovName)) {
                ifeature.set_Value(featureClass.FindField("DOCR_LON"), m_pos.RovLon);
                ifeature.set_Value(featureClass.FindField("DOCR_LAT"), m_pos.RovLat);
                ifeature.set_Value(featureClass.FindField("DOCR_HEAD"), m_pos.RovHeading);
                ifeature.set_Value(featureClass.FindField("DOCR_DEPTH"), m_pos.RovDepth);
                ifeature.set_Value(featureClass.FindField("DOCR_ISODA"), isoDate());
            }

            if ("Western Flyer".Equals(m_pos.ShipName)) {
                ifeature.set_Value(featureClass.FindField("WEST_LON"), m_pos.ShipLon);
                ifeature.set_Value(featureClass.FindField("WEST_LAT"), m_pos.ShipLat);
                ifeature.set_Value(featureClass.FindField("WEST_HEAD"), m_pos.ShipHeading);
                ifeature.set_Value(featureClass.FindField("WEST_ISODA"), isoDate());
            }

            // The Drifter block is chosen by the ROV name but stores ship coordinates and heading.
            // DRIFT_ISOD and SHIP_ISOD are cut to 10 characters to fit the shapefile field-name
            // limit.
            if ("Drifter".Equals(m_pos.RovName)) {
                ifeature.set_Value(featureClass.FindField("DRIFT_LON"), m_pos.ShipLon);
                ifeature.set_Value(featureClass.FindField("DRIFT_LAT"), m_pos.ShipLat);
                ifeature.set_Value(featureClass.FindField("DRIFT_HEAD"), m_pos.ShipHeading);
                ifeature.set_Value(featureClass.FindField("DRIFT_ISOD"), isoDate());
            }

            if ("Ship".Equals(m_pos.ShipName)) {
                ifeature.set_Value(featureClass.FindField("SHIP_LON"), m_pos.ShipLon);
                ifeature.set_Value(featureClass.FindField("SHIP_LAT"), m_pos.ShipLat);
                ifeature.set_Value(featureClass.FindField("SHIP_HEAD"), m_pos.ShipHeading);
                ifeature.set_Value(featureClass.FindField("SHIP_ISOD"), isoDate());
            }


            // With no point given, the mark is placed at the centering vehicle's current position.
            // Any setting value other than "Ship" uses the ROV position.
            if (point == null) {
                /* If a point isn't specified, the centering vehicle's position is used.  */
                if (ArcMapNav.Properties.Settings.Default.centeringVehicle.Equals("Ship")) {
                    ifeature.set_Value(featureClass.FindField("MARK_LON"), m_pos.ShipLon);
                    ifeature.set_Value(featureClass.FindField("MARK_LAT"), m_pos.ShipLat);
                    // ToUpper throws if the ship name is null.
                    ifeature.set_Value(featureClass.FindField("MARK_SRC"), m_pos.ShipName.ToUpper());
                    point = new PointClass();
                    point.PutCoords(m_pos.ShipLon, m_pos.ShipLat);
                }
                else {
                    ifeature.set_Value(featureClass.FindField("MARK_LON"), m_pos.RovLon);
                    ifeature.set_Value(featureClass.FindField("MARK_LAT"), m_pos.RovLat);
                    ifeature.set_Value(featureClass.FindField("MARK_SRC"), m_pos.RovName.ToUpper());
                    point = new PointClass();
                    point.PutCoords(m_pos.RovLon, m_pos.RovLat);
                }
            }
            else {
                ifeature.set_Value(featureClass.FindField("MARK_LON"), point.X);
                ifeature.set_Value(featureClass.FindField("MARK_LAT"), point.Y);
                ifeature.set_Value(featureClass.FindField("MARK_SRC"), "USERPOINT");
            }

            ifeature.set_Value(featureClass.FindField("COMMENT"), comment);
            // The shape must be set before Store. Here point is never null, because it was built
            // just above when none was passed in.
            ifeature.Shape = point;
            ifeature.Store();  // i.e., writes the row out.

            // This redraws only the foreground around the new feature, not the whole map.
            m_mxDocument.ActiveView.PartialRefresh(esriViewDrawPhase.esriViewForeground, ifeature, null);
        }

        /* Construct the day's markpoint filename to be used. */
        public static string constructDayMarkpointFileName() {
            // if there's no position singleton, there is no file name.
            if (m_pos == null) return null;

            string fileName;
            DateTime now = DateTime.UtcNow;
            // Example: "2024-03-05-markpts-V" when the ROV name starts with V. The date is in UTC,
            // so the file rolls over at UTC midnight, not local midnight. An empty RovName throws
            // here.
            fileName = String.Format("{0:yyyy-MM-dd}", now) + "-markpts-" + m_pos.RovName[0];
            return fileName;
        }

        /* This creates the shape file with the specified name at the specified output directory
         * if it doesn't already exist. It opens it up if it does exist already. The shape file
         * should only be opened once in this way - otherwise it will be createdd over and over
         * and you will get exceptions both making new and opening old.  */
        private IFeatureClass createNewShapeFile(string outShapePath, string outShapeName) {
            // The shapefile workspace is the directory itself. Each feature class is one .shp file
            // (plus its sidecar files) in it.
            IWorkspaceFactory workspaceFactory = new ShapefileWorkspaceFactoryClass();
            IPropertySet propertySet = new PropertySetClass();
            propertySet.SetProperty("DATABASE", outShapePath);
            IFeatureWorkspace featureWorkspace = (IFeatureWorkspace)workspaceFactory.Open(propertySet, 0);
            IFeatureClass featureClass = null;
            /* Now make sure it doesn't exist. If it does, still create the Feature Layer.  */
            if (File.Exists(outShapePath + "\\" + outShapeName + ".shp"))  // always same name to reopen each time.
            {
                try {
                    m_application.StatusBar.set_Message(0, "Opening Markpoint layer " + outShapeName + "...");
                    featureClass = featureWorkspace.OpenFeatureClass(outShapeName);
                }
                catch (System.Runtime.InteropServices.COMException ce) {
                    // If the file exists but cannot be opened, the user is told and null is
                    // returned. No new layer is added.
                    MessageBox.Show(ce.Message + "\n\nSorry, but layer '" + outShapeName + "' appears corrupt in some way.  \n\nPlease move or remove all of its files from directory " + outShapePath, "Error");
                    return null;
                }
                catch (Exception e) {
                    Trace.TraceError(e.Message + "\n" + e.StackTrace);
                    return null;
                }
            }
            else {
                try {
                    m_application.StatusBar.set_Message(0, "Creating Markpoint layer " + outShapeName + "...");
                    IFieldsEdit outFields;
                    outFields = createFields();
                    featureClass = featureWorkspace.CreateFeatureClass(outShapeName, outFields, null, null, esriFeatureType.esriFTSimple, "Shape", "");
                }
                catch (Exception e) {
                    // If creation fails, the error is only traced and featureClass stays null.
                    // Callers then get null back.
                    Trace.TraceError(e.Message + "\n" + e.StackTrace);
                }
            }

            // Every successful open or create adds one more layer to the focus map. Repeated calls
            // can therefore stack duplicate layers.
            if (featureClass != null) {
                m_featureLayer = new FeatureLayerClass();
                m_featureLayer.Name = featureClass.AliasName;
                m_featureLayer.FeatureClass = featureClass;
                m_hookHelper.FocusMap.AddLayer(m_featureLayer);
            }
            return featureClass;
        }

        /// <summary>
        /// Builds the schema for a new daily file. Shared columns come first, then one group of
        /// columns for each vehicle name that matches at creation time. A file created for one
        /// vehicle set keeps that schema all day.
        /// </summary>
        private IFieldsEdit createFields() {
            IFieldsEdit outFieldsEdit = new FieldsClass();

            IFieldEdit outFieldEdit;

            // Set up the spatial reference and geometry type of the point shape file.
            // Values used to define the Geometry definition
            esriGeometryType outGeomType = esriGeometryType.esriGeometryPoint;
            bool hasM = false;
            bool hasZ = false;
            // One spatial-index grid level with a size of 1000 map units. For this degree-based
            // WGS84 reference, that means one grid cell covers everything.
            int gridSize = 1000;
            // All markpoint files use the shared WGS84 reference from OBVAREXEnvironment, so the
            // map check and the shapefile agree.
            ISpatialReference spatialReference = OBVAREXEnvironment.getSpatialReference();
            IGeometryDefEdit geometryDefEdit = new GeometryDefClass();
            geometryDefEdit.GeometryType_2 = outGeomType;
            geometryDefEdit.HasM_2 = hasM;
            geometryDefEdit.HasZ_2 = hasZ;
            geometryDefEdit.SpatialReference_2 = spatialReference;
            geometryDefEdit.GridCount_2 = 1;
            geometryDefEdit.set_GridSize(0, gridSize);

            // Add OBJECTID field, which is required by shape file
            outFieldEdit = new FieldClass();
            outFieldEdit.Name_2 = "OBJECTID";
            outFieldEdit.AliasName_2 = "OBJECTID";
            outFieldEdit.Type_2 = esriFieldType.esriFieldTypeOID;
            outFieldsEdit.AddField(outFieldEdit);

            // Add shape field infromation
            outFieldEdit = new FieldClass();
            outFieldEdit.Name_2 = "SHAPE";
            outFieldEdit.IsNullable_2 = true;
            outFieldEdit.Type_2 = esriFieldType.esriFieldTypeGeometry;
            outFieldEdit.GeometryDef_2 = geometryDefEdit;
            outFieldEdit.Required_2 = true;
            outFieldsEdit.AddField(outFieldEdit);

            // Add the longitude field
            outFieldEdit = new FieldClass();
            outFieldEdit.Name_2 = "MARK_LON";
            outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
            // Scale 6 keeps about 0.1 m of precision in degrees. Precision 15 leaves room for a
            // sign and up to three integer digits.
            outFieldEdit.Scale_2 = 6;
            outFieldEdit.Precision_2 = 15;
            outFieldsEdit.AddField(outFieldEdit);

            // Add the latitude field
            outFieldEdit = new FieldClass();
            outFieldEdit.Name_2 = "MARK_LAT";
            outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
            outFieldEdit.Scale_2 = 6;
            outFieldEdit.Precision_2 = 15;
            outFieldsEdit.AddField(outFieldEdit);

            // Add the mark source field
            outFieldEdit = new FieldClass();
            outFieldEdit.Name_2 = "MARK_SRC";
            outFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
            // Length 64 fits an upper-cased vehicle name or "USERPOINT".
            outFieldEdit.Length_2 = 64;
            outFieldsEdit.AddField(outFieldEdit);

            // Create the comment field
            outFieldEdit = new FieldClass();
            outFieldEdit.Name_2 = "COMMENT";
            outFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
            outFieldEdit.Length_2 = 255;
            outFieldsEdit.AddField(outFieldEdit);

            if ("Ventana".Equals(m_pos.RovName)) {
                // Sloppy, but can't think of a better way to avoid overlapping field names without
                // a data structure to keep the names in - but how to keep them in an order that would
                // be consistent for query and add - may as well use something like a dictionary.
                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "VENT_LON";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "VENT_LAT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "VENT_HEAD";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "VENT_TMG";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "VENT_ALT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "VENT_DEPTH";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);
                outFieldEdit = new FieldClass();

                outFieldEdit.Name_2 = "VENT_ISODA";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                // Length 23 leaves room for an ISO "s" timestamp of 19 characters, such as
                // 2024-03-05T14:07:09. The DRIFT and SHIP fields use exactly 19.
                outFieldEdit.Length_2 = 23;
                outFieldsEdit.AddField(outFieldEdit);
            }

            if ("Rachel Carson".Equals(m_pos.ShipName)) {
                // Sloppy, but can't think of a better way to avoid overlapping field names without
                // a data structure to keep the names in - but how to keep them in an order that would
                // be consistent for query and add - may as well use something like a dictionary.
                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "POIN_LON";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "POIN_LAT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "POIN_HEAD";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "POIN_TMG";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "POIN_ALT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "POIN_ISODA";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                outFieldEdit.Length_2 = 23;
                outFieldsEdit.AddField(outFieldEdit);
            }

            // Sloppy, but can't think of a better way to avoid overlapping field names without
            // a data structure to keep the names in - but how to keep them in an order that would
            // be consistent for query and add - may as well use something like a dictionary.
            if ("Doc Ricketts".Equals(m_pos.RovName)) {
                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DOCR_LON";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DOCR_LAT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DOCR_HEAD";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DOCR_TMG";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DOCR_ALT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DOCR_DEPTH";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DOCR_ISODA";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                outFieldEdit.Length_2 = 23;
                outFieldsEdit.AddField(outFieldEdit);
            }
            if ("Western Flyer".Equals(m_pos.ShipName)) {
                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "WEST_LON";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "WEST_LAT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "WEST_HEAD";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "WEST_TMG";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "WEST_ALT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "WEST_ISODA";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                outFieldEdit.Length_2 = 23;
                outFieldsEdit.AddField(outFieldEdit);
            }
            if ("Drifter".Equals(m_pos.RovName)) {
                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DRIFT_LON";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DRIFT_LAT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DRIFT_HEAD";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "DRIFT_ISOD";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                outFieldEdit.Length_2 = 19;
                outFieldsEdit.AddField(outFieldEdit);
            }
            if ("Ship".Equals(m_pos.ShipName)) {
                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "SHIP_LON";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "SHIP_LAT";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "SHIP_HEAD";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeDouble;
                outFieldEdit.Scale_2 = 6;
                outFieldEdit.Precision_2 = 15;
                outFieldsEdit.AddField(outFieldEdit);

                outFieldEdit = new FieldClass();
                outFieldEdit.Name_2 = "SHIP_ISOD";
                outFieldEdit.Type_2 = esriFieldType.esriFieldTypeString;
                outFieldEdit.Length_2 = 19;
                outFieldsEdit.AddField(outFieldEdit);
            }
            return outFieldsEdit;
        }

        private static string isoDate() {
            string result;
            DateTime now = DateTime.UtcNow;
            result = string.Format("{0:s}", now);
            return result;
        }

    }
}
