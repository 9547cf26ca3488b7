// Stand-in for ArcObjects (ArcGIS Desktop) geodatabase and shapefile workspace: fields,
// features and point feature classes that are real shapefiles, read and written through
// NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType { esriFieldTypeDouble = 3, esriFieldTypeString = 4, esriFieldTypeOID = 6, esriFieldTypeGeometry = 7 }
    public enum esriFeatureType { esriFTSimple = 1 }

    public interface IGeoDataset { IEnvelope Extent { get; } ISpatialReference SpatialReference { get; } }

    public interface IGeometryDef { }
    public interface IGeometryDefEdit : IGeometryDef
    {
        esriGeometryType GeometryType_2 { set; }
        bool HasM_2 { set; }
        bool HasZ_2 { set; }
        ISpatialReference SpatialReference_2 { set; }
        int GridCount_2 { set; }
        void set_GridSize(int Index, double size);
    }
    public class GeometryDefClass : IGeometryDefEdit
    {
        public esriGeometryType GeometryType_2 { set; get; }
        public bool HasM_2 { set; get; }
        public bool HasZ_2 { set; get; }
        public ISpatialReference SpatialReference_2 { set; get; }
        public int GridCount_2 { set; get; }
        /// <summary>
        /// The grid size is dropped in this stub, while an ArcObjects geometry definition keeps it.
        /// </summary>
        public void set_GridSize(int Index, double size) { }
    }

    public interface IField { string Name { get; } esriFieldType Type { get; } int Length { get; } int Precision { get; } int Scale { get; } }
    public interface IFieldEdit : IField
    {
        string Name_2 { set; }
        string AliasName_2 { set; }
        esriFieldType Type_2 { set; }
        int Length_2 { set; }
        int Precision_2 { set; }
        int Scale_2 { set; }
        bool IsNullable_2 { set; }
        bool Required_2 { set; }
        IGeometryDef GeometryDef_2 { set; }
    }
    public class FieldClass : IFieldEdit
    {
        public string Name { get; private set; }
        public esriFieldType Type { get; private set; }
        public int Length { get; private set; }
        public int Precision { get; private set; }
        public int Scale { get; private set; }
        public string Name_2 { set { Name = value; } }
        /// <summary>
        /// The alias, nullability, required flag and geometry definition are dropped in this stub,
        /// while an ArcObjects field keeps each of them.
        /// </summary>
        public string AliasName_2 { set { } }
        public esriFieldType Type_2 { set { Type = value; } }
        public int Length_2 { set { Length = value; } }
        public int Precision_2 { set { Precision = value; } }
        public int Scale_2 { set { Scale = value; } }
        public bool IsNullable_2 { set { } }
        public bool Required_2 { set { } }
        public IGeometryDef GeometryDef_2 { set { } }
    }

    public interface IFields { int FieldCount { get; } IField get_Field(int Index); int FindField(string Name); }
    public interface IFieldsEdit : IFields { void AddField(IField Field); }
    public class FieldsClass : IFieldsEdit
    {
        private readonly List<IField> m_fields = new List<IField>();
        public int FieldCount { get { return m_fields.Count; } }
        public IField get_Field(int Index) { return m_fields[Index]; }
        public int FindField(string Name) { return m_fields.FindIndex(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)); }
        public void AddField(IField Field) { m_fields.Add(Field); }
    }

    public interface IFeature { object get_Value(int Index); void set_Value(int Index, object Value); IGeometry Shape { get; set; } void Store(); }
    public interface IFeatureClass { string AliasName { get; } IFields Fields { get; } int FindField(string Name); IFeature CreateFeature(); }
    public interface IWorkspace { }
    public interface IWorkspaceFactory { IWorkspace Open(IPropertySet ConnectionProperties, int hWnd); }
    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string Name);
        IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID, esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword);
    }
}

namespace ESRI.ArcGIS.DataSourcesFile
{
    using ESRI.ArcGIS.Geodatabase;

    public class ShapefileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace Open(IPropertySet ConnectionProperties, int hWnd)
        {
            return new ShapefileWorkspace(Convert.ToString(ConnectionProperties.GetProperty("DATABASE")));
        }
    }

    /// <summary>A folder of shapefiles.</summary>
    public class ShapefileWorkspace : IWorkspace, IFeatureWorkspace
    {
        private readonly string m_folder;
        public ShapefileWorkspace(string folder) { m_folder = folder; }

        public IFeatureClass CreateFeatureClass(string Name, IFields Fields, UID CLSID, UID EXTCLSID, esriFeatureType FeatureType, string ShapeFieldName, string ConfigKeyword)
        {
            // The class ID, extension class ID, feature type, shape field name and configuration
            // keyword are ignored, and the file is always written as a point shapefile whatever
            // the fields describe. ArcObjects builds the feature class from these arguments.
            ShapefileFeatureClass featureClass = new ShapefileFeatureClass(Path.Combine(m_folder, Name + ".shp"), Fields);
            featureClass.Write();
            return featureClass;
        }

        public IFeatureClass OpenFeatureClass(string Name)
        {
            string path = Path.Combine(m_folder, Name + ".shp");
            FieldsClass fields = new FieldsClass();
            // The FID field is listed but never given a value, so get_Value(0) returns null here.
            // In ArcObjects it returns the feature's object ID.
            fields.AddField(new FieldClass { Name_2 = "FID", Type_2 = esriFieldType.esriFieldTypeOID });
            fields.AddField(new FieldClass { Name_2 = "Shape", Type_2 = esriFieldType.esriFieldTypeGeometry });
            using (var reader = Shapefile.OpenRead(path))
            {
                foreach (DbfField field in reader.Fields)
                {
                    // Every column that is not a character column becomes a double field here.
                    // ArcObjects also has integer and date field types for shapefile columns.
                    bool text = field.FieldType == DbfType.Character;
                    fields.AddField(new FieldClass { Name_2 = field.Name, Length_2 = field.Length,
                        Precision_2 = text ? 0 : field.Length, Scale_2 = field.NumericScale,
                        Type_2 = text ? esriFieldType.esriFieldTypeString : esriFieldType.esriFieldTypeDouble });
                }
                ShapefileFeatureClass featureClass = new ShapefileFeatureClass(path, fields);
                while (reader.Read(out bool deleted))
                {
                    if (deleted) continue;
                    ShapefileFeature feature = new ShapefileFeature(featureClass);
                    for (int i = 0; i < reader.Fields.Count; i++) feature.set_Value(i + 2, reader.Fields[i].Value);
                    // Only point shapefiles can be read, because any other geometry fails this
                    // cast. ArcObjects opens every shape type.
                    var point = (NetTopologySuite.Geometries.Point)reader.Geometry;
                    feature.Shape = new PointClass { X = point.X, Y = point.Y };
                    featureClass.Features.Add(feature);
                }
                return featureClass;
            }
        }
    }

    /// <summary>A point shapefile: its fields and features, written whole after each Store.</summary>
    public class ShapefileFeatureClass : IFeatureClass
    {
        private readonly string m_path;
        public readonly List<ShapefileFeature> Features = new List<ShapefileFeature>();
        public ShapefileFeatureClass(string path, IFields fields) { m_path = path; Fields = fields; }
        public string AliasName { get { return Path.GetFileNameWithoutExtension(m_path); } }
        public IFields Fields { get; private set; }
        public int FindField(string Name) { return Fields.FindField(Name); }
        public IFeature CreateFeature() { return new ShapefileFeature(this); }

        internal void Store(ShapefileFeature feature)
        {
            if (!Features.Contains(feature)) Features.Add(feature);
            Write();
        }

        internal void Write()
        {
            List<int> columns = Enumerable.Range(0, Fields.FieldCount).Where(i =>
                Fields.get_Field(i).Type != esriFieldType.esriFieldTypeOID && Fields.get_Field(i).Type != esriFieldType.esriFieldTypeGeometry).ToList();
            DbfField[] dbfFields = columns.Select(i => ToDbfField(Fields.get_Field(i))).ToArray();
            using (ShapefileWriter writer = Shapefile.OpenWrite(m_path, new ShapefileWriterOptions(ShapeType.Point, dbfFields)))
            {
                foreach (ShapefileFeature feature in Features)
                {
                    IPoint point = (IPoint)feature.Shape;
                    writer.Geometry = new NetTopologySuite.Geometries.Point(point.X, point.Y);
                    for (int c = 0; c < columns.Count; c++)
                    {
                        object value = feature.get_Value(columns[c]);
                        writer.Fields[c].Value = value == null ? null : dbfFields[c] is DbfCharacterField ? (object)Convert.ToString(value) : Convert.ToDouble(value);
                    }
                    writer.Write();
                }
            }
        }

        private static DbfField ToDbfField(IField field)
        {
            if (field.Type == esriFieldType.esriFieldTypeString) return new DbfCharacterField(field.Name, field.Length > 0 ? field.Length : 254);
            return new DbfNumericDoubleField(field.Name, field.Precision > 0 ? field.Precision : 19, field.Scale);
        }
    }

    public class ShapefileFeature : IFeature
    {
        private readonly ShapefileFeatureClass m_class;
        private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
        public ShapefileFeature(ShapefileFeatureClass featureClass) { m_class = featureClass; }
        public IGeometry Shape { get; set; }
        public object get_Value(int Index) { object v; return m_values.TryGetValue(Index, out v) ? v : null; }
        public void set_Value(int Index, object Value)
        {
            if (Index < 0 || Index >= m_class.Fields.FieldCount) throw new ArgumentOutOfRangeException("Index", "No field at index " + Index);
            m_values[Index] = Value;
        }
        public void Store() { m_class.Store(this); }
    }
}
