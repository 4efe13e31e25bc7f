/*
 * Creates a JavaScriptBuilder over the given scripting service with its SuppressEscape flag
 * switched on.
 */
using GALDALOR.Commons.ObservableModel.Scripting;

namespace GALDALOR.Sesam.Manager.Model.Script
{
    public class SesamManagerJavaScriptBuilder : JavaScriptBuilder
    {
        public SesamManagerJavaScriptBuilder(IScriptingService scriptingService) : base(scriptingService)
        {
            SuppressEscape = true;
        }
    }
}
