/*
 * Defines an attached DocumentSource property so a FlowDocument can be set or bound on a WPF
 * RichTextBox from XAML. Whenever the value changes, the callback copies it into the control's
 * Document, replacing a null with an empty FlowDocument. Attaching it to any other element type
 * does nothing.
 */
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;

	public class RichTextBox : DependencyObject
	{
		public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.RegisterAttached("DocumentSource",
		  typeof(FlowDocument), typeof(RichTextBox), new PropertyMetadata(null, OnDocumentSourceChanged));

		public static void SetDocumentSource(DependencyObject attachingElement, FlowDocument value)
		{
			attachingElement.SetValue(DocumentSourceProperty, value);
		}

		public static FlowDocument GetDocumentSource(DependencyObject attachingElement)
		{
			return (FlowDocument)attachingElement.GetValue(DocumentSourceProperty);
		}

		private static void OnDocumentSourceChanged(DependencyObject attachingElement, DependencyPropertyChangedEventArgs e)
		{
			// Fully qualified because this class shares the name RichTextBox.
			System.Windows.Controls.RichTextBox document = attachingElement as System.Windows.Controls.RichTextBox;
			if (document == null)
			{
				return;
			}

			document.Document = (e.NewValue as FlowDocument) ?? new FlowDocument();
		}
	}
}
