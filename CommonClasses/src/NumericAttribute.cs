/*
 * Checks that a value is a non-string whose text parses as an unsigned 64-bit integer; null
 * passes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace CommonClasses
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class NumericAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value != null)
            {
                // A string fails even when it holds only digits, and an int of -1 fails because
                // "-1" is not a valid ulong, while 42 passes.
                bool isNumeric = value.GetType() != typeof(string) && ulong.TryParse(value.ToString(), out _);
                if (!isNumeric)
                    return new ValidationResult(string.Format("Value '{0}' is not numeric.", value));
            }
            return ValidationResult.Success;
        }
    }
}
