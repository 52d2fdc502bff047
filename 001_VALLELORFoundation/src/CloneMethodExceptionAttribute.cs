using System;

/// <summary>How the Clone method of a type departs from the usual rule.</summary>
internal enum CloneMethodExceptionType
{
    /// <summary>The Clone method creates a new extensible object.</summary>
    CausesNewExtensibleObject
}

/// <summary>
/// Notes how the Clone method of the marked type departs from the usual rule.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CloneMethodExceptionAttribute : Attribute
{
    /// <summary>The departure from the usual rule.</summary>
    public CloneMethodExceptionType ExceptionType { get; private set; }

    public CloneMethodExceptionAttribute(CloneMethodExceptionType exceptionType)
    {
        ExceptionType = exceptionType;
    }
}
