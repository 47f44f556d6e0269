/*
 * Supplies the values an about page binds to. These are the running assembly's version, the
 * database version reported by the database adapter, and a label that appears only when the
 * restricted setting is on. It also holds three commands that each hand a fixed target to the
 * shell. All of these are filled once in the constructor, and their setters raise change
 * notifications.
 */
using System;
using System.Reflection;
using System.Threading;
using Valmebex.MVVM;
using Valmebex.SydeRex.SydeRexDatabase;
using System.Diagnostics;
using System.Linq.Expressions;
using Valmebex.MVVM.Messaging;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class AboutViewModel : WorkspaceViewModel
    {
        private string m_VersionNumber;
        public string VersionNumber
        {
            get { return m_VersionNumber; }
            set
            {
                m_VersionNumber = value;
                OnPropertyChanged(() => VersionNumber);
            }
        }

        private string m_DatabaseVersion;
        public string DatabaseVersion
        {
            get { return m_DatabaseVersion; }
            set
            {
                m_DatabaseVersion = value;
                OnPropertyChanged(() => DatabaseVersion);
            }
        }

        /// <summary>
        /// The stored setting goes through Convert.ToBoolean, so the label text is returned only
        /// when it is true and the empty string otherwise. No notification is raised when the
        /// setting changes, so a view sees a new value only when it reads the property again.
        /// </summary>
        public String Restricted
        {
            get
            {
                if(Convert.ToBoolean(Properties.Settings.Default.IsRestricted))
                  return "Restricted Phocus 3 Application";
                return "";
            }
        }

        
        private RelayCommand m_MailNav;
        public RelayCommand MailNav
        {
            get { return m_MailNav; }
            set
            {
                m_MailNav = value;
                OnPropertyChanged(() => MailNav);
            }
        }

        private RelayCommand m_WebNav;
        public RelayCommand WebNav
        {
            get { return m_WebNav; }
            set
            {
                m_WebNav = value;
                OnPropertyChanged(() => WebNav);
            }
        }

        private RelayCommand m_WebSite;
        public RelayCommand WebSite
        {
            get { return m_WebSite; }
            set
            {
                m_WebSite = value;
                OnPropertyChanged(() => WebSite);
            }
        }

       

        public AboutViewModel(SynchronizationContext context)
        {
            this.DisplayName = Properties.Resources.sAboutUs_Label;
         
            // The version belongs to the assembly holding this class and prints as four dotted
            // parts (major.minor.build.revision), e.g. 1.2.0.0.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            VersionNumber = version.ToString();
            // Read once at construction, so a database path changed later is not reflected until a
            // new instance is built.
            DatabaseVersion = DbAdapter.GetDatabaseVersion().ToString();
            // Each command ignores its parameter and passes its target string to Process.Start,
            // which opens it with the shell's default handler for that kind of target.
            WebNav = new RelayCommand(p => { Process.Start("http://www.vendor.example"); });
            WebSite = new RelayCommand(p => { Process.Start("http://cloud.vendor.example"); });
            MailNav = new RelayCommand(p => { Process.Start("mailto:support@vendor.example?subject=Help/Support"); });

        }
    }
}
