/*
 * Shows at most one progress window at a time and feeds it through static methods. ShowProgress
 * disables the parent window, closes any window still held in ViewUCProgress and opens a new
 * non-modal VProgress built around a fresh VMProgress. UpdateProgress then adds messages, details
 * and increments to that view model. HideProgressSync or HideProgressAsync closes the window and
 * re-enables the application's main window. The other methods read ViewUCProgress, so ShowProgress
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace DRASATIX.WPF.Tools.UserControls.Progress
{
    public class ProgressStatic
    {
        /// <summary>
        /// Shared by every method. It is replaced on each ShowProgress and is not cleared when the
        /// window is closed.
        /// </summary>
        static VProgress ViewUCProgress;

        private static Dictionary<string, VProgress> Views = new Dictionary<string, VProgress>();

        public static void ShowProgress(string windowTitle, string title, int min, int max, int value, bool showTitle = true, bool showProgressBar = true, bool showLogList = true, bool showLogListResultColumn = true, System.Windows.Window parentWindow = null)
        {
            // A null parentWindow falls back to the application's main window, which is disabled
            // so it takes no input while progress is shown.
            System.Windows.Window mainWindow = parentWindow ?? System.Windows.Application.Current.MainWindow;
            mainWindow.IsEnabled = false;

            var vm = new VMProgress();
            vm.WindowTitle = windowTitle;
            vm.Title = title;
            vm.ProgressMin = min;
            vm.ProgressMax = max;
            vm.ProgressValue = value;
            vm.ShowTitle = showTitle;
            vm.ShowProgressBar = showProgressBar;
            vm.ShowLogList = showLogList;
            vm.ShowLogListResultColumn = showLogListResultColumn;

            if (ViewUCProgress != null)
            {
                ViewUCProgress.Close();
            }

            // The callback handed to VProgress re-enables the same window that was disabled above,
            // including a parentWindow other than the main window.
            ViewUCProgress = new VProgress(vm, () => 
            {
                mainWindow.IsEnabled = true;
            })
            {
                // Setting Owner with CenterOwner centres the window on its parent. Show returns at
                // once, so the caller keeps running while the window is open.
                Owner = mainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
            ViewUCProgress.Show();
        }

        /// <summary>
        /// Waits without blocking the calling thread, then hides with a zero delay so the wait is
        /// not repeated. With the default, the window closes about 2000 ms after the call.
        /// </summary>
        public async static Task HideProgressAsync(int sleepBeforeHidingInMs = 2000)
        {
            await Task.Delay(sleepBeforeHidingInMs);
            HideProgressSync(0);
        }

        /// <summary>
        /// Thread.Sleep blocks the calling thread for the whole delay, so on the UI thread nothing
        /// repaints during it. Afterwards only Application.Current.MainWindow is re-enabled, not a
        /// different parentWindow passed to ShowProgress.
        /// </summary>
        public static void HideProgressSync(int sleepBeforeHidingInMs = 2000)
        {
            System.Threading.Thread.Sleep(sleepBeforeHidingInMs);

            if (ViewUCProgress != null)
            {
                ViewUCProgress.Close();
            }

            System.Windows.Application.Current.MainWindow.IsEnabled = true;
        }



        /// <summary>
        /// Throws NullReferenceException if ShowProgress has never run, since nothing guards
        /// ViewUCProgress here.
        /// </summary>
        public static int GetCurrentIncrement()
        {
            return ViewUCProgress.ViewModelProgress.ProgressValue;
        }

        /// <summary>
        /// Reaches the view model through the window's DataContext, expecting it to hold the
        /// VProgress itself. Any failure there, including no window yet, is caught and the call
        /// does nothing. A message is added only when non-empty, its color defaults to LightGreen,
        /// and the detail is written only alongside such a message.
        /// </summary>
        public static void UpdateProgress(string message, string result = "", Color? resultColor = null, string detail = "abc", bool increment = false)
        {
            try
            {
                var view = ViewUCProgress.DataContext as VProgress;

                if (resultColor == null)
                {
                    resultColor = Colors.LightGreen;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    view.ViewModelProgress.Messages.Add(new VMProgress.ProgressData { Message = message, Result = result, ResultColor = resultColor.Value });
                    view.ViewModelProgress.LastDetail = detail;
                }
                if (increment)
                {
                    view.ViewModelProgress.ProgressValue++;
                }
            }
            catch { }
        }

        /// <summary>
        /// The type checks are separate ifs, so an info object matching several of the types runs
        /// every matching branch, and the increment is applied after all of them.
        /// </summary>
        public static void UpdateProgress(ProgressInfoBase info)
        {
            try
            {
                var view = ViewUCProgress.DataContext as VProgress;

                // progress info text
                if (info is ProgressInfoTitle)
                {
                    var infoTitle = info as ProgressInfoTitle;
                    if (!string.IsNullOrEmpty(infoTitle.Message))
                    {
                        view.ViewModelProgress.Messages.Add(new VMProgress.ProgressData { Message = infoTitle.Message, IsTitle = true });
                    }
                }
                // progress action info text
                if (info is ProgressInfoAction)
                {
                    var infoAction = info as ProgressInfoAction;
                    if (!string.IsNullOrEmpty(infoAction.Message))
                    {
                        view.ViewModelProgress.Messages.Add(new VMProgress.ProgressData { Message = infoAction.Message });
                    }
                }
                // progress info errortext
                if (info is ProgressInfoError)
                {
                    var infoError = info as ProgressInfoError;
                    if (!string.IsNullOrEmpty(infoError.Message))
                    {
                        view.ViewModelProgress.Messages.Add(new VMProgress.ProgressData { Message = infoError.Message, IsError = true });
                    }
                }
                // progress info detailtext
                if (info is ProgressInfoDetail)
                {
                    var infoDetail = info as ProgressInfoDetail;
                    if (!string.IsNullOrEmpty(infoDetail.Message))
                    {
                        view.ViewModelProgress.LastDetail = infoDetail.Message;
                    }
                }
                // progress info resulttext
                if (info is ProgressInfoResult)
                {
                    var infoResult = info as ProgressInfoResult;
                    if (!string.IsNullOrEmpty(infoResult.Result.Message))
                    {
                        // A result updates the last message in the list rather than adding one;
                        // with no messages it is dropped.
                        if (view.ViewModelProgress.Messages != null && view.ViewModelProgress.Messages.Count() > 0)
                        {
                            var msg = view.ViewModelProgress.Messages.Last();
                            msg.Result = infoResult.Result.Message;
                            msg.ResultColor = infoResult.Result.Color;
                        }
                    }
                }
                // progress info complete
                if (info is ProgressInfoCompleted)
                {
                    view.ViewModelProgress.LastDetail = "";
                    view.ViewModelProgress.Finished = true;
                }

                // increment
                if (info.Increment)
                {
                    view.ViewModelProgress.ProgressValue++;
                }
            }
            catch { }
        }
    }
}
