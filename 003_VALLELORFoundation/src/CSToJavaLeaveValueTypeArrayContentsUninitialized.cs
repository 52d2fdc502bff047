/*
 * Declares an empty, sealed marker attribute for fields and methods.
 */
using System;

/// <summary>
/// AllowMultiple false permits at most one per member.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false)]
[CSToJavaExclude]
sealed class CSToJavaLeaveValueTypeArrayContentsUninitialized : Attribute { }
