using System;

/// <summary>
/// Gives the Java name of a generated method: of a property's setter, or, on a class, of the
/// constructor overload with the given parameters.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class CSToJavaMethodNameOverrideAttribute : Attribute
{
    /// <summary>The Java name of the method.</summary>
    public string NewName { get; set; }

    /// <summary>The type whose method is renamed, or null for the marked member.</summary>
    public Type DeclaringType { get; set; }

    /// <summary>The indices of the parameters of the overload that is renamed.</summary>
    public int[] ParameterIndices { get; set; }

    public CSToJavaMethodNameOverrideAttribute(string newName)
    {
        NewName = newName;
    }

    public CSToJavaMethodNameOverrideAttribute(Type declaringType, string newName)
    {
        DeclaringType = declaringType;
        NewName = newName;
    }
}
