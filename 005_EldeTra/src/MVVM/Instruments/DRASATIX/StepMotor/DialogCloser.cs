using System.Windows;

namespace EldeTra.MVVM.Instruments.DRASATIX.StepMotor
{
  /// <summary>
  /// Provides attached dependency properties and methods for simulating standard
  /// dialog behavior in a MVVM pattern.
  /// </summary>
  public static class DialogCloser
  {
    public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogCloser), new PropertyMetadata(DialogResultChanged));
    /// <summary>
    /// Only windows react. Setting Window.DialogResult closes a window shown with ShowDialog, so a
    /// view model can close its dialog through a binding.
    /// </summary>
    private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is Window window)
        window.DialogResult = e.NewValue as bool?;
    }
    public static void SetDialogResult(Window target, bool? value)
    {
      target.SetValue(DialogResultProperty, value);
    }

  }
}
