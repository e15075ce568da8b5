/*
 * Requires text with at least one non-whitespace character and no apostrophe. The checks run in a
 * fixed order: getting the value, then emptiness, then the apostrophe. Each failure uses a message
 * from application resources, with an English fallback.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace ZalnoNia
{
    public class NonEmptyStringRule : ValidationRule
    {
        public NonEmptyStringRule()
            : base()
        {

        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string str = "";
            try
            {
                // A non-string value makes this cast throw InvalidCastException, which is reported
                // with the Validation_FailedGetValue template and the exception message.
                str = (string)value;
            }
            catch (Exception e)
            {
                string failed_to_get_value_tr = System.Windows.Application.Current.TryFindResource("Validation_FailedGetValue") as string ?? "Failed to get value: {0}";
                return new ValidationResult(false, string.Format(failed_to_get_value_tr, e.Message));
            }

            // Because of Trim, text made only of spaces counts as empty and gets the
            // required-field message.
            if (str.Trim() == "")
            {
                string required_field_tr = System.Windows.Application.Current.TryFindResource("Validation_RequiredField") as string ?? "This is a required field that can not be empty";
                return new ValidationResult(false, required_field_tr);
            }
            // The apostrophe check runs only after the emptiness check, so blank text always
            // reports the required-field message first.
            if (str.Contains("'"))
            {
                string invalid_char_tr = System.Windows.Application.Current.TryFindResource("Validation_InvalidCharInName") as string ?? "' can not be used in the name";
                return new ValidationResult(false, invalid_char_tr);
            }
            return new ValidationResult(true, null);
        }
    }
}
