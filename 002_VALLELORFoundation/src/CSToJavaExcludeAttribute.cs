using System;

/// <summary>
/// Represents a type that is specific to C#/.NET and is not appropriate in the Java port.
/// </summary>

[CoverageExclude]
[AttributeUsage(
   AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum |
   AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property |
   AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface |
   AttributeTargets.Delegate
)
]
[CSToJavaExclude]
internal sealed class CSToJavaExcludeAttribute : Attribute
{
   /// <summary>
   /// Comment about why a specific type is excluded
   /// </summary>
   public string Comment { get; set; }

   /// <summary>
   /// Constructs the CSToJavaExcludeAttribute
   /// </summary>
   public CSToJavaExcludeAttribute()
   {
   }

   /// <summary>
   /// Constructs the CSToJavaExcludeAttribute
   /// </summary>
   /// <param name="comment">Comment for exclusion</param>
   public CSToJavaExcludeAttribute(string comment)
   {
      // Text is stored only so the reason for excluding an item can be recorded next to it.
      Comment = comment;
   }

}
