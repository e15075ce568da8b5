/*
 * Converts the value's ToString text to a double with the invariant culture and checks it against
 * the inclusive float range Min to Max, which defaults to 0 to 1. Any conversion error returns the
 * same range message as an out-of-range number. The cultureInfo argument is ignored.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ZalnoNia
{
    public class FloatRangeRule : ValidationRule
    {
        private float _min;
        private float _max;

        public float Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public float Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public FloatRangeRule()
            : base()
        {
            _min = 0;
            _max = 1.0f;
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // With the defaults, "1.5" parses and then fails the range check. Empty text
                // throws FormatException and a null value throws NullReferenceException, and the
                // catch below turns both into the range message.
                double sum = Convert.ToDouble(value.ToString(), CultureInfo.InvariantCulture);
                // The float bounds widen to double for the comparison.
                if (sum < _min || sum > _max)
                {
                    string enter_value_in_range_tr = System.Windows.Application.Current.TryFindResource("Validation_EnterValueInRange") as string ?? "Please enter a value in the range: {0} - {1}.";
                    return new ValidationResult(false, string.Format(enter_value_in_range_tr, _min, _max));
                }
                return new ValidationResult(true, null);
            }
            catch (Exception)
            {
                // Malformed input gets the range message, not a format message.
                string enter_value_in_range_tr = System.Windows.Application.Current.TryFindResource("Validation_EnterValueInRange") as string ?? "Please enter a value in the range: {0} - {1}.";
                return new ValidationResult(false, string.Format(enter_value_in_range_tr, _min, _max));
            }
        }
    }
}
