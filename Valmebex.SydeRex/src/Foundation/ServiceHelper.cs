/*
 * Converts logger data in both directions between the local database entities (Logger, Epoch,
 * Histogram, DeploymentRecord, Configuration) and the service transfer objects, and exchanges
 * those objects with a remote HTTP service as JSON. On the inbound path, a downloaded
 * LoggerDataTransfer goes through Convert, which recurses into epochs, histograms and deployment
 * records, and writes each epoch's sound bytes to a .wav file on disk. On the outbound path, a
 * Logger is converted back, the .wav files are read in again, and the result is posted by Upload.
 * Each request passes through a CheckProxy overload before it is sent. Most request failures are
 * logged and shown to the user as a toast posted through Mediator.
 */
using Valmebex.SydeRex.Application;
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.SydeRex.PhocusServiceClient;
using Valmebex.MVVM.Messaging;
using Valmebex.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Valmebex.SydeRex.Foundation
{
    public static class ServiceHelper
    {
        private const string URL = "http://service.example/api/enigma3";
        private const string CredentialURL = "http://service.example/api/phocus3";
        #region Convert DTO to/from DB
        /// <summary>
        /// Creates a new database Logger and copies over the serial and phone number. Epochs and
        /// deployments are added only when their arrays are non-null, so the empty
        /// LoggerDataTransfer that the download methods return on failure converts to a logger with
        /// no children.
        /// </summary>
        public static Logger Convert(PhocusServiceClient.LoggerDataTransfer LoggerToConvert)
        {
            var logger = new SydeRexDatabase.Logger();
            logger.serial = (long)LoggerToConvert.serial;
            logger.phone = LoggerToConvert.phone_number;
            if (LoggerToConvert.Epochs != null)
            {
                foreach (var item in LoggerToConvert.Epochs)
                {
                    // The epochs are converted after serial and phone are set, and each one
                    // receives logger.SerialTitle as the name of the folder for its audio file.
                    logger.Epoches.Add(ServiceHelper.Convert(item, logger.SerialTitle));
                }
            }

            if (LoggerToConvert.Deployments != null)
            {
                foreach (var item in LoggerToConvert.Deployments)
                {
                    logger.DeploymentRecords.Add(ServiceHelper.Convert(item));
                }
            }
            return logger;
        }

        /// <summary>
        /// Copies the scalar fields, saves any sound data to disk and then converts the histograms.
        /// The serial argument is used only as the folder name for the saved audio.
        /// </summary>
        public static Epoch Convert(PhocusServiceClient.EpochDataTransfer EpochToConvert, string serial)
        {
            var EpochToReturn = new Epoch();
            EpochToReturn.start_date_time = EpochToConvert.StartDate;
            EpochToReturn.cnv = (long)EpochToConvert.CNV;
            EpochToReturn.lcf = (long)EpochToConvert.LCF;
            try
            {
                if (EpochToConvert.Latitude != null && EpochToConvert.Longitude != null)
                {
                    // Coordinates are copied only when both are present and both are non-zero. For
                    // example, latitude 51.5 with longitude 0 copies neither value, so the epoch
                    // keeps its default location.
                    if (EpochToConvert.Latitude != 0 && EpochToConvert.Longitude != 0)
                    {
                        EpochToReturn.latitude = (float)EpochToConvert.Latitude.Value;
                        EpochToReturn.longitude = (float)EpochToConvert.Longitude.Value;
                    }
                }
                // The battery level is assigned only when the service supplied it; otherwise the
                // entity's default is kept.
                if (EpochToConvert.RemainingBattery != null)
                    EpochToReturn.battery_percent_remaining = (float)EpochToConvert.RemainingBattery;
                EpochToReturn.duration = EpochToConvert.Duration;
                EpochToReturn.outlier_thresh = EpochToConvert.OutlierThresh;
                EpochToReturn.CNT2 = EpochToConvert.CNT2;
                EpochToReturn.CNT3 = EpochToConvert.CNT3;
                EpochToReturn.CNT4 = EpochToConvert.CNT4;
                EpochToReturn.TH2 = EpochToConvert.TH2;
                EpochToReturn.TH3 = EpochToConvert.TH3;
                EpochToReturn.TH4 = EpochToConvert.TH4;
                if (EpochToConvert.SoundData != null)
                {
                    // The file name comes from the epoch start in the "dd-MM-yy HH-mm-ss" pattern,
                    // so two epochs of the same serial that start within the same second map to
                    // the same file.
                    EpochToReturn.sound_file = SaveAudioFile(EpochToConvert.SoundData, EpochToConvert.StartDate.ToString("dd-MM-yy HH-mm-ss"), serial);
                }
            }
            catch { throw; }
            if (EpochToConvert.Histograms != null)
            {
                foreach (var item in EpochToConvert.Histograms)
                {
                    // A histogram whose calendar date differs from the epoch's start date is
                    // restamped with the epoch's full start date and time. For example, a
                    // histogram dated the day after the start takes the start's timestamp. This
                    // changes the incoming transfer item itself before it is converted.
                    if (item.timestamp.Date != EpochToConvert.StartDate.Date)
                    {
                        item.timestamp = EpochToConvert.StartDate;
                    }
                    EpochToReturn.Histograms.Add(ServiceHelper.Convert(item));
                }
            }
            return EpochToReturn;
        }

        public static Histogram Convert(PhocusServiceClient.HistrogramDataTransfer HistoToConvert)
        {
            var HistoToReturn = new SydeRexDatabase.Histogram();
            HistoToReturn.timestamp = HistoToConvert.timestamp;
            // When bins is null, bins_array keeps the entity's default.
            if (HistoToConvert.bins != null)
            {
                HistoToReturn.bins_array = HistoToConvert.bins;
            }
            return HistoToReturn;
        }

        /// <summary>
        /// A straight field-for-field copy; each value is assigned as it comes, with no null
        /// checks.
        /// </summary>
        public static DeploymentRecord Convert(PhocusServiceClient.DeploymentDataTransfer DeployToConvert)
        {
            return new DeploymentRecord()
            {
                battery_remain = DeployToConvert.battery_remain,
                battery_voltage = DeployToConvert.battery_voltage,
                latitude = DeployToConvert.latitude,
                longitude = DeployToConvert.longitude,
                temperature = DeployToConvert.temperature,
                timestamp = DeployToConvert.timestamp
            };
        }

        /// <summary>
        /// Builds the upload object for one logger. It tags the object with the caller's user id
        /// and sends the site title in site_name.
        /// </summary>
        public static PhocusServiceClient.LoggerDataTransfer Convert(SydeRexDatabase.Logger LoggerToConvert, Guid UserID)
        {
            var SentLogger = new PhocusServiceClient.LoggerDataTransfer();
            SentLogger.serial = LoggerToConvert.serial;
            SentLogger.latitude = (double?)LoggerToConvert.latitude;
            SentLogger.longitude = (double?)LoggerToConvert.longitude;
            SentLogger.phone_number = LoggerToConvert.phone;
            SentLogger.site_name = LoggerToConvert.SerialTitle;
            SentLogger.UserID = UserID;
            SentLogger.dma = "";
            // Epochs and Deployments start as empty arrays, so the uploaded JSON carries empty
            // lists rather than nulls when the logger has no children.
            SentLogger.Epochs = new EpochDataTransfer[0];
            if (LoggerToConvert.Epoches != null && LoggerToConvert.Epoches.Count() > 0)
            {
                LoggerToConvert.Epoches = LoggerToConvert.Epoches.ToList();//removes IoTrack Tag
                SentLogger.Epochs = new EpochDataTransfer[LoggerToConvert.Epoches.Count()];
                for (int i = 0; i < LoggerToConvert.Epoches.Count(); i++)
                {
                    // Each epoch conversion may read that epoch's .wav files from disk, so the
                    // cost of this loop grows with the audio stored per epoch.
                    SentLogger.Epochs[i] = ServiceHelper.Convert(LoggerToConvert.Epoches.ElementAt(i));
                }
            }

            SentLogger.Deployments = new DeploymentDataTransfer[0];
            if (LoggerToConvert.DeploymentRecords != null && LoggerToConvert.DeploymentRecords.Count() > 0)
            {
                LoggerToConvert.DeploymentRecords = LoggerToConvert.DeploymentRecords.ToList();//removes IoTrack Tag
                SentLogger.Deployments = new DeploymentDataTransfer[LoggerToConvert.DeploymentRecords.Count()];
                for (int i = 0; i < LoggerToConvert.DeploymentRecords.Count(); i++)
                {
                    SentLogger.Deployments[i] = ServiceHelper.Convert(LoggerToConvert.DeploymentRecords.ElementAt(i));
                }
            }
            return SentLogger;
        }

        public static EpochDataTransfer Convert(Epoch EpochToConvert)
        {
            var SentEpoch = new EpochDataTransfer();
            SentEpoch.StartDate = EpochToConvert.start_date_time;
            // CNV and LCF are stored as long but sent as int, so this narrowing is the reverse of
            // the long casts in the inbound conversion.
            SentEpoch.CNV = (int)EpochToConvert.cnv;
            SentEpoch.LCF = (int)EpochToConvert.lcf;
            SentEpoch.Latitude = (double?)EpochToConvert.latitude;
            SentEpoch.Longitude = (double?)EpochToConvert.longitude;
            SentEpoch.OutlierThresh = EpochToConvert.outlier_thresh;
            SentEpoch.RemainingBattery = (double?)EpochToConvert.battery_percent_remaining;
            SentEpoch.Duration = EpochToConvert.duration;
            SentEpoch.CNT2 = EpochToConvert.CNT2;
            SentEpoch.CNT3 = EpochToConvert.CNT3;
            SentEpoch.CNT4 = EpochToConvert.CNT4;
            SentEpoch.TH2 = EpochToConvert.TH2;
            SentEpoch.TH3 = EpochToConvert.TH3;
            SentEpoch.TH4 = EpochToConvert.TH4;
            // Sound and radio bytes are attached only when the stored path is set and the file
            // still exists. A file that was deleted or moved is skipped without error, and its
            // data field stays unset.
            if (EpochToConvert.sound_file != null && File.Exists(EpochToConvert.sound_file))
            {
                SentEpoch.SoundData = File.ReadAllBytes(EpochToConvert.sound_file);
            }
            if (EpochToConvert.radio_sound_file != null && File.Exists(EpochToConvert.radio_sound_file))
            {
                SentEpoch.RadioData = File.ReadAllBytes(EpochToConvert.radio_sound_file);
            }
            // Unlike the logger arrays, Histograms stays null when the epoch has none.
            if (EpochToConvert.Histograms != null && EpochToConvert.Histograms.Count() > 0)
            {
                SentEpoch.Histograms = new HistrogramDataTransfer[EpochToConvert.Histograms.Count()];
                for (int i = 0; i < EpochToConvert.Histograms.Count(); i++)
                {
                    SentEpoch.Histograms[i] = ServiceHelper.Convert(EpochToConvert.Histograms.ElementAt(i));
                }
            }
            return SentEpoch;
        }

        public static HistrogramDataTransfer Convert(Histogram HistogramToConvert)
        {
            var SentHistrogram = new HistrogramDataTransfer();
            SentHistrogram.timestamp = HistogramToConvert.timestamp;
            if (HistogramToConvert.bins_array != null)
            {
                SentHistrogram.bins = HistogramToConvert.bins_array;
            }
            return SentHistrogram;
        }

        /// <summary>
        /// Each nullable field is copied only when it has a value. A missing field leaves the
        /// transfer object's default in place instead of throwing on the cast.
        /// </summary>
        public static DeploymentDataTransfer Convert(DeploymentRecord DeployToConvert)
        {
            var SentRecord = new DeploymentDataTransfer();
            SentRecord.timestamp = DeployToConvert.timestamp;
            if (DeployToConvert.battery_remain != null)
            {
                SentRecord.battery_remain = (float)DeployToConvert.battery_remain;
            }
            if (DeployToConvert.battery_voltage != null)
            {
                SentRecord.battery_voltage = (float)DeployToConvert.battery_voltage;
            }
            if (DeployToConvert.latitude != null)
            {
                SentRecord.latitude = (float)DeployToConvert.latitude;
            }
            if (DeployToConvert.longitude != null)
            {
                SentRecord.longitude = (float)DeployToConvert.longitude;
            }
            if (DeployToConvert.temperature != null)
            {
                SentRecord.temperature = (float)DeployToConvert.temperature;
            }
            return SentRecord;
        }

        /// <summary>
        /// survey_mode and threshold are read through .Value, so a configuration with either one
        /// null throws InvalidOperationException here. This acts as a precondition for callers.
        /// </summary>
        public static ConfigDataTransfer Convert(Configuration ConfigToConvert, Guid UserID)
        {
            var SentConfig = new ConfigDataTransfer();
            SentConfig.duration = ConfigToConvert.duration;
            SentConfig.name = ConfigToConvert.name;
            // The cast keeps only the low byte under C#'s default unchecked conversion. A value of
            // 300, for example, is sent as 44.
            SentConfig.noiseSeconds = (byte)ConfigToConvert.max_seconds_histogram;
            SentConfig.surveyMode = ConfigToConvert.survey_mode.Value;
            SentConfig.Threshold = ConfigToConvert.threshold.Value;
            SentConfig.user_id = UserID;
            // When the configuration has no epoch collection, EpochConfigs stays null rather than
            // becoming an empty array.
            if (ConfigToConvert.EpochConfigurations != null)
            {
                SentConfig.EpochConfigs = new EpcohConfigDataTransfer[ConfigToConvert.EpochConfigurations.Count()];
                for (int i = 0; i < ConfigToConvert.EpochConfigurations.Count(); i++)
                {
                    // Each epoch configuration must have start_time set, because the element
                    // conversion reads it through .Value.
                    SentConfig.EpochConfigs[i] = ServiceHelper.Convert(ConfigToConvert.EpochConfigurations.ElementAt(i));
                }
            }
            if (ConfigToConvert.BroadcastConfiguration != null)
            {
                // This caller converts the broadcast settings only when they exist, so modemConfig
                // stays unset when they are absent.
                SentConfig.modemConfig = ServiceHelper.Convert(ConfigToConvert.BroadcastConfiguration);
            }
            return SentConfig;
        }

        public static EpcohConfigDataTransfer Convert(EpochConfiguration EpochConfigToConvert)
        {
            return new EpcohConfigDataTransfer()
            {
                startTime = EpochConfigToConvert.start_time.Value
            };
        }

        /// <summary>
        /// A non-null configuration is copied field by field, and every nullable field read through
        /// .Value must be set. A null configuration produces fixed defaults: single-space phone
        /// numbers, first transmission one day from the local current time, period 0, type None, 5
        /// retries with a delay of 60, and both event flags off.
        /// </summary>
        public static BroadcastConfigDataTransfer Convert(BroadcastConfiguration BroadcastConfigToConvert)
        {
            var SentConfig = new BroadcastConfigDataTransfer();
            if (BroadcastConfigToConvert != null)
            {
                SentConfig.alarmPhone = BroadcastConfigToConvert.alarm_phone;
                SentConfig.firstTransmission = BroadcastConfigToConvert.first_transmission;
                SentConfig.hostPhone = BroadcastConfigToConvert.host_phone;
                SentConfig.period = BroadcastConfigToConvert.day_of_broadcast.Value;
                SentConfig.type = (TransmissionReportEnum)BroadcastConfigToConvert.type.Value;
                SentConfig.RetryAttempts = BroadcastConfigToConvert.retry_attempts.Value;
                SentConfig.RetryDelay = BroadcastConfigToConvert.retry_delay.Value;
                SentConfig.IsLeak = BroadcastConfigToConvert.onleak_event.Value;
                SentConfig.DiagnosticFailure = BroadcastConfigToConvert.on_diagnostic_failure_event.Value;
            }
            else
            {
                SentConfig.alarmPhone = " ";
                SentConfig.firstTransmission = DateTime.Now.AddDays(1);
                SentConfig.hostPhone = " ";
                SentConfig.period = 0;
                SentConfig.type = TransmissionReportEnum.None;
                SentConfig.RetryAttempts = 5;
                SentConfig.RetryDelay = 60;
                SentConfig.IsLeak = false;
                SentConfig.DiagnosticFailure = false;
            }


            return SentConfig;

        }

        /// <summary>
        /// The file is written to the audio root from settings, then a folder named by folderName,
        /// then filename with ".wav" appended. The folder is created if missing, and an existing
        /// file of the same name is overwritten. The full path is returned so it can be stored on
        /// the epoch.
        /// </summary>
        public static string SaveAudioFile(byte[] data, string filename, string folderName)
        {
            String filepath = Path.Combine(GeneralSettings.LocationSettings.GetPhocusAudioPath(),
                folderName);
            if (!Directory.Exists(filepath))
            {
                Directory.CreateDirectory(filepath);
            }
            // The name is joined with a literal "/" rather than through Path.Combine, so the
            // stored path mixes separators on Windows. File APIs accept both kinds.
            string fileNameToSave = filepath + "/" + filename + ".wav";
            File.WriteAllBytes(fileNameToSave, data);
            return fileNameToSave;
        }
        #endregion

        #region Http Request
        //gets version of service
        public static Version CheckVersion()
        {
            // Creates a WebRequest bject
            var _request = WebRequest.Create(String.Format("{0}/getenigmaversion", URL));

            _request.Credentials = CredentialCache.DefaultCredentials;
            // Set the Method property on the request object to GET.
            _request.Method = "GET";
            // With an infinite timeout, this call blocks until the server answers or the
            // connection fails.
            _request.Timeout = Timeout.Infinite;

            _request = CheckProxy(_request);
            try
            {
                // Get the response.
                var response = _request.GetResponse();
                // Get the stream containing content returned by the server.
                var sr = new StreamReader(response.GetResponseStream());
                // Read the content.
                string responseFromServer = sr.ReadToEnd();
                // Display the content.
                Console.WriteLine(responseFromServer);
                // Clean up the streams.
                sr.Close();
                response.Close();
                // The service returns the version as a JSON string, so the quotes are turned into
                // spaces and trimmed off. For example, "\"2.3.1\"" becomes " 2.3.1 " and then
                // "2.3.1" before it is parsed.
                return new Version(responseFromServer.Replace("\"", " ").Trim());
            }
            catch (Exception)
            {
            }
            // Any failure, whether from the network or from parsing, is ignored silently and
            // reported as version 1.0.0.
            return new Version(1, 0, 0);

        }

        public static Guid CheckUsername(string username, string password)
        {

            // The credentials are joined with a pipe, encoded as UTF-8 and then as Base64. For
            // example, "a" and "b" give "a|b", which becomes "YXxi". Escaping is needed because
            // Base64 output can contain '+', '/' and '=', which have meaning in a query string.
            string merged = string.Format("{0}|{1}", username, password);
            var data = System.Convert.ToBase64String(
                Encoding.UTF8.GetBytes(
                    merged),
                    Base64FormattingOptions.None);

            // Creates a WebRequest bject
            var _request = WebRequest.Create(String.Format("{0}/CheckCredentials/?data={1}", CredentialURL, Uri.EscapeDataString(data)));

            _request.Credentials = CredentialCache.DefaultCredentials;
            // Set the Method property on the request object to GET.
            _request.Method = "GET";
            // Timeout is in milliseconds, so the check gives up after 30 seconds.
            _request.Timeout = 30000;

            _request = CheckProxy(_request);
            try
            {
                // Get the response.
                var response = _request.GetResponse();
                // Display the status.
                Console.WriteLine(((HttpWebResponse)response).StatusDescription);
                // Get the stream containing content returned by the server.
                var sr = new StreamReader(response.GetResponseStream());
                // Read the content.
                string responseFromServer = sr.ReadToEnd();
                // Display the content.
                Console.WriteLine(responseFromServer);
                // Clean up the streams.
                sr.Close();
                response.Close();
                // The response body is a quoted GUID string; it is unquoted the same way as the
                // version response and then parsed.
                return new Guid(responseFromServer.Replace("\"", " ").Trim());
            }
            catch (Exception e)
            {
                Log.Error("Username", e);
                Toast showToast = new Toast();
                showToast.DisplayName = e.Message;
                Mediator.PostMessage(MessageKeys.ShowToast, showToast);
            }
            // Guid.Empty is the failure signal. It is returned after any network or parse error,
            // once the error has been logged and shown as a toast.
            return Guid.Empty;
        }

        public static string Upload(PhocusServiceClient.LoggerDataTransfer model)
        {
            // The length limit is raised to Int32.MaxValue because the serialized model can
            // include raw sound bytes for every epoch, which would otherwise exceed the
            // serializer's default maximum.
            var json = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Serialize(model);
            var _request = (HttpWebRequest)WebRequest.Create(URL);

            var data = Encoding.UTF8.GetBytes(json);
            _request.Method = "POST";
            _request.ContentType = "application/json";
            _request.Timeout = Timeout.Infinite;

            // The proxy is applied before GetRequestStream, because the connection is opened when
            // the request stream is requested.
            _request = CheckProxy(_request);

            // Writing the body happens outside the try, so connection or write failures here reach
            // the caller without a log entry or toast.
            var stream = _request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();
            try
            {
                // Get the response.
                var response = _request.GetResponse();
                Console.WriteLine(((HttpWebResponse)response).StatusDescription);
                // Get the stream containing content returned by the server.
                var sr = new StreamReader(response.GetResponseStream());
                // Read the content.

                Console.WriteLine(sr.ReadToEnd());
                // Clean up the streams.
                sr.Close();
                response.Close();
            }
            catch (Exception e)
            {
                Log.Error("Upload", e);
                Toast showToast = new Toast();
                showToast.DisplayName = e.Message;
                Mediator.PostMessage(MessageKeys.ShowToast, showToast);
                // Unlike the download methods, upload errors are rethrown after the toast, so
                // callers must handle the exception.
                throw;
            }
            // On success the server's response body is only printed to the console, and an empty
            // string is always returned.
            return "";
        }

        public static PhocusServiceClient.LoggerDataTransfer DownloadLogger(string id, int serial, DateTime begin, DateTime end)
        {
            // Both dates are formatted with the invariant culture in the "dd|MM|yyyy-HH:mm:ss"
            // pattern, so the query does not change with the machine's locale. id and serial are
            // inserted exactly as given.
            var _request = (HttpWebRequest)WebRequest.Create(String.Format("{0}/DownloadLogger/?id={1}&serial={2}&begin={3}&end={4}", URL, id, serial, begin.ToString("dd|MM|yyyy-HH:mm:ss", CultureInfo.InvariantCulture), end.ToString("dd|MM|yyyy-HH:mm:ss", CultureInfo.InvariantCulture)));

            _request.Credentials = CredentialCache.DefaultCredentials;
            _request.Accept = "application/json";
            _request.Method = "GET";
            _request.Timeout = Timeout.Infinite;
            _request = CheckProxy(_request);

            try
            {
                // Get the response.
                var response = _request.GetResponse();
                // Get the stream containing content returned by the server.
                var sr = new StreamReader(response.GetResponseStream());
                // Read the content.
                string responseFromServer = sr.ReadToEnd();
                // Clean up the streams.
                response.Close();
                sr.Close();
                // The same raised length limit as Upload is used, because the returned logger can
                // carry sound data.
                return new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<PhocusServiceClient.LoggerDataTransfer>(responseFromServer);
            }
            catch (Exception e)
            {
                Log.Error("Download", e);
                Toast showToast = new Toast();
                showToast.DisplayName = e.Message;
                Mediator.PostMessage(MessageKeys.ShowToast, showToast);
            }
            // On failure a new empty transfer object is returned instead of null. Its Epochs and
            // Deployments are whatever the type defaults them to, and the database conversion
            // above skips null arrays.
            return new LoggerDataTransfer();

        }

        public static List<LoggerDataTransfer> DownloadLoggersBetweenDates(string id, DateTime begin, DateTime end)
        {
            // This uses the same endpoint without the serial parameter and expects a JSON array of
            // loggers within the date range.
            var _request = (HttpWebRequest)WebRequest.Create(String.Format("{0}/DownloadLogger/?id={1}&begin={2}&end={3}", URL, id, begin.ToString("dd|MM|yyyy-HH:mm:ss", CultureInfo.InvariantCulture), end.ToString("dd|MM|yyyy-HH:mm:ss", CultureInfo.InvariantCulture)));

            _request.Credentials = CredentialCache.DefaultCredentials;
            _request.Accept = "application/json";
            _request.Method = "GET";
            _request.Timeout = Timeout.Infinite;
            _request = CheckProxy(_request);

            try
            {
                // Get the response.
                var response = _request.GetResponse();
                // Get the stream containing content returned by the server.
                var sr = new StreamReader(response.GetResponseStream());
                // Read the content.
                string responseFromServer = sr.ReadToEnd();
                // Clean up the streams.
                response.Close();
                sr.Close();
                var serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = Int32.MaxValue;
                return serializer.Deserialize<List<LoggerDataTransfer>>(responseFromServer);
            }
            catch (Exception e)
            {
                Log.Error("Download Dates", e);
                Toast showToast = new Toast();
                showToast.DisplayName = e.Message;
                Mediator.PostMessage(MessageKeys.ShowToast, showToast);
            }
            // On failure, after the log entry and toast, an empty list is returned, so callers
            // cannot tell an error from a range with no loggers.
            return new List<LoggerDataTransfer>();

        }
        #endregion
        #region Proxy
        /// <summary>
        /// When automatic proxy detection is turned off in settings, the request gets an explicit
        /// proxy built from the stored domain, port and credentials. Otherwise it is returned
        /// unchanged and keeps the default proxy. An empty username means the proxy authenticates
        /// with the current user's default credentials.
        /// </summary>
        static HttpWebRequest CheckProxy(HttpWebRequest request)
        {
            if (!Properties.Settings.Default.ProxyAuto)
            {
                WebProxy proxy = new WebProxy();

                if (string.IsNullOrEmpty(Properties.Settings.Default.ProxyUsername))
                {
                    proxy.UseDefaultCredentials = true;
                }
                else
                {
                    proxy.Credentials = new NetworkCredential() { UserName = Properties.Settings.Default.ProxyUsername, Password = Properties.Settings.Default.ProxyPassword };
                }
                // The address is the domain setting joined to the port with a colon. new Uri
                // throws UriFormatException if that text is not an absolute URI, and this happens
                // before any request is sent.
                proxy.Address = new Uri(string.Format("{0}:{1}", Properties.Settings.Default.ProxyDomain, Properties.Settings.Default.ProxyPort));
                request.Proxy = proxy;
            }
            return request;
        }

        /// <summary>
        /// Performs the same proxy setup as the HttpWebRequest overload. Overload resolution picks
        /// this one for requests typed as WebRequest, such as those in CheckVersion and
        /// CheckUsername, and the more specific overload for the cast requests.
        /// </summary>
        static WebRequest CheckProxy(WebRequest request)
        {
            if (!Properties.Settings.Default.ProxyAuto)
            {
                WebProxy proxy = new WebProxy();
                if (string.IsNullOrEmpty(Properties.Settings.Default.ProxyUsername))
                {
                    proxy.UseDefaultCredentials = true;
                }
                else
                {
                    proxy.Credentials = new NetworkCredential() { UserName = Properties.Settings.Default.ProxyUsername, Password = Properties.Settings.Default.ProxyPassword };
                }
                proxy.Address = new Uri(string.Format("{0}:{1}", Properties.Settings.Default.ProxyDomain, Properties.Settings.Default.ProxyPort));
                request.Proxy = proxy;
            }
            return request;
        }
        #endregion
    }
}
