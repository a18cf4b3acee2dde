/*
 * View model behind the custom message box: it links to the owning mini-term view model, which may
 * be null, holds the MCustomMessageBox model whose button values the view reads, and receives the
 * chosen button value in Result.
 */
using EldeTra.MVVM.MiniTerm;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    /// <summary>
    /// ViewModel for the custom message box
    /// </summary>
    public class VMCustomMessageBox : INotifyPropertyChanged
    {
        #region Public Properties

        public VMMiniTerm ViewModelMiniTerm { get; set; }
        public MCustomMessageBox Model { get; set; }
        public string Result { get; set; }

        #endregion Public Properties

        #region Constructor
        public VMCustomMessageBox(VMMiniTerm vm)
        {
            this.ViewModelMiniTerm = vm;
            Model = new MCustomMessageBox();
        }
        #endregion Constructor

        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            VerifyProperty(propertyName);
        }



        /// <summary>
        /// Because of the Conditional attribute, calls to this check are compiled only into DEBUG
        /// builds; there it logs a debug line when a raised name is not a public property of the
        /// runtime type.
        /// </summary>
        [Conditional("DEBUG")]
        private void VerifyProperty(string propertyName)
        {
            Type type = this.GetType();
            if (type.GetProperty(propertyName) == null)
                Debug.WriteLine(String.Format("OnPropertyChanged was invoked with invalid property name {0}. {0} is not a public property of {1}.", propertyName, type.FullName));
        }

        #endregion Event Handling


    }
}
