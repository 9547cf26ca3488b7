/*
 * Wraps two geodesic functions from a native pe.dll behind managed methods. The abstract base
 * loads the library from the path its subclass returns through DLLPath, looks up
 * pe_geodesic_distance and pe_geodesic_coordinate, and keeps delegates to them that the public
 * methods call with unchanged arguments. Two sealed subclasses build that path from different
 * registry keys under the local machine hive, and each hands out one lazily created instance.
 * Static helpers convert between degrees and radians.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

namespace ArcMapNav
{
    public abstract class ProjectionEngine
    {
        #region Constants
        public const double GLOBERADIUS = 6.36744465712259e+006;
        /// <summary>
        /// Semi-major axis in meters and first eccentricity of the WGS84 ellipsoid, in the form the
        /// geodesic methods take as their first two arguments.
        /// </summary>
        public const double WGS84SEMIMAJORAXIS = 6378137.0;
        public const double WGS84ECCENTRICITY = 0.0818191909;
        #endregion

        #region Delegates
        /// <summary>
        /// The signature must match the native export exactly in argument order, types and StdCall
        /// convention, because the delegate is marshalled straight onto it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void GeodesicDistance(
            [In] double semiMajorAxis,
            [In] double eccentricity,
            [In] double longitude1,
            [In] double latitude1,
            [In] double longitude2,
            [In] double latitude2,
            out double distance,
            out double azimuthForward,
            out double azimuthBack);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void GeodesicCoordinate(
            [In] double semiMajorAxis,
            [In] double eccentricity,
            [In] double longitude1,
            [In] double latitude1,
            [In] double distance,
            [In] double azimuth,
            out double longitude2,
            out double latitude2);
        #endregion

        #region NativeMethods

        /// <summary>
        /// LoadLibrary and GetProcAddress return IntPtr.Zero on failure, and
        /// GetDelegateForFunctionPointer then throws ArgumentNullException in the constructor.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
        static extern IntPtr LoadLibrary(string dllname);

        [DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procname);
        #endregion

        #region  Data
        /// <summary>
        /// Set once in the constructor and reused by every call, so the native library stays in use
        /// for the life of the instance.
        /// </summary>
        private GeodesicDistance m_gd = null;
        private GeodesicCoordinate m_gc = null;
        #endregion

        #region  DLL Search Path

        public abstract string DLLPath
        {
            get;
        }
        #endregion

        #region  Constructors
        /// <summary>
        /// DLLPath is read here, before the subclass constructor body runs, so an override must not
        /// depend on instance state of the subclass.
        /// </summary>
        protected ProjectionEngine()
        {
            IntPtr dll = LoadLibrary(DLLPath);
            IntPtr function = GetProcAddress(dll, "pe_geodesic_distance");
            IntPtr function2 = GetProcAddress(dll, "pe_geodesic_coordinate");
            m_gd = (GeodesicDistance) Marshal.GetDelegateForFunctionPointer(function, typeof(GeodesicDistance));
            m_gc = (GeodesicCoordinate)Marshal.GetDelegateForFunctionPointer(function2, typeof(GeodesicCoordinate));
        }
        #endregion

        #region Public and Internal Methods

        /// <summary>
        /// Passes every argument through unchanged, so the caller supplies the ellipsoid, for
        /// example WGS84SEMIMAJORAXIS and WGS84ECCENTRICITY, and the two points; the distance and
        /// both azimuths come back through the out parameters.
        /// </summary>
        public void GetGeodesicDistance(
            double semiMajorAxis,
            double eccentricity,
            double longitude1,
            double latitude1,
            double longitude2,
            double latitude2,
            out double distance,
            out double azimuthForward,
            out double azimuthBack)
        {
            m_gd(
                semiMajorAxis,
                eccentricity,
                longitude1,
                latitude1,
                longitude2,
                latitude2,
                out distance,
                out azimuthForward,
                out azimuthBack);
        }

        /// <summary>
        /// The reverse of the distance call: from a start point, a distance and an azimuth, the
        /// native function returns the end point's longitude and latitude.
        /// </summary>
        public void GetGeodesicCoordinate(
            double semiMajorAxis,
            double eccentricity,
            double longitude1,
            double latitude1,
            double distance,
            double azimuth,
            out double longitude2,
            out double latitude2)
        {
            m_gc(
                semiMajorAxis,
                eccentricity,
                longitude1,
                latitude1,
                distance,
                azimuth,
                out longitude2,
                out latitude2);
        }
        #endregion

        #region  Public Static Methods
        public static double ToRadians(double degrees)
        {
            // For example, 180 degrees gives Math.PI and 90 gives about 1.5708.
            return (degrees * (Math.PI / 180));
        }

        public static double ToDegrees(double radians)
        {
            // Inverse of ToRadians: Math.PI gives 180.
            return (radians * (180 / Math.PI));
        }
        #endregion

    }

    public sealed class ProjectionEngineExplorer : ProjectionEngine
    {
        #region  Singleton method
        /// <summary>
        /// Set on the first GetInstance call and returned after that, with no lock; the public
        /// constructor can still create further instances.
        /// </summary>
        private static ProjectionEngineExplorer projectionEngine;

        /// <summary>
        /// This static method either creates an instance of this class or retrieves the singleton object 
        /// that has already been created.
        /// </summary>
        /// <returns>A reference to the singleton object</returns>
        public static ProjectionEngineExplorer GetInstance()
        {
            if (projectionEngine == null)
            {
                projectionEngine = new ProjectionEngineExplorer();
            }
            return (projectionEngine);
        }
        #endregion

        #region  Singleton pattern constructor
        public ProjectionEngineExplorer() { }

        #endregion

        #region  Search Path Override
        /// <summary>
        /// Reads RealVersion, keeps its first two dot-separated parts (x.y.z gives x.y) and adds
        /// them to the Desktop key name to find InstallDir, then returns InstallDir\bin\pe.dll. A
        /// missing key or value throws NullReferenceException.
        /// </summary>
        public override string DLLPath
        {
            get
            {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey ESRI = localMachine.OpenSubKey(@"SOFTWARE\ESRI\ArcGIS", false);
                Object realVersion = ESRI.GetValue("RealVersion");
                ESRI.Close();
                string realVersionString = realVersion.ToString();
                string[] versionTokens = realVersionString.Split('.');
                // A version with no dot throws IndexOutOfRangeException here.
                string minorVersion = versionTokens[0] + '.' + versionTokens[1];
                // No separator is inserted, so the key name ends directly in the version, as in
                // Desktop followed by x.y.
                string ArcGISPath = @"SOFTWARE\ESRI\Desktop" + (minorVersion);
                RegistryKey ArcGIS = localMachine.OpenSubKey(ArcGISPath, false);
                Object installDir = ArcGIS.GetValue("InstallDir");
                ArcGIS.Close();
                string path = installDir.ToString();
                path = Path.Combine(path, "bin");
                path = Path.Combine(path, "pe.dll");
                return (path);
            }
        }
        #endregion
    }

    public sealed class ProjectionEngineDesktop : ProjectionEngine
    {
        #region  Singleton method
        /// <summary>
        /// Set on the first GetInstance call and returned after that, the same way as in
        /// ProjectionEngineExplorer.
        /// </summary>
        private static ProjectionEngineDesktop projectionEngine;

        /// <summary>
        /// This static method either creates an instance of this class or retrieves the singleton object 
        /// that has already been created.
        /// </summary>
        /// <returns>A reference to the singleton object</returns>
        public static ProjectionEngineDesktop GetInstance()
        {
            if (projectionEngine == null)
            {
                projectionEngine = new ProjectionEngineDesktop();
            }
            return (projectionEngine);
        }
        #endregion

        #region  Singleton pattern constructor
        public ProjectionEngineDesktop() { }

        #endregion

        #region  Search Path Override
        /// <summary>
        /// Reads InstallDir straight from the CoreRuntime key, with no version lookup, and returns
        /// InstallDir\bin\pe.dll; a missing key or value throws NullReferenceException.
        /// </summary>
        public override string DLLPath
        {
            get
            {
                RegistryKey localMachine = Registry.LocalMachine;
                RegistryKey ESRI = localMachine.OpenSubKey(@"SOFTWARE\ESRI\CoreRuntime", false);
                Object installDir = ESRI.GetValue("InstallDir");
                ESRI.Close();
                string path = installDir.ToString();
                path = Path.Combine(path, "bin");
                path = Path.Combine(path, "pe.dll");
                return (path);
            }
        }
        #endregion
    }
}
