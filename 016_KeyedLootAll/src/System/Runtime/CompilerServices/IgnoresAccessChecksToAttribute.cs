/*
 * Declares two internal attribute types: IgnoresAccessChecksTo, an assembly-level attribute that
 * can be applied more than once and whose constructor keeps no value, and an empty
 * EmbeddedAttribute.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        internal IgnoresAccessChecksToAttribute(string assemblyName) { }
    }
}

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
