/*
 * Lets users add attachments by dropping files onto the control or by clicking an image, and open
 * the selected attachment, by passing each action to an AttachmentsViewModel taken from
 * DataContext. Every handler first checks that the DataContext really is that view model and does
 * nothing otherwise, so the control does nothing until one is bound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for AttachmentsView.xaml
    /// </summary>
    public partial class AttachmentsView : UserControl
    {
        public AttachmentsView()
        {
            InitializeComponent();
        }

        private void AttachmentsDragEnter(object sender, DragEventArgs e)
        {
            // Only file-drop data is accepted here; other data gets no drop effect, while file
            // data keeps whatever effects the drag source offered.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void AttachmentsDragOver(object sender, DragEventArgs e)
        {
            // Effects start at None on each drag-over pass, so a drag that does not carry files is
            // refused, while file drags are offered both copy and move.
            e.Effects = DragDropEffects.None;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            e.Handled = true;
        }

        private void AttachmentsDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if(fileNames != null) AddAttachment(fileNames);
            }
        }

        private void AddAttachment(string[] files)
        {
            var viewModel = DataContext as AttachmentsViewModel;
            if (viewModel != null)
            {
                viewModel.AddAttachments(files);
            }
        }
        
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as AttachmentsViewModel;
            if(viewModel != null && viewModel.CurrentActivity != null)
                viewModel.AddAttachment();
        }

        private void OpenAttachment(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as AttachmentsViewModel;
            if (viewModel != null && viewModel.CurrentAttachment != null)
                viewModel.CurrentAttachment.Open();
        }
    }
}
