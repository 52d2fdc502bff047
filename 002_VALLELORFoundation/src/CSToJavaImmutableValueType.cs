using System;

/// <summary>
/// Represents a struct that is an immutable value type, whose every field is also really an immutable value type.
/// (No arrays, classes, strings, etc.)
/// Applying this attribute to a structure will help the source converter make certain optimizations.
/// </summary>
[CoverageExclude]
[AttributeUsage(AttributeTargets.Struct)]
[CSToJavaExclude]
internal sealed class CSToJavaImmutableValueType : Attribute
{
}
