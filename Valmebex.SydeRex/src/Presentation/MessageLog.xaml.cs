/*
 * Shows text messages in a list box that can be cleared, filtered by a case-insensitive regular
 * expression and kept scrolled to the newest entry. Messages arrive through AddContent, either
 * called directly or from the MessagePosted event of each provider registered with AddProvider.
 * Every add is queued on the control's dispatcher and stored as the item's ToString text. Each add
 * is followed by a queued refresh of the list's default collection view, so the current search
 * filter also covers new lines. Close detaches every provider so their events no longer hold a
 * reference to this control.
 */
using Valmebex.SydeRex.Properties;
using Valmebex.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Valmebex.SydeRex.Presentation
{
    /// <summary>
    /// Interaction logic for MessageLog.xaml
    /// </summary>
    public partial class MessageLog : UserControl
    {
        /// <summary>
        /// Providers currently subscribed. Adding the same provider twice lists and subscribes it
        /// twice, so each of its messages is then logged twice.
        /// </summary>
        private List<IMessageOutputProvider> m_Providers = new List<IMessageOutputProvider>();
        /// <summary>
        /// Pattern rebuilt from the search box on each edit; MatchesSearch reads it only while the
        /// view's filter is set.
        /// </summary>
        private Regex m_SearchRegex;

        public MessageLog()
        {
            InitializeComponent();
        }

        public void Close()
        {
            // Iterates over a copy because RemoveProvider removes entries from m_Providers, and
            // changing the live list would break the enumeration.
            foreach (var provider in m_Providers.ToArray())
            {
                this.RemoveProvider(provider);
            }
        }

        public void AddContent(object newContent)
        {
            // BeginInvoke queues the work on the UI thread and returns at once, so providers may
            // post from any thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.listbox_Log.Items.Add(newContent.ToString());

                // Refreshing reapplies the current search filter to the list, including the line
                // just added.
                RefreshCollectionView();
                if (this.checkbox_ScrollToBottom.IsChecked.Value)
                {
                    // Layout is brought up to date first, so the new item is in place before
                    // ScrollIntoView is asked for it.
                    this.listbox_Log.UpdateLayout();
                    this.listbox_Log.ScrollIntoView(this.listbox_Log.Items[this.listbox_Log.Items.Count - 1]);
                }
            }));
        }

        public void AddContent(IEnumerable<object> newContent)
        {
            // A null sequence is ignored. An empty one still queues a refresh, and the count check
            // below skips scrolling.
            if (newContent == null)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The sequence is enumerated only when the queued action runs on the UI thread, so
                // items are read as they are at that moment, not when AddContent was called.
                foreach (var item in newContent)
                {
                    this.listbox_Log.Items.Add(item.ToString());
                }

                RefreshCollectionView();
                if (this.checkbox_ScrollToBottom.IsChecked.Value &&
                    this.listbox_Log.Items.Count > 0)
                {
                    this.listbox_Log.ScrollIntoView(this.listbox_Log.Items[this.listbox_Log.Items.Count - 1]);
                }
            }));
        }

        public void AddProvider(IMessageOutputProvider provider)
        {
            if (provider == null) { throw new ArgumentNullException("provider"); }

            provider.MessagePosted += new EventHandler<MessageOutputEventArgs>(provider_MessagePosted);
            m_Providers.Add(provider);
        }

        public void RemoveProvider(IMessageOutputProvider provider)
        {
            if (provider == null) { throw new ArgumentNullException("provider"); }

            // A new delegate for the same instance and method compares equal to the one that was
            // added, so this unsubscribes it; removing a provider that was never added changes
            // nothing.
            provider.MessagePosted -= new EventHandler<MessageOutputEventArgs>(provider_MessagePosted);
            m_Providers.Remove(provider);
        }

        private void provider_MessagePosted(object sender, MessageOutputEventArgs e)
        {
            // The event-args object itself is logged, so the line shown is whatever
            // MessageOutputEventArgs.ToString returns.
            this.AddContent(e);
        }

        private void button_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Removes every entry; the search filter and the providers stay in place.
            this.listbox_Log.Items.Clear();
        }

        private void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.listbox_Log.SelectAll();
        }

        private void textBox_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter is set on the default view of the list's items, which is the same view
            // RefreshCollectionView refreshes.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(listbox_Log.Items);

            try
            {
                // Rebuilt on every keystroke. An empty box gives an empty pattern, which matches
                // every line; typing "err|warn" shows only lines containing either word, in any
                // case.
                m_SearchRegex = new Regex(this.textBox_Search.Text, RegexOptions.IgnoreCase);

                collectionView.Filter = MatchesSearch;
            }
            catch
            {
                // If exception is thrown (invalid Regex), don't filter
                collectionView.Filter = null;
            }
        }

        /// <summary>
        /// Returns item to display in ListBox depending upon the
        /// specified search term
        /// </summary>
        private bool MatchesSearch(object item)
        {
            // Tests the same ToString text that AddContent stored.
            return m_SearchRegex.IsMatch(item.ToString());
        }

        /// <summary>
        /// Refreshes the underlying ListBox collection view
        /// causing it to be resorted and refiltered
        /// </summary>
        private void RefreshCollectionView()
        {
            var collectionView = CollectionViewSource.GetDefaultView(listbox_Log.Items);

            // The refresh is queued rather than run inline, so it runs only after the caller's
            // queued additions have finished.
            this.Dispatcher.BeginInvoke(new Action(() => collectionView.Refresh()));
        }
    }
}
