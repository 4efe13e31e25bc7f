/*
 * A TextBlock whose inlines can be bound. A new Inlines dependency property hides the base one.
 * Every change clears the displayed inlines and copies in the items of the new sequence.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public class TextBlockEx : TextBlock
	{
		public new IEnumerable<Inline> Inlines
		{
			get { return (InlineCollection) GetValue(InlinesProperty); }
			set { SetValue(InlinesProperty, value); }
		}

		public static readonly DependencyProperty InlinesProperty = DependencyProperty.Register("Inlines",
																								typeof(IEnumerable<Inline>
																									),
																								typeof(TextBlockEx),
																								new FrameworkPropertyMetadata
																									(null, OnInlinesChanged));

		public static void OnInlinesChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			// Casting to TextBlock reaches the base Inlines collection that is actually rendered,
			// not the hiding property. A null new value leaves the block empty.
			var textBlockEx = obj as TextBlock;
			if (textBlockEx != null)
			{
				textBlockEx.Inlines.Clear();
				if (args.NewValue != null)
					textBlockEx.Inlines.AddRange((IEnumerable<Inline>) args.NewValue);
			}
		}
	}
}
