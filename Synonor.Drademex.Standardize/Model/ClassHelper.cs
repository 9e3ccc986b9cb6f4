namespace Synonor.Drademex.Standardize.Model
{
    using System;
    using System.Linq.Expressions;
    using System.Reflection;

    /// <summary>
    /// Hold class related method (Such as to get reflection objects through Expression).
    /// </summary>
    internal class ClassHelper
    {
        /// <summary>
        /// Returns FieldInfo of a class / object related to a field which you could define as: ClassHelper.GetFieldInfo((ClassName cn) => cn.FieldName);
        /// </summary>
        /// <typeparam name="T1">Generic for Class Name.</typeparam>
        /// <typeparam name="T2">Generic for Field Name.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <returns>Needed field info.</returns>
        /// <exception cref="System.ArgumentException">Expression is not a field.</exception>
        internal static FieldInfo GetFieldInfo<T1, T2>(Expression<Func<T1, T2>> expression)
        {
            // Accepts the lambda itself and unwraps it to its body.
            Expression body = expression;
            if (body is LambdaExpression)
            {
                body = ((LambdaExpression)body).Body;
            }

            FieldInfo fieldInfo = null;
            // Only a direct member access counts; a converted or nested expression is rejected.
            if (body.NodeType == ExpressionType.MemberAccess)
            {
                // A property access also has a MemberAccess node, but it is not a FieldInfo, so it
                // falls through to the exception.
                fieldInfo = ((MemberExpression)body).Member as FieldInfo;
            }

            if (fieldInfo == null)
            {
                throw new ArgumentException("Expression is not a field.", "expression");
            }

            return fieldInfo;
        }

        /// <summary>
        /// Returns PropertyInfo of a class / object related to a property which you could define as: ClassHelper.GetProperty((ClassName cn) => cn.Field);
        /// </summary>
        /// <typeparam name="T">Generic for Class Name.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <returns>The reflected PropertyInfo.</returns>
        internal static PropertyInfo GetProperty<T>(Expression<Func<T, object>> expression)
        {
            // With Func<T, object>, a value-type property is wrapped in a Convert node, so its
            // body is unwrapped to the inner MemberAccess below.
            Expression body = expression;
            if (body is LambdaExpression)
            {
                body = ((LambdaExpression)body).Body;
            }

            PropertyInfo propertyInfo = null;
            if (body.NodeType == ExpressionType.Convert)
            {
                body = ((UnaryExpression)body).Operand;
            }

            if (body.NodeType == ExpressionType.MemberAccess)
            {
                propertyInfo = ((MemberExpression)body).Member as PropertyInfo;
            }

            if (propertyInfo == null)
            {
                throw new ArgumentException("Expression is not a property.", "expression");
            }

            return propertyInfo;
        }

        /// <summary>
        /// Return MethodInfo based on expression which corresponds to a method that takes a <typeparamref name="T"/> argument.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="expression">Expression that corresponds to a method that takes a <typeparamref name="T"/> argument.</param>
        /// <returns>The method info object corresponds to the method represented by the expression.</returns>
        internal static MethodInfo GetMethodInfo<T>(Expression<Action<T>> expression)
        {
            // Only the outermost call is taken; for a.B().C() this returns C.
            MethodCallExpression outermostExpression = expression.Body as MethodCallExpression;

            if (outermostExpression != null)
            {
                return outermostExpression.Method;
            }

            throw new ArgumentException("Expression is not a method", "expression");
        }
    }
}
