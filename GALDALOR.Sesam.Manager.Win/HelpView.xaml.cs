/*
 * Code-behind for the help panel that serves a search box. It answers the box's search event by
 * collecting each document of the bound view model that matches the keyword. When a result is
 * selected, it tries to open that document's file, and it reports a missing file or any failure in
 * a warning box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Presentation.Controls;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Win
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be a HelpViewModel and the routed args a SearchEventArgs, or the
        /// casts throw. Matches are appended to the list carried by the args, so results reach the
        /// sender through that object. The list is not cleared here, so a keyword with no match
        /// leaves it as supplied.
        /// </summary>
        private void SearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            HelpViewModel model = (HelpViewModel)DataContext;
            SearchEventArgs searchEventArgs = (SearchEventArgs)e;

            //use the keyword filter the Documents
            foreach (UserDocument userDocument in model.Documents)
            {
                if (userDocument.ContainsKeyWord(searchEventArgs.KeyWord))
                {
                    //Found the user document
                    searchEventArgs.SearchResults.Add(userDocument);
                }
            }

            //Handle the event
            e.Handled = true;
        }

        private void SearchTextBox_ItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is opened. A change that only removes items does
            // nothing except mark the event handled.
            if (e.AddedItems.Count > 0)
            {
                //Get the selected item
                UserDocument userDocument = (UserDocument)e.AddedItems[0];
                IMessageBoxService messageBoxService = ServiceContainer.Current.Resolve<IMessageBoxService>();

                //Open a document
                try
                {
                    // The existence check gives a specific warning for a missing path. Any
                    // exception from the check or from starting the process falls to the catch and
                    // is shown with its own message.
                    if (File.Exists(userDocument.FilePath))
                    {
                        Process.Start(userDocument.FilePath);
                    }
                    else
                    {
                        messageBoxService.Show(
                            String.Format("The document '{0}' does not exist.", userDocument.FilePath),
                            "Open Document", MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                    }
                }
                catch (Exception ex)
                {
                    messageBoxService.Show(
                        ex.Message,
                        "Open Document", MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                }
            }

            //Handle the event
            e.Handled = true;
        }
    }
}
