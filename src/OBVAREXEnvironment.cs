using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.ADF.BaseClasses;
using System.Runtime;



namespace ArcMapNav {
    /// <summary>
    /// Holds the vessel name constants and one lazily built WGS84 spatial reference that the whole
    /// add-in shares.
    /// </summary>
    class OBVAREXEnvironment {

            public const String RACHELCARSON = "Rachel Carson";
            public const String WESTERNFLYER = "Western Flyer";
            public const String VENTANA = "Ventana";
            public const String TIBURON = "Tiburon";
            public const String DOCRICKETTS = "Doc Ricketts";
            public const String SHIP = "Ship";
            public const String ROV = "ROV";
            public const String DRIFTER = "Drifter";

            static ESRI.ArcGIS.Geometry.ISpatialReference m_sr;

            /// <summary>
            /// Builds the reference on first use and caches it in a static field. The construction
            /// is not locked.
            /// </summary>
            public static ESRI.ArcGIS.Geometry.ISpatialReference getSpatialReference() {
            if (m_sr == null) {
                CreateGeographicSpatialReference();
            }
            return m_sr;
        }


        /// <summary>
        /// CreateGeographicSpatialReference code as per ESRI guidelines
        /// To use:
        /// 1.) Ensure a Reference to the Geometry Dll is present.
        /// 2.) Ensure that the following namespace is present.
        ///  using ESRI.ArcGIS.Geometry;
        /// </summary>
        static void CreateGeographicSpatialReference() {
            bool useFactoryMethod = true;

            // Create the Spatial Reference Environment.
            ISpatialReferenceFactory factory_temp = new SpatialReferenceEnvironmentClass();
            IGeographicCoordinateSystem geoSR;

            // useFactoryMethod is always true, so the WGS84 branch is the one that runs.
            if (useFactoryMethod == true) {
                // Use the Spatial Reference Factory.
                geoSR = factory_temp.CreateGeographicCoordinateSystem((int)esriSRGeoCSType.esriSRGeoCS_WGS1984);
            }
            else {
                // Create a New Unknown Coordinate System Object.
                geoSR = new UnknownCoordinateSystemClass() as IGeographicCoordinateSystem;
            }
            /* Setup the resolution and tolerances */
            geoSR.SetFalseOriginAndUnits(-125, 35, 5000);
            m_sr = geoSR;
        }

        /// <summary>
        /// Relies on m_sr already being built by getSpatialReference. Otherwise m_sr is null and
        /// the name comparison throws.
        /// </summary>
        public static void CheckSpatialReference(IMap focusMap) {
            if (focusMap.SpatialReference == null) {
                focusMap.SpatialReference = m_sr;
            }
            else {
                // Reference systems are compared by name only, so two different setups that share
                // the WGS84 name count as a match.
                if(!m_sr.Name.Equals(focusMap.SpatialReference.Name)) {
                    String MessageString = "Existing map's spatial reference of " + focusMap.SpatialReference.Name + " must be changed to " + m_sr.Name + ", O.K.?";
                    /* If they clicked no, then they decided not to change the Spatial Reference. */
                    DialogResult result = MessageBox.Show(MessageString, "Spatial Reference check", MessageBoxButtons.YesNo);
                    // Declining leaves the map's reference as it is. The user is only warned that
                    // live positions may be placed wrongly.
                    if (result == DialogResult.No) {
                        MessageBox.Show("Realtime vehicle positions may not display correctly until you set your map's coordinate system to " + m_sr.Name);
                    }
                    else  {
                        focusMap.SpatialReference = m_sr;
                    }
                }    
            }
        }


    }
}
