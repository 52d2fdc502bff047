using System;

/// <summary>
/// Marks a static member of a generic type that the Java code shares among all instantiations.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CSToJavaShareAmongAllGenericInstantiationsAttribute : Attribute
{
}
