using System;

/// <summary>How a Freeze method touches more than the properties of its type.</summary>
internal enum FreezeMethodTouchesOnlyPropertiesExceptionType
{
    /// <summary>The Freeze method touches instance fields that back no property.</summary>
    TouchesNonPropertyInstanceFields
}

/// <summary>
/// Notes that the Freeze method of the marked type touches more than its properties.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class FreezeMethodTouchesOnlyPropertiesExceptionAttribute : Attribute
{
    /// <summary>The departure from the usual rule.</summary>
    public FreezeMethodTouchesOnlyPropertiesExceptionType ExceptionType { get; private set; }

    public FreezeMethodTouchesOnlyPropertiesExceptionAttribute(FreezeMethodTouchesOnlyPropertiesExceptionType exceptionType)
    {
        ExceptionType = exceptionType;
    }
}
