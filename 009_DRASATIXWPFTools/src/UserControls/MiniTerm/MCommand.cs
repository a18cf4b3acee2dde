using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DRASATIX.WPF.Tools.UserControls.MiniTerm
{
    /// <summary>
    /// The root element is named Group and children are written as Groups/Group, so a group and a
    /// command are the same type at every depth.
    /// </summary>
    [Serializable]
    [XmlRoot("Group")]
    public class MCommand : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        private bool _isExpanded = false;
        public bool IsExpanded 
        { 
            get { return _isExpanded; }
            set
            {
                this._isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }
        private bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                this._enabled = value;
                this.OnPropertyChanged("Enabled");
            }
        }

        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public ObservableCollection<MCommand> Groups { get; set; } = new ObservableCollection<MCommand>();
        
        /// <summary>
        /// Name starts as null, while Command and Description start as "-".
        /// </summary>
        private string _name;
        public string Name 
        { 
            get { return _name; }
            set
            {
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        private string _command = "-";
        public string Command
        {
            get { return _command; }
            set
            {
                this._command = value;
                this.OnPropertyChanged("Command");
            }
        }
        private string _description = "-";
        public string Description 
        {
            get { return _description; }
            set
            {
                this._description = value;
                this.OnPropertyChanged("Description");
            }
        }

        public MCommand()
        {
        }
        /// <summary>
        /// Copies everything except Groups, so the copy starts with a new empty Groups. Strings are
        /// immutable and shared, so a source whose Name is still null is cloned with a null Name.
        /// </summary>
        public MCommand CloneWithoutGroups()
        {
            try
            {
                return new MCommand()
                {
                    IsExpanded = this.IsExpanded,
                    Enabled = this.Enabled,
                    Name = this.Name,
                    Command = this.Command,
                    Description = this.Description
                };
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Copies field by field in this order and swallows any failure. A null cmd changes
        /// nothing, and null strings in cmd are copied as they are. Groups is never touched.
        /// </summary>
        public void ModifyWithoutGroups(MCommand cmd)
        {
            try
            {
                this.IsExpanded = cmd.IsExpanded;
                this.Enabled = cmd.Enabled;
                this.Name = cmd.Name;
                this.Command = cmd.Command;
                this.Description = cmd.Description;
            }
            catch (Exception)
            {
            }
        }
    }
}
