/*
 * Holds a comparable min/max pair and passes range tests to CTools.InRange with its last argument
 * true, treating a zero result as inside the range.
 */
using System;

namespace DS.Tools
{
	public class CRangeValue<T> where T : IComparable
	{
		public T Min { get; set; }
		public T Max { get; set; }

		public CRangeValue(T min, T max)
		{
			Min = min;
			Max = max;
		}

		public bool CheckRange(T val)
		{
			return CTools.InRange(val, Min, Max, true) == 0;
		}

		public int InRange(T val)
		{
			return CTools.InRange(val, Min, Max, true);
		}

		public override string ToString()
		{
			return string.Format("{{Min={0}, Max={1}}}", Min, Max);
		}
	}
}
