using System;
using System.Linq.Expressions;
using System.Reflection;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Turns lambda expressions into member names so names can be passed without string literals.
    /// An unrecognized expression gives an empty string or null instead of throwing.
    /// </summary>
    public static class ExpressionUtilities
    {
        /// <summary>
        /// Retrieve the name of the property used in a property expression.
        /// </summary>
        /// <remarks>
        /// Expressions:
        /// 
        /// STATIC PROPERTIES: () => TypeName.StaticPropertyName
        /// INSTANCE PROPERTIES: () => instance.MemberName
        /// 
        /// NOTE: When expression is a value type (int, double, etc), the expression needs <br />
        ///       to be cast as a nullable object to avoid boxing: () => (object)instance.MemberName 
        /// </remarks>
        /// <typeparam name="T">The property type</typeparam>
        /// <param name="memberAccessExpression">Expression identifying the property.</param>
        /// <returns>The property name.</returns>
        public static string GetName<T>(Expression<Func<T>> memberAccessExpression)
        {
            var expression = memberAccessExpression.Body;

            // Only the top node of the lambda body is inspected, so `() => a.B.C` gives "C".
            switch (memberAccessExpression.Body.NodeType)
            {
                // A method call body gives the method name, so `() => Foo()` gives "Foo".
                case ExpressionType.Call:
                    return ((MethodCallExpression)expression).Method.Name;

                // Casting a value-type member to object wraps it in a Convert node, so one level
                // is unwrapped here. A converted non-member falls through to the empty string.
                case ExpressionType.Convert:
                    var operand = ((UnaryExpression)expression).Operand;
                    var memberExpression = operand as MemberExpression;
                    if (memberExpression != null)
                    {
                        return memberExpression.Member.Name;
                    }

                    break;

                case ExpressionType.MemberAccess:
                    return ((MemberExpression)expression).Member.Name;
            }

            // Also reached for constants, parameters and any other node type.
            return string.Empty;
        }

        /// <summary>
        /// Retrieve the name of the property used in a property expression.
        /// </summary>
        /// <typeparam name="T1">The instance type</typeparam>
        /// <typeparam name="T2">The property type</typeparam>
        /// <param name="memberAccessExpression">Expression identifying the property.</param>
        /// <returns>The property name.</returns>
        public static string GetName<T1, T2>(Expression<Func<T1, T2>> memberAccessExpression)
        {
            var expression = memberAccessExpression.Body;

            switch (memberAccessExpression.Body.NodeType)
            {
                case ExpressionType.Call:
                    return ((MethodCallExpression)expression).Method.Name;

                case ExpressionType.Convert:
                    var operand = ((UnaryExpression)expression).Operand;
                    var memberExpression = operand as MemberExpression;
                    if (memberExpression != null)
                    {
                        return memberExpression.Member.Name;
                    }

                    break;

                case ExpressionType.MemberAccess:
                    return ((MemberExpression)expression).Member.Name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null for fields, method calls and Convert-wrapped bodies. Only a bare member
        /// access is accepted, and that member must be a property.
        /// </summary>
        public static PropertyInfo GetPropertyInfo<T1, T2>(Expression<Func<T1, T2>> memberAccessExpression)
        {
            var expression = memberAccessExpression.Body;

            if (memberAccessExpression.Body.NodeType == ExpressionType.MemberAccess)
            {
                return ((MemberExpression)expression).Member as PropertyInfo;
            }

            return null;
        }

        public static PropertyInfo GetPropertyInfo<T>(Expression<Func<T>> memberAccessExpression)
        {
            var expression = memberAccessExpression.Body;

            if (memberAccessExpression.Body.NodeType == ExpressionType.MemberAccess)
            {
                return ((MemberExpression)expression).Member as PropertyInfo;
            }

            return null;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison against the extracted name. Because a lambda cannot
        /// convert to object, this extension is picked over object.Equals when the argument is a
        /// lambda.
        /// </summary>
        public static bool Equals<T>(this string input, Expression<Func<T>> memberAccessExpression)
        {
            return string.Equals(input, GetName(memberAccessExpression));
        }

        public static bool Equals<T1, T2>(this string input, Expression<Func<T1, T2>> memberAccessExpression)
        {
            return string.Equals(input, GetName(memberAccessExpression));
        }
    }
}
