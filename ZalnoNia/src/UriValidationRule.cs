/*
 * Passes a null or empty value and any non-string value. Any other text passes only if
 * Uri.TryCreate accepts it as an absolute URI.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ZalnoNia
{
    public class UriValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {

            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return new ValidationResult(true, null); // Allow empty values
            }

            Uri uriResult;
            // Relative text such as "docs/page" fails here, because UriKind.Absolute requires a
            // scheme.
            if (Uri.TryCreate(text, UriKind.Absolute, out uriResult))
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false, "String is not a valid URI");
        }
    }
}
