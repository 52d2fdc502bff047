/*
 * Declares an internal, memberless attribute that the compiler accepts only on struct
 * declarations.
 */
using System;

[AttributeUsage(AttributeTargets.Struct)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CSToJavaImmutableValueType : Attribute
{
}
