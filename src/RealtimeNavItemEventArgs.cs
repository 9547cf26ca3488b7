/*
 * Holds event data for one realtime navigation item: its ID, its map X and Y position, and a trail
 * value, all fixed at construction.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

namespace ArcMapNav
{
public sealed class RealtimeNavItemEventArgs: System.EventArgs
{
	private string m_id;
	private double m_x;
	private double m_y;
	private double m_trail;
	/// <summary>
	/// The X and Y values are exposed as mapX and mapY; none of the values is checked.
	/// </summary>
	public RealtimeNavItemEventArgs(string id, double X, double Y, double trail)
	{
		m_id = id;
		m_x = X;
		m_y = Y;
		m_trail = trail;
	}
	public string ID { get{return m_id;} }
	public double mapY { get{return m_y;} }
	public double mapX { get{return m_x;} }
	public double trail { get{return m_trail;} }
}
}
