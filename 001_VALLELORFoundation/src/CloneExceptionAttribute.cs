using System;

/// <summary>When a Clone method throws an exception.</summary>
internal enum CloneFailCondition
{
    /// <summary>The exception may be thrown on every call.</summary>
    Always
}

/// <summary>
/// Names an exception that the Clone method of the marked type may throw, and when.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CloneExceptionAttribute : Attribute
{
    /// <summary>The type of the exception.</summary>
    public Type ExceptionType { get; private set; }

    /// <summary>When the exception is thrown.</summary>
    public CloneFailCondition Condition { get; private set; }

    public CloneExceptionAttribute(Type exceptionType, CloneFailCondition condition)
    {
        ExceptionType = exceptionType;
        Condition = condition;
    }
}
