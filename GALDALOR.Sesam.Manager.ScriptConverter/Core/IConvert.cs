/*
 * Contracts for a script converter that splits and parses script text into Behavior objects and
 * renders behaviors back to text for one Language. ConvertRunner sets Settings, then calls
 * ConvertToBehavior or ConvertFromBehaviors.
 */
using System.Collections.Generic;

using GALDALOR.Sesam.Manager.ScriptConverter.Utility;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    public interface IParse<out TResult>
    {
        void InitParse();

        IEnumerable<TResult> Parse(string statement);
    }

    public interface IResolve
    {
        string Resolve(string content);
    }

    public interface IConvert
    {
        Language LangType { get; set; }

        IParse<Behavior> Parser { get; set; }

        IResolve Resolver { get; set; }

        IDictionary<string, object> Settings { get; set; }

        IList<Behavior> ConvertToBehavior(string input, string rootpath);

        string ConvertFromBehaviors(IList<Behavior> behaviors, string rootpath);

        IList<string> SplitStatements(string input);
    }
}
