/*
 * Marker attribute with no data, allowed only on methods.
 */
using System;

namespace Velrezo
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PreloadAttribute : Attribute { }
}
