// Client of the cloud service and its GetUserID message contracts, as its service reference generates them.
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Valmebex.SydeRex.PhocusServiceClient
{
    /// <summary>
    /// The request body is wrapped in a GetUserID element in the tempuri namespace, with username
    /// first and password second, as the Order values require.
    /// </summary>
    [MessageContract(WrapperName = "GetUserID", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class GetUserIDRequest
    {
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)] public string username;
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)] public string password;

        public GetUserIDRequest() { }
        public GetUserIDRequest(string username, string password) { this.username = username; this.password = password; }
    }

    /// <summary>
    /// The reply holds the returned Guid first and the int result second. The int is the service's
    /// out value.
    /// </summary>
    [MessageContract(WrapperName = "GetUserIDResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class GetUserIDResponse
    {
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 0)] public Guid GetUserIDResult;
        [MessageBodyMember(Namespace = "http://tempuri.org/", Order = 1)] public int result;

        public GetUserIDResponse() { }
        public GetUserIDResponse(Guid GetUserIDResult, int result) { this.GetUserIDResult = GetUserIDResult; this.result = result; }
    }

    /// <summary>
    /// Each method passes its arguments straight to Channel, the proxy that ClientBase creates on
    /// first use. The parameterless constructor takes the endpoint for IPhocus3Logger from the
    /// configuration file. Communication and service failures come back as exceptions from these
    /// calls, and the client must be closed or aborted after use.
    /// </summary>
    public class Phocus3LoggerClient : ClientBase<IPhocus3Logger>, IPhocus3Logger
    {
        public Phocus3LoggerClient() { }

        public LoggerDataTransfer DownloadLogger(Guid UserID, int serial_number, DateTime Begin, DateTime End) { return Channel.DownloadLogger(UserID, serial_number, Begin, End); }
        /// <summary>
        /// Async variants return the channel's Task unchanged, so errors surface when the task is
        /// awaited.
        /// </summary>
        public Task<LoggerDataTransfer> DownloadLoggerAsync(Guid UserID, int serial_number, DateTime Begin, DateTime End) { return Channel.DownloadLoggerAsync(UserID, serial_number, Begin, End); }
        public LoggerDataTransfer[] DownLoadLoggersForUser(Guid UserID, LoggerLoggerType Type) { return Channel.DownLoadLoggersForUser(UserID, Type); }
        public Task<LoggerDataTransfer[]> DownLoadLoggersForUserAsync(Guid UserID, LoggerLoggerType Type) { return Channel.DownLoadLoggersForUserAsync(UserID, Type); }
        public LoggerDataTransfer[] DownloadLoggersBetweenDates(Guid UserID, DateTime Begin, DateTime End) { return Channel.DownloadLoggersBetweenDates(UserID, Begin, End); }
        public Task<LoggerDataTransfer[]> DownloadLoggersBetweenDatesAsync(Guid UserID, DateTime Begin, DateTime End) { return Channel.DownloadLoggersBetweenDatesAsync(UserID, Begin, End); }
        public LoggerDataTransfer[] DownloadLoggersForUserBetweenDates(Guid UserID, DateTime Begin, DateTime End, LoggerLoggerType Type) { return Channel.DownloadLoggersForUserBetweenDates(UserID, Begin, End, Type); }
        public Task<LoggerDataTransfer[]> DownloadLoggersForUserBetweenDatesAsync(Guid UserID, DateTime Begin, DateTime End, LoggerLoggerType Type) { return Channel.DownloadLoggersForUserBetweenDatesAsync(UserID, Begin, End, Type); }

        /// <summary>
        /// An explicit implementation, so it can only be reached through the interface. It carries
        /// the message-contract request and response.
        /// </summary>
        GetUserIDResponse IPhocus3Logger.GetUserID(GetUserIDRequest request) { return Channel.GetUserID(request); }
        /// <summary>
        /// The form for callers: it builds the request, sends it, and splits the response into the
        /// return value and the out parameter.
        /// </summary>
        public Guid GetUserID(string username, string password, out int result)
        {
            // The cast is needed because the explicit implementation is not visible through the
            // class itself.
            GetUserIDResponse response = ((IPhocus3Logger)this).GetUserID(new GetUserIDRequest(username, password));
            // For example, a response of {GetUserIDResult = g, result = r} sets result to r and
            // returns g.
            result = response.result;
            return response.GetUserIDResult;
        }
        /// <summary>
        /// Returns the whole response, since a Task-returning method cannot have an out parameter;
        /// read the result field from it.
        /// </summary>
        public Task<GetUserIDResponse> GetUserIDAsync(GetUserIDRequest request) { return Channel.GetUserIDAsync(request); }

        /// <summary>
        /// The service's reply comes back as a string.
        /// </summary>
        public string UploadLoggerToDatabase(LoggerDataTransfer[] LoggersToUpload) { return Channel.UploadLoggerToDatabase(LoggersToUpload); }
        public Task<string> UploadLoggerToDatabaseAsync(LoggerDataTransfer[] LoggersToUpload) { return Channel.UploadLoggerToDatabaseAsync(LoggersToUpload); }
        /// <summary>
        /// Returns the service's bool, with serial choosing the logger the settings are for.
        /// </summary>
        public bool UploadConfig(int serial, ConfigDataTransfer config) { return Channel.UploadConfig(serial, config); }
        public Task<bool> UploadConfigAsync(int serial, ConfigDataTransfer config) { return Channel.UploadConfigAsync(serial, config); }
    }
}
