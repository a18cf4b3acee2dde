using EldeTra.MVVM.MiniTerm;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    /// <summary>
    /// Links a message box to its terminal view model. Its own properties are plain
    /// auto-properties, so assigning them raises no PropertyChanged.
    /// </summary>
    public class VMCustomMessageBox : INotifyPropertyChanged
    {
        /// <summary>
        /// Событие PropertyChanged для реализации INotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызов события PropertyChanged с указанием изменённого свойства.
        /// </summary>
        /// <param name="propertyName">Имя изменённого свойства</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Without subscribers the event is null, and invoking it would throw
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Проверка корректности имени свойства (только в режиме отладки).
        /// </summary>
        /// <param name="propertyName">Имя свойства для проверки</param>
        [Conditional("DEBUG")]
        private void VerifyProperty(string propertyName)
        {
            Type type = this.GetType();
            // GetProperty finds public properties only, so a private or misspelled name gives
            // null.
            PropertyInfo prop = type.GetProperty(propertyName);
            if (prop == null)
            {
                string format = "OnPropertyChanged was invoked with invalid property name {0}. {0} is not a public property of {1}.";
                string message = string.Format(format, propertyName, type.FullName);
            }
        }

        public VMMiniTerm ViewModelMiniTerm { get; set; }
        public MCustomMessageBox Model { get; set; }
        /// <summary>
        /// Stays null until something assigns the user's answer.
        /// </summary>
        public string Result { get; set; }

        public VMCustomMessageBox(VMMiniTerm vm)
        {
            ViewModelMiniTerm = vm;
            // Every instance gets its own new Model. The vm argument is stored without a null
            // check.
            Model = new MCustomMessageBox();
        }
    }
}
