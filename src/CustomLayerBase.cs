/*
 * Abstract base for in-memory map layers. It implements the ArcGIS layer, dataset, persistence and
 * general-properties interfaces with simple stored values, and keeps its records in a DataTable
 * named RECORDS that starts with an Int64 ID column. Subclasses supply Draw and GetSymbol and may
 * add columns; the item methods add, query, remove and enumerate DataRow objects of that table.
 * Extent and spatial reference are plain fields, and the base leaves the extent null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

using System.Data;
using ESRI.ArcGIS.DataSourcesFile;

namespace ArcMapNav
{
    public abstract class CustomLayerBase : ILayer, IGeoDataset, IPersistVariant, ILayerGeneralProperties, IEnumerable, IDisposable
    {
        protected string m_sName = string.Empty;
        protected bool m_visible = true;
        protected bool m_IsCached = false;
        /// <summary>
        /// A value of 0 for both scale limits means no limit, so the layer draws at every scale.
        /// </summary>
        protected double m_MaximumScale = 0.0;
        protected double m_MinimumScale = 0.0;
        protected bool m_ShowTips = false;

        protected IEnvelope m_extent = null;
        protected ISpatialReference m_spatialRef = null;
        /// <summary>
        /// Never changed in the base, so Valid reports true unless a subclass clears it.
        /// </summary>
        protected bool m_bValid = true;

        protected DataTable m_table = null;

        public CustomLayerBase()
        {
            m_sName = string.Empty;
            m_visible = true;
            m_IsCached = false;
            m_MaximumScale = 0.0;
            m_MinimumScale = 0.0;
            m_table = new DataTable("RECORDS");
            // Rows from NewItem carry this column, and AddItem(object[]) maps values by column
            // order with ID first.
            m_table.Columns.Add("ID", typeof(Int64));
        }

        #region "IGeoDataset Interface"

        public virtual IEnvelope Extent
        {
            get 
            { 
                return m_extent; 
            }
        }

        public virtual ISpatialReference SpatialReference
        {
            get 
            {
                return m_spatialRef;
            }
        }

        #endregion

        #region "IPersistVariant Interface"
        /// <summary>
        /// Returns null, so no class ID is offered for persistence.
        /// </summary>
        public virtual UID ID
        {
            get 
            {
                return null;
            }
        }

        /// <summary>
        /// Reads nothing from the stream, and Save below writes only a trace message, so no layer
        /// state goes into the stream.
        /// </summary>
        public virtual void Load(IVariantStream Stream)
        {
        }

        public virtual void Save(IVariantStream Stream )
        {
            Trace.TraceInformation("Saving project.");
        }
        #endregion 

        #region "ILayer Interface"

        public abstract void Draw( esriDrawPhase drawPhase, IDisplay Display, ITrackCancel trackCancel);
        public virtual bool ShowTips
        {
            get { return m_ShowTips; }
            set { m_ShowTips = value; }
        }

        public virtual IEnvelope AreaOfInterest
        {
            get { return m_extent; }
        }

        protected abstract ISymbol GetSymbol();
        public virtual bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        public virtual bool Cached
        {
            get { return m_IsCached; }
            set { m_IsCached = value; }
        }

        public virtual double MinimumScale
        {
            get { return m_MinimumScale; }
            set { m_MinimumScale = value; }
        }

        public virtual bool Valid
        {
            get { return m_bValid; }
        }

        public virtual string Name
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public virtual double MaximumScale
        {
            get { return m_MaximumScale; }
            set { m_MaximumScale = value; }
        }

        /// <summary>
        /// Reports only the geography draw phase.
        /// </summary>
        public int SupportedDrawPhases
        {
            get { return (int)esriDrawPhase.esriDPGeography; }
        }

        /// <summary>
        /// Explicit set-only implementation: the setter is reached through ILayer, while the public
        /// SpatialReference getter serves IGeoDataset.
        /// </summary>
        ISpatialReference ILayer.SpatialReference
        {
            set
            {
                m_spatialRef = value;
            }
        }
        public virtual string get_TipText(double X, double Y, double Tolerance)
        {
            return null;
        }
        public virtual double LastMaximumScale
        {
            get { return 0.0; }
        }
        public virtual double LastMinimumScale
        {
            get { return 0.0; }
        }

        #endregion

        #region "ILayerGeneralProperties Interface"
        public virtual string LayerDescription
        {
            get { return null; }
            set { }
        }

        #endregion


        public virtual DataRow NewItem()
        {
            return m_table.NewRow();
        }

        public virtual void AddItem(DataRow row)
        {
            m_table.Rows.Add(row);
        }

        public virtual void AddItem(object[] values)
        {
            m_table.Rows.Add(values);
        }

        /// <summary>
        /// queryFilter uses DataTable.Select expression syntax, such as "ID &gt; 5"; no match gives
        /// a zero-length array.
        /// </summary>
        public virtual DataRow[] Select(string queryFilter)
        {
            return m_table.Select(queryFilter);
        }

        public virtual void Clear()
        {
            m_table.Rows.Clear();
        }

        public virtual void RemoveItem(DataRow row)
        {
            m_table.Rows.Remove(row);
        }

        /// <summary>
        /// Indexes by row position, not by ID, and an out-of-range index throws.
        /// </summary>
        public DataRow this[int index]
        {
            get { return m_table.Rows[index]; }
        }

        public int NumOfRecords
        {
            get { return m_table.Rows.Count; }
        }

		public IEnumerator GetEnumerator () 
		{ 
			return m_table.Rows.GetEnumerator();
		}

        /// <summary>
        /// Drops only the extent and spatial reference references; the table and its rows remain.
        /// </summary>
        public void Dispose()
        {
            m_extent = null;
            m_spatialRef = null;
        }

    }
}
