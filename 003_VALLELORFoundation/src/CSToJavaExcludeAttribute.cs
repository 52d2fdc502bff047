/*
 * Marker attribute carrying an optional free-text Comment. It can be applied to types, members,
 * constructors, fields, events and delegates, and is itself marked CoverageExclude and
 * CSToJavaExclude.
 */
using System;

[CoverageExclude]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor |
    AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
    AttributeTargets.Interface | AttributeTargets.Delegate)]
[CSToJavaExclude]
internal sealed class CSToJavaExcludeAttribute : Attribute
{
    public string Comment { get; set; }

    public CSToJavaExcludeAttribute()
    {
    }

    public CSToJavaExcludeAttribute(string comment)
    {
        Comment = comment;
    }
}
