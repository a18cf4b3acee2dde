/*
 * A user control showing an image button that re-raises its inner button's click as a bubbling
 * routed event named ButtonClick, so containing elements can handle it like any routed event. The
 * constructor makes the control the data context of its own grid, which lets the XAML bind to
 * BtnLabel and ImagePath.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

namespace EldeTra.lib
{
    /// <summary>
    /// Interaktionslogik für UCButtonWithImage.xaml
    /// </summary>
    public partial class UCButtonWithImage : UserControl
    {
        /// <summary>
        /// Registered once for the type with Bubble routing, so the event travels up from this
        /// control through its ancestors until a handler marks it handled.
        /// </summary>
        public static readonly RoutedEvent ButtonClickEvent = EventManager.RegisterRoutedEvent("ButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UCButtonWithImage));

        public event RoutedEventHandler ButtonClick
        {
            add { AddHandler(ButtonClickEvent, value); }
            remove { RemoveHandler(ButtonClickEvent, value); }
        }

        public UCButtonWithImage()
        {
            InitializeComponent();
            // Setting this on GridMain rather than on the control leaves the control's own
            // DataContext, which it gets from its parent, unchanged.
            GridMain.DataContext = this;
            DesignerProperties.GetIsInDesignMode(this);
        }

        /// <summary>
        /// A plain backing field, so setting BtnLabel raises no change notification.
        /// </summary>
        private string btnlabel;

        public string BtnLabel
        {
            get
            {
                return btnlabel;
            }
            set
            {
                btnlabel = value;
            }
        }

        /// <summary>
        /// Write-only: the command is stored only on the inner button, and there is no getter to
        /// read it back.
        /// </summary>
        public RoutedUICommand BtnCommand
        {
            set
            {
                Btn.Command = value;
            }
        }

        private string imagepath;

        public string ImagePath
        {
            get
            {
                return imagepath;
            }
            set
            {
                imagepath = value;
            }
        }

        // Raise event named "ButtonClick"  
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // Each click of the inner button raises one ButtonClick from this control. The
            // original Click arguments are not passed on.
            RaiseEvent(new RoutedEventArgs(UCButtonWithImage.ButtonClickEvent));
        }
    }
}
