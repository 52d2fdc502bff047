using System;

/// <summary>How the dependencies a Freeze method freezes differ from those it enumerates.</summary>
internal enum FreezeMethodEnumeratesDependenciesExceptionType
{
    /// <summary>The type enumerates no dependencies.</summary>
    DoesNotEnumerateAnyDependencies,

    /// <summary>The type enumerates dependencies it constructs itself.</summary>
    EnumeratesNewlyConstructedDependencies
}

/// <summary>
/// Notes how the Freeze method of the marked type departs from freezing what it enumerates.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class FreezeMethodEnumeratesDependenciesExceptionAttribute : Attribute
{
    /// <summary>The departure from the usual rule.</summary>
    public FreezeMethodEnumeratesDependenciesExceptionType ExceptionType { get; private set; }

    public FreezeMethodEnumeratesDependenciesExceptionAttribute(FreezeMethodEnumeratesDependenciesExceptionType exceptionType)
    {
        ExceptionType = exceptionType;
    }
}
