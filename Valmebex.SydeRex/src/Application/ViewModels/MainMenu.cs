/*
 * Main-menu view model that exposes navigation commands, enable flags and a device-connection
 * indicator for binding. The constructor builds four commands. Each one passes the stored
 * synchronization context to a target view model and hands that view model to Nav.Service.
 * Connection state is read from Device.Manager once at construction. It is read again whenever the
 * mediator delivers a logger connected or disconnected message. Each update swaps the Geometry
 * string so the indicator image follows the state.
 */
using System;
using System.Threading;
using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using System.Windows;
using Valmebex.SydeRex.Properties;

namespace Valmebex.SydeRex.Application.ViewModels
{
    /// <summary>
    /// Inherits OnPropertyChanged from ViewModel. Every settable property here stores its value and
    /// then raises a change notification without checking for an unchanged value, so assigning the
    /// same value still notifies bindings.
    /// </summary>
    public class MainMenu: ViewModel
    {
        /// <summary>
        /// Backing flag for IsDeviceConnected. It is only written through the property setter,
        /// which keeps Geometry in step with it.
        /// </summary>
        private bool m_DeviceConnected = false;
        /// <summary>
        /// Path-data string for the disconnected state, shown by assigning it to Geometry when
        /// IsDeviceConnected is set to false.
        /// </summary>
        private const string NO_DEVICE_IMG = "m 532.4375,363.65625 c -4.55545,0 -8.21875,4.10567 -8.21875,9.1875 l 0,27.6875 c 0,5.08182 3.6633,9.1875 8.21875,9.1875 l 12.25,0 c 4.55546,0 8.21875,-4.10568 8.21875,-9.1875 l 0,-27.6875 c 0,-5.08183 -3.66329,-9.1875 -8.21875,-9.1875 z m -0.4375,7.59393 13,0 0,16.96857 -13,0 z m 5e-4,25.112 12.9995,0 0,5.54407 -13,0 z";
        /// <summary>
        /// Path-data string for the connected state, assigned to Geometry when IsDeviceConnected is
        /// set to true.
        /// </summary>
        private const string DEVICE_CONNECTED_IMG = "M 412.90625 444.71875 C 408.3508 444.71875 404.6875 448.82442 404.6875 453.90625 L 404.6875 481.59375 C 404.6875 484.00979 405.51675 486.20529 406.875 487.84375 C 406.13682 487.9032 405.39382 487.86862 404.625 487.71875 C 401.78999 487.16612 399.47546 485.21792 398.78125 482.75 C 398.57024 481.99972 398.5808 481.90489 398.5625 479.71875 L 398.53125 477.6875 L 397.25 477.6875 L 396 477.6875 L 396 479.875 C 396.01722 482.22949 396.02217 482.29519 396.25 483.1875 C 397.22661 487.01252 400.77174 489.9055 405.0625 490.375 C 405.6089 490.4348 406.68987 490.45815 407.25 490.40625 C 407.85223 490.35041 408.56108 490.20598 409.15625 490.03125 C 409.25997 489.99845 409.33883 489.96996 409.4375 489.9375 C 410.48623 490.47876 411.67112 490.78125 412.90625 490.78125 L 425.15625 490.78125 C 429.71171 490.78125 433.375 486.67557 433.375 481.59375 L 433.375 453.90625 C 433.375 448.82442 429.71171 444.71875 425.15625 444.71875 L 412.90625 444.71875 z M 397.28125 445.65625 C 393.22012 445.65625 392.7918 445.66485 392.8125 445.71875 C 392.8251 445.75137 392.84375 447.4495 392.84375 449.5 L 392.84375 453.25 L 397.28125 453.25 L 401.6875 453.25 L 401.6875 449.5 C 401.6875 447.4495 401.70625 445.75135 401.71875 445.71875 C 401.73943 445.66445 401.34238 445.65625 397.28125 445.65625 z M 395.46875 448.75 C 396.31145 448.75 396.36955 448.7439 396.40625 448.8125 C 396.42845 448.8541 396.4375 449.14534 396.4375 449.5 C 396.4375 450.0123 396.4238 450.1387 396.375 450.1875 C 396.28684 450.2757 394.6507 450.2757 394.5625 450.1875 C 394.5136 450.13849 394.5 450.00609 394.5 449.46875 C 394.5 449.01625 394.49975 448.81275 394.53125 448.78125 C 394.56373 448.74875 394.82561 448.75 395.46875 448.75 z M 399.09375 448.75 C 399.90921 448.75 399.9633 448.744 400 448.8125 C 400.0222 448.8541 400.03125 449.14534 400.03125 449.5 C 400.03125 450.0123 400.01755 450.1387 399.96875 450.1875 C 399.88059 450.2757 398.24445 450.2757 398.15625 450.1875 C 398.10735 450.13845 398.09375 450.01171 398.09375 449.46875 C 398.09375 448.86228 398.08885 448.81735 398.15625 448.78125 C 398.20023 448.75775 398.57013 448.75 399.09375 448.75 z M 412.46875 452.3125 L 425.46875 452.3125 L 425.46875 469.28125 L 412.46875 469.28125 L 412.46875 452.3125 z M 390.59375 455.1875 L 390.59375 460.53125 C 390.60585 465.78896 390.6074 465.86787 390.6875 466.375 C 390.81001 467.15043 390.98295 467.95607 391.125 468.4375 C 391.28435 468.97757 393.3376 474.77285 393.4375 474.96875 C 393.57551 475.23926 393.96006 475.55682 394.3125 475.6875 C 394.42107 475.7274 395.00137 475.72475 397.3125 475.71875 L 400.1875 475.71875 L 400.375 475.625 C 400.62615 475.50731 400.99041 475.17133 401.09375 474.96875 C 401.22865 474.70434 403.35347 468.60791 403.46875 468.15625 C 403.60811 467.61022 403.73427 467.07199 403.84375 466.375 C 403.92535 465.85531 403.9253 465.81168 403.9375 460.53125 L 403.9375 455.1875 L 397.28125 455.1875 L 390.59375 455.1875 z M 397.0625 457.8125 C 397.0856 457.8041 397.13485 457.7989 397.15625 457.8125 C 397.21703 457.85098 398.0625 459.57165 398.0625 459.65625 C 398.0625 459.72555 398.02542 459.71875 397.75 459.71875 L 397.46875 459.71875 L 397.46875 462.4375 C 397.46875 464.58941 397.4627 465.11635 397.5 465.09375 C 397.66804 464.99197 398.49231 464.23557 398.59375 464.09375 C 398.85888 463.72312 398.9994 463.32006 399 462.78125 L 399 462.53125 L 398.8125 462.53125 C 398.53314 462.53125 398.5306 462.54132 398.53125 461.71875 C 398.53155 461.32319 398.543 460.9684 398.5625 460.9375 C 398.59132 460.8919 398.7228 460.884 399.25 460.875 C 399.63762 460.868 399.9389 460.8518 400 460.875 L 400.125 460.9375 L 400.125 461.6875 C 400.125 462.5459 400.12091 462.53125 399.84375 462.53125 L 399.71875 462.53125 L 399.6875 462.9375 C 399.62476 463.94552 399.36306 464.5255 398.59375 465.1875 C 397.80044 465.87014 397.5916 466.09331 397.5 466.53125 C 397.4748 466.65178 397.46875 467.20792 397.46875 467.90625 L 397.46875 469.0625 L 397.625 469.125 C 397.83965 469.23887 398.12235 469.53197 398.21875 469.75 C 398.27065 469.86736 398.28182 470.00711 398.28125 470.1875 C 398.2795 470.74019 397.94508 471.2034 397.40625 471.34375 C 397.15056 471.41005 397.04299 471.40585 396.8125 471.34375 C 396.2681 471.19697 395.90538 470.74272 395.90625 470.1875 C 395.90689 469.77868 396.1404 469.37683 396.53125 469.15625 L 396.75 469.0625 L 396.75 468.5625 C 396.73657 468.12409 396.7171 468.04327 396.625 467.84375 C 396.47709 467.5233 396.38656 467.41068 395.875 466.96875 C 395.29847 466.47068 394.99889 466.16144 394.8125 465.78125 C 394.58481 465.31671 394.55355 465.12483 394.53125 464.3125 L 394.53125 463.59375 L 394.375 463.46875 C 393.83014 463.03089 394.02979 462.21516 394.71875 462.0625 C 395.07118 461.98441 395.46592 462.17171 395.625 462.5 C 395.7927 462.84607 395.71944 463.2107 395.40625 463.5 L 395.25 463.625 L 395.25 464.15625 C 395.25277 465.28459 395.42169 465.65392 396.21875 466.3125 C 396.42852 466.48582 396.61495 466.6586 396.65625 466.6875 C 396.73124 466.74004 396.75 466.75286 396.75 463.25 L 396.75 459.71875 L 396.46875 459.71875 C 396.24138 459.71875 396.17525 459.70585 396.15625 459.65625 C 396.13037 459.58881 396.9902 457.8402 397.0625 457.8125 z M 412.46875 477.40625 L 425.46875 477.40625 L 425.46875 482.96875 L 412.46875 482.96875 L 412.46875 477.40625 z";

        /// <summary>
        /// Context received from the creator and passed on to every view model the commands
        /// construct. The command lambdas read it when they execute, not when they are built.
        /// </summary>
        private SynchronizationContext m_context;

        public bool IsDeviceConnected
        {
            get 
            {
                return m_DeviceConnected;
            }
            set
            {
                // The flag is written before Geometry changes, and Geometry raises its own
                // notification before the IsDeviceConnected one. So a handler for either property
                // already sees both new values: true selects DEVICE_CONNECTED_IMG and false
                // selects NO_DEVICE_IMG.
                m_DeviceConnected = value;
                if (value == true)
                    Geometry = DEVICE_CONNECTED_IMG;
                else
                    Geometry = NO_DEVICE_IMG;
                OnPropertyChanged(() => IsDeviceConnected);
            }
        }

        /// <summary>
        /// Command for the device-communication page. Its action is assigned in the constructor and
        /// ignores the command parameter, as do the other three constructor-built commands.
        /// </summary>
        public RelayCommand CommsDevice
        {
            get
            {
                return _commsDevice;
            }
            set
            {
                _commsDevice = value;
                OnPropertyChanged(() => CommsDevice);
            }
        }

        public RelayCommand CreateDataViewCommand
        {
            get
            {
                return _createDataViewCommand;
            }
            set
            {
                _createDataViewCommand = value;
                OnPropertyChanged(() => CreateDataViewCommand);
            }
        }
        public RelayCommand CreateGroupViewCommand
        {
            get
            {
                return _createGroupViewCommand;
            }
            set
            {
                _createGroupViewCommand = value;
                OnPropertyChanged(() => CreateGroupViewCommand);
            }
        }

        public RelayCommand ViewMap
        {
            get
            {
                return _viewMap;
            }
            set
            {
                _viewMap = value;
                OnPropertyChanged(() => ViewMap);
            }
        }

        public RelayCommand SettingCommand
        {
            get
            {
                return _settingCommand;
            }
            set
            {
                _settingCommand = value;
                OnPropertyChanged(() => SettingCommand);
            }
        }
        public RelayCommand SoundCommand
        {
            get
            {
                return _soundCommand;
            }
            set
            {
                _soundCommand = value;
                OnPropertyChanged(() => SoundCommand);
            }
        }
        public RelayCommand About
        {
            get
            {
                return _about;
            }
            set
            {
                _about = value;
                OnPropertyChanged(() => About);
            }
        }
        public RelayCommand RemoteSettings
        {
            get
            {
                return _remoteSettings;
            }
            set
            {
                _remoteSettings = value;
                OnPropertyChanged(() => RemoteSettings);
            }
        }
        public RelayCommand Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
                OnPropertyChanged(() => Settings);
            }
        }
        
        /// <summary>
        /// Backing string for Geometry. It starts null and receives one of the two image constants
        /// as soon as the constructor assigns IsDeviceConnected.
        /// </summary>
        private string m_Geometry;
        public string Geometry
        {
            get { return m_Geometry; }
            set
            {
                m_Geometry = value;
                OnPropertyChanged(() => Geometry);
            }
        }

        /// <summary>
        /// Negation of the stored IsRestricted setting after Convert.ToBoolean. It is computed on
        /// every read and raises no change notification, so a binding only sees a changed setting
        /// when it reads the property again.
        /// </summary>
        public bool IsNotRestricted
        {
            get { return !Convert.ToBoolean(Properties.Settings.Default.IsRestricted); }
        }

        /// <summary>
        /// Backing fields for the command properties above. Each holds null until its property
        /// setter runs; the constructor assigns four of them through their properties.
        /// </summary>
        private RelayCommand _commsDevice, _createDataViewCommand, _createGroupViewCommand, _viewMap, _settingCommand, _soundCommand, _about, _remoteSettings, _settings;

        /// <summary>
        /// Backing flag for ButtonsEnabled. The constructor does not set it, so it starts as false.
        /// </summary>
        private bool m_ButtonsEnabled;
        public bool ButtonsEnabled
        {
            get { return m_ButtonsEnabled; }
            set
            {
                m_ButtonsEnabled = value;
                OnPropertyChanged(() => ButtonsEnabled);
            }
        }

        /// <summary>
        /// SettingsEnabled and MapEnabled are both switched on by the constructor, while
        /// ButtonsEnabled is left false.
        /// </summary>
        private bool m_SettingsEnabled;
        public bool SettingsEnabled
        {
            get { return m_SettingsEnabled; }
            set
            {
                m_SettingsEnabled = value;
                OnPropertyChanged(() => SettingsEnabled);
            }
        }

        private bool m_MapEnabled;
        public bool MapEnabled
        {
            get { return m_MapEnabled; }
            set
            {
                m_MapEnabled = value;
                OnPropertyChanged(() => MapEnabled);
            }
        }

        /// <summary>
        /// Only stores the context and builds commands; nothing navigates until a command executes.
        /// The lambdas capture this instance and read m_context at execution time.
        /// </summary>
        public MainMenu(SynchronizationContext context)
        {
            m_context = context;

            // Unlike the other three commands, this one obtains its target from
            // ReadbackCommsViewModel.GetPage instead of constructing a view model directly. All
            // four pass true as the second NavigateTo argument.
            CommsDevice = new RelayCommand(p =>
                {
                    Nav.Service.NavigateTo(ReadbackCommsViewModel.GetPage(m_context), true);
                });

            // About, Settings and RemoteSettings construct a new view model on every execution, so
            // repeated clicks each navigate to a fresh instance.
            About = new RelayCommand(p =>
                {
                    Nav.Service.NavigateTo(new AboutViewModel(m_context), true);
                });

            Settings = new RelayCommand(p =>
                {
                    Nav.Service.NavigateTo(new SettingsViewModel(m_context), true);
                });

            RemoteSettings = new RelayCommand(p =>
                {
                    Nav.Service.NavigateTo(new ProgramRemoteViewModel(m_context), true);
                });
            // Sets the initial state through the property so Geometry is filled before any message
            // arrives. Without this line Geometry would stay null until the first connect or
            // disconnect message.
            IsDeviceConnected = Device.Manager.isDeviceConnected;

            SettingsEnabled = true;
            MapEnabled = true;
        }

        /// <summary>
        /// Registered as the mediator sink for LoggerConnected. The ConnectionArgs is ignored and
        /// the state is re-read from Device.Manager, so the indicator shows whatever the manager
        /// reports at delivery time.
        /// </summary>
        [MediatorMessageSink(MessageKeys.LoggerConnected)]
        public void DeviceConnected(ConnectionArgs e)
        {
            IsDeviceConnected = Device.Manager.isDeviceConnected;
        }

        /// <summary>
        /// Sink for LoggerDisconnected. Like DeviceConnected, it ignores its argument and re-reads
        /// the manager, so either message simply resynchronizes the flag and the image.
        /// </summary>
        [MediatorMessageSink(MessageKeys.LoggerDisconnected)]
        public void DeviceDisConnected(ConnectionArgs e)
        {
            IsDeviceConnected = Device.Manager.isDeviceConnected;
        }
    }
}
