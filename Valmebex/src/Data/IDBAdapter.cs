/*
 * Declares the storage operations for sites, logging functions, data readings, alarms and data
 * views, plus a query for the database version. Each entity type gets its own lookups and matching
 * save, update and delete methods. The single-item methods return a bool, and the batch methods
 * return an int. Implementations are disposable, so callers should dispose the adapter when they
 * are finished with it.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Data
{
    public interface IDBAdapter : IDisposable
    {
        List<Site> GetSites();
        Site GetSiteFromID(Int64 siteID);
        Site GetSite(int serial);
        Site GetSite(String name);
        Site GetSiteByPhoneNumber(String phonenr);

        /// <summary>
        /// Only the Site and LoggingFunction save overloads take a cascade flag, and it defaults to
        /// false; the Alarm and DView saves have no such flag.
        /// </summary>
        bool SaveItem(Site newItem, bool cascade = false);

        int SaveMany(IEnumerable<Site> listItems, bool cascade = false);

        bool UpdateItem(Site updateItem);

        int UpdateMany(IEnumerable<Site> listItems);

        bool DeleteItem(Site deletedItem);

        int DeleteMany(IEnumerable<Site> listItems);

        List<LoggingFunction> GetLoggingFunctions(Int64 siteId);

        /// <summary>
        /// This overload takes the parent object rather than an id and returns a bool instead of a
        /// list; GetAlarms and GetDataViews have the same pair of forms.
        /// </summary>
        bool GetLoggingFunctions(Site parentSite);

        LoggingFunction GetLoggingFunction(Int64 logFuncId);

        bool SaveItem(LoggingFunction newItem, bool cascade = false);

        int SaveMany(IEnumerable<LoggingFunction> listItems, bool cascade = false);

        bool UpdateItem(LoggingFunction updateItem);

        int UpdateMany(IEnumerable<LoggingFunction> listItems);

        bool DeleteItem(LoggingFunction deletedItem);

        int DeleteMany(IEnumerable<LoggingFunction> listItems);

        List<Data> GetDataList(Int64 loggingFunID);

        /// <summary>
        /// Narrows the readings of one logging function to a start and end date, where the overload
        /// above takes no date bounds.
        /// </summary>
        List<Data> GetDataList(Int64 loggingFnID, DateTime startDate, DateTime endDate);

        DateRange GetMinAndMaxDates(Int64 loggingFnID);

        List<Alarm> GetAlarms(Int64 siteId);

        bool GetAlarms(Site parentSite);
        
        Alarm GetAlarm(Int64 alarmId);

        bool SaveItem(Alarm newItem);

        int SaveMany(IEnumerable<Alarm> listItems);

        bool UpdateItem(Alarm updateItem);

        int UpdateMany(IEnumerable<Alarm> listItems);

        bool DeleteItem(Alarm deletedItem);

        int DeleteMany(IEnumerable<Alarm> listItems);

        List<DView> GetDataViews();

        List<DView> GetDataViews(Int64 logFuncId);

        bool GetDataViews(LoggingFunction parentFunction);

        DView GetDataView(Int64 dataViewId);

        bool SaveItem(DView newItem);

        int SaveMany(IEnumerable<DView> listItems);

        bool UpdateItem(DView updateItem);

        int UpdateMany(IEnumerable<DView> listItems);

        bool DeleteItem(DView deletedItem);

        int DeleteMany(IEnumerable<DView> listItems);

        Version GetDatabaseVersion();
    }
}
