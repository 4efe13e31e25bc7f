// Stands in for the maker's GALDALOR.Commons.ObservableModel.Scripting.JavaScriptEngine; hands the work on to Jint 4.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using GALDALOR.BRIX.Rules.ExpressionParsing.JavaScript;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;

namespace GALDALOR.Commons.ObservableModel.Scripting
{
    /// <summary>
    /// Runs the project's script dialect: JavaScript plus C# verbatim strings @"...", "this" bound to the job,
    /// the public methods of the global objects as global functions, and "X = new T()" naming the new object "X".
    /// </summary>
    public class JavaScriptEngine : IScriptingService
    {
        private const string ThisName = "__this";
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        private readonly List<object> _globalObjects = new List<object>();
        private readonly Dictionary<string, Type> _wellKnownTypes = new Dictionary<string, Type>();
        private Engine _engine;
        protected JavaScriptContext context = new JavaScriptContext();

        public JavaScriptExpression.StringUnquotingOptions StringUnquotionOption { get; set; }

        private Engine Engine
        {
            get { return _engine ?? (_engine = CreateEngine()); }
        }

        public object Execute(string script)
        {
            var result = Engine.Evaluate(Preprocess(script ?? string.Empty));
            return result.IsUndefined() || result.IsNull() ? null : result.ToObject();
        }

        /// <summary>Drops the engine's state; the bound variables, global objects and types are set again on the next run.</summary>
        public virtual void Reset()
        {
            _engine = null;
        }

        public void BindVariable(string name, object value)
        {
            name = MapName(name);
            _variables[name] = value;
            if (_engine != null)
            {
                _engine.SetValue(name, value);
            }
        }

        public void UnbindVariable(string name)
        {
            name = MapName(name);
            _variables.Remove(name);
            if (_engine != null)
            {
                if (!_engine.Global.Delete(name))
                {
                    _engine.SetValue(name, JsValue.Undefined);
                }
            }
        }

        public bool HasVariable(string name)
        {
            name = MapName(name);
            if (_variables.ContainsKey(name))
            {
                return true;
            }
            if (_engine == null)
            {
                return false;
            }
            var value = _engine.Global.Get(name);
            return !value.IsUndefined() && !value.IsNull() && !(value is Jint.Native.Function.Function) && !(value is TypeReference);
        }

        public void AddGlobalObject(object globalObject)
        {
            if (globalObject == null || _globalObjects.Contains(globalObject))
            {
                return;
            }
            _globalObjects.Add(globalObject);
            if (_engine != null)
            {
                DefineGlobalObject(_engine, _globalObjects.Count - 1);
            }
        }

        public void AddWellKnownType(Type type)
        {
            _wellKnownTypes[type.Name] = type;
            if (_engine != null)
            {
                _engine.SetValue(type.Name, TypeReference.CreateTypeReference(_engine, type));
            }
        }

        private Engine CreateEngine()
        {
            var filter = JavaScriptExpression.AssemblyFilter;
            var assemblies = filter == null
                ? new Assembly[0]
                : AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && filter(a.GetName())).ToArray();
            var engine = new Engine(options => options.AllowClr(assemblies));
            engine.SetValue("__name", new Func<string, object, object>(NameObject));
            foreach (var type in _wellKnownTypes.Values)
            {
                engine.SetValue(type.Name, TypeReference.CreateTypeReference(engine, type));
            }
            for (var i = 0; i < _globalObjects.Count; i++)
            {
                DefineGlobalObject(engine, i);
            }
            foreach (var variable in _variables)
            {
                engine.SetValue(variable.Key, variable.Value);
            }
            return engine;
        }

        private void DefineGlobalObject(Engine engine, int index)
        {
            var holder = "__global" + index;
            var target = _globalObjects[index];
            engine.SetValue(holder, target);
            var type = target.GetType();
            var script = new StringBuilder();
            foreach (var name in type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => !m.IsSpecialName && m.DeclaringType != typeof(object)).Select(m => m.Name).Distinct())
            {
                script.AppendFormat("function {0}() {{ return {1}.{0}.apply({1}, arguments); }}\n", name, holder);
            }
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0))
            {
                script.AppendFormat("Object.defineProperty(globalThis, '{0}', {{ get: function() {{ return {1}.{0}; }}, set: function(v) {{ {1}.{0} = v; }}, configurable: true }});\n", property.Name, holder);
            }
            engine.Execute(script.ToString());
        }

        /// <summary>"X = new T()" gives the new object the name X while it is still initializing (no undo record, no journal).</summary>
        private static object NameObject(string name, object value)
        {
            var scriptable = value as IScriptableObject;
            if (scriptable != null && string.IsNullOrEmpty(scriptable.ScriptableName))
            {
                var observable = value as ObservableObject;
                if (observable != null)
                {
                    observable.BeginInit();
                }
                scriptable.ScriptableName = name;
                if (observable != null)
                {
                    observable.EndInit();
                }
            }
            return value;
        }

        /// <summary>True when the object is the one bound to "this".</summary>
        internal bool IsThis(object value)
        {
            object bound;
            return value != null && _variables.TryGetValue(ThisName, out bound) && ReferenceEquals(bound, value);
        }

        private static string MapName(string name)
        {
            return name == "this" ? ThisName : name;
        }

        /// <summary>
        /// Rewrites the dialect into JavaScript: @"..." becomes a JavaScript string, the identifier "this" becomes the bound job,
        /// and "X = new T(...)" at the start of a statement names the new object.
        /// </summary>
        private static string Preprocess(string script)
        {
            var sb = new StringBuilder(script.Length + 16);
            var statementStart = true;
            var closeAt = new Stack<int>();
            var depth = 0;
            for (var i = 0; i < script.Length;)
            {
                var c = script[i];
                if (c == '/' && i + 1 < script.Length && (script[i + 1] == '/' || script[i + 1] == '*'))
                {
                    var end = script[i + 1] == '/' ? script.IndexOf('\n', i) : script.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? script.Length : (script[i + 1] == '/' ? end : end + 2);
                    sb.Append(script, i, end - i);
                    i = end;
                    continue;
                }
                if (c == '@' && i + 1 < script.Length && script[i + 1] == '"')
                {
                    var text = new StringBuilder();
                    var j = i + 2;
                    while (j < script.Length)
                    {
                        if (script[j] == '"')
                        {
                            if (j + 1 < script.Length && script[j + 1] == '"')
                            {
                                text.Append('"');
                                j += 2;
                                continue;
                            }
                            break;
                        }
                        text.Append(script[j++]);
                    }
                    sb.Append('"').Append(JavaScriptBuilder.Escape(text.ToString())).Append('"');
                    i = Math.Min(j + 1, script.Length);
                    statementStart = false;
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    var j = i + 1;
                    while (j < script.Length && script[j] != c && script[j] != '\n')
                    {
                        j += script[j] == '\\' ? 2 : 1;
                    }
                    j = Math.Min(j + 1, script.Length);
                    sb.Append(script, i, j - i);
                    i = j;
                    statementStart = false;
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '$')
                {
                    var j = i;
                    while (j < script.Length && (char.IsLetterOrDigit(script[j]) || script[j] == '_' || script[j] == '$'))
                    {
                        j++;
                    }
                    var word = script.Substring(i, j - i);
                    var precededByDot = sb.Length > 0 && sb[sb.Length - 1] == '.';
                    if (statementStart && !precededByDot && word != "this")
                    {
                        var k = j;
                        while (k < script.Length && (script[k] == ' ' || script[k] == '\t'))
                        {
                            k++;
                        }
                        var m = k + 1;
                        while (m < script.Length && (script[m] == ' ' || script[m] == '\t'))
                        {
                            m++;
                        }
                        if (k < script.Length && script[k] == '=' && (k + 1 >= script.Length || script[k + 1] != '=') &&
                            string.CompareOrdinal(script, m, "new", 0, 3) == 0 && m + 3 < script.Length && !char.IsLetterOrDigit(script[m + 3]))
                        {
                            sb.Append(word).Append(" = __name(\"").Append(word).Append("\", ");
                            closeAt.Push(depth);
                            i = m;
                            statementStart = false;
                            continue;
                        }
                    }
                    sb.Append(word == "this" && !precededByDot ? ThisName : word);
                    i = j;
                    statementStart = statementStart && word == "var";
                    continue;
                }
                if (c == '(' || c == '[' || c == '{')
                {
                    depth++;
                }
                else if (c == ')' || c == ']' || c == '}')
                {
                    depth--;
                }
                if ((c == ';' || c == '\n' || c == '}') && closeAt.Count > 0 && closeAt.Peek() >= depth)
                {
                    closeAt.Pop();
                    sb.Append(')');
                }
                sb.Append(c);
                i++;
                if (c == ';' || c == '{' || c == '}')
                {
                    statementStart = true;
                }
                else if (c == '\n' && closeAt.Count == 0)
                {
                    statementStart = true;
                }
                else if (!char.IsWhiteSpace(c))
                {
                    statementStart = false;
                }
            }
            while (closeAt.Count > 0)
            {
                closeAt.Pop();
                sb.Append(')');
            }
            return sb.ToString();
        }
    }
}
