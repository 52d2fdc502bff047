using System;

/// <summary>
/// This attribute is used to direct the C#-to-Java code generator to add additional modifiers
/// to the generated Java declaration.  This is intended to be a stopgap until
/// additional functionality is added to the code generator to directly support this mapping.
/// </summary>
[CoverageExclude]
[CSToJavaExclude]
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Property, AllowMultiple=true)]
internal class CSToJavaAddModifierAttribute : Attribute
{
    /// <summary>
    /// The modifier text to add to the generated declaration. AllowMultiple lets one declaration
    /// carry several of these, one modifier each.
    /// </summary>
    public string Modifier { get; set; }

    public CSToJavaAddModifierAttribute(string modifier)
    {
        Modifier = modifier;
    }
}
