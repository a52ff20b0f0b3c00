/*
 * Declares an empty, sealed, internal attribute type with no members.
 */
using System;

#nullable enable
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
