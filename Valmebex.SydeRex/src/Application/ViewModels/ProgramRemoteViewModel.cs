/*
 * Remote programming screen. The constructor pairs a ModemVM built from SelectedConfig with a
 * RemoteRoutine and reads CanAuto and DisplayModem from that routine. Program saves the
 * configuration on the calling thread, starts a task and returns without waiting. Results come
 * back through ProgramStatusMessage, DisplayCommsStatus, IsBusy and mediator messages.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Valmebex.MVVM;
using Valmebex.MVVM.Messaging;
using System.ComponentModel;
using Valmebex.Data;
using Valmebex.SydeRex.Foundation;
using Valmebex.SydeRex.SydeRexDatabase;
using Valmebex.SydeRex.Properties;

namespace Valmebex.SydeRex.Application.ViewModels
{
    public class ProgramRemoteViewModel : ProgramViewModel
    {
        public ProgramRemoteViewModel(SynchronizationContext context, Configuration SavedConfig = null):base(context, SavedConfig)
        {                
            ModemVM = new ModemViewModel(SelectedConfig);
            Routine = new RemoteRoutine();

            CanAuto = Routine.CanAuto();
            DisplayModem = Routine.DisplayModem();
        }

        public override void Program()
        {
            Configuration config = SaveConfig();

            // The task sets IsBusy, then posts a toast and CannotUpdateDataPath. It runs the
            // routine with an empty serial list and builds the status text: a success or failure
            // line, then one "key-value" line per result message. For example, key K with value V
            // adds "K-V".
            Task task = new Task(() =>
            {
                IsBusy = true;
                Toast prgMsg = new Toast() { DisplayName = Properties.Resources.sProgramming };
                Mediator.PostMessage(MessageKeys.ShowToast, prgMsg);
                Mediator.PostMessage(MessageKeys.CannotUpdateDataPath);
                RoutineResult result = new RoutineResult();

                List<int> loggerSerials = new List<int>();
 
                CommsProgramSuccess = Routine.Program(loggerSerials, config, ref result);


                if (CommsProgramSuccess)
                {
                    ProgramStatusMessage = Properties.Resources.sConfigProgrammingSuccess + "\r\n";
                }
                else
                {
                    ProgramStatusMessage = Properties.Resources.sConfigProgrammingFailed + "\r\n";
                }
                if (result.HasMessages)
                    foreach (KeyValuePair<string, StringBuilder> message in result.Messages)
                        ProgramStatusMessage = ProgramStatusMessage + message.Key + "-" + message.Value + "\r\n";
                DisplayCommsStatus = true;
                IsBusy = false;
                Mediator.PostMessage(MessageKeys.CanUpdateDataPath);
            });
            // Runs only when the task faults. An exception skips the body's closing steps, so this
            // block writes the failure line with the inner exception's message, clears IsBusy and
            // posts CanUpdateDataPath again.
            task.ContinueWith(t =>
            {
                ProgramStatusMessage = Properties.Resources.sConfigProgrammingFailed + " -" + t.Exception.InnerException.Message + "\r\n";
                DisplayCommsStatus = true;
                IsBusy = false;
                Mediator.PostMessage(MessageKeys.CanUpdateDataPath);
            }, TaskContinuationOptions.OnlyOnFaulted);

            task.Start();
        }
    }
}
