/*
 * Adapts the static ConvertRunner to IScriptConvertService, passing every conversion request
 * through unchanged and returning the converted text.
 */
using System;
using System.Collections.Generic;
using GALDALOR.Sesam.Manager.ScriptConverter.Core;
using GALDALOR.Sesam.Manager.Model.Activities;
using System.Reflection;
using GALDALOR.Sesam.Manager.Model.Script;
using System.Windows;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.Serialization;
using GALDALOR.Commons.ObservableModel.CodeDom;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Commons.ExecutionModel;
using System.Collections;
using GALDALOR.Commons.ObservableModel.UndoRedo;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Commons.ComponentModel;

namespace GALDALOR.Sesam.Manager.Model.Services
{
    public class ScriptConvertService : IScriptConvertService
    {
        /// <summary>
        /// Runs once per process, before the first Convert, loading converters from ConvertRunner's
        /// own assembly.
        /// </summary>
        static ScriptConvertService()
        {
            ConvertRunner.Load(typeof(ConvertRunner).Assembly, null);
        }

        #region IScriptConvertService Members

        /// <summary>
        /// The extensions select source and target formats, e.g. ".jnl" to ".js" as ImportJnl calls
        /// it with both settings null.
        /// </summary>
        public string Convert(
            string inputScript,
            string sourceExtension,
            string targetExtension,
            IDictionary<string, object> inputSettings,
            IDictionary<string, object> outputSettings,
            string fileName)
        {
            return ConvertRunner.ConvertToString(
                inputScript,
                sourceExtension,
                targetExtension,
                inputSettings,
                outputSettings,
                fileName);
        }

        #endregion
    }
}
