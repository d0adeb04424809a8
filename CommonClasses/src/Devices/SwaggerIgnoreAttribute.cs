/*
 * Declares a marker attribute with no members, allowed on classes, methods and properties.
 */
using System;

namespace CommonClasses.Devices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class SwaggerIgnoreAttribute : Attribute
    {
    }
}
