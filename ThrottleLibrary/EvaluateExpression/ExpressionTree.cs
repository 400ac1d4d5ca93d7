/*
 * Builds one ExpressionNode root from the expression after trimming it and removing every space,
 * and evaluates by asking that root for its value.
 */
using System;

namespace ThrottleLibrary.EvaluateExpression
{
	internal class ExpressionTree
	{
		#region Public Instance Members

		public ExpressionNode Root;

		public ExpressionTree(string expression)
		{
            Root = new ExpressionNode(expression.Trim().Replace(" ", ""));
		}

        public double Evaluate()
        {
            return Root.Evaluate();
        }

		#endregion
	}
}
