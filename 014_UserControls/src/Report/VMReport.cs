/*
 * View model that exposes three commands over an MReport: Add moves the report's draft comment
 * into its timestamped list, Commit hands the report to a callback supplied at construction, and
 * Close invokes a settable CloseAction. Both constructors build the same commands; only the
 * two-argument one sets the report and the commit callback.
 */
using System;
using DRASATIX.WPF.Tools.Command;
using Nicenis.ComponentModel;

namespace UserControls.Report
{
    public class VMReport : PropertyObservable
    {
        /// <summary>
        /// Assigned from outside after construction; while it is null, Close does nothing.
        /// </summary>
        public Action CloseAction { get; set; }

        public RelayCommand RelayCommandAdd { get; private set; }
        public RelayCommand RelayCommandCommit { get; private set; }
        public RelayCommand RelayCommandClose { get; private set; }

        /// <summary>
        /// Null when built with the parameterless constructor, so Commit does nothing in that case.
        /// </summary>
        private readonly Action<MReport> _commitAction;

        public MReport Report
        {
            get { return _report; }
            set { this.SetProperty(ref _report, value); }
        }

        public string CommentWithTimestamp
        {
            get { return _commentWithTimestamp; }
            set { this.SetProperty(ref _commentWithTimestamp, value); }
        }

        /// <summary>
        /// Stays null after the parameterless constructor until Report is set, which keeps Add
        /// disabled.
        /// </summary>
        MReport _report;
        string _commentWithTimestamp = string.Empty;

        public VMReport()
        {
            RelayCommandAdd = new RelayCommand(OnRelayCommandAdd, CanExecuteRelayCommandAdd);
            RelayCommandCommit = new RelayCommand(OnRelayCommandCommit, CanExecuteRelayCommandCommit);
            RelayCommandClose = new RelayCommand(OnRelayCommandClose, CanExecuteRelayCommandClose);
        }

        public VMReport(MReport report, Action<MReport> commitAction)
        {
            _report = report;
            _commitAction = commitAction;

            RelayCommandAdd = new RelayCommand(OnRelayCommandAdd, CanExecuteRelayCommandAdd);
            RelayCommandCommit = new RelayCommand(OnRelayCommandCommit, CanExecuteRelayCommandCommit);
            RelayCommandClose = new RelayCommand(OnRelayCommandClose, CanExecuteRelayCommandClose);
        }

        #region Relay commands

        bool CanExecuteRelayCommandAdd()
        {
            // Guards Add, which dereferences Report; Commit and Close are always enabled because
            // they check their own callbacks for null instead.
            return Report != null;
        }

        void OnRelayCommandAdd()
        {
            // Example: with Comment "fixed", the list gains an entry stamped now with text
            // "fixed", then the draft is reset to an empty string, so a second Add without new
            // input appends an entry with empty text.
            Report.Comments.Add(new MReport.CommentData { Timestamp = DateTime.Now, Text = this.Report.Comment });
            Report.Comment = string.Empty;
        }

        bool CanExecuteRelayCommandCommit()
        {
            return true;
        }

        void OnRelayCommandCommit()
        {
            // Passes the current report, which is null if none was ever set.
            if (_commitAction != null)
                _commitAction(_report);
        }

        bool CanExecuteRelayCommandClose()
        {
            return true;
        }

        void OnRelayCommandClose()
        {
            if (CloseAction != null)
                CloseAction();
        }
        #endregion
    }
}
