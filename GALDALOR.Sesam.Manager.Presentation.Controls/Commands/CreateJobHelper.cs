using System;
using GALDALOR.BRIX.Explorer;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls.Commands
{
    /// <summary>
    /// The New Job commands: asks the job's name and folder (CreateJobView), then creates the job.
    /// </summary>
    public static class CreateJobHelper
    {
        /// <summary>
        /// Returns null both when the dialog is cancelled and when job creation throws. Any
        /// exception from CreateJob is shown as an error box, so callers only need to check for
        /// null.
        /// </summary>
        public static Job CreateJob(IJobManager jobManager, IViewModelFactory viewModelFactory, IModalDialogs modalDialogs,
            IMessageBoxService messageBoxService, SesamApplication? type)
        {
            var viewModel = viewModelFactory.CreateViewModel<CreateJobViewModel>();
            // ValidateJobNameAndFolder runs as the dialog's validator. It can create the workspace
            // folder and the job subfolder on disk before any job exists.
            if (!modalDialogs.ShowDialog("Create Job", viewModel, new CreateJobView(), viewModel.ValidateJobNameAndFolder))
            {
                return null;
            }

            try
            {
                // A null type uses the overload without an application type. Both overloads take
                // the same workflow path, which sits inside the job subfolder that validation
                // created.
                return type.HasValue ? jobManager.CreateJob(type.Value, viewModel.NewWorkflowFile) : jobManager.CreateJob(viewModel.NewWorkflowFile);
            }
            catch (Exception ex)
            {
                messageBoxService.Show(ex.Message, "Create Job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
    }
}
