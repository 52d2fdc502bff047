using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Propagators;

namespace VALLELOR.Foundation.Celestial
{
   /// <summary>
   /// Represents the origin of the VALLELOR <see cref="AxesTreeRoot"/>, specialized for solar system barycenter applications.
   /// </summary>
   public class SolarSystemBarycenter : DefinitionalObject, IThreadAware, ICloneWithContext
   {
      #region Fields

      /// <summary>
      /// Defaults are set at declaration so the constructor can build the inertial frame from
      /// m_center, which must already hold Point.Root at that time.
      /// </summary>
      private string m_name = ModelsLocalization.SolarSystemBarycenter;
      private Point m_center = Point.Root;

      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets the name of the object.
      /// </summary>
      /// <value>The name of the object.</value>
      public string Name
      {
         get { return m_name; }
         // Setters throw once the definition is frozen, so a frozen barycenter keeps the name and
         // point that went into its hash.
         set { ThrowIfFrozen(); m_name = value; }
      }

      /// <summary>
      /// Gets or sets the associated SolarSystemBarycenter point.
      /// </summary>
      /// <value>The Point representing the SolarSystemBarycenter object.</value>
      public Point CenterOfMassPoint
      {
         get { return m_center; }
         // Replacing the point does not rebuild InertialFrame; the default frame keeps the point
         // it was built with until InertialFrame is also set.
         set { ThrowIfFrozen(); m_center = value; }
      }

      /// <summary>
      /// Gets or sets the inertial frame.
      /// </summary>
      /// <value>The inertial frame.</value>
      public ReferenceFrame InertialFrame
      {
         get { return m_inertialFrame; }
         set { ThrowIfFrozen(); m_inertialFrame = value; }
      }

      #endregion

      #region Construction

      /// <summary>
      /// Constructs a new instance of the SolarSystemBarycenter.
      /// </summary>
      public SolarSystemBarycenter()
      {
         // The default frame is built on the current center and the root axes, so a fresh instance
         // has its inertial frame at the root point.
         m_inertialFrame = new ReferenceFrame(m_center, Axes.Root); // By default, the inertial frame of a SolarSystemBarycenter is Root
      }

      /// <summary>
      /// Initializes a new instance of this class by copying from an existing instance.
      /// </summary>
      /// <param name="existingInstance">The existing instance to copy data from.</param>
      /// <param name="context">The context to use when copying.</param>
      protected
      SolarSystemBarycenter(SolarSystemBarycenter existingInstance, CopyContext context)
         : base(existingInstance, context)
      {
         m_name = existingInstance.m_name;
         // References go through the copy context so a deep copy shares the copied point and frame
         // rather than the originals when they were copied in the same context.
         m_center = context.UpdateReference(existingInstance.m_center);
         m_inertialFrame = context.UpdateReference(existingInstance.m_inertialFrame);
      }

      /// <summary>
      /// Creates a new object that is a copy of the current instance.
      /// </summary>
      /// <param name="context">The context to use when copying.</param>
      /// <returns>
      /// A new object that is a copy of this instance.
      /// </returns>
      public override object
      Clone(CopyContext context)
      {
         return new SolarSystemBarycenter(this, context);
      }

      #endregion

      #region DefinitionalObject Requirements

      /// <summary>
      /// Enumerates over all dependencies of the object.
      /// </summary>
      /// <param name="enumerator">The dependency enumerator.</param>
      public override void
      EnumerateDependencies(DependencyEnumerator enumerator)
      {
         enumerator.Enumerate(m_center);
         enumerator.Enumerate(m_inertialFrame);
      }

      /// <summary>
      /// Computes a hash code based upon the object's data, or its state if it cannot change.
      /// </summary>
      /// <returns>Current hash code of this definition.</returns>
      protected override int
      ComputeCurrentDefinitionHashCode()
      {
         // The seed constant separates this type's hashes from other definitions holding the same
         // fields; name, center and frame must match the fields compared in
         // CheckForSameDefinition.
         return HashCode.Combine(
            348631099,
            HashCode.GetHashCode(m_name),
            GetDefinitionHashCode(m_center),
            GetDefinitionHashCode(m_inertialFrame));
      }

      /// <summary>
      /// Checks to see if this instance is an identical definition to the provided other instance.
      /// </summary>
      /// <param name="other"> The other definition to compare with.</param>
      /// <returns>True if the definitions are the same, false</returns>
      /// <remarks>This function should not compare the object's data as is done in == implementations. It
      /// is used for comparing the definition of an object, which can only come from properties and their values,
      /// as well as any constructors. The return value should be true if and only if the string returned
      /// from ToString() are identical for both, and CommonName produce the same string.</remarks>
      protected override bool
      CheckForSameDefinition(DefinitionalObject other)
      {
         SolarSystemBarycenter otherSSB = other as SolarSystemBarycenter;
         // Name is compared by string value, and the center and frame by definition rather than by
         // reference, so two separately built but equal barycenters compare the same.
         return otherSSB != null &&
            m_name == otherSSB.m_name &&
            AreSameDefinition(m_center, otherSSB.m_center) &&
            AreSameDefinition(m_inertialFrame, otherSSB.m_inertialFrame);
      }


      #endregion

      #region IThreadAware Members
      /// <summary>
      /// Gets a value indicating whether this object is thread-safe. This property can be used to identify an
      /// object that does not share any state and can be safely used on multiple threads without synchronization.
      /// </summary>
      /// <value>
      /// True if this instance is thread safe; otherwise, false.
      /// </value>
      public virtual bool IsThreadSafe
      {
         // Reports true unconditionally; a derived type that adds mutable shared state has to
         // override this.
         get { return true; }
      }
      #endregion

      private ReferenceFrame m_inertialFrame;
   }
}
