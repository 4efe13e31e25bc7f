// Stands in for the maker's GALDALOR.Commons.ObservableModel.Scripting interfaces (scripting service, builder, logger).
using System;
using System.IO;
using System.Linq.Expressions;

namespace GALDALOR.Commons.ObservableModel.Scripting
{
    public interface IScriptingService
    {
        object Execute(string script);
        void Reset();
        void BindVariable(string name, object value);
        void UnbindVariable(string name);
        bool HasVariable(string name);
        void AddGlobalObject(object globalObject);
        void AddWellKnownType(Type type);
    }

    public interface IScriptBuilder
    {
        void RegisterType<T>(Expression<Func<T, T>> constructorExpression);
        string BuildMethodCallStatement(string instanceName, string methodName, params object[] args);
    }

    public interface IScriptLogger
    {
        event ScriptLoggerEventHandler ScriptChanged;
        void Append(string command);
        void Remove(string command);
        void Save(Stream stream);
    }

    public interface IScriptableObject
    {
        string ScriptableName { get; set; }
    }

    public enum ScriptLoggerAction
    {
        Append,
        Remove
    }

    public class ScriptLoggerEventArgs : EventArgs
    {
        public ScriptLoggerEventArgs(ScriptLoggerAction action, string command)
        {
            Action = action;
            Command = command;
        }

        public ScriptLoggerAction Action { get; private set; }
        public string Command { get; private set; }
    }

    public delegate void ScriptLoggerEventHandler(object sender, ScriptLoggerEventArgs e);

    public class JavaScriptContext
    {
        public bool CallbacksActivated { get; set; }
    }
}
