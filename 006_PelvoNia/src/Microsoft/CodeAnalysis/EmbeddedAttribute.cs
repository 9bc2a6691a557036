using System;

#pragma warning disable

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that the attributed type is to be copied as an embedded type into remote assemblies.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
