/*
 * Drives the readback page: it pulls logged data from connected loggers through the Device layer,
 * reports per-logger failures, and can upload the stored loggers to a remote service and then
 * delete them locally. A single instance is kept and handed out by GetPage, and it shares a
 * BatchViewModel whose events feed connection state back into this view model. Readback runs on a
 * background task in two ways: from the ReadBack command for the selected loggers, or
 * automatically when a LoggerConnected message arrives for every logger in the batch. Other views
 * learn of progress through StartProcess and FinishProcess messages posted around the work. A
 * successful readback opens a Yes/No prompt, and a Yes answer uploads, deletes and clears the
 * comms.
 */
using System.Windows.Forms;
using System.Windows.Input;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using System.Threading.Tasks;
using Valmebex.SydeRex.SydeRexDatabase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Log = Valmebex.Utilities.Log;
using Valmebex.SydeRex.Properties;
using Valmebex.Data;
using Valmebex.SydeRex.Foundation;
using Valmebex.CommsObserver;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class ReadbackCommsViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Single shared instance, created on the first GetPage call.
        /// </summary>
        private static ReadbackCommsViewModel Page;
        private readonly SynchronizationContext m_context;
        private const string TAG = "Comms ViewModel";

        /// <summary>
        /// Set while an upgrade toast has been shown and cleared three seconds later, so repeated
        /// connection updates post at most one toast in that window.
        /// </summary>
        private bool UpgradeMessage;

        private bool m_DeviceConnected,
                     m_ReadbackResults,
                     m_ShowMessagePrompt,
                     m_ReadBackFinished,
                     m_ReadBackSoundFiles;
        private List<string> m_failedMessageList;
        /// <summary>
        /// Starts true because no upload is in progress when the page is created.
        /// </summary>
        private bool m_UploadFinished = true;

        #region ReadbackProperties

        #region Data Members

        private CommandViewModel m_YesDeleteCommand,
                                 m_NoDeleteCommand;

        private CommandViewModel m_ClearCommand;

        private CommandViewModel m_ProgramCommand;

        private RelayCommand m_ReadBackCommand;

        private RelayCommand m_CancelReadbackCommand;

        private RelayCommand m_UploadCommand;

        private BatchViewModel m_BatchContext;

        #endregion

        #region Static Properties

        /// <summary>
        /// Only the first call's context is used. Later calls return the same instance but still
        /// reload all batches each time the page is requested.
        /// </summary>
        public static ReadbackCommsViewModel GetPage(SynchronizationContext context)
        {
            if (Page == null)
            {
                Page = new ReadbackCommsViewModel(context);
            }
            Page.BatchContext.GetAllBatches();
            return Page;
        }

        #endregion

        #region Public Properties
        public string PromptDelete { get; set; }
        public bool ConnectedDevice
        {
            get { return m_DeviceConnected; }
            set
            {
                m_DeviceConnected = value;

                // The assignment inside the condition replaces a true value with whether the comms
                // version is at least 2.0. For version 1.5 the field ends false and the upgrade
                // branch runs, while a false input skips the version query entirely.
                if (m_DeviceConnected && !(m_DeviceConnected = Device.GetCommsVersion() >= new Version(2, 0)))
                {
                    if (!UpgradeMessage)
                    {
                        UpgradeMessage = true;
                        Mediator.PostMessage(MessageKeys.ShowToast,
                                             new Toast
                                             {
                                                 DisplayName = $"Device needs an upgrade, contact customer service"
                                             });
                    }
                    // A delay task starts on every below-version update, whether or not a toast
                    // was posted, and whichever finishes first clears the flag.
                    Task.Run(() =>
                             {
                                 Thread.Sleep(3000);
                                 UpgradeMessage = false;
                             });
                }
                OnPropertyChanged(() => ConnectedDevice);
            }
        }

        public bool ReadbackResults
        {
            get { return m_ReadbackResults; }
            set
            {
                m_ReadbackResults = value;
                OnPropertyChanged(() => ReadbackResults);
            }
        }

        public bool ShowMessagePrompt
        {
            get { return m_ShowMessagePrompt; }
            set
            {
                m_ShowMessagePrompt = value;
                OnPropertyChanged(() => ShowMessagePrompt);
                // Only a true value opens the dialog; setting false just updates the binding.
                if (value)
                {
                    // The dialog is shown on its own task, so the setter returns at once and the
                    // Yes or No handler later runs on that task's thread, not the caller's.
                    new Task(() =>
                                     {
                                         var AppName = AppDomain.CurrentDomain.FriendlyName;
                                         // The process name is the domain's friendly name cut at
                                         // its last dot, so a name like App.exe looks up processes
                                         // named App. The first match's main window becomes the
                                         // dialog owner.
                                         var processes = System.Diagnostics.Process.GetProcessesByName(AppName.Substring(0, AppName.LastIndexOf('.')));
                                         DialogResult result = MessageBox.Show(new WindowWrapper(processes[0].MainWindowHandle), PromptDelete, Resources.sReadbackSuccess, MessageBoxButtons.YesNo);
                                         if (result == DialogResult.Yes)
                                         {
                                             DeleteYesPrompt();
                                         }
                                         else if (result == DialogResult.No)
                                         {
                                             DeleteNoPrompt();
                                         }
                                     }).Start();
                }
            }
        }

        public bool ReadBackFinished
        {
            get { return m_ReadBackFinished; }
            set
            {
                m_ReadBackFinished = value;
                OnPropertyChanged(() => ReadBackFinished);
            }
        }

        public bool UploadFinished
        {
            get { return m_UploadFinished; }
            set
            {
                m_UploadFinished = value;
                OnPropertyChanged(() => UploadFinished);
            }
        }

        public bool ReadBackSoundFiles
        {
            get { return m_ReadBackSoundFiles; }
            set
            {
                m_ReadBackSoundFiles = value;
                OnPropertyChanged(() => ReadBackSoundFiles);
            }
        }

        public List<string> FailedMessageList
        {
            get { return m_failedMessageList; }
            set
            {
                m_failedMessageList = value;
                OnPropertyChanged(() => FailedMessageList);
            }
        }

        public CommandViewModel YesDeleteCommand
        {
            get { return m_YesDeleteCommand; }
            set
            {
                m_YesDeleteCommand = value;
                OnPropertyChanged(() => YesDeleteCommand);
            }
        }

        public CommandViewModel NoDeleteCommand
        {
            get { return m_NoDeleteCommand; }
            set
            {
                m_NoDeleteCommand = value;
                OnPropertyChanged(() => NoDeleteCommand);
            }
        }

        public CommandViewModel ClearCommand
        {
            get { return m_ClearCommand; }
            set
            {
                m_ClearCommand = value;
                OnPropertyChanged(() => ClearCommand);
            }
        }

        public CommandViewModel ProgramCommand
        {
            get { return m_ProgramCommand; }
            set
            {
                m_ProgramCommand = value;
                OnPropertyChanged(() => ProgramCommand);
            }
        }
        public RelayCommand ReadBackCommand
        {
            get { return m_ReadBackCommand; }
            set
            {
                m_ReadBackCommand = value;
                OnPropertyChanged(() => ReadBackCommand);
            }
        }

        public RelayCommand CancelReadbackCommand
        {
            get { return m_CancelReadbackCommand; }
            set
            {
                m_CancelReadbackCommand = value;
                OnPropertyChanged(() => CancelReadbackCommand);
            }
        }

        public RelayCommand UploadCommand
        {
            get { return m_UploadCommand; }
            set
            {
                m_UploadCommand = value;
                OnPropertyChanged(() => UploadCommand);
            }
        }

        public BatchViewModel BatchContext
        {
            get { return m_BatchContext; }
            set
            {
                m_BatchContext = value;
                OnPropertyChanged(() => BatchContext);
            }
        }

        /// <summary>
        /// True while an automatic readback started by a LoggerConnected message is running; it
        /// keeps a second one from starting.
        /// </summary>
        public bool Reading { get; private set; }
        #endregion
        #endregion
        public ReadbackCommsViewModel(SynchronizationContext context)
        {
            // The ConnectedDevice setter queries the comms version when the device is reported
            // connected, so this can post the upgrade toast during construction.
            ConnectedDevice = Device.Manager.isDeviceConnected;
            ReadbackResults = false;
            ReadBackFinished = true;
            ReadBackSoundFiles = true;

            m_context = context;
            BatchContext = new BatchViewModel(context);
            // Both batch events refresh ConnectedDevice and push it back into the batch view
            // model, keeping the two in step.
            BatchContext.DoTheToast += BatchContext_DoTheToast;
            BatchContext.ShowReadbackResults += BatchContext_ShowReadbackResults;

            #region Commands
            #region Navigation
            ProgramCommand = new CommandViewModel
                             {
                                 DisplayName = Resources.sProgramTitle,
                                 Description = Resources.sProgramTooltip,
                                 Command = new RelayCommand((p) => ProgramNav()),
                             };
            #endregion

            YesDeleteCommand = new CommandViewModel()
                               {
                                   DisplayName = Resources.sPromptYes,
                                   Description = Resources.sPromptYes,
                                   Command = new RelayCommand((p) => DeleteYesPrompt())
                               };
            NoDeleteCommand = new CommandViewModel()
                              {
                                  DisplayName = Resources.sPromptNo,
                                  Description = Resources.sPromptNo,
                                  Command = new RelayCommand((p) => DeleteNoPrompt())
                              };

            // Clearing runs the same handler as answering No: it hides the results without
            // touching stored data.
            ClearCommand = new CommandViewModel()
                           {
                               DisplayName = Resources.sClear,
                               Description = Resources.sClear,
                               Command = new RelayCommand((p) => DeleteNoPrompt()),
                           };
            // The upload and delete run on a background task, and IsBusy and UploadFinished are
            // restored when it ends. Local data is deleted only if the upload reported success,
            // and unlike the Yes prompt the comms are not cleared.
            UploadCommand = new RelayCommand((p) =>
                                             {
                                                 IsBusy = true;
                                                 UploadFinished = false;
                                                 new Task(() =>
                                                          {
                                                              if (Upload()) DeleteData();
                                                              IsBusy = false;
                                                              UploadFinished = true;
                                                          }).Start();
                                             }
                                             );
            ReadBackCommand = new RelayCommand((p) => Readback());
            // Cancels through the Device layer directly; the same call is passed to the progress
            // bar via StartProcess.
            CancelReadbackCommand = new RelayCommand((p) => Device.CancelReadback());
            #endregion
            PromptDelete = Resources.SPromptDelete;
        }

        #region Privates
        /// <summary>
        /// Hides the results and the prompt flag; no data is uploaded or deleted.
        /// </summary>
        private void DeleteNoPrompt()
        {
            ReadbackResults = false;
            ShowMessagePrompt = false;
        }

        /// <summary>
        /// Device.ClearComms runs only after both the upload and the local delete, so a failed
        /// upload leaves the device and the database as they were.
        /// </summary>
        private void DeleteYesPrompt()
        {
            ReadbackResults = false;
            ShowMessagePrompt = false;
            IsBusy = true;
            new Task(() =>
                     {
                         if (Upload())
                         {
                             DeleteData();
                             Device.ClearComms();
                         }
                         IsBusy = false;
                     }).Start();
        }


        /// <summary>
        /// Serials are copied to a list first so removals do not change the query being enumerated.
        /// Each logger is removed and saved on its own, so one failure does not stop the rest. The
        /// method returns true in every path, including when some deletions failed.
        /// </summary>
        private bool DeleteData()
        {
            using (var db = DbAdapter.GetNewAdapter())
            {
                foreach (var serial in db.Loggers.Select(l => l.serial).ToList())
                {
                    {
                        var toRemove = db.Loggers.FirstOrDefault(l => l.serial == serial);
                        db.Loggers.Remove(toRemove);
                        try
                        {
                            db.SaveChanges();
                        }
                        catch (Exception e)
                        {
                            // Marking the entry Unchanged withdraws the failed removal, so the
                            // next SaveChanges does not retry it and block the remaining
                            // deletions.
                            db.Entry(toRemove).State = System.Data.Entity.EntityState.Unchanged;
                            Mediator.PostMessage(MessageKeys.ShowToast,
                                                 new Toast
                                                 {
                                                     DisplayName = $"Error Deleting Data. {e.Message}"
                                                 });
                        }
                    }
                }
            }
            return true;
        }

        private bool Upload()
        {
            var username = Settings.Default.RemoteUsername;
            var password = Settings.Default.RemotePassword;
            // Null and empty are both turned into an empty string so the check below treats them
            // the same. Both values must be non-empty for an upload to be attempted.
            if (username == null || username == String.Empty) username = "";
            if (password == null || password == String.Empty) password = "";
            if (username != "" && password != "")
            {
                var rr = new RemoteRoutine();

                // The routine is called through the IPhocusRoutine interface. Only the exact
                // string OK counts as success, and any other text is shown in the error toast.
                var result = ((IPhocusRoutine)rr).UploadLoggers(username, password);
                if (result != "OK")
                {
                    // Flash an error toast
                    Mediator.PostMessage(MessageKeys.ShowToast,
                                         new Toast
                                         {
                                             DisplayName = $"ERROR -> Data has not been deleted. {result}"
                                         });
                    return false;
                }

                Mediator.PostMessage(MessageKeys.ShowToast,
                                     new Toast
                                     {
                                         DisplayName = "The data has been uploaded successfully."
                                     });

                return true;
            }

            // Reached when either credential is missing; returns false so callers skip deleting
            // data.
            Mediator.PostMessage(MessageKeys.ShowToast,
                     new Toast
                     {
                         DisplayName = "Check Credentials -> Settings"
                     });

            return false;
        }

        /// <summary>
        /// Handler for the batch's ShowReadbackResults event: it shows or hides the results as the
        /// event says and refreshes connection state in both view models.
        /// </summary>
        private void BatchContext_ShowReadbackResults(object sender, bool e)
        {
            ReadbackResults = e;
            ConnectedDevice = Device.Manager.isDeviceConnected;
            BatchContext.DeviceConnected = ConnectedDevice;
        }

        /// <summary>
        /// Handler for DoTheToast: the event's flag becomes the busy state, the results are hidden,
        /// and connection state is refreshed.
        /// </summary>
        private void BatchContext_DoTheToast(object sender, bool e)
        {
            IsBusy = e;
            ReadbackResults = false;
            ConnectedDevice = Device.Manager.isDeviceConnected;
            BatchContext.DeviceConnected = ConnectedDevice;
        }

        /// <summary>
        /// Does nothing for comms versions below 2.0. Serials are collected on the calling thread
        /// from both the selected batch loggers and the selected found loggers. The readback itself
        /// runs on a background task, while the connection refresh at the end runs right after that
        /// task is started rather than when it completes.
        /// </summary>
        public void Readback()
        {
            if (Device.GetCommsVersion() < new Version(2, 0))
            {
                return;
            }

            ReadBackFinished = false;
            ReadbackResults = false;
            ShowMessagePrompt = false;
            List<LoggerViewModel> loggersToReadBack = new List<LoggerViewModel>();
            loggersToReadBack.AddRange(BatchContext.SelectedBatchLoggers);
            loggersToReadBack.AddRange(BatchContext.FoundLoggerCollection.Where(l => l.IsSelected));
            List<int> loggerSerials = new List<int>();
            // A fresh list is made for each run and the background task below appends to it, so
            // the results of a previous run are discarded here.
            FailedMessageList = new List<string>();
            foreach (var logger in loggersToReadBack)
            {
                loggerSerials.Add((int)logger.Serial);
            }
            new Task(() =>
                     {
                         // The progress bar's StartProcess sink receives Device.CancelReadback as
                         // its cancel action. CannotUpdateDataPath is posted alongside it and is
                         // paired with CanUpdateDataPath in the finally block.
                         Mediator.PostMessage(MessageKeys.StartProcess, new Action(Device.CancelReadback));
                         Mediator.PostMessage(MessageKeys.CannotUpdateDataPath);

                         try
                         {
                             var result = Device.ReadBack(loggerSerials, false);
                             if (result.Success)
                             {
                                 // A successful call still separates data actually read (OK, which
                                 // also opens the delete prompt) from any other code, which only
                                 // reports that there was nothing to read.
                                 switch (Device.ReadBackResultsCode)
                                 {
                                     case ResultCodes.OK:
                                         Log.Message(TAG, "Readback Success");
                                         FailedMessageList.Add(Resources.sReadbackSuccess);
                                         BatchContext.UpdateLoggerList();
                                         ShowMessagePrompt = true;
                                         break;

                                     default:
                                         Log.Message(TAG, "Readback Success - No Log");
                                         FailedMessageList.Add(Resources.sNoDataToReadback);
                                         BatchContext.UpdateLoggerList();
                                         break;
                                 }
                             }
                             else
                             {
                                 if (result.HasMessages)
                                 {


                                     // With exactly one message, the failed-loggers heading is
                                     // added only when that message is not the no-data text. For
                                     // example, a single entry "101: <no-data text>" produces just
                                     // that line and the blank entry, while two messages always
                                     // get the heading.
                                     if (result.Messages.Count() == 1)
                                     {
                                         if (result.Messages.First().Value.ToString() != Resources.sNoDataToReadback)
                                             FailedMessageList.Add(Resources.
                                                                   sReadbackFailedLoggers);
                                     }
                                     else
                                     {
                                         FailedMessageList.Add(Resources.
                                                               sReadbackFailedLoggers);
                                     }
                                     foreach (var message in result.Messages)
                                     {
                                         var failureMessages = $"{message.Key}: {message.Value}";
                                         FailedMessageList.Add(failureMessages);
                                         Log.Message("Readback failed for logger: ", failureMessages);
                                     }
                                     // A blank entry ends the failure block in the list.
                                     FailedMessageList.Add(" ");
                                 }
                             }
                             // Posted with true whenever no exception escaped, even when the
                             // readback reported failure.
                             Mediator.PostMessage(MessageKeys.FinishProcess, true);
                         }
                         catch (Exception e)
                         {
                             Log.Error(TAG, e);
                             // On an exception the progress bar is stopped with false and a
                             // generic comms error line is appended.
                             Mediator.PostMessage(MessageKeys.FinishProcess, false);
                             FailedMessageList.Add("Comms Module Error");
                         }
                         finally
                         {
                             // Runs in every outcome, re-enabling data-path changes and showing
                             // the results panel.
                             Mediator.PostMessage(MessageKeys.CanUpdateDataPath);
                             ReadbackResults = true;
                             ReadBackFinished = true;
                         }
                     }).Start();
            ConnectedDevice = Device.Manager.isDeviceConnected;
            BatchContext.DeviceConnected = ConnectedDevice;
        }

        /// <summary>
        /// Hides the results before navigating to the programming page with the stored context.
        /// </summary>
        public void ProgramNav()
        {
            ReadbackResults = false;
            List<LoggerViewModel> loggersToReadBack = new List<LoggerViewModel>();
            loggersToReadBack.AddRange(BatchContext.SelectedBatchLoggers);
            loggersToReadBack.AddRange(BatchContext.FoundLoggerCollection.Where(l => l.IsSelected));
            Nav.Service.NavigateTo(new ProgramCommsViewModel(m_context, null), true);
        }

        /// <summary>
        /// Runs when a LoggerConnected message is posted. Unlike Readback, it reads back every
        /// logger in the batch's LoggerCollection, not only the selected ones, and a message
        /// arriving while Reading is true is ignored.
        /// </summary>
        [MediatorMessageSink(MessageKeys.LoggerConnected)]
        public void DeviceConnected(ConnectionArgs e)
        {
            if (!Reading)
            {
                Reading = true;
                Task.Run(() =>
                         {
                             try
                             {
                                 // Returning here still runs the finally block, which resets
                                 // Reading, posts CanUpdateDataPath and sets ReadbackResults, even
                                 // though StartProcess was never posted.
                                 if (Device.GetCommsVersion() < new Version(2, 0))
                                 {
                                     return;
                                 }

                                 FailedMessageList = new List<string>();
                                 List<int> loggerSerials = new List<int>();
                                 foreach (var logger in BatchContext.LoggerCollection)
                                 {
                                     loggerSerials.Add((int)logger.Serial);
                                 }
                                 Mediator.PostMessage(MessageKeys.StartProcess, new Action(Device.CancelReadback));
                                 Mediator.PostMessage(MessageKeys.CannotUpdateDataPath);
                                 RoutineResult result = Device.ReadBack(loggerSerials, false);
                                 if (result.Success)
                                 {
                                     switch (Device.ReadBackResultsCode)
                                     {
                                         case ResultCodes.OK:
                                             Log.Message(TAG, "Readback Success");
                                             FailedMessageList.Add(Resources.sReadbackSuccess);
                                             BatchContext.UpdateLoggerList();
                                             ShowMessagePrompt = true;
                                             break;

                                         default:
                                             Log.Message(TAG, "Readback Success - No Log");
                                             FailedMessageList.Add(Resources.sNoDataToReadback);
                                             BatchContext.UpdateLoggerList();
                                             break;
                                     }
                                 }
                                 else
                                 {
                                     // Here the failed-loggers heading is added for any number of
                                     // messages, including a single no-data message.
                                     if (result.HasMessages)
                                     {
                                         FailedMessageList.Add(Resources.sReadbackFailedLoggers);
                                         foreach (var message in result.Messages)
                                         {
                                             var failureMessages = $"{message.Key}: {message.Value}";
                                             FailedMessageList.Add(failureMessages);
                                             Log.Message("Readback failed for logger: ", failureMessages);
                                         }
                                         FailedMessageList.Add(" ");
                                     }
                                 }
                                 // The logger list is refreshed again on every path that reaches
                                 // this line, including after a failed readback.
                                 BatchContext.UpdateLoggerList();
                                 Mediator.PostMessage(MessageKeys.FinishProcess, true);
                             }
                             catch (Exception e)
                             {
                                 Log.Error(TAG, e);
                                 Mediator.PostMessage(MessageKeys.FinishProcess, false);
                                 FailedMessageList.Add("Comms Module Error");
                             }
                             finally
                             {
                                 Mediator.PostMessage(MessageKeys.CanUpdateDataPath);
                                 ReadbackResults = true;
                                 // Cleared in finally so a later LoggerConnected message can start
                                 // a new readback even after an exception.
                                 Reading = false;
                                 ConnectedDevice = Device.Manager.isDeviceConnected;
                                 BatchContext.DeviceConnected = ConnectedDevice;
                             }
                         });
            }
        }


        /// <summary>
        /// Runs when a LoggerDisconnected message is posted: any running readback is cancelled
        /// before connection state is refreshed.
        /// </summary>
        [MediatorMessageSink(MessageKeys.LoggerDisconnected)]
        public void DeviceDisConnected(ConnectionArgs e)
        {
            Device.CancelReadback();
            ConnectedDevice = Device.Manager.isDeviceConnected;
            BatchContext.DeviceConnected = ConnectedDevice;
        }
        #endregion
    }

    //Wrapper class for use of showing a dialog at the moment.  
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Raw window handle returned as Handle so MessageBox.Show can use the process main window
        /// as the dialog owner.
        /// </summary>
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public System.IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
