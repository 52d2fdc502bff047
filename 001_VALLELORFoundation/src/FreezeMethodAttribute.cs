using System;

/// <summary>What the Freeze method of a type freezes.</summary>
internal enum FreezeMethodType
{
    /// <summary>Freezes all dependencies and the extensions of an extensible object.</summary>
    FreezesAllDependenciesAndEnumericExtensible
}

/// <summary>
/// Describes what the Freeze method of the marked type freezes.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class FreezeMethodAttribute : Attribute
{
    /// <summary>What the Freeze method freezes.</summary>
    public FreezeMethodType MethodType { get; private set; }

    public FreezeMethodAttribute(FreezeMethodType methodType)
    {
        MethodType = methodType;
    }
}
