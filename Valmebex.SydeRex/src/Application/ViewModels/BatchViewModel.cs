/*
 * Keeps a list of logger batches and the logger serials in the selected batch, reading them from
 * the database through DbAdapter and writing changes back. Found loggers come from the database at
 * construction, or from a device scan on a background task that also records newly seen serials.
 * Two entries head the batch list with no database row behind them: batch_id long.MinValue means
 * nothing is selected, and batch_id -1 stands for creating a new batch. The add and remove
 * commands edit SelectedBatch.Loggers in memory and then call SaveBatch, which rewrites the
 * batch's logger set, inserts a new batch when the -1 entry is saved, and reloads the list. Most
 * actions first raise ShowReadbackResults with false.
 */
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.SydeRex.Properties;
using Valmebex.MVVM;
using Valmebex.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valmebex.MVVM.Messaging;

namespace Valmebex.SydeRex.Application.ViewModels

{
	public class BatchViewModel : ViewModel
	{
        private const string TAG = "BatchViewModel";
		/// <summary>
		/// Kept from the constructor so that SelectedBatchLoggers can be built on the same
		/// synchronization context as the other collections.
		/// </summary>
		private SynchronizationContext m_context;
		private ContextCollection<BatchDetail> m_BatchCollection;
		private ContextCollection<LoggerViewModel> m_LoggerCollection;
		private ContextCollection<LoggerViewModel> m_SelectedBatchLoggers;
		private ContextCollection<LoggerViewModel> m_FoundLoggerCollection;
		private ContextCollection<LoggerViewModel> m_FoundLoggerCollectionCopy;
		private BatchDetail m_SelectedBatch;
		/// <summary>
		/// Backs LoadToast, which is false while the constructor loads and while a scan runs, and
		/// true otherwise.
		/// </summary>
		private bool m_Toast;
		private bool m_DeviceConnected;

        //command properties
        private CommandViewModel m_ScanForLoggersCommand;
		private CommandViewModel m_SelectAllCommand;
		private CommandViewModel m_DeselectAllCommand;
		private CommandViewModel m_SaveBatchCommand;
		private CommandViewModel m_AddToBatchCommand;
		private CommandViewModel m_RemoveFromBatch;
		private CommandViewModel m_SelectAllCommandBatch;
		private CommandViewModel m_DeselectAllCommandBatch;
		/// <summary>
		/// Raised with true when a scan starts and with false in its finally block, so the false
		/// call follows even a failed scan.
		/// </summary>
		public event EventHandler<bool> DoTheToast;
		/// <summary>
		/// Raised with false at the start of the selection, add, remove, save and batch-change
		/// paths, and never with true in this class.
		/// </summary>
		public event EventHandler<bool> ShowReadbackResults;

		/// <summary>
		/// Construct this widget w/needed properties
		/// </summary>
		/// <param name="context"></param>
		/// <remarks></remarks>
		public BatchViewModel(SynchronizationContext context)
		{
			// Reads the connection state only once; nothing in this class updates DeviceConnected
			// afterwards.
			DeviceConnected = Device.Manager.isDeviceConnected;
			LoadToast = false;
			m_context = context;
			BatchCollection = new ContextCollection<BatchDetail>(context);
			LoggerCollection = new ContextCollection<LoggerViewModel>(context);
			FoundLoggerCollection = new ContextCollection<LoggerViewModel>(context);
			FoundLoggerCollectionCopy = new ContextCollection<LoggerViewModel>(context);

			BatchCollection = new ContextCollection<BatchDetail>(context);
			ScanForLoggersCommand = new CommandViewModel
			{
				DisplayName = Properties.Resources.sScanForLoggersLabel,
				Description = Properties.Resources.sScanForLoggersDescription,
				Command = new RelayCommand(p => ScanForLoggers())
			};
			SelectAllCommand = new CommandViewModel()
			{
				DisplayName = Properties.Resources.sSelectAll,
				Description = Properties.Resources.sSelectAlldesc,
				Command = new RelayCommand(p => SelectAllFoundLoggers())
			};
			DeselectAllCommand = new CommandViewModel()
			{
				DisplayName = Properties.Resources.sUnSelectAll,
				Description = Properties.Resources.sUnSelectAlldesc,
				Command = new RelayCommand(p => DeselectAllFoundLoggers())
			};
			AddToBatchCommand = new CommandViewModel()
			{
				DisplayName = Properties.Resources.sAddToBatchLabel,
				Description = Properties.Resources.sAddToBatchDescription,
				Command = new RelayCommand(p => AddLoggersToBatch())
			};
			SaveBatchCommand = new CommandViewModel()
			{
				DisplayName = Properties.Resources.sSaveBatch,
				Description = Properties.Resources.sSaveBatchDescription,
				Command = new RelayCommand(p => SaveBatch())
			};
			
			RemoveFromBatch = new CommandViewModel()
			{
				DisplayName = Properties.Resources.sRemoveFromBatch,
				Description = Properties.Resources.sRemoveFromBatchDescription,
				Command = new RelayCommand(p => RemoveLoggerFromBatch())
			};
			SelectAllCommandBatch = new CommandViewModel()
			{
				DisplayName = Properties.Resources.sSelectAll,
				Description = Properties.Resources.sSelectAlldesc,
				Command = new RelayCommand(p => SelectAllBatchLoggers())
			};
			DeselectAllCommandBatch = new CommandViewModel()
			{
				DisplayName = Properties.Resources.sUnSelectAll,
				Description = Properties.Resources.sUnSelectAlldesc,
				Command = new RelayCommand(p => DeselectAllBatchLoggers())
			};

			// Must be assigned before GetAllBatches, because that call sets SelectedBatch, and the
			// setter clears and fills this collection.
			SelectedBatchLoggers = new ContextCollection<LoggerViewModel>(m_context);
			GetAllBatches();
			// Runs while the found-logger lists are still empty, so the append in
			// GetDatabaseLoggers yields each database serial once.
			GetDatabaseLoggers();
			LoadToast = true;
		}

        /// <summary>
        /// Construct this widget w/default properties
        /// </summary>
        /// <remarks></remarks>
        public BatchViewModel()
        {
        }

		#region-----[Model Collections]----------------------------------------------------

		/// <summary>
		/// Get the Batch Collection
		/// </summary>
		/// <remarks></remarks>
		public ContextCollection<BatchDetail> BatchCollection
		{
			get { return m_BatchCollection; }
			set
			{
				m_BatchCollection = value;
				OnPropertyChanged(() => BatchCollection);
			}
		}

		/// <summary>
		/// Get the Logger Collection
		/// </summary>
		/// <remarks></remarks>
		public ContextCollection<LoggerViewModel> LoggerCollection
		{
			get { return m_LoggerCollection; }
			set
			{
				m_LoggerCollection = value;
				OnPropertyChanged(() => LoggerCollection);
			}
		}

		/// <summary>
		/// Get the Logger's associated with the selected batch
		/// </summary>
		/// <remarks></remarks>
		public ContextCollection<LoggerViewModel> SelectedBatchLoggers
		{
			get { return m_SelectedBatchLoggers; }
			set
			{
				m_SelectedBatchLoggers = value;
				OnPropertyChanged(() => SelectedBatchLoggers);
			}
		}

		/// <summary>
		/// Get the logger collection to display in the GUI
		/// </summary>
		/// <remarks></remarks>
		public ContextCollection<LoggerViewModel> FoundLoggerCollection
		{
			get { return m_FoundLoggerCollection; }
			set
			{
				m_FoundLoggerCollection = value;
				OnPropertyChanged(() => FoundLoggerCollection);
			}
		}

		/// <summary>
		/// Get the copy of the found logger collection
		/// </summary>
		/// <remarks></remarks>
		public ContextCollection<LoggerViewModel> FoundLoggerCollectionCopy
		{
			get { return m_FoundLoggerCollectionCopy; }
			set
			{
				m_FoundLoggerCollectionCopy = value;
				OnPropertyChanged(() => FoundLoggerCollectionCopy);
			}
		}

		/// <summary>
		/// Get or Set the selected batch
		/// </summary>
		/// <remarks></remarks>
		public BatchDetail SelectedBatch
		{
			get { return m_SelectedBatch; }
			set
			{
				// Any change of batch hides readback results before the logger list is rebuilt.
				if ((ShowReadbackResults != null))
				{
					ShowReadbackResults(this, false);
				}
				m_SelectedBatch = value;
				// Taken together with the inner null check, this clears the list whenever it
				// exists; clearing an empty list changes nothing.
				if ((value == null || (SelectedBatchLoggers == null) || SelectedBatchLoggers.Count() > 0))
				{
					if (SelectedBatchLoggers != null)
						SelectedBatchLoggers.Clear();
				}
				if ((value != null))
				{
					// Reloads the batch by id in a fresh context instead of trusting
					// value.Loggers. Neither placeholder id has a row, so for those entries the
					// list stays empty.
					using (SydeRexEntities context = DbAdapter.GetNewAdapter())
					{
						BatchDetail batch = context.BatchDetails.FirstOrDefault(p => p.batch_id == value.batch_id);
						if (batch != null)
						{
							foreach (Logger logger in batch.Loggers)
							{
								// Only the serial is copied, so IsSelected starts false for every
								// logger shown.
								SelectedBatchLoggers.Add(new LoggerViewModel() { Serial = logger.serial });
							}
						}
					}
				}
				OnPropertyChanged(() => SelectedBatch);
				// IsBatchSelected is computed from SelectedBatch, so it is re-announced whenever
				// the batch changes.
				OnPropertyChanged(() => IsBatchSelected);
				OnPropertyChanged(() => SelectedBatchLoggers);
			}
		}

		/// <summary>
		/// Get or set if the load toast is displayed
		/// </summary>
		/// <remarks></remarks>
		public bool LoadToast
		{
			get { return this.m_Toast; }
			set
			{
                this.m_Toast = value;
				this.OnPropertyChanged(() => LoadToast);
			}
		}

		/// <summary>
		/// Is the device connected to the pc
		/// </summary>
		/// <remarks></remarks>
		public bool DeviceConnected
		{
            get { return this.m_DeviceConnected; }
			set
			{
                this.m_DeviceConnected = value;
				this.OnPropertyChanged(() => DeviceConnected);
			}
		}

		/// <summary>
		/// Is a valid batch selected for display
		/// </summary>
		/// <remarks></remarks>
		public bool IsBatchSelected
		{
			get
			{
				// Example: the "select batch" entry (long.MinValue) gives false, while the "create
				// new batch" entry (-1) and any stored batch give true. SaveBatch relies on this
				// to tell the two placeholders apart.
				if ((SelectedBatch == null) || ((SelectedBatch.batch_id == long.MinValue)))
				{
					return false;
				}
				return true;
			}
		}

		#endregion----------------------------------------------------------

		#region-----[Commands]-------------------------------------------------------------
		/// <summary>
		/// Scan for loggers command
		/// </summary>
		/// <remarks></remarks>
		public CommandViewModel ScanForLoggersCommand
		{
			get { return m_ScanForLoggersCommand; }
			set
			{
				m_ScanForLoggersCommand = value;
				OnPropertyChanged(() => ScanForLoggersCommand);
			}
		}

		public CommandViewModel SelectAllCommand
		{
			get { return m_SelectAllCommand; }
			set
			{
				m_SelectAllCommand = value;
				OnPropertyChanged(() => SelectAllCommand);
			}
		}

		public CommandViewModel DeselectAllCommand
		{
			get { return m_DeselectAllCommand; }
			set
			{
				m_DeselectAllCommand = value;
				OnPropertyChanged(() => DeselectAllCommand);
			}
		}

		public CommandViewModel SaveBatchCommand
		{
			get { return m_SaveBatchCommand; }
			set
			{
				m_SaveBatchCommand = value;
				OnPropertyChanged(() => SaveBatchCommand);
			}
		}

		public CommandViewModel AddToBatchCommand
		{
			get { return m_AddToBatchCommand; }
			set
			{
				m_AddToBatchCommand = value;
				OnPropertyChanged(() => AddToBatchCommand);
			}
		}

		public CommandViewModel RemoveFromBatch
		{
			get { return m_RemoveFromBatch; }
			set
			{
				m_RemoveFromBatch = value;
				OnPropertyChanged(() => RemoveFromBatch);
			}
		}

		public CommandViewModel SelectAllCommandBatch
		{
			get { return m_SelectAllCommandBatch; }
			set
			{
				m_SelectAllCommandBatch = value;
				OnPropertyChanged(() => SelectAllCommandBatch);
			}
		}

		public CommandViewModel DeselectAllCommandBatch
		{
			get { return m_DeselectAllCommandBatch; }
			set
			{
				m_DeselectAllCommandBatch = value;
				OnPropertyChanged(() => DeselectAllCommandBatch);
			}
		}

		#endregion-----[Commands]-------------------------------------------------------------


		#region [Methodes]

		public void GetAllBatches()
		{
			// The two placeholders are rebuilt on every load so that they always head the list,
			// above the stored batches.
			BatchCollection.Clear();
			BatchCollection.Add(new BatchDetail() { description = Properties.Resources.sSelectBatchLabel, batch_id = long.MinValue });
			BatchCollection.Add(new BatchDetail() { description = Properties.Resources.sCreateNewBatch, batch_id = -1 });
			using (SydeRexEntities context = DbAdapter.GetNewAdapter())
			{
				// Include loads each batch's Loggers while the context is still open, because the
				// entities are used after it is disposed.
				BatchCollection.AddRange(context.BatchDetails.Include("Loggers"));
			}

            int groupID = -1;
            if (groupID == -1)
            {
                // Picks the first entry, which is the "select batch" placeholder, so the setter
                // clears the batch's logger list.
                SelectedBatch = BatchCollection.FirstOrDefault();
            }
            else
            {
                SelectedBatch = BatchCollection.Where(g => g.batch_id == groupID).FirstOrDefault();
                if (SelectedBatch == null)
                    SelectedBatch = BatchCollection.FirstOrDefault();
            }
		}

		public void GetDatabaseLoggers()
		{
			if ((ShowReadbackResults != null))
			{
				ShowReadbackResults(this, false);
			}
			// Collects serials in a local list first, so the duplicate check and sorting run
			// before the bound collection is touched.
			List<LoggerViewModel> NewLoggers = new List<LoggerViewModel>();
			using (var context = DbAdapter.GetNewAdapter())
			{
                foreach(var item in context.Loggers)
                {
                    if (!NewLoggers.Any(l => l.Serial == item.serial))
                    {					
                        NewLoggers.Add(new LoggerViewModel()
					    {
						    Serial = item.serial
					    });
                    }                    
                }
				NewLoggers = NewLoggers.OrderBy(i => i.Serial).ToList();
				// Appends without clearing; UpdateLoggerList clears both lists before calling this
				// method.
				FoundLoggerCollection.AddRange(NewLoggers);
			}
			// Called after the using block, so the copy receives the same sorted set as
			// FoundLoggerCollection.
			FoundLoggerCollectionCopy.AddRange(FoundLoggerCollection);
		}

		public void UpdateLoggerList()
		{
			FoundLoggerCollectionCopy.Clear();
			FoundLoggerCollection.Clear();
			GetDatabaseLoggers();
		}

		public void ScanForLoggers()
		{
			// The scan and the database work run off the calling thread, and exceptions end up in
			// the catch below instead of reaching the caller.
			new Task(() =>
				{
					try
					{
						LoadToast = false;
						if ((DoTheToast != null))
						{
							DoTheToast(this, true);
						}
						Mediator.PostMessage<Toast>(MessageKeys.ShowToast, new Toast() { DisplayName = "Scanning" });
						List<LoggerViewModel> newLoggers = new List<LoggerViewModel>();
						// Both lists are emptied before the scan, so a failed scan leaves them
						// empty until the next load.
						FoundLoggerCollection.Clear();
						FoundLoggerCollectionCopy.Clear();
						var entries = Device.VisibleLoggers();
						if (entries.Count() > 0)
						{
							newLoggers.AddRange((entries.Select(p => new LoggerViewModel() { Serial = p })));
						}
						using (SydeRexEntities context = DbAdapter.GetNewAdapter())
						{
							foreach (var item in context.Loggers)
							{
								if (!newLoggers.Any(l => l.Serial == item.serial))
								{
									newLoggers.Add(new LoggerViewModel()
									{
										Serial = item.serial
									});
								}								
							}
							newLoggers = newLoggers.OrderBy(i => i.Serial).ToList();
							FoundLoggerCollection.AddRange(newLoggers);
							// Each newly seen serial is saved on its own, so one failure does not
							// stop the serials that follow it from being stored.
							foreach (var entry in entries)
							{
								if (!context.Loggers.Any(l => l.serial == entry))
								{
									context.Loggers.Add(new Logger { serial = entry });
								}
								try
								{
									context.SaveChanges();
								}
								catch (Exception)
								{
									// Detaches the logger that failed, so the next SaveChanges in
									// the loop does not try to insert it again.
									context.Entry(context.Loggers.Local.First(l => l.serial == entry)).State = System.Data.Entity.EntityState.Detached;
									Mediator.PostMessage<Toast>(MessageKeys.ShowToast, new Toast() { DisplayName = "Failed to update database with new logger, serial: " + entry.ToString() });
								}								
							}
						}
						// Filled only after the database merge succeeds. If an exception is
						// thrown, the catch logs it and this copy stays empty.
						FoundLoggerCollectionCopy.AddRange(FoundLoggerCollection);
					}
					catch(Exception ex)
					{
						Log.Error(TAG, ex);
					}
					finally{
						// Runs on success and failure alike, so the load state is always restored
						// after a scan.
						LoadToast = true;
						if ((DoTheToast != null))
						{
							DoTheToast(this, false);
						}
					}
				}).Start();
		}

		public void SelectAllFoundLoggers()
		{
			if ((ShowReadbackResults != null))
			{
				ShowReadbackResults(this, false);
			}
			// The Count check only skips an empty loop; the flags are set on the LoggerViewModel
			// items themselves.
			if ((FoundLoggerCollection.Count() > 0))
			{
				foreach (LoggerViewModel item in FoundLoggerCollection)
				{
					item.IsSelected = true;
				}
			}
		}

		public void DeselectAllFoundLoggers()
		{
			if ((ShowReadbackResults != null))
			{
				ShowReadbackResults(this, false);
			}
			if ((FoundLoggerCollection.Count() > 0))
			{
				foreach (LoggerViewModel item in FoundLoggerCollection)
				{
					item.IsSelected = false;
				}
			}
		}

		private void SelectAllBatchLoggers()
		{
			if ((ShowReadbackResults != null))
			{
				ShowReadbackResults(this, false);
			}
			// Works on the selected batch's list rather than the found list, but otherwise matches
			// SelectAllFoundLoggers.
			if ((SelectedBatchLoggers.Count() > 0))
			{
				foreach (LoggerViewModel item in SelectedBatchLoggers)
				{
					item.IsSelected = true;
				}
			}
		}

		private void DeselectAllBatchLoggers()
		{
			if ((ShowReadbackResults != null))
			{
				ShowReadbackResults(this, false);
			}
			if ((SelectedBatchLoggers.Count() > 0))
			{
				foreach (LoggerViewModel item in SelectedBatchLoggers)
				{
					item.IsSelected = false;
				}
			}
		}

		private void AddLoggersToBatch()
		{
			if ((ShowReadbackResults != null))
			{
				ShowReadbackResults(this, false);
			}
			// A deferred query: it is evaluated again by Count and by the foreach, which reads the
			// IsSelected flags as they are at that moment.
			var loggers = FoundLoggerCollection.Where(p => p.IsSelected);
			if ((loggers.Count() > 0))
			{
				using (SydeRexEntities context = DbAdapter.GetNewAdapter())
				{
					var batch = context.BatchDetails.FirstOrDefault(p => p.batch_id == SelectedBatch.batch_id);
					foreach (var logger in loggers)
					{
						// Looks the serial up by key. A serial that has no row gets a new Logger,
						// which SaveBatch inserts together with the batch.
						Logger newLogger = context.Loggers.Find(logger.Serial);
						if (newLogger == null)
						{
							newLogger = new Logger();
							newLogger.serial = logger.Serial;
						}
						// Skips serials that are already in the batch, so adding the same logger
						// twice leaves a single entry.
						Logger find = SelectedBatch.Loggers.Where(l => l.serial == logger.Serial).FirstOrDefault();
						if (find == null)
						{
							SelectedBatch.Loggers.Add(newLogger);
						}
						// Clears the tick after each logger is handled, so the found list shows
						// nothing selected after the add.
						logger.IsSelected = false;
					}
				}
			}
			// Saves even when no logger was ticked, which still reloads the batch list and
			// selection.
			this.SaveBatch();
		}

		private void RemoveLoggerFromBatch()
		{
			if ((ShowReadbackResults != null))
			{
				ShowReadbackResults(this, false);
			}
			if ((SelectedBatchLoggers.Count() > 0))
			{
				var loggers = SelectedBatchLoggers.Where(p => p.IsSelected);
				if ((loggers.Count() > 0))
				{
					using (SydeRexEntities context = DbAdapter.GetNewAdapter())
					{
						var batch = context.BatchDetails.FirstOrDefault(p => p.batch_id == SelectedBatch.batch_id);
						foreach (LoggerViewModel logger in loggers)
						{
							Logger newLogger = context.Loggers.Find(logger.Serial);
							if (newLogger == null)
							{
								newLogger = new Logger();
								newLogger.serial = logger.Serial;
							}
							// Builds a new list without the serial rather than removing in place.
							// Example: batch A, B, C with B ticked becomes A, C.
							SelectedBatch.Loggers = SelectedBatch.Loggers.Where(l => l.serial != newLogger.serial).ToList();
						}
					}
				}
			}
			// Persists the new SelectedBatch.Loggers, because the removal above only changed the
			// in-memory batch.
			this.SaveBatch();
		}

		private void SaveBatch()
		{
            BatchDetail batch = null;
			if ((ShowReadbackResults != null))
			{
				ShowReadbackResults(this, false);
			}
			using (SydeRexEntities context = DbAdapter.GetNewAdapter())
			{
				try
				{
					batch = context.BatchDetails.Find(SelectedBatch.batch_id);
					batch.Loggers.Clear();
					// Each logger is looked up again by serial in this context, so the saved set
					// uses entities that this context tracks, even when SelectedBatch.Loggers
					// holds entities loaded by other contexts.
					foreach (Logger logger in SelectedBatch.Loggers)
					{
						// A serial with no Logger row gets a new entity, which this save inserts
						// along with the link.
						Logger newLogger = context.Loggers.Find(logger.serial);
						if (newLogger == null)
						{
							newLogger = new Logger();
							newLogger.serial = logger.serial;
						}
						batch.Loggers.Add(newLogger);
					}
					batch.description = SelectedBatch.description;
					context.SaveChanges();
				}
				catch
				{
					// only the 'create new batch' entry makes a new batch: not the 'select batch' entry, nor a failed update
					if (batch != null || !IsBatchSelected)
					{
						Mediator.PostMessage<Toast>(MessageKeys.ShowToast, new Toast() { DisplayName = "Failed to save batch: " + SelectedBatch.description });
						return;
					}
					batch = new BatchDetail();
					batch.description = SelectedBatch.description;
					// Uses the tracked Logger for each serial where one exists, and otherwise the
					// logger object as it is in SelectedBatch.Loggers.
					batch.Loggers = SelectedBatch.Loggers.Select(l => context.Loggers.Find(l.serial) ?? l).ToList();
					context.BatchDetails.Add(batch);
					context.SaveChanges();
				}
				SelectedBatchLoggers.Clear();
				// The list is rebuilt from this context, the two placeholders first, so it shows a
				// batch that was just created.
				BatchCollection.Clear();
				BatchCollection.Add(new BatchDetail() { description = Properties.Resources.sSelectBatchLabel, batch_id = long.MinValue });
				BatchCollection.Add(new BatchDetail() { description = Properties.Resources.sCreateNewBatch, batch_id = -1 });
				BatchCollection.AddRange(context.BatchDetails.Include("Loggers"));
				// The lookup runs in the same context that filled BatchCollection, so it yields
				// the same instance that the list holds. The setter then reloads that batch's
				// loggers.
				SelectedBatch = context.BatchDetails.Where(b => b.batch_id == batch.batch_id).FirstOrDefault();

			}
		}

		#endregion [Methodes]

	}
}
