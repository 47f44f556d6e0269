/*
 * Finds the first logging function of a site that matches the data type, readings type and channel
 * index, comparing the channel case-insensitively; returns null when none matches.
 */
using System;
using System.Linq;

namespace Valmebex.Data
{
    public static class DBExtensions
    {
        public static LoggingFunction FindLoggingFunction(this IDBAdapter adapter, Site parentSite, string channelIndex, DataTypeEnum dataType, ReadingsTypeEnum readingType)
        {
            return adapter.GetLoggingFunctions(parentSite.ID).FirstOrDefault(p => p.DataTypeIndex == dataType && p.ReadingsType == readingType && p.ChannelIndex.ToLower() == channelIndex.ToLower());
        }
    }
}
