using System;

/// <summary>What the Clone method of a type returns.</summary>
internal enum CloneResultType
{
    /// <summary>A new extensible object with copies of the extensions.</summary>
    NewExtensibleObject
}

/// <summary>
/// Describes what the Clone method of the marked type returns.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CloneMethodAttribute : Attribute
{
    /// <summary>What the Clone method returns.</summary>
    public CloneResultType ResultType { get; private set; }

    public CloneMethodAttribute(CloneResultType resultType)
    {
        ResultType = resultType;
    }
}
