/*
 * Two internal attributes, one per field each, that store the arguments given where they are
 * applied: payment modes or device types.
 */
using System;

namespace CommonClasses
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    internal sealed class PaymentModeAttribute: Attribute
    {
        public PaymentMode[] PaymentModes { get; }
        /// <summary>
        /// Because of params, applying the attribute with no arguments stores an empty array rather
        /// than null.
        /// </summary>
        public PaymentModeAttribute(params PaymentMode[] paymentModes)
        {
            PaymentModes = paymentModes;
        }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    internal sealed class BankAttribute : Attribute
    {
        public DeviceType[] TypeDevices { get; }
        public BankAttribute(params DeviceType[] typeDevices)
        {
            TypeDevices = typeDevices;
        }
    }
}
