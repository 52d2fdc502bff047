using System;

/// <summary>
/// Marks a Clone method that the C#-to-Java code generator maps to the Java clone.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CSToJavaCloneAttribute : Attribute
{
}
