/*
 * Passes a null or empty value and any non-string value, since "as string" turns those into null.
 * Any other string passes only if it names an existing file, and directories fail.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace ZalnoNia
{
    public class FileValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {

            string text = value as string;
            if (string.IsNullOrEmpty(text))
            {
                return new ValidationResult(true, null); // Allow empty values
            }

            try
            {
                if (File.Exists(text))
                {
                    return new ValidationResult(true, null);
                }
            }
            catch (Exception badf)
            {
                Console.WriteLine("Validation Exception " + badf.Message);
            }
            return new ValidationResult(false, "String is not a valid path");
        }
    }
}
