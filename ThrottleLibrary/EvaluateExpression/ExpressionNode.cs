using System;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.EvaluateExpression
{
	/// <summary>
	/// One node of an arithmetic expression: a number, or + - * / over two sub-expressions.
	/// Parentheses group, * and / bind tighter than + and -, equal operators go left to right
	/// ("8-2-1" is 5), and a leading '-' negates. Numbers use '.' for decimals.
	/// </summary>
	internal class ExpressionNode
	{
		private char op;
		private double value;
		private ExpressionNode left, right;

		public ExpressionNode(string expression)
		{
			while (expression.Length > 1 && expression[0] == '(' && Closing(expression) == expression.Length - 1)
			{
				expression = expression.Substring(1, expression.Length - 2);
			}
			int pos = FindOperator(expression, "+-");
			if (pos < 0)
			{
				pos = FindOperator(expression, "*/");
			}
			if (pos > 0)
			{
				op = expression[pos];
				left = new ExpressionNode(expression.Substring(0, pos));
				right = new ExpressionNode(expression.Substring(pos + 1));
			}
			else if (expression.StartsWith("-"))
			{
				op = '-';
				left = new ExpressionNode("0");
				right = new ExpressionNode(expression.Substring(1));
			}
			else
			{
				// Anything else must be a number; otherwise FormatException goes to the caller.
				value = double.Parse(expression, Tools._NumberFormatInfo);
			}
		}

		/// <summary>
		/// Index of the parenthesis closing the one at 0, or -1.
		/// </summary>
		private static int Closing(string s)
		{
			int depth = 0;
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '(') depth++;
				else if (s[i] == ')' && --depth == 0) return i;
			}
			return -1;
		}

		/// <summary>
		/// The rightmost binary operator of ops outside parentheses, or -1. A '-' or '+' that
		/// starts the text or follows another operator is a sign, not an operator.
		/// </summary>
		private static int FindOperator(string s, string ops)
		{
			int depth = 0;
			for (int i = s.Length - 1; i > 0; i--)
			{
				char c = s[i];
				if (c == ')') depth++;
				else if (c == '(') depth--;
				else if (depth == 0 && ops.IndexOf(c) >= 0 && "+-*/(".IndexOf(s[i - 1]) < 0)
				{
					return i;
				}
			}
			return -1;
		}

		public double Evaluate()
		{
			switch (op)
			{
				case '+': return left.Evaluate() + right.Evaluate();
				case '-': return left.Evaluate() - right.Evaluate();
				case '*': return left.Evaluate() * right.Evaluate();
				case '/': return left.Evaluate() / right.Evaluate();
				default: return value;
			}
		}
	}
}
