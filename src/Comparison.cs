/*
 * Maps each EComparisonOperator to a float predicate in a table built once by the static
 * constructor. Compare applies the operator with a on the left; for example, Greater with 3 and 2
 * returns true.
 */
using System;
using System.Collections.Generic;

public static class Comparison
{
	static Dictionary<EComparisonOperator, Func<float, float, bool>> comparisonFunctions;

	
	static Comparison()
	{
		comparisonFunctions = new Dictionary<EComparisonOperator, Func<float, float, bool>>();

		// Exact float equality, so values that differ only by rounding compare as not equal.
		comparisonFunctions.Add(EComparisonOperator.Equal, (a, b) => a == b);
		comparisonFunctions.Add(EComparisonOperator.Greater, (a, b) => a > b);
		comparisonFunctions.Add(EComparisonOperator.Less, (a, b) => a < b);
		comparisonFunctions.Add(EComparisonOperator.GreaterOrEqual, (a, b) => a >= b);
		comparisonFunctions.Add(EComparisonOperator.LessOrEqual, (a, b) => a <= b);
	}


	public static bool Compare(float a, float b, EComparisonOperator comparisonOperator)
	{
		// An operator with no entry in the table makes the dictionary lookup throw
		// KeyNotFoundException.
		return comparisonFunctions[comparisonOperator](a, b);
	}
}
