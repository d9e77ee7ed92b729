using System;
using System.Linq;
using System.Linq.Expressions;
using System.Linq.Dynamic.Core.Parser;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Compiles a text expression into a typed delegate over zero, one or two arguments, using
    /// ExpressionParser to build the expression tree.
    /// </summary>
    public static class FunctionFactory
    {
        private static Delegate CreateInternal(Type[] argumentTypes, Type returnType, string expression, string[] argumentNames = null)
        {
            if (argumentNames != null)
            {
                // When names are supplied there must be one per argument type, because names are
                // matched to types by position.
                if (argumentTypes.Length != argumentNames.Length)
                    throw new ArgumentException("The number of argument names does not equal the number of argument types.");
            }

            ParameterExpression[] argumentExpressions = argumentTypes.Select((t, i) =>
                argumentNames == null ? Expression.Parameter(t) : Expression.Parameter(t, argumentNames[i])).ToArray();

            ExpressionParser expressionParser = new ExpressionParser(argumentExpressions, expression, null, null);
            Expression body = expressionParser.Parse(null);

            // When a boolean is wanted, an Int32 result is turned into a "greater than zero" test and
            // converted to the return type, so 5 becomes true and 0 or -3 become false.
            if (body.Type.Name == "Int32" && returnType == typeof(bool))
            {
                body = Expression.Convert(Expression.GreaterThan(body, Expression.Constant(0)), returnType);
            }

            // Compilation happens on every call, so callers that reuse a function should keep the
            // returned delegate.
            return Expression.Lambda(body, argumentExpressions).Compile();
        }

        public static Func<TReturn> Create<TReturn>(string expression, string[] argumentNames = null)
        {
            return (Func<TReturn>)CreateInternal(new Type[] { }, typeof(TReturn), expression, argumentNames);
        }

        public static Func<A, TReturn> Create<A, TReturn>(string expression, string[] argumentNames = null)
        {
            return (Func<A, TReturn>)CreateInternal(new Type[] { typeof(A) }, typeof(TReturn), expression, argumentNames);
        }

        public static Func<A, B, TReturn> Create<A, B, TReturn>(string expression, string[] argumentNames = null)
        {
            return (Func<A, B, TReturn>)CreateInternal(new Type[] { typeof(A), typeof(B) }, typeof(TReturn), expression, argumentNames);
        }
    }
}
