/*
 * Turns raw strings into ValidationRequestData results holding either a parsed enum member or an
 * object deserialized with Newtonsoft. On success, success is set and result holds the value. On
 * failure, code, error and description come from the ArgumentError terminal status in the
 * requested language, or from the exception's AdditionalData when deserialization throws.
 */
using CommonClasses.Devices.POSTerminal.Statuses;
using CommonClasses.Localization;
using Newtonsoft.Json;
using System;

namespace CommonClasses.ClassesExtension
{
    internal static class ValidationStringExtensions
    {
        internal static ValidationRequestData VerificationEnum<TEnum>(this string value, Language lang = Language.En) where TEnum : struct, Enum
        {
            // Null or empty input fails before any parsing; result still carries default(TEnum),
            // not null.
            if (string.IsNullOrEmpty(value))
                return new ValidationRequestData() { success = false, code = TerminalStatuses.ArgumentError.Code(), error = TerminalStatuses.ArgumentError.Description(lang) + " > String is null or empty", description = TerminalStatuses.ArgumentError.DescriptionAdditional(lang), result = default(TEnum) };

            var resultValidation = new ValidationRequestData { success = true };

            // Example: for an enum with members 0 and 1, "1" succeeds, while "5" parses to 5, is
            // not defined and fails with "Cannot convert '5' to enum ...". A comma list of names
            // fails the same way unless the combined value is itself a defined member.
            TEnum enumResult = default(TEnum);
            // Enum.TryParse also accepts numeric text, so a number must name a defined member;
            // names match case-sensitively.
            if (Enum.TryParse<TEnum>(value, out enumResult) && Enum.IsDefined(typeof(TEnum), enumResult))
                resultValidation.result = enumResult;
            else
                resultValidation = new ValidationRequestData { success = false, code = TerminalStatuses.ArgumentError.Code(), error = TerminalStatuses.ArgumentError.Description(lang) + " > Cannot convert '" + value + "' to enum '" + typeof(TEnum).Name + "'", description = TerminalStatuses.ArgumentError.DescriptionAdditional(lang), result = default(TEnum) };

            return resultValidation;
        }
        internal static ValidationRequestData VerificationJSONData<T>(this string dataJSON, Language lang = Language.En)
        {
            // Starts as a failure so that only a completed deserialization sets success to true.
            var resultValidation = new ValidationRequestData() { success = false };

            try
            {
                if (string.IsNullOrEmpty(dataJSON))
                {
                    resultValidation.code = TerminalStatuses.ArgumentError.Code();
                    resultValidation.error = TerminalStatuses.ArgumentError.Description(lang) + " > String is null or empty";
                    resultValidation.description = TerminalStatuses.ArgumentError.DescriptionAdditional(lang);
                }
                else
                {
                    // The JSON literal null deserializes to null without error for a reference
                    // type, so success can be true with a null result.
                    resultValidation.result = JsonConvert.DeserializeObject<T>(dataJSON);
                    resultValidation.success = true;
                }
            }
            catch (Exception e)
            {
                // Malformed JSON or a missing Required.Always property throws, and the exception's
                // own code and text are copied instead of ArgumentError's.
                var eData = e.AdditionalData(lang);

                resultValidation.code = eData.ErrorCode;
                resultValidation.error = eData.ErrorMessage;
                resultValidation.description = eData.ErrorDescription;
            }
            return resultValidation;
        }
    }
}
