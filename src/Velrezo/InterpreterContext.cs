/*
 * Mutable value type pairing a name with an arbitrary object value.
 */
using System;
using Velrezo;

namespace Velrezo
{
    public struct InterpreterContext
    {
        public String Name { get; set; }
        public Object Value { get; set; }
    }
}
