using System;

/// <summary>
/// Tells the C#-to-Java code generator to write null where the member uses default(T) of the
/// named type parameter.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CSToJavaUseNullForDefaultGenericTypeValueAttribute : Attribute
{
    /// <summary>The name of the type parameter.</summary>
    public string TypeParameterName { get; set; }

    public CSToJavaUseNullForDefaultGenericTypeValueAttribute(string typeParameterName)
    {
        TypeParameterName = typeParameterName;
    }
}
