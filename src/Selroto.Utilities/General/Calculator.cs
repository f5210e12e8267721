using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// This class implements a calculator that takes a string expression and evaluates it into a result.
    /// </summary>
    public class Calculator
    {
        /// <summary>
        /// This structure handle a token in a expression.
        /// A token can either be a constant value or a operator.
        /// </summary>
        private struct Token
        {
            /// <summary>
            /// Gets a value indicating whether this instance represents a constant value.
            /// </summary>
            public bool IsConstant => this.Value != null;

            /// <summary>
            /// The constant value if this instanse is a constant; Otherwise null..
            /// </summary>
            public double? Value;

            /// <summary>
            /// The operator value if this instance is a operator.
            /// </summary>
            public char Operator;

            public override string ToString()
            {
                // Uses the current culture, matching the separator the parser accepts.
                return this.IsConstant ? this.Value.Value.ToString() : new string(this.Operator, 1);
            }
        }

        /// <summary>
        /// Only the first character of the culture's separator is recognised, and the separator is
        /// read once per process.
        /// </summary>
        private static readonly char DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];

        /// <summary>
        /// Evaluates the specified expression if possible and returns the result.
        /// </summary>
        /// <param name="expression">The expression to be evaluated</param>
        /// <param name="result">Out variable to receive the result; If evaluation fails the value is double.NaN.</param>
        /// <returns>true if the expression could be evalutated; Otherwise false.f</returns>
        public static bool TryCalculate(string expression, out double result)
        {
            // Any failure, including unbalanced parentheses or bad operators, returns false with
            // NaN instead of throwing.
            result = double.NaN;
            try
            {
                var postFix = ToPostfix(expression);
                if (postFix == null || postFix.Count == 0)
                {
                    return false;
                }

                var calculatedExpression = PostfixToExpression(postFix);

                if (calculatedExpression == null)
                {
                    return false;
                }

                // Division by zero is not an error here; it gives infinity or NaN per double
                // rules.
                result = calculatedExpression.Compile()();

                return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Treanslates a string expression into a queue of tokens
        /// (constants or operators) in Postfox notation (like RPN).
        /// </summary>
        /// <param name="expression"></param>
        /// <returns>A queue off tokens; Last-In Last-Out</returns>
        private static Queue<Token> ToPostfix(string expression)
        {
            var operatorStack = new Stack<char>();
            var postFix = new Queue<Token>();

            var reader = new StringReader(expression);

            int parenthesisCounter = 0;
            while (reader.Peek() > -1)
            {
                var current = (char)reader.Read();

                switch (current)
                {
                    case '(':
                        operatorStack.Push(current);
                        parenthesisCounter++;
                        break;

                    case ')':

                        // A close parenthesis without a matching open makes the counter go
                        // negative, and operators are popped until the stack is empty.
                        parenthesisCounter--;

                        char t;
                        while (operatorStack.Count > 0)
                        {
                            t = operatorStack.Pop();

                            if (t == '(')
                                break;

                            postFix.Enqueue(new Token() { Operator = t });
                        }
                        break;

                    case '+':
                    case '-':
                    case '*':
                    case '/':

                        while (true)
                        {
                            // Pops operators of equal or higher precedence first, which makes
                            // operators left-associative: "8-3-2" is 3, not 7.
                            if (operatorStack.Count == 0 || operatorStack.Peek() == '(' || Precedence(operatorStack.Peek()) < Precedence(current))
                            {
                                operatorStack.Push(current);
                                break;
                            }

                            postFix.Enqueue(new Token() { Operator = operatorStack.Pop() });
                        }

                        break;

                    default:

                        if (char.IsWhiteSpace(current))
                            break; // It is legal to have whitespaces in the expression

                        // There is no unary minus, so "-5" fails later in PostfixToExpression for
                        // lack of operands.
                        if (!char.IsDigit(current) &&
                            current != DecimalSeparator)
                            return null; // Illegal character.

                        var sb = new System.Text.StringBuilder();

                        while (true)
                        {
                            sb.Append(current);

                            var nextChar = reader.Peek();

                            if (nextChar <= 0)
                                break;

                            // Digits and separators are gathered greedily; "1.2.3" then fails
                            // TryParse and the whole expression is rejected.
                            if (!char.IsDigit((char)nextChar) && DecimalSeparator != (char)nextChar)
                                break;

                            current = (char)reader.Read();
                        }

                        double value;

                        if (double.TryParse(sb.ToString(), out value))
                            postFix.Enqueue(new Token { Value = value });
                        else
                            return null; // Unable to parse the constant value

                        break;
                }
            }

            // Stack enumeration runs from top to bottom, which is the correct pop order for the
            // remaining operators.
            foreach (var op in operatorStack)
            {
                postFix.Enqueue(new Token { Operator = op });
            }

            return parenthesisCounter == 0 ? postFix : null;
        }

        /// <summary>
        /// Translates a queue of tokens in postfix notation to a Expression tree.
        /// </summary>
        /// <param name="postfix">The queue of tokens to translate</param>
        /// <returns>The new expression tree; On failure null.</returns>
        private static Expression<Func<double>> PostfixToExpression(Queue<Token> postfix)
        {
            var calculatorStack = new Stack<Expression>();

            while (postfix.Count > 0)
            {
                var t = postfix.Dequeue();

                if (t.IsConstant)
                {
                    calculatorStack.Push(Expression.Constant(t.Value.Value));
                    continue;
                }

                // A binary operator needs two operands; "5+" or a leading minus ends up here.
                if (calculatorStack.Count < 2)
                    return null; // Not enoug operands

                var right = calculatorStack.Pop();
                var left = calculatorStack.Pop();

                BinaryExpression calc;

                switch (t.Operator)
                {
                    case '+':
                        calc = Expression.Add(left, right);
                        break;

                    case '-':
                        calc = Expression.Subtract(left, right);
                        break;

                    case '*':
                        calc = Expression.Multiply(left, right);
                        break;

                    case '/':
                        calc = Expression.Divide(left, right);
                        break;

                    default:
                        throw new Exception();
                }

                calculatorStack.Push(calc);
            }

            // Leftover operands, as in "2 3", make the expression invalid.
            if (calculatorStack.Count != 1)
                return null; // Too many operands

            return Expression.Lambda<Func<double>>(calculatorStack.Pop());
        }

        /// <summary>
        /// Calcutates the precedence of an operator.
        /// Only works for the operators '*','/','+','-'
        /// </summary>
        /// <param name="c">The operator to calculate the precedence for.</param>
        /// <returns>The precendence of the operator</returns>
        private static int Precedence(char c)
        {
            switch (c)
            {
                case '/':
                case '*':
                    return 2;

                case '-':
                case '+':
                    return 1;

                default:
                    throw new Exception();
            }
        }
    }
}
