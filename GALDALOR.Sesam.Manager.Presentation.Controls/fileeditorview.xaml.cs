/*
 * Code-behind for a window that edits a document in the Editor control and lets the user search
 * it. The constructor wires DataContextChanged so that, once a FileEditorViewModel arrives, the
 * window asks it before closing and notifies it after closing. Ctrl+F only sets the view model's
 * IsFindingText flag. The find buttons and Enter or Shift+Enter in the find box all run the same
 * forward or backward search, which scans text runs and selects the first match found.
 */
#region using

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for FileEditorView.xaml
    /// </summary>
    public partial class FileEditorView : Window
    {
        public FileEditorView()
        {
            // InitializeComponent must run first, because it creates Editor and the find controls
            // used below.
            InitializeComponent();

            // use custom line height to avoid broken characters
            Editor.Document.LineHeight = 3;

            // set focus to editor so vs commands will take effect on it immediately 
            Editor.Focus();

            // Handlers are attached on each DataContext change, so the close hooks exist only
            // after a FileEditorViewModel is assigned.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// A null DataContext or one of any other type leaves the window closable without asking a
        /// view model. The lambdas capture this particular view model instance.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FileEditorViewModel viewModel = e.NewValue as FileEditorViewModel;

            if (viewModel != null)
            {
                this.Closing += (CancelEventHandler)((object o, CancelEventArgs args) =>
                {
                    // A false result from CanClose cancels the close and keeps the window open.
                    args.Cancel = !viewModel.CanClose();
                });

                this.Closed += ((object o, EventArgs args) =>
                {
                    // This runs after the window has closed, so it cannot stop the close.
                    viewModel.OnClosed();
                });
            }
        }

        /// <summary>
        /// Does nothing if DataContext is not a FileEditorViewModel.
        /// </summary>
        private void ShowFindTextView()
        {
            var viewModel = DataContext as FileEditorViewModel;

            if (viewModel != null)
            {
                viewModel.IsFindingText = true;
            }
        }

        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // enable Ctrl+F shortcut
            if (e.Key == Key.F)
            {
                // Ctrl is read from the current keyboard state, and either Ctrl key counts. F
                // without Ctrl passes through as normal typing.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ShowFindTextView();
                }
            }
        }

        /// <summary>
        /// Walks forward from the caret one context position at a time. Wherever text follows, it
        /// looks for the search text, ignoring case, in the rest of that run only, so a match split
        /// across runs is not found. Example: with the caret after "Hel" in the run "Hello world",
        /// textInRun is "lo world". Searching "WORLD" gives index 3, and the selection covers ptr+3
        /// to ptr+8. If nothing matches, the selection is left unchanged.
        /// </summary>
        private void FindNext(string text)
        {
            for (TextPointer ptr = Editor.CaretPosition; ptr != null; ptr = ptr.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (ptr.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    String textInRun = ptr.GetTextInRun(LogicalDirection.Forward);

                    int index = textInRun.IndexOf(text, StringComparison.InvariantCultureIgnoreCase);

                    if (index >= 0)
                    {
                        var pointer = ptr.GetPositionAtOffset(index);

                        // An offset past the document end gives null, so the method stops without
                        // changing the selection.
                        if (pointer == null)
                            return;
                        
                        var nextPointer = pointer.GetPositionAtOffset(text.Length);

                        if (nextPointer == null)
                            return;

                        Editor.Selection.Select(pointer, nextPointer);

                        // Only the first match is selected; the next one needs another call.
                        return;
                    }
                }
            }   
        }

        private void BtnFindNext_Click(object sender, RoutedEventArgs e)
        {
            string text = TextBoxFindText.Text;

            // Empty or whitespace-only input is ignored, so no search runs.
            if (String.IsNullOrWhiteSpace(text))
                return;

            FindNext(text);
        }

        /// <summary>
        /// Searches backward from the selection start, or from the caret when nothing is selected,
        /// so a match that is already selected is skipped. Wherever text precedes ptr, textInRun
        /// holds that run's text before ptr, and pointerHead is the run's start. The LastIndexOf
        /// index is therefore an offset from pointerHead. Example: in the run "abcabc" with ptr at
        /// its end, searching "BC" gives index 4, and the selection spans pointerHead+4 to
        /// pointerHead+6.
        /// </summary>
        private void FindPrevious(string text)
        {
            for (TextPointer ptr = Editor.Selection.IsEmpty ? Editor.CaretPosition : Editor.Selection.Start; ptr != null; ptr = ptr.GetNextContextPosition(LogicalDirection.Backward))
            {
                if (ptr.GetPointerContext(LogicalDirection.Backward) == TextPointerContext.Text)
                {
                    string textInRun = ptr.GetTextInRun(LogicalDirection.Backward);

                    TextPointer pointerHead = ptr.GetNextContextPosition(LogicalDirection.Backward);

                    // With no earlier context position there is nothing to measure the offset
                    // from, so the search ends.
                    if (pointerHead == null)
                        return;

                    int index = textInRun.LastIndexOf(text, StringComparison.InvariantCultureIgnoreCase);

                    if (index >= 0)
                    {
                        var pointerStart = pointerHead.GetPositionAtOffset(index);

                        if (pointerStart == null)
                            return;

                        var pointerEnd = pointerStart.GetPositionAtOffset(text.Length);

                        if (pointerEnd == null)
                            return;

                        Editor.Selection.Select(pointerStart, pointerEnd);
                        return;
                    }
                }
            }
        }

        private void BtnFindPrevious_Click(object sender, RoutedEventArgs e)
        {
            string text = TextBoxFindText.Text;

            if (String.IsNullOrWhiteSpace(text))
                return;

            FindPrevious(text);
        }

        private void TextBoxFindText_KeyDown(object sender, KeyEventArgs e)
        {
            // enable return key to find in find text box
            if (e.Key == Key.Return)
            {
                string text = TextBoxFindText.Text;

                if (String.IsNullOrWhiteSpace(text))
                    return;
                

                if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift)) // if it's shift + return, find previous
                {
                    FindPrevious(text);
                }
                else
                {
                    FindNext(text);
                }
            }
        }

    }
}
