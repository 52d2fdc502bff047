/*
 * Defines an attribute that can be placed on classes, structs, enums, constructors, methods,
 * properties, fields, events, interfaces and delegates. It can optionally carry a free-text
 * Comment, and the attribute type is itself marked with it.
 */
using System;

[AttributeUsage( AttributeTargets.Class
               | AttributeTargets.Struct
               | AttributeTargets.Enum
               | AttributeTargets.Constructor
               | AttributeTargets.Method
               | AttributeTargets.Property
               | AttributeTargets.Field
               | AttributeTargets.Event
               | AttributeTargets.Interface
               | AttributeTargets.Delegate )]
[CoverageExclude]
[CSToJavaExclude]
sealed class CSToJavaExcludeAttribute : Attribute
{
    public CSToJavaExcludeAttribute()
    {
    }

    public CSToJavaExcludeAttribute(string comment)
    {
        Comment = comment;
    }

    public string Comment
    {
        get;
        set;
    }
}
