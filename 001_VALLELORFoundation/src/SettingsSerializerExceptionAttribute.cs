using System;

/// <summary>
/// Notes a type whose settings the settings serializer treats specially; the text says why.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
[CoverageExclude]
[CSToJavaExclude]
internal sealed class SettingsSerializerExceptionAttribute : Attribute
{
    /// <summary>Why the serializer treats the member specially.</summary>
    public string Comment { get; private set; }

    public SettingsSerializerExceptionAttribute(string comment)
    {
        Comment = comment;
    }
}
