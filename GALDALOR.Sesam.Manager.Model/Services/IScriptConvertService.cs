/*
 * Converts script text between two extensions, using input and output settings dictionaries and a
 * root path.
 */
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Model.Services
{
    public interface IScriptConvertService
    {
        string Convert(string inputScript, string sourceExtension, string targetExtension, IDictionary<string, object> inputSettings, IDictionary<string, object> outputSettings, string rootpath);
    }
}
