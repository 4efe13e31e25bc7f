using GALDALOR.BRIX.Explorer;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// The run entry point of the ribbon, the activity tree, the select-activity dialog and the run manager.
    /// </summary>
    public static class RunActivityHelper
    {
        /// <summary>
        /// Runs the activity (a composite one after its run options are chosen).
        /// </summary>
        public static void Run(Activity activity)
        {
            // A null activity is ignored.
            if (activity == null)
            {
                return;
            }

            var compositeActivity = activity as CompositeActivity;
            // Only composite activities ask for run options. Cancelling the dialog means the
            // activity is not run.
            if (compositeActivity != null && !ShowRunOptionDialog(compositeActivity))
            {
                return;
            }

            activity.Run();
        }

        /// <summary>
        /// Asks what a run does with the files that already exist at their targets (the job's file manager keeps
        /// the answer). Returns false when the user cancels.
        /// </summary>
        public static bool ShowRunOptionDialog(CompositeActivity activity)
        {
            var job = activity.FindJob();
            var fileManager = job == null ? null : ServiceContainer.Current.Resolve<IFileManager>(job.Uid);
            if (fileManager == null)
            {
                // With no job or no file manager for it, the run goes ahead without asking.
                return true;
            }

            // The dialog starts from the answer stored for the previous run.
            var viewModel = new OverwriteOptionViewModel(fileManager.KeepDialogResult);
            var modalDialogs = ServiceContainer.Current.Resolve<IModalDialogs>();
            if (!modalDialogs.ShowDialog("Run Options", viewModel, new OverwriteOptionView()))
            {
                return false;
            }

            // Stored only on confirmation, so a cancelled dialog keeps the earlier answer.
            fileManager.KeepDialogResult = viewModel.OverwriteOption;
            return true;
        }
    }
}
