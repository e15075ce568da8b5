/*
 * Checks text as a WPF ValidationRule by parsing it as an integer, failing with a resource-defined
 * message (or a built-in fallback) when parsing fails or the number lies outside Min to Max
 * inclusive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace ZalnoNia
{
	/// <summary>
	/// Used to validate that a number is between Min and Max values, inclusive.
	/// </summary>

	public class NumberRangeRule : ValidationRule
	{
		#region Members

		private Int32 _min;
		private Int32 _max;

		#endregion

		public NumberRangeRule()
		{
			_min = 0;
			_max = 1024;
		}

		#region Properties

		public Int32 Min
		{
			get { return _min; }
			set { _min = value; }
		}

		public Int32 Max
		{
			get { return _max; }
			set { _max = value; }
		}

		#endregion

		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			Int32 i = 0;

			try
			{
				// An empty string skips parsing and leaves i at 0, so it passes only when Min is 0
				// or below.
				if (((String)value).Length > 0)
				{
					i = int.Parse((String)value);
				}
			}
			catch (Exception e)
			{
				// Any parse failure arrives here, including a non-string value, a null value,
				// non-digit text, or a number outside Int32 such as 3000000000.
				string format = Application.Current.TryFindResource("Validation_IllegalCharacters") as string;
				if (format == null) format = "Illegal characters or {0}";
				return new ValidationResult(false, string.Format(format, e.Message));
			}

			if ((i < _min) || (i > _max))
			{
				string format = Application.Current.TryFindResource("Validation_EnterValueInRange") as string;
				if (format == null) format = "Please enter a value in the range: {0} - {1}.";
				return new ValidationResult(false, string.Format(format, _min, _max));
			}

			return new ValidationResult(true, null);
		}
	}
}
