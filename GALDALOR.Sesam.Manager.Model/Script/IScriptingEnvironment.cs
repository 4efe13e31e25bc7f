/*
 * Job operations for scripts, built around a settable current job named This: create, open and
 * close jobs, rename an activity, import and export JS, XML, zip and JNL, and exit. The
 * parameterless CloseJob and the import and export calls take no Job argument.
 */
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model.Script
{
    public interface IScriptingEnvironment
    {
        Job This
        {
            get; set;
        }

        Job CreateJob();

        Job CreateJob(string workflowFile);

        Job OpenJob(string workflowFile);

        void CloseJob();

        void CloseJob(string workflowFile);

        void Rename(Activity activity, string newName);

        void ImportJs(string fileName);

        void ExportJs(string fileName);

        void ImportXml(string fileName);

        void ExportXml(string fileName);

        void ImportZip(string fileName);

        void ExportZip(string fileName);

        void ImportJnl(string fileName);

        void Exit();
    }
}
