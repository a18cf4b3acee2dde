/*
 * Base for the connection lists. It owns the Connections collection and a Title. It subscribes the
 * abstract OnCollectionChanged to two controller collections, so a subclass can rebuild its rows
 * whenever either one changes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Connections
{
    public abstract class MConnectionsBase<T> : ObservableClass
    {

        #region Properties
        public string Title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged(); }
        }
        public ObservableCollection<T> Connections
        {
            get { return _connections; }
            set
            {
                _connections = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Internal

        private string _title = "[Set property Title]";
        protected ObservableCollection<T> _connections = new ObservableCollection<T>();
        protected MConnectionsBase(INotifyCollectionChanged connectedInstrumentsChangedHandler, INotifyCollectionChanged xInstrumentChangedHandler, string title, bool loadDummyData = false)
        {
            // Replaces the instance from the field initializer, so Connections starts empty before
            // any sample rows are added.
            _connections = new ObservableCollection<T>();
            connectedInstrumentsChangedHandler.CollectionChanged += OnCollectionChanged;
            xInstrumentChangedHandler.CollectionChanged += OnCollectionChanged;
            _title = title;
            // LoadDummyData runs inside the base constructor. An override therefore sees only
            // state from field initializers, not anything set in its own class's constructor body.
            if (loadDummyData)
            {
                LoadDummyData();
            }
        }


        #endregion
        public abstract void LoadDummyData();

        public abstract void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs);

    }
}
