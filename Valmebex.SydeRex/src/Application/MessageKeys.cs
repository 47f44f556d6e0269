/*
 * Lists the keys that identify application-wide messages, such as navigation, device connection,
 * new data or alarms, and requests to show dialogs or windows; several come in opposite pairs,
 * like CanNavigate and CannotNavigate or EnableMap and DisableMap.
 */
namespace Valmebex.SydeRex.Application
{

    #region MessageKeys
    public enum MessageKeys
    {
        Navigate,
        LoggerConnected,
        LoggerDisconnected,
        AppStarted,
        AppStopping,
        NewData,
        NewAlarm,
        SettingsChanged,
        NewDataView,
        DisplayLog,
        ShowToast,
        DeviceConfigRead,
        ShowCommandOverview,
        ShowDialog,
        DisplayHelp,
        DisplayChartWindow,
        DisplayHistoWindow,
        DisplayReadbackResults,
        StartProcess,
        FinishProcess,
        SelectedGroupChanged,
        GetSelectedGroup,
        DisplayCommentWindow,
        UpdateCommentToolTip,
        CanUpdateDataPath,
        CannotUpdateDataPath,
        CanNavigate,
        CannotNavigate,
        EnableMap,
        DisableMap
    }
    #endregion
}
