/*
 * Carries out logger routines against the remote web service. Program signs in with the stored
 * remote credentials, converts one configuration and uploads it to each listed logger.
 * DownloadLoggers signs in, fetches loggers by serial or, with no serials, every logger with data
 * between two dates, and merges them into the local database, skipping epochs, histograms and
 * deployment records already stored. UploadLoggers converts every stored logger, sends each to the
 * service and returns a status string. Failures are logged and reported per item, so one failing
 * logger does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Valmebex.Data;
using Valmebex.SydeRex.PhocusServiceClient;
using Valmebex.SydeRex.SydeRexDatabase;
using System.Data;
using Valmebex.Utilities;
using Valmebex.SydeRex.Properties;

namespace Valmebex.SydeRex.Foundation
{
    public class RemoteRoutine : IPhocusRoutine
    {
        /// <summary>
        /// Returns true unless sign-in, the config conversion or an upload fails; a null or empty
        /// serial list does nothing and returns true.
        /// </summary>
        bool IPhocusRoutine.Program(List<int> LoggerSerials, Configuration config, ref RoutineResult result)
        {
            bool success = true;
            using (Phocus3LoggerClient client = new Phocus3LoggerClient())
            {
                // Applies the manual proxy, if one is configured, before the client makes its
                // first call.
                CheckProxySettings(client);
                using (SydeRexDatabase.DbAdapter.GetNewAdapter())
                {
                    if (LoggerSerials != null && LoggerSerials.Count > 0)
                    {
                        Guid userId = new Guid();
                        int resultInt = 0;

                        try
                        {
                            // The service reports sign-in status through resultInt; a negative
                            // value leads to the failed-login message.
                            userId = client.GetUserID(Settings.Default.RemoteUsername, Settings.Default.RemotePassword, out resultInt);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("SERVICE", ex);
                            result.AddMessage(Resources.sService, Resources.sServiceConnectionFailed);
                            return false;
                        }

                        if (resultInt > -1)
                        {
                            try
                            {
                                // The conversion runs once, tagged with the user id, and the same
                                // object goes to every logger; if it throws, the outer catch
                                // reports the configuration by name and no logger is tried.
                                ConfigDataTransfer configLogger = ServiceHelper.Convert(config, userId);

                                foreach (int logger in LoggerSerials)
                                {
                                    // Each logger has its own try, so a false return or exception
                                    // marks the run failed while the remaining loggers are still
                                    // configured.
                                    try
                                    {
                                        if (!client.UploadConfig(logger, configLogger))
                                        {
                                            result.AddMessage(logger.ToString(), Resources.sConfigLoggerFailed);
                                            success = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error("SERVICE", ex);
                                        result.AddMessage(logger.ToString(), Resources.sConfigLoggerFailed);
                                        success = false;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error("CASTING CONFIG", ex);
                                result.AddMessage(config.name, Resources.sConfigFailed);
                                success = false;
                            }
                        }
                        else
                        {
                            result.AddMessage(Resources.sLogIn, Resources.sFailedLogin);
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        bool IPhocusRoutine.ProgramLoggers(List<int> LoggerSerials, ref RoutineResult result)
        {
            return false;
        }

        /// <summary>
        /// Returns true on every path; outcomes reach the caller only through the messages in
        /// result.
        /// </summary>
        bool IPhocusRoutine.DownloadLoggers(string Username, string Password, List<int> LoggerSerials, DateTime From, DateTime To, ref RoutineResult result)
        {
            Guid userId = new Guid();
            int resultInt = 0;

            try
            {
                // An empty Guid means the credentials were rejected; -2 then sends the routine to
                // the failed-login message.
                userId = ServiceHelper.CheckUsername(Username, Password);
                if (userId == Guid.Empty)
                {
                    resultInt = -2;
                }
            }
            catch (Exception ex)
            {
                Log.Error("SERVICE", ex);
                result.AddMessage(Resources.sService, Resources.sServiceConnectionFailed);
                return true;
            }
            if (resultInt > -1)
            {
                List<Logger> loggers = new List<Logger>();
                // A non-empty list downloads each serial separately, so a failure is reported for
                // that serial only; an empty list asks the service for every logger with data
                // between From and To.
                if (LoggerSerials.Count > 0)
                {
                    foreach (int serial in LoggerSerials)
                    {
                        try
                        {
                            LoggerDataTransfer logger = ServiceHelper.DownloadLogger(userId.ToString(), serial, From, To);
                            loggers.Add(ServiceHelper.Convert(logger));
                        }
                        catch (Exception ex)
                        {
                            Log.Error("SERVICE", ex);
                            result.AddMessage(serial.ToString(), Resources.sDownloadFailed);
                        }
                    }
                }
                else
                {
                    try
                    {
                        List<LoggerDataTransfer> loggersTransfer = ServiceHelper.DownloadLoggersBetweenDates(userId.ToString(), From, To);

                        if (loggersTransfer.Count() > 0)
                        {
                            foreach (LoggerDataTransfer logger in loggersTransfer)
                            {
                                // Loggers without a site name are labelled with their serial in
                                // hexadecimal for the messages below, e.g. serial 255 becomes FF.
                                if (logger.site_name == null) { logger.site_name = logger.serial.Value.ToString("X"); }

                                // Loggers with no epochs in the range are reported as having no
                                // data and are not stored.
                                if (logger.Epochs.Count() > 0)
                                {
                                    try
                                    {
                                        loggers.Add(ServiceHelper.Convert(logger));
                                    }
                                    catch
                                    {
                                        result.AddMessage(logger.site_name, Resources.sDownloadFailed);
                                    }
                                }
                                else
                                {
                                    result.AddMessage(logger.site_name, Resources.sNoDataForDates);
                                }
                            }
                        }
                        else
                        {
                            result.AddMessage(Resources.sDownload, Resources.sNoDataForDates);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("SERVICE", ex);
                        result.AddMessage(Resources.sService, Resources.sDownloadFailed);
                    }
                }
                foreach (Logger item in loggers)
                {
                    // Each logger is merged and saved in its own context, so a save failure
                    // affects only that logger's changes and message.
                    using (SydeRexDatabase.SydeRexEntities context = SydeRexDatabase.DbAdapter.GetNewAdapter())
                    {
                        Logger existingLogger = context.Loggers.Where(l => l.serial == item.serial).FirstOrDefault();
                        // Unknown serials are added whole with their epochs, histograms and
                        // records; for known serials only new items are added.
                        if (existingLogger == null)
                        {
                            context.Loggers.Add(item);
                        }
                        else
                        {
                            foreach (Epoch epoch in item.Epoches)
                            {
                                {
                                    // An epoch counts as stored when logger serial and start time
                                    // match; for a stored epoch, histograms are added only where
                                    // none of that epoch has the same timestamp.
                                    Epoch exists = context.Epoches.Where(e => e.logger_serial == item.serial && e.start_date_time == epoch.start_date_time).FirstOrDefault();
                                    if (exists == null)
                                    {
                                        existingLogger.Epoches.Add(epoch);
                                    }
                                    else
                                    {
                                        foreach (Histogram histogram in epoch.Histograms)
                                        {
                                            if (context.Histograms.Where(h => h.epoch_id == exists.id && h.timestamp == histogram.timestamp).FirstOrDefault() == null)
                                            {
                                                exists.Histograms.Add(histogram);
                                            }
                                        }
                                    }
                                }
                            }
                            foreach (DeploymentRecord deploy in item.DeploymentRecords)
                            {
                                // Deployment records are matched by timestamp against the stored
                                // logger's records; new ones point at the stored logger's serial
                                // before being added.
                                if (existingLogger.DeploymentRecords.Where(d => d.timestamp == deploy.timestamp).FirstOrDefault() == null)
                                {
                                    deploy.logger = existingLogger.serial;
                                    context.DeploymentRecords.Add(deploy);
                                }
                            }
                        }
                        try
                        {
                            context.SaveChanges();
                            result.AddMessage(item.SerialTitle, Resources.sDownloadSuccess);
                        }
                        catch(Exception ex)
                        {
                            Log.Error("save", ex);
                            result.AddMessage(item.SerialTitle, Resources.sDatabaseSaveFailed);
                        }
                    }
                }
            }
            else
            {
                result.AddMessage(Resources.sLogIn, Resources.sFailedLogin);
            }

            return true;
        }

        /// <summary>
        /// Returns the exception message if sign-in throws, "Invalid Credentials" for a rejected
        /// login, "No Data" when the database holds no loggers, the last conversion or upload
        /// failure's message if any logger failed (the others are still sent), and otherwise "OK".
        /// </summary>
        string IPhocusRoutine.UploadLoggers(string Username, string Password)
        {
            Guid userId = new Guid();
            int resultInt = 0;
            string result = "OK";

            try
            {
                userId = ServiceHelper.CheckUsername(Username, Password);
                if (userId == Guid.Empty)
                {
                    resultInt = -2;
                }
            }
            catch (Exception ex)
            {
                resultInt = -3;
                Log.Error("SERVICE", ex);
                result = ex.Message;
                return result;
            }

            if (resultInt > -1)
            {
                using (SydeRexDatabase.SydeRexEntities context = SydeRexDatabase.DbAdapter.GetNewAdapter())
                {
                    List<Logger> loggers = context.Loggers.ToList();

                    // One slot per stored logger; a logger whose conversion throws leaves its slot
                    // null, and null slots are skipped when uploading.
                    LoggerDataTransfer[] loggerDataArray = new LoggerDataTransfer[loggers.Count()];
                    if (loggers.Count() > 0)
                    {
                        for (int i = 0; i < loggers.Count(); i++)
                        {
                            try
                            {
                                loggerDataArray[i] = ServiceHelper.Convert(loggers[i], userId);
                            }
                            catch (Exception ex)
                            {
                                Log.Error("CASTING", ex);
                                result = ex.Message;
                            }
                        }

                        try
                        {
                            foreach (LoggerDataTransfer logger in loggerDataArray)
                            {
                                if (logger != null)
                                {
                                    try
                                    {
                                        ServiceHelper.Upload(logger);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error("SERVICE", ex);
                                        result = ex.Message;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("SERVICE", ex);
                            result = ex.Message;
                            return result;
                        }
                    }
                    else
                    {
                        result = "No Data";
                        return result;
                    }
                }
            }
            else
            {
                return "Invalid Credentials";
            }

            return result;
        }

        bool IPhocusRoutine.CanAuto() { return false; }
        /// <summary>
        /// Asks the local device whether modem options can be shown, as the local routine does.
        /// </summary>
        bool IPhocusRoutine.DisplayModem() { return Application.Device.CanDisplayModem(); }

        private static void CheckProxySettings(Phocus3LoggerClient client)
        {
            try
            {
                if (!Settings.Default.ProxyAuto)
                {
                    BasicHttpBinding binding = client.Endpoint.Binding as BasicHttpBinding;
                    binding.UseDefaultWebProxy = false;
                    binding.ProxyAddress = new Uri(String.Format("{0}:{1}", Settings.Default.ProxyDomain, Settings.Default.ProxyPort));
                }
            }
            catch (Exception e)
            {
                Log.Message("ProxySettings - Domain ", Settings.Default.ProxyDomain);
                Log.Message("ProxySettings - Port ", Settings.Default.ProxyPort);
                Log.Error("client Settings", e);
            }
        }
    }
}
