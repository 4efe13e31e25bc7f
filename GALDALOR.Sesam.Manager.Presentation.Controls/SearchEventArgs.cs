/*
 * Carries a search keyword and the item collection that handlers fill with results, already bound
 * to the routed event it will be raised as.
 */
using System.Windows;
using System.Windows.Controls;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public class SearchEventArgs : RoutedEventArgs
	{
		public string KeyWord { get; private set; }
		public ItemCollection SearchResults { get; set; }

		public SearchEventArgs(string keyWord, ItemCollection itemCollection, RoutedEvent routedEvent)
		{
			KeyWord = keyWord;
			SearchResults = itemCollection;
			RoutedEvent = routedEvent;
		}
	}
}
