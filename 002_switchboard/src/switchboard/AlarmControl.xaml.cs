/*
 * Shows pending warnings and errors in a status strip, rolling each new warning in one at a time
 * with the NewTextRollInTimeline storyboard. Warnings are traced through Tracer and queued in
 * newAlarms. RollIn dequeues one only when no roll-in is running, and
 * NewTextRollInTimeline_Completed moves the new text into the current slot, stops the storyboard
 * and calls RollIn again, so the queue drains one item per animation. Error and status text go
 * straight to the view model, and the clear methods do nothing until startUpErrorsConsidered is
 * true. Button and menu handlers forward to SwitchboardCommands.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// Interaction logic for AlarmControl.xaml
    /// </summary>
    public partial class AlarmControl : UserControl
    {
        /// <summary>
        /// Also set as DataContext, so every text assigned here reaches the bindings of the
        /// control.
        /// </summary>
        AlarmControlViewModel viewModel;

        Storyboard sbNewText;
        /// <summary>
        /// True from SbNewTextStart until SbNewTextStop; RollIn returns early while it is set, so a
        /// new warning never restarts an animation already in progress.
        /// </summary>
        bool isRunningSbNewText;
        /// <summary>
        /// Warnings waiting for their turn to roll in, kept in arrival order.
        /// </summary>
        Queue<WarningContext> newAlarms;
        /// <summary>
        /// While false, StatusClear, ClearStatusError and ClearStatusWarning return without
        /// touching the view model.
        /// </summary>
        internal bool startUpErrorsConsidered;


        public AlarmControl()
        {
            this.InitializeComponent();

            viewModel = new AlarmControlViewModel();
            this.DataContext = viewModel;
            newAlarms = new Queue<WarningContext>();
            // The as-cast leaves sbNewText null if the resource is not a Storyboard; RollIn
            // repeats the lookup in that case.
            sbNewText = this.FindResource("NewTextRollInTimeline") as Storyboard;
        }

        internal void SetNewAlarm(string alarm, Exception exc)
        {
            WarningContext al = new WarningContext(alarm, exc);
            Tracer.LogWarning(al);

            newAlarms.Enqueue(al);
            // If an animation is running this only queues the warning; the completion handler
            // picks it up later.
            RollIn();
        }



        internal void GuiLogWarning(string info, Exception exc)
        {
            // Clears the plain status text, but only when Tracer reports no error alarms and no
            // warnings.
            StatusInfo(null);
            // Example: info "Line busy" with exc.Message "Timeout" gives "Warning: Line busy,
            // Timeout"; with both null the text is just "Warning:".
            string line = "Warning:";
            if (!String.IsNullOrEmpty(info))
            {
                line += (" " + info);
            }


            if (exc != null)
            {
                line += (", " + exc.Message);
            }

            SetNewAlarm(line, exc);
        }


        internal void GuiLogTimedWarning(string info, Exception exc)
        {
            GuiLogWarning(info, exc);
            viewModel.TimerErrorInfo_Start();
        }



        public void GuiLogException(string info, Exception exc)
        {
            // With a null exception or a null message nothing is shown and nothing is traced.
            if ((exc != null) && (exc.Message != null))
            {
                String error = ResMan.GetString("strAnErrorOccurred") + ":";
                if ((info != null) && (info.Length > 0))
                {
                    error += " info='" + info + "', ";
                }
                error += " error='" + exc.Message.ToString() + "'";
                
                // StatusError also clears StatusText, so the error replaces any informational
                // line.
                StatusError(error);

                Tracer.LogException(exc, info);
            }
        }




        internal void StatusInfo(string msg)
        {
            // An informational message is dropped while errors or warnings are pending.
            if (!(Tracer.HasErrorAlarms() || Tracer.HasWarnings()))
            {
                viewModel.StatusText = msg;
            }
        }


        internal void StatusClear()
        {
            if (!startUpErrorsConsidered)
            {
                return;
            }

            viewModel.StatusText = null;
            ClearStatusError();
            ClearStatusWarning();
        }


        internal void StatusError(string msg)
        {
            viewModel.ErrorText = msg;
            viewModel.StatusText = null;
        }



        internal void ClearStatusError()
        {
            if (!startUpErrorsConsidered)
            {
                return;
            }

            // The error text stays while Tracer still holds error alarms.
            if (!Tracer.HasErrorAlarms())
            {
                viewModel.ErrorText = null;
            }
        }


        
        internal void ClearStatusWarning()
        {
            if (!startUpErrorsConsidered)
            {
                return;
            }

            // Only the shown and incoming texts are cleared; warnings still in newAlarms stay
            // queued.
            viewModel.CurWarningText = null;
            viewModel.NewWarningText = null;
        }




        internal void SetTraceButtonVisibility()
        {
           viewModel.SetTraceButtonVisibility();
        }


        private void SbNewTextStart()
        {
            if (sbNewText != null)
            {
                isRunningSbNewText = true;
                sbNewText.Begin();
            }
        }


        private void SbNewTextStop()
        {
            if (sbNewText != null)
            {
                sbNewText.Stop();
                isRunningSbNewText = false;
            }
        }


        private void RollIn()
        {
            if (sbNewText == null)
            {
                sbNewText = this.FindResource("NewTextRollInTimeline") as Storyboard;
            }

            // Without a storyboard nothing blocks, so each call just writes the next queued text
            // into NewWarningText.
            if (sbNewText != null)
            {
                if (isRunningSbNewText)
                {
                    return;
                }
            }

            if (newAlarms.Count == 0)
            {
                return;
            }
            // One queued warning is taken per call.
            WarningContext al = newAlarms.Dequeue();
            viewModel.NewWarningText = al.text;

            SbNewTextStart();
        }



        private void NewTextRollInTimeline_Completed(object sender, EventArgs e)
        {
            // Swaps the texts: the rolled-in text becomes current and the previous current text
            // moves to the incoming slot.
            string newText = viewModel.CurWarningText;
            viewModel.CurWarningText = viewModel.NewWarningText;
            viewModel.NewWarningText = newText;
            // Stopping resets isRunningSbNewText, which RollIn checks before starting the next
            // item.
            SbNewTextStop();
            
            RollIn();
        }


        private void warningButton_Click(object sender, RoutedEventArgs e)
        {
           // The warning and error buttons pass null; the save menu items and the trace button
           // pass "save".
           SwitchboardCommands.ConfirmWarnings.Execute(null, this);
        }


        private void menuItemSaveWarnings_Click(object sender, RoutedEventArgs e)
        {
            SwitchboardCommands.ConfirmWarnings.Execute("save", this);
        }


        private void errorButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchboardCommands.ConfirmAlarms.Execute(null, this);
        }


        private void menuItemSaveErrors_Click(object sender, RoutedEventArgs e)
        {
            SwitchboardCommands.ConfirmAlarms.Execute("save", this);
        }


        private void traceButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchboardCommands.ConfirmTrace.Execute("save", this);
        }
    }
}
