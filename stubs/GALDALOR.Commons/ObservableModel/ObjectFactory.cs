// Stands in for the maker's GALDALOR.Commons.ObservableModel object factory (model types known by name).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GALDALOR.Commons.ObservableModel.Scripting;

namespace GALDALOR.Commons.ObservableModel
{
    public interface IObjectFactory
    {
        void RegisterAssembly(Assembly assembly);
        T CreateObject<T>(string name);
        object CreateObject(Type type, string name);
    }

    public class ObjectFactory : IObjectFactory
    {
        private static readonly List<Assembly> Assemblies = new List<Assembly>();
        private readonly UndoRedo.IUndoRedoService _undoRedoService;

        public ObjectFactory(UndoRedo.IUndoRedoService undoRedoService)
        {
            _undoRedoService = undoRedoService;
        }

        public void RegisterAssembly(Assembly assembly)
        {
            lock (Assemblies)
            {
                if (!Assemblies.Contains(assembly))
                {
                    Assemblies.Add(assembly);
                }
            }
        }

        public T CreateObject<T>(string name)
        {
            return (T)CreateObject(typeof(T), name);
        }

        /// <summary>Creates a model object and gives it its script name (inside BeginInit/EndInit).</summary>
        public object CreateObject(Type type, string name)
        {
            var undo = _undoRedoService as UndoRedo.UndoRedoService;
            object result;
            // The defaults a constructor sets are no change of their own: the creation is journaled below as one statement.
            using (undo != null ? undo.Suspend() : null)
            {
                result = Activator.CreateInstance(type);
            }
            var scriptable = result as IScriptableObject;
            var observable = result as ObservableObject;
            if (scriptable != null && !string.IsNullOrEmpty(name))
            {
                if (observable != null)
                {
                    observable.BeginInit();
                }
                scriptable.ScriptableName = name;
                if (observable != null)
                {
                    observable.EndInit();
                }
                if (undo != null)
                {
                    undo.RecordStatement(string.Format("{0} = new {1}();", name, type.Name));
                }
            }
            return result;
        }

        /// <summary>The type of that simple name: the expected type itself, or a public type of a registered assembly assignable to it.</summary>
        internal static Type FindType(string name, Type expectedType)
        {
            if (expectedType != null && expectedType.Name == name)
            {
                return expectedType;
            }
            lock (Assemblies)
            {
                return Assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name && t.IsPublic && !t.IsAbstract &&
                    (expectedType == null || expectedType.IsAssignableFrom(t)));
            }
        }
    }
}
