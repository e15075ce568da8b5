/*
 * Checks that text is a number inside the inclusive range Min to Max, which defaults to 0 to 1.
 * Empty text passes, and so does text ending in a decimal separator, so partly typed input is not
 * rejected. Parsing first uses the culture that is passed in and then falls back to the invariant
 * culture. Failure messages are read from application resources, with English fallbacks when a key
 * is missing.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ZalnoNia
{
    public class DecimalRangeRule : ValidationRule
    {
        private double _min;
        private double _max;

        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        /// Until Min and Max are set, the accepted range is 0 to 1 inclusive.
        /// </summary>
        public DecimalRangeRule()
            : base()
        {
            _min = 0;
            _max = 1.0;
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The value must be a string or null, because this direct cast throws for any other
            // type.
            string sum_str = (string)value;
            if ( string.IsNullOrEmpty(sum_str) )
            {
                return new ValidationResult(true, null);
            }

            // Input such as "3." or "0," passes without parsing or a range check, so the user can
            // keep typing.
            if (sum_str.EndsWith(".") ||
                sum_str.EndsWith(",") ||
                sum_str == "." ||
                sum_str == ","
                ) {
                return new ValidationResult(true, null);
                }

            double sum = 0;
            try
            {
                // With a German culture, "0,5" parses here as 0.5. In that culture "0.5" fails,
                // because NumberStyles.Float does not allow group separators, and the invariant
                // fallback below then parses it as 0.5.
                if (!double.TryParse(sum_str, System.Globalization.NumberStyles.Float, cultureInfo, out sum))
                {
                    if (!double.TryParse(sum_str, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out sum))
                    {
                        // The resource text is a template whose {0} is filled with a fixed
                        // description of the problem.
                        string illegal_characters_tr = System.Windows.Application.Current.TryFindResource("Validation_IllegalCharacters") as string ?? "Illegal characters or {0}";
                        return new ValidationResult(false, string.Format(illegal_characters_tr, "invalid number format"));
                    }
                }
            }
            catch (Exception e)
            {
                string illegal_characters_tr = System.Windows.Application.Current.TryFindResource("Validation_IllegalCharacters") as string ?? "Illegal characters or {0}";
                return new ValidationResult(false, string.Format(illegal_characters_tr, e.Message));
            }

            // Both bounds are inclusive: with the defaults, 1.0 passes and 1.01 fails, and the
            // message is built from the current _min and _max.
            if (sum < _min || sum > _max)
            {
                string enter_value_in_range_tr = System.Windows.Application.Current.TryFindResource("Validation_EnterValueInRange") as string ?? "Please enter a value in the range: {0} - {1}.";
                return new ValidationResult(false, string.Format(enter_value_in_range_tr, _min, _max));
            }
            return new ValidationResult(true, null);
        }
    }
}
