/*
 * Wraps a report detail in a hotlink that the user can close, and closing it queues a log message
 * naming the report id on the thread pool.
 */
using Microsoft.Win32;
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.MVVM;
using Valmebex.Utilities;
using System.Text;
using System.Threading;

namespace Valmebex.SydeRex.Application
{
  public class DataViewHotlink : Hotlink
  {
    private const string TAG = "DataView Hotlink";

    private ReportDetail m_DataView;

    public ReportDetail DataView
    {
      get { return m_DataView; }
      set
      {
        m_DataView = value;
        // The change notification lets bound views pick up a replaced report.
        OnPropertyChanged(() => DataView);
      }
    }

    public DataViewHotlink(ReportDetail view, SynchronizationContext context)
    {
      ClosableByUser = true;

      SetDisplayName(view);

      DataView = view;

      this.Command = new RelayCommand(p =>
      {
      });

      this.CloseCommand = new RelayCommand(p =>
        {
          // The log call runs on a pool thread, so the close command returns at once, and DataView
          // is read when the work item runs, not when close was invoked.
          ThreadPool.QueueUserWorkItem(s =>
          {
            Log.Message(TAG, "Deleting data view " + DataView.report_id);
          });
        });
    }

    private void SetDisplayName(ReportDetail view)
    {
      StringBuilder stringBuilder = new StringBuilder();

      this.DisplayName = stringBuilder.ToString();
      this.Description = stringBuilder.ToString();
    }
  }
}
