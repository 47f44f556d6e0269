/*
 * Describes one logged channel of a site: its data type, units, readings type and readings. The
 * parent-site link is held either as a Site object or as a bare ID. AddData appends readings
 * stamped with the function's current ID, and ToString builds a localised label from the readings
 * type, data type and channel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Valmebex.Data
{
    public class LoggingFunction
    {
        public const double NO_VALUE = -9999.99;

        public long ID { get; set; }
        public DataTypeEnum DataTypeIndex { get; set; }
        public UnitsEnum UnitsIndex { get; set; }
        public string ChannelIndex { get; set; }
        public ReadingsTypeEnum ReadingsType { get; set; }
        public Site ParentSite { get; set; }
        /// <summary>
        /// An attached Site's ID wins; otherwise the stored ID is returned, which is 0 until set.
        /// With ParentSite.ID 5, setting 5 keeps the site, while setting 7 detaches it and the
        /// getter then returns 7.
        /// </summary>
        public long ParentSiteID
        {
            get
            {
                if (ParentSite == null)
                    return m_ParentSiteID;
                else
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

        public List<Data> DataList { get; set; }
        public List<DView> DataViews { get; set; }
        public string Description { get { return ToString(); } }

        private long m_ParentSiteID = 0;

        public LoggingFunction(DataTypeEnum dataType, UnitsEnum units, 
            string channelIndex, ReadingsTypeEnum readingsTypes)
        {
            this.DataTypeIndex = dataType;
            this.UnitsIndex = units;
            this.ChannelIndex = channelIndex;
            this.ReadingsType = readingsTypes;
        }

        public void AddData(IEnumerable<Double?> values, IEnumerable<DateTime> timestamp)
        {
            if (values.Count() > int.MaxValue)
                throw new NotSupportedException(string.Format("Number of values must not exceed {0}.", int.MaxValue));

            if (DataList == null)
                DataList = new List<Data>();

            // Values and timestamps are paired by position, and a timestamp sequence shorter than
            // the values makes ElementAt throw. ParentID copies ID as it is at this moment, so ID
            // must be set before adding.
            DataList.AddRange(values.Select((v, i) =>
                new Data() { Value = v, ParentID = this.ID, Timestamp = timestamp.ElementAt(i) }));
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", new ReadingsType(this.ReadingsType).ToString(),
                new DataType(DataTypeIndex).ToString(), ChannelIndex);
        }

        public string ToString(CultureInfo culture)
        {
            return string.Format("{0} {1} {2}", new ReadingsType(this.ReadingsType).ToString(culture),
                new DataType(DataTypeIndex).ToString(culture), ChannelIndex);
        }
    }
}
