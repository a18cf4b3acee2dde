/*
 * Holds a report's editable comment draft and an observable list of timestamped comment entries,
 * with every property setter routed through SetProperty from PropertyObservable. The nested
 * CommentData type is the list element, and a second constructor prefills three sample entries.
 */
using System;
using System.Collections.ObjectModel;
using Nicenis.ComponentModel;

namespace UserControls.Report
{
    public class MReport : PropertyObservable
    {
        public class CommentData : PropertyObservable
        {
            private DateTime _timestamp;
            public DateTime Timestamp
            {
                get { return _timestamp; }
                set { this.SetProperty(ref _timestamp, value); }
            }

            private string _text;
            public string Text
            {
                get { return _text; }
                set { this.SetProperty(ref _text, value); }
            }

            public override string ToString()
            {
                // Produces text in the form "yyyy-MM-dd HH:mm:ss: text" on a 24-hour clock; a null
                // Text leaves nothing after the colon and space, since string concatenation treats
                // null as empty.
                return Timestamp.ToString("yyyy-MM-dd HH:mm:ss") + ": " + Text;
            }
        }

        private string _comment;
        public string Comment
        {
            get { return _comment; }
            set { this.SetProperty(ref _comment, value); }
        }

        private ObservableCollection<CommentData> _comments;
        public ObservableCollection<CommentData> Comments
        {
            get { return _comments; }
            set { this.SetProperty(ref _comments, value); }
        }

        /// <summary>
        /// Assigns the backing fields directly rather than through the setters, so SetProperty is
        /// not called during construction.
        /// </summary>
        public MReport()
        {
            _comment = "Example comment";
            _comments = new ObservableCollection<CommentData>();
        }

        public MReport(bool withDummyData)
        {
            _comment = "Example comment";
            _comments = new ObservableCollection<CommentData>();
            // Each entry reads DateTime.Now separately, and the offsets of 0, 1 and 2 seconds put
            // the three entries in ascending timestamp order.
            _comments.Add(new CommentData { Timestamp = DateTime.Now, Text = "line1 (Dummy)" });
            _comments.Add(new CommentData { Timestamp = DateTime.Now.AddSeconds(1), Text = "line1 (Dummy)" });
            _comments.Add(new CommentData { Timestamp = DateTime.Now.AddSeconds(2), Text = "line1 (Dummy)" });
        }
    }
}
