using GALDALOR.BRIX.Rules.ExpressionParsing.JavaScript;
using GALDALOR.Commons.ObservableModel.Scripting;

namespace GALDALOR.Sesam.Manager.Model.Script
{
    public class SesamManagerJavaScriptEngine : JavaScriptEngine
    {
        public SesamManagerJavaScriptEngine()
        {
            // String literals are unquoted using JavaScript rules.
            StringUnquotionOption = JavaScriptExpression.StringUnquotingOptions.JavaScript;
        }

        /// <summary>
        /// The JavaScript includes the statements that may blow up the memory which would cause the stack overflow exception
        /// So it doesn't need to reset the context any more
        /// </summary>
        public override void Reset()
        { 
            // The base reset is not called, so the context keeps its state; only callbacks are
            // switched back on.
            context.CallbacksActivated = true;
        }
    }
}
