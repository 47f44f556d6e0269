/*
 * Plain models for an alarm and for a timestamped reading with an optional value. An alarm's site
 * ID is read from ParentSite when one is set; assigning a different ID detaches ParentSite and
 * keeps the number.
 */
using System;
namespace Valmebex.Data
{
    public class Alarm
	{
		public Int64 ID			{ get; set; }
		public DateTime	TimeStamp		{ get; set; }
		public String Description	{ get; set; }				// text describing the faults
		public Site ParentSite		{ get; set; }				// Object owning the alarm
		public Int64 ParentSiteID 	{
			get
			{
				if (ParentSite == null) return m_ParentSiteID;
				return ParentSite.ID;
			}
			set
			{
				if (ParentSite == null || ParentSite.ID != value)
				{
					ParentSite = null;
					m_ParentSiteID = value;
				}
			}
		}
		private Int64 m_ParentSiteID = 0;
	}

    public class Data
	{
		public Nullable<Double> Value { get; set; }
		public DateTime Timestamp { get; set; }
		public Int64 ParentID	
		{
			get { return m_ParentID; }
			set { m_ParentID = value; }
		}
		public Int64 interval { get; set; }

		private Int64 m_ParentID = 0;
	}
}
