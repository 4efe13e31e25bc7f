using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Linq;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	/// <summary>
	/// A TextBox that raises the bubbling Search event after a pause in typing, on Enter, or on a
	/// click in the text. Handlers fill the supplied item list, which is shown in a popup below the
	/// box.
	/// </summary>
	public class SearchTextBox : TextBox
	{
		#region Dependency Properties
		public static DependencyProperty LabelTextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(SearchTextBox));
		/// <summary>
		/// Read-only, so only this control sets HasText. Styles can still trigger on it.
		/// </summary>
		private static DependencyPropertyKey HasTextPropertyKey = DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(SearchTextBox), new PropertyMetadata());
		public static DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;
		#endregion
		#region Events
		public event SelectionChangedEventHandler ItemSelectionChanged
		{
			// Handlers are attached to the inner list box, not routed through this control.
			add { listBox.AddHandler(Selector.SelectionChangedEvent, value); }
			remove { listBox.RemoveHandler(Selector.SelectionChangedEvent, value); }
		}
		public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
		  "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));
		#endregion

		static SearchTextBox()
		{
			// The default style comes from Themes/Generic.xaml of this assembly.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox),
				new FrameworkPropertyMetadata(typeof(SearchTextBox)));
		}
		public double PopUpHeigth
		{
			get { return popUp.Height; }
			set { popUp.Height = value; }
		}
		public string LabelText
		{
			get { return (string)GetValue(LabelTextProperty); }
			set { SetValue(LabelTextProperty, value); }
		}

		public bool HasText
		{
			get { return (bool)GetValue(HasTextProperty); }
			private set { SetValue(HasTextPropertyKey, value); }
		}

		#region Keyevents
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// Clearing the text restarts the timer through OnTextChanged, so the timer must be
				// stopped after clearing to drop that pending search.
				Text = String.Empty;
				searchEventDelayTimer.Stop();
				e.Handled = true;
			}
			else if (e.Key == Key.Enter || e.Key == Key.Return)
			{
				// Enter searches at once and cancels the delayed search. The key is not passed to
				// the base TextBox.
				searchEventDelayTimer.Stop();
				RaiseSearchEvent();
			}
			else
				base.OnKeyDown(e);
		}
		#endregion

		#region Search Event
		public event RoutedEventHandler Search
		{
			add { base.AddHandler(SearchEvent, value); }
			remove { base.RemoveHandler(SearchEvent, value); }
		}
		public Duration SearchEventTimeDelay
		{
			get { return (Duration)GetValue(SearchEventTimeDelayProperty); }
			set { SetValue(SearchEventTimeDelayProperty, value); }
		}
		private DispatcherTimer searchEventDelayTimer;
		public static DependencyProperty SearchEventTimeDelayProperty = DependencyProperty.Register(
		  "SearchEventTimeDelay", typeof(Duration), typeof(SearchTextBox),
		  new FrameworkPropertyMetadata(new Duration(new TimeSpan(0, 0, 0, 0, 500)),
			 new PropertyChangedCallback(OnSearchEventTimeDelayChanged)));

		/// <summary>
		/// OnSearchEventTimeDelayChanged applies the new interval to the searchEventDelayTimer and stops it.
		/// </summary>
		private static void OnSearchEventTimeDelayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			SearchTextBox s = o as SearchTextBox;
			if (s != null)
			{
				// The new interval applies to the next text change. A pending search is dropped.
				s.searchEventDelayTimer.Interval = ((Duration)e.NewValue).TimeSpan;
				s.searchEventDelayTimer.Stop();
			}
		}
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			// Every change restarts the timer. For example, keys typed less than 500 ms apart give
			// one search, 500 ms after the last key.
			HasText = !(Text.Length == 0);
			searchEventDelayTimer.Stop();
			searchEventDelayTimer.Start();
			// Results for the previous text are hidden while typing.
			HidePopup();
		}
		#endregion

		public SearchTextBox()
		{
			searchEventDelayTimer = new DispatcherTimer();
			// Takes the delay as it stands at construction, 500 ms unless a default was
			// overridden.
			searchEventDelayTimer.Interval = SearchEventTimeDelay.TimeSpan;
			searchEventDelayTimer.Tick += OnSeachEventDelayTimerTick;
		}
		private void OnSeachEventDelayTimerTick(object o, EventArgs e)
		{
			// Stopped so that one pause gives exactly one search.
			searchEventDelayTimer.Stop();
			RaiseSearchEvent();
		}

		#region Popup and ListBox
		/// <summary>
		/// OnApplyTemplate() attaches a MouseLeftButtonDown handler to the visual template
		/// icon border part. When the user clicks on the icon the text is cleared.
		/// Pressing down the Esc key also clears the text.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			var iconBorder = GetTemplateChild("PART_SearchIconBorder") as Border;

			if (iconBorder != null)
			{
				iconBorder.MouseLeftButtonDown += IconBorder_MouseLeftButtonDown;
			}
		}
		Popup popUp = new Popup();
		ListBox listBox = new ListBox();
		/// <summary>
		/// Handles the IconBorder_MouseLeftButtonDown Event - sets the text back
		/// to empty when the user clicks on the icon.
		/// </summary>
		private void IconBorder_MouseLeftButtonDown(object obj, MouseButtonEventArgs e)
		{
			if (HasText)
			{
				Text = String.Empty;
				HidePopup();
			}
			// Clicks on the icon are always handled, even when there is no text.
			e.Handled = true;

		}

		/// <summary>
		/// OnLostFocus hides the popup and listbox
		/// </summary>
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			HidePopup();
		}


		/// <summary>
		/// The Popup containing a user-supplied list of items from a search is shown below the TextBox.
		/// If no items are supplied from the search the Popup displays a message indicating that there are
		/// no search results available.
		/// </summary>
		private void RaiseSearchEvent()
		{
			// Empty text never searches, whether by delay, Enter or click.
			if (!HasText)
			{
				return;
			}
			// Handlers add their results to the list passed in the event args, so old results are
			// cleared first. The text is trimmed, so "  abc " searches "abc", and text of only
			// spaces searches "".
			listBox.Items.Clear();
			SearchEventArgs searchEventArgs = new SearchEventArgs(Text.Trim(), listBox.Items, SearchTextBox.SearchEvent);
			this.RaiseEvent(searchEventArgs);  // Bubble up the event to the client.
			ShowPopup();
		}
		/// <summary>
		/// OnRenderSizeChanged event handler builds the Popup and sets its width to the TextBox's render size width.
		/// This ensures that the Popup dropdown width is equivalent to TextBox (parent width).
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// Rebuilt on every size change, so the popup width follows ActualWidth.
			BuildPopup();
		}

		/// <summary>
		/// Initializes all the attributes of the Popup and ListBox.
		/// </summary>
		private void BuildPopup()
		{
			popUp.PopupAnimation = PopupAnimation.Fade;
			popUp.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
			popUp.PlacementTarget = this;
			// Relative placement offset by ActualHeight puts the popup's top-left at the box's
			// bottom-left.
			popUp.PlacementRectangle = new Rect(0, this.ActualHeight, 0, 0);
			popUp.Width = this.ActualWidth;
			popUp.HorizontalAlignment = HorizontalAlignment.Stretch;
			// A click outside closes the popup.
			popUp.StaysOpen = false;
			listBox.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			listBox.Margin = new Thickness(0);
			listBox.Padding = new Thickness(0);
			listBox.SelectionMode = SelectionMode.Single;
		}

		/// <summary>
		/// Hides the PopUp
		/// </summary>
		private void HidePopup()
		{
			popUp.IsOpen = false;
		}

		/// <summary>
		/// Shows the PopUp with the listbox list. If the listbox has no available items a default ListBoxItem
		/// is created and the listbox is shown with the no items description.
		/// </summary>
		private void ShowPopup()
		{

			if (listBox.Items.Count == 0)
			{
				ListBoxItem noResultsAvailable = new ListBoxItem();
				noResultsAvailable.Content = " No search results available!";
				noResultsAvailable.HorizontalContentAlignment = HorizontalAlignment.Center;
				// Disabled, so the placeholder can never be selected.
				noResultsAvailable.IsEnabled = false;
				listBox.Items.Add(noResultsAvailable);
			}
			Point topLeftPopupScreen = this.PointToScreen(new Point(0, 0)); //top/left of the textbox to place the popup
			PresentationSource presentationSource = PresentationSource.FromVisual(this);
			// PointToScreen returns device pixels. The point is converted to device-independent
			// units to match SystemParameters.
			if (presentationSource != null && presentationSource.CompositionTarget != null)
				topLeftPopupScreen = presentationSource.CompositionTarget.TransformFromDevice.Transform(topLeftPopupScreen);
			// Limit the popup height so it will fit under the object, and not force them to the top. Ie. set it to the room left to the screen after popup placed
			double roomBelow = System.Windows.SystemParameters.FullPrimaryScreenHeight - topLeftPopupScreen.Y - this.ActualHeight;
			// For example, a screen height of 1040, a box top of 900 and a box height of 24 give a
			// MaxHeight of 116. With no room below, the height is not limited.
			popUp.MaxHeight = roomBelow > 0 ? roomBelow : double.PositiveInfinity;
			popUp.Child = listBox;
			popUp.IsOpen = true;
		}
		#endregion

		/// <summary>
		/// OnMouseDown is raised after pressing the mouse anywhere inside the bounds of the TextBox.
		/// If the mouse is pressed once inside the text area of the TextBox search is raised once.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			// Searches only while the popup is closed, so repeated clicks do not rebuild the list.
			if (IsInEditArea(e) && !IsPopUpOpen())
				RaiseSearchEvent();
		}
		/// <summary>
		/// Checks if the popup is currently showing.
		/// </summary>
		/// <returns>Returns true if PopUp is open.</returns>
		private bool IsPopUpOpen()
		{
			return popUp.IsOpen;
		}
		/// <summary>
		/// Determines if the user has pressed down the mouse button in the text
		/// editing area of the TextBox.
		/// </summary>
		/// <param name="e">Mouse event fed in from the MouseButtonDown event.
		/// It determines in which part of the TextBox the user clicked.
		/// </param>
		/// <returns>returns true if the user clicked on the text area of the TextBox</returns>
		private bool IsInEditArea(RoutedEventArgs e)
		{
			Type type = e.OriginalSource.GetType();
			// Compares the type name only. Clicks on the border or padding do not count as the
			// text area.
			return type.Name == "TextBoxView";
		}
	}
}
