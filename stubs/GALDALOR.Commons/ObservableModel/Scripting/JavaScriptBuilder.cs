// Stands in for the maker's GALDALOR.Commons.ObservableModel.Scripting.JavaScriptBuilder (JavaScript statements that recreate model changes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace GALDALOR.Commons.ObservableModel.Scripting
{
    public class JavaScriptBuilder : IScriptBuilder
    {
        private static readonly Dictionary<Type, LambdaExpression> Templates = new Dictionary<Type, LambdaExpression>();
        private readonly IScriptingService _scriptingService;

        public JavaScriptBuilder(IScriptingService scriptingService)
        {
            _scriptingService = scriptingService;
        }

        /// <summary>When set, strings are written as C# verbatim literals @"..." instead of escaped JavaScript strings.</summary>
        public bool SuppressEscape { get; set; }

        public void RegisterType<T>(Expression<Func<T, T>> constructorExpression)
        {
            lock (Templates)
            {
                Templates[typeof(T)] = constructorExpression;
            }
            if (_scriptingService != null)
            {
                _scriptingService.AddWellKnownType(typeof(T));
            }
        }

        public string BuildMethodCallStatement(string instanceName, string methodName, params object[] args)
        {
            var call = methodName + "(" + string.Join(", ", (args ?? new object[0]).Select(BuildLiteral)) + ")";
            return (string.IsNullOrEmpty(instanceName) ? call : instanceName + "." + call) + ";";
        }

        /// <summary>The variable a model object is known by in script: "this" for the root (the job), else its scriptable name.</summary>
        internal string GetVariableName(object instance)
        {
            var engine = _scriptingService as JavaScriptEngine;
            if (engine != null && engine.IsThis(instance))
            {
                return "this";
            }
            var relational = instance as RelationalObject;
            if (relational != null && relational.GetRelationalParent<RelationalObject>() == null)
            {
                return "this";
            }
            var scriptable = instance as IScriptableObject;
            return scriptable == null || string.IsNullOrEmpty(scriptable.ScriptableName) ? null : scriptable.ScriptableName;
        }

        internal string BuildPropertySetterStatement(object instance, ObservableProperty property, object value)
        {
            var name = GetVariableName(instance);
            if (name == null || !CanBuildLiteral(value))
            {
                return null;
            }
            return string.Format("{0}.{1} = {2};", name, property.Name, BuildLiteral(value));
        }

        internal string BuildListChangeStatement(object parent, IList list, int index, object item, bool inserted)
        {
            var parentName = GetVariableName(parent);
            var itemName = GetVariableName(item);
            var owner = parent as ObservableObject;
            var property = owner == null ? null : owner.StoredValues.Where(p => ReferenceEquals(p.Value, list)).Select(p => p.Key).FirstOrDefault();
            if (parentName == null || itemName == null || property == null)
            {
                return null;
            }
            var prefix = parentName + "." + property.Name + ".";
            if (!inserted)
            {
                return prefix + "Remove(" + itemName + ");";
            }
            return index >= list.Count - 1 ? prefix + "Add(" + itemName + ");" : prefix + "Insert(" + index + ", " + itemName + ");";
        }

        /// <summary>() => instance.Method(args): "Name.Method(args);" for a model object, "Method(args);" for a global object.</summary>
        internal string BuildCallStatement(Expression<Action> command)
        {
            var call = command.Body as MethodCallExpression;
            if (call == null)
            {
                return null;
            }
            var instance = call.Object == null ? null : Evaluate(call.Object);
            var args = call.Arguments.Select(Evaluate).ToArray();
            var instanceName = instance is ObservableObject ? GetVariableName(instance) : null;
            return BuildMethodCallStatement(instanceName, call.Method.Name, args);
        }

        private static object Evaluate(Expression expression)
        {
            return Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();
        }

        internal bool CanBuildLiteral(object value)
        {
            if (value == null || value is string || value is bool || value is Enum || value is Guid || value is DateTime || value is IScriptableObject)
            {
                return true;
            }
            var type = value.GetType();
            return type.IsPrimitive || value is decimal || GetTemplate(type) != null;
        }

        internal string BuildLiteral(object value)
        {
            if (value == null)
            {
                return "null";
            }
            var text = value as string;
            if (text != null)
            {
                return SuppressEscape ? "@\"" + text.Replace("\"", "\"\"") + "\"" : "\"" + Escape(text) + "\"";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is Enum)
            {
                return BuildEnumLiteral((Enum)value);
            }
            if (value is Guid || value is DateTime)
            {
                return BuildLiteral(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            var scriptable = value as IScriptableObject;
            if (scriptable != null)
            {
                return GetVariableName(value) ?? "null";
            }
            var template = GetTemplate(value.GetType());
            if (template != null)
            {
                var body = template.Body as NewExpression;
                var args = body.Arguments.Select(a => Expression.Lambda(a, template.Parameters).Compile().DynamicInvoke(value));
                return "new " + value.GetType().Name + "(" + string.Join(", ", args.Select(BuildLiteral)) + ")";
            }
            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(value is double || value is float ? "R" : null, CultureInfo.InvariantCulture) : BuildLiteral(value.ToString());
        }

        private static string BuildEnumLiteral(Enum value)
        {
            var type = value.GetType();
            if (Enum.IsDefined(type, value))
            {
                return type.Name + "." + value;
            }
            var flags = Enum.GetValues(type).Cast<Enum>().Where(f => Convert.ToInt64(f) != 0 && value.HasFlag(f)).ToList();
            return flags.Count == 0 ? Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture) : string.Join(" | ", flags.Select(f => type.Name + "." + f));
        }

        internal static LambdaExpression GetTemplate(Type type)
        {
            lock (Templates)
            {
                LambdaExpression template;
                return Templates.TryGetValue(type, out template) && template.Body is NewExpression ? template : null;
            }
        }

        internal static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }
    }
}
