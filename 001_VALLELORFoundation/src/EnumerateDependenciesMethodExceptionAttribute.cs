using System;

/// <summary>How the EnumerateDependencies method of a type departs from the usual rule.</summary>
internal enum EnumerateDependenciesMethodExceptionType
{
    /// <summary>The method enumerates no dependencies.</summary>
    DoesNotEnumerateAnyDependencies,

    /// <summary>The method enumerates dependencies it constructs itself.</summary>
    EnumeratesNewlyConstructedDependencies
}

/// <summary>
/// Notes how the EnumerateDependencies method of the marked type departs from the usual rule.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class EnumerateDependenciesMethodExceptionAttribute : Attribute
{
    /// <summary>The departure from the usual rule.</summary>
    public EnumerateDependenciesMethodExceptionType ExceptionType { get; private set; }

    public EnumerateDependenciesMethodExceptionAttribute(EnumerateDependenciesMethodExceptionType exceptionType)
    {
        ExceptionType = exceptionType;
    }
}
