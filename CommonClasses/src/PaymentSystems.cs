/*
 * Lists the known payment systems as an enum, with a display text in each member's EnumMember
 * attribute. It also reduces free-form payment system text to the matching member name.
 */
using CommonClasses.ClassesExtension;
using System;
using System.Runtime.Serialization;

namespace CommonClasses;

class PaymentSystems
{
    public enum PaymentSystem
    {
        [EnumMember(Value = "None")]                    None                = 0,
        [EnumMember(Value = "Система електронних платежів (СЕП)")]
                                                        SEP                 = 1,
        [EnumMember(Value = "Visa")]                    Visa                = 2,
        [EnumMember(Value = "MasterCard")]              MasterCard          = 3,
        [EnumMember(Value = "NovaPay")]                 NovaPay             = 4,
        [EnumMember(Value = "American Express")]        AmericanExpress     = 5,
        [EnumMember(Value = "INTELEXPRESS")]            INTELEXPRESS        = 6,
        [EnumMember(Value = "ТОВ \"ПОРТМОНЕ\"")]        Portmone            = 7,
        [EnumMember(Value = "ТОВ \"УНІВЕРСАЛЬНИЙ ДАТА ЦЕНТР\"")]
                                                        iPay                = 8,
        [EnumMember(Value = "ТОВ \"ТАС ЛІНК\"")]        TASLINK             = 9,
        [EnumMember(Value = "ТОВ \"ЕЙАЙ ФІНТЕК\"")]     EI_FINTEC           = 10,
        [EnumMember(Value = "ТОВ \"ІЗІТРАНСФЕР\"")]     IZITRANSFER         = 11,
        [EnumMember(Value = "КОМПАНІЯ ПРОФІКС")]        PROFIX              = 12,
        [EnumMember(Value = "ТОВ \"ФІБО ПЛЮС\"")]       FIBO_PLUS           = 13,
    }

    /// <summary>
    /// Returns the first enum member name, in declaration order, that occurs anywhere in the input,
    /// ignoring case. The EnumMember texts are not searched. So "paid via sep" becomes "SEP", text
    /// containing no member name comes back unchanged, and null or empty gives an empty string.
    /// Because None is checked first, any input containing "none" maps to "None".
    /// </summary>
    public static string GetPaymentSystemName(string paymentSystemName)
    {
        if (string.IsNullOrEmpty(paymentSystemName))
        {
            return string.Empty;
        }

        string result = paymentSystemName;

        foreach (PaymentSystem value in Enum.GetValues(typeof(PaymentSystem)))
        {
            string paymentSystemMember = value.ToString();

            try
            {
                if (result.IndexOf(paymentSystemMember, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    result = paymentSystemMember;

                    break;
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (Exception)
            {
            }
        }

        return result;
    }
}
