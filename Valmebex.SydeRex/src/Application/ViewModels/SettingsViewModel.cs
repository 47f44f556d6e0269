/*
 * Edits application settings: the database folder, remote credentials, proxy options and the
 * restricted flag. The constructor reads current values from user settings and from
 * LocationSettings. Save stores the path and repoints the database adapter, and checks for a
 * required database update when the folder changed. It then stores the credentials and proxy
 * values and posts a confirmation toast. Two mediator message sinks set and clear
 * ReadBackFinished, which starts as the opposite of Device.RunningReadBack.
 */
using System;
using System.Threading;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using GeneralSettings;
using Valmebex.SydeRex.SydeRexDatabase;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class SettingsViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Commands
        /// </summary>
        private CommandViewModel m_SaveCommand;
        public CommandViewModel SaveCommand
        {
            get { return m_SaveCommand; }
            set
            {
                m_SaveCommand = value;
                OnPropertyChanged(() => SaveCommand);
            }
        }

        private CommandViewModel m_RestoreCommand;
        public CommandViewModel RestoreCommand
        {
            get { return m_RestoreCommand; }
            set
            {
                m_RestoreCommand = value;
                OnPropertyChanged(() => RestoreCommand);
            }
        }

        private Boolean m_ReadBackFinished;
        public Boolean ReadBackFinished
        {
            get { return m_ReadBackFinished; }
            set
            {
                m_ReadBackFinished = value;
                OnPropertyChanged(() => ReadBackFinished);
            }
        }

        private String m_DBPath;
        public String DBPath
        {
            get { return m_DBPath; }
            set
            {
                m_DBPath = value;
                OnPropertyChanged(() => DBPath);
            }
        }
        private String m_Username;
        public String Username
        {
            get { return m_Username; }
            set
            {
                m_Username = value;
                OnPropertyChanged(() => Username);
            }
        }
        private String m_Password;
        public String Password
        {
            get { return m_Password; }
            set
            {
                m_Password = value;
                OnPropertyChanged(() => Password);
            }
        }

        private Boolean m_AutoProxy;
        public Boolean AutoProxy
        {
            get { return m_AutoProxy; }
            set
            {
                m_AutoProxy = value;
                // ProxyEdit is set to the inverse of the new value before AutoProxy raises its own
                // notification.
                ProxyEdit = !value;
                OnPropertyChanged(() => AutoProxy);
            }
        }

        private Boolean m_IsRestricted;
        /// <summary>
        /// This editable flag hides the read-only IsRestricted of WorkspaceViewModel; it reaches
        /// the stored setting only when SaveProxy runs, while the base property reads the stored
        /// setting directly.
        /// </summary>
        public Boolean IsRestricted
        {
            get { return m_IsRestricted; }
            set
            {
                m_IsRestricted = value;
                OnPropertyChanged(() => IsRestricted);
            }
        }

        private String m_ProxyDomain;
        public String ProxyDomain
        {
            get { return m_ProxyDomain; }
            set
            {
                m_ProxyDomain = value;
                OnPropertyChanged(() => ProxyDomain);
            }
        }
        private String m_ProxyPort;
        public String ProxyPort
        {
            get { return m_ProxyPort; }
            set
            {
                m_ProxyPort = value;
                OnPropertyChanged(() => ProxyPort);
            }
        }
        private String m_ProxyUsername;
        public String ProxyUsername
        {
            get { return m_ProxyUsername; }
            set
            {
                m_ProxyUsername = value;
                OnPropertyChanged(() => ProxyUsername);
            }
        }
        private String m_ProxyPassword;
        public String ProxyPassword
        {
            get { return m_ProxyPassword; }
            set
            {
                m_ProxyPassword = value;
                OnPropertyChanged(() => ProxyPassword);
            }
        }

        private Boolean m_ProxyEdit;
        public Boolean ProxyEdit
        {
            get { return m_ProxyEdit; }
            set
            {
                m_ProxyEdit = value;
                OnPropertyChanged(() => ProxyEdit);
            }
        }

        private CommandViewModel m_SaveCredentialsCommand;
        public CommandViewModel SaveCredentialsCommand
        {
            get { return m_SaveCredentialsCommand; }
            set
            {
                m_SaveCredentialsCommand = value;
                OnPropertyChanged(() => SaveCredentialsCommand);
            }
        }

        private CommandViewModel m_SelectDirectoryCommand;
        public CommandViewModel SelectDirectoryCommand
        {
            get { return m_SelectDirectoryCommand; }
            set
            {
                m_SelectDirectoryCommand = value;
                OnPropertyChanged(() => SelectDirectoryCommand);
            }
        }

        public SettingsViewModel(SynchronizationContext context)
        {
            SaveCommand = new CommandViewModel()
            {
                DisplayName = Properties.Resources.sSaveSettings,
                Description = Properties.Resources.sSaveDescription,
                Command = new RelayCommand(p => { Save(); })
            };

            RestoreCommand = new CommandViewModel()
            {
                DisplayName = Properties.Resources.sRestore,
                Description = Properties.Resources.sRestoreDescription,
                Command = new RelayCommand(p => { Restore(); })
            };

            SelectDirectoryCommand = new CommandViewModel()
            {
                DisplayName = Properties.Resources.sSelectText,
                Description = Properties.Resources.sSelectText,
                Command = new RelayCommand(p => { SelectDirectory(); })
            };

            ReadBackFinished = !Device.RunningReadBack;
            
            DBPath = LocationSettings.GetCurrentPhocusDBPath();
            
            using (SydeRexEntities ctx = DbAdapter.GetNewAdapter())
            {
                String user = Properties.Settings.Default.RemoteUsername;
                String password = Properties.Settings.Default.RemotePassword;

                // Null or empty stored values become empty strings, so the bound fields start
                // non-null.
                if (user != null && user != String.Empty)
                    Username = user;
                else
                    Username = "";
                if (password != null && password != String.Empty)
                    Password = password;
                else
                    Password = "";
            }

            // Proxy values are assigned as stored, without the null normalisation applied to the
            // credentials.
            AutoProxy = Properties.Settings.Default.ProxyAuto;
            ProxyDomain = Properties.Settings.Default.ProxyDomain;
            ProxyPort = Properties.Settings.Default.ProxyPort;
            ProxyUsername = Properties.Settings.Default.ProxyUsername;
            ProxyPassword = Properties.Settings.Default.ProxyPassword;
            IsRestricted = Properties.Settings.Default.IsRestricted;
        }

        private void SelectDirectory()
        {
            System.Windows.Forms.FolderBrowserDialog d = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens at the stored path, not at an unsaved DBPath the user may have
            // already changed.
            d.SelectedPath = LocationSettings.GetCurrentPhocusDBPath();
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DBPath = d.SelectedPath;
            }
            d.Dispose();
        }

       
        
        /// <summary>
        /// Save current settings.
        /// </summary>
        public void Save()
        {
            
            bool databasereloadrequired = false;
            // Compared before SetDBPath, because after that call the stored path and DBPath would
            // match.
            if(LocationSettings.GetCurrentPhocusDBPath() != DBPath)
            {
                databasereloadrequired = true;
            }
            LocationSettings.SetDBPath(DBPath);
            // The path is read back from LocationSettings after SetDBPath, so the adapter uses
            // what was stored.
            DbAdapter.SetDataPath(LocationSettings.GetCurrentPhocusDBPath());
            // The update check runs only when the folder changed; a Save that leaves the path
            // untouched skips it.
            if (databasereloadrequired)
                DbAdapter.IsDatabaseUpdateRequired(LocationSettings.GetCurrentPhocusDBPath());

            // Credentials and proxy values are saved on every Save, each call persisting the
            // settings separately.
            SaveCredentials();
            SaveProxy();

            Toast t = new Toast()
            {
                DisplayName = Properties.Resources.sSettingsSaved
            };

            Mediator.PostMessage<Toast>(MessageKeys.ShowToast, t);
        }

        public void SaveProxy()
        {
            // Once saved, the restricted flag changes what WorkspaceViewModel's IsRestricted and
            // IsNotRestricted and AboutViewModel's label report the next time they are read.
            Properties.Settings.Default.IsRestricted = IsRestricted;
            Properties.Settings.Default.ProxyAuto = AutoProxy;
            Properties.Settings.Default.ProxyDomain = ProxyDomain;
            Properties.Settings.Default.ProxyPort = ProxyPort;
            Properties.Settings.Default.ProxyUsername = ProxyUsername;
            Properties.Settings.Default.ProxyPassword = ProxyPassword;
            Properties.Settings.Default.Save();
        }

        public void Restore()
        {
            // Stores an empty path and then shows whatever LocationSettings returns as current.
            // Only DBPath changes here; the database adapter is repointed only by Save.
            LocationSettings.SetDBPath(String.Empty);
            DBPath = LocationSettings.GetCurrentPhocusDBPath();  
            
            Toast t = new Toast()
            {
                DisplayName = "Default path restored"
            };

            Mediator.PostMessage<Toast>(MessageKeys.ShowToast, t);
        }

        public void SaveCredentials()
        {
            using (SydeRexEntities ctx = DbAdapter.GetNewAdapter())
            {
                // Written as typed, including empty strings, and saved immediately.
                Properties.Settings.Default.RemoteUsername = Username;
                Properties.Settings.Default.RemotePassword = Password;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Registered as the sink for the CannotUpdateDataPath message; it only clears
        /// ReadBackFinished.
        /// </summary>
        [MediatorMessageSink(MessageKeys.CannotUpdateDataPath)]
        public void DisableDataPath()
        {
            ReadBackFinished = false;
        }

        [MediatorMessageSink(MessageKeys.CanUpdateDataPath)]
        public void EnableDataPath()
        {
            // The CanUpdateDataPath counterpart, which sets the flag back to true.
            ReadBackFinished = true;
        }
    }
}
