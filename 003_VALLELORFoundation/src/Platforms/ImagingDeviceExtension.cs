using System;
using System.Linq;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Platforms
{
    /// <summary>
    /// An extension object that can be used to define physical imaging device characteristics.
    /// </summary>
    /// <seealso cref="ObjectExtension"/>
    public class ImagingDeviceExtension : ObjectExtension, IFocalLengthService, IDetectorPitchService
    {
        #region Fields

        /// <summary>
        /// Defaults to 0, which the setter also accepts despite the doc asking for a positive
        /// non-zero value.
        /// </summary>
        private double m_focalLength;
        private double m_detectorPitch;

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the focal length of the imaging device.  Defined as the distance from the <see cref="ObjectExtension.ExtensibleObject"/>'s orientation to the center of the virtual
        /// imaging detector array representation.  
        /// The value should be a positive non-zero finite number.
        /// </summary>
        public double FocalLength
        {
            get { return m_focalLength; }
            set
            {
                ThrowIfFrozen();
                // Only negative values are rejected; zero passes, and NaN is rejected because
                // every comparison with NaN is false.
                if (value >= 0)
                    m_focalLength = value;
                else
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyCannotBeNegative);
            }
        }

        /// <summary>
        /// Gets or sets the detector pitch of the imaging device.  The pitch defines the distance between each pixel detector element in the 
        /// imaging device.  
        /// The value should be a positive non-zero finite number.
        /// </summary>
        public double DetectorPitch
        {
            get { return m_detectorPitch; }
            set
            {
                ThrowIfFrozen();
                // Same rule as FocalLength: zero passes, while negative values and NaN throw.
                if (value >= 0)
                    m_detectorPitch = value;
                else
                    throw new ArgumentOutOfRangeException("value", PropertyInvalidException.PropertyCannotBeNegative);
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="ImagingDeviceExtension"/> instance.
        /// </summary>
        public ImagingDeviceExtension()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new <see cref="VALLELOR.Foundation.Platforms.ImagingDeviceExtension"/> instance.
        /// </summary>
        /// <param name="focalLength">
        /// The value of the imaging device's <see cref="VALLELOR.Foundation.Platforms.ImagingDeviceExtension.FocalLength"/> property.
        /// </param>
        /// <param name="detectorPitch">
        /// The value of the imaging device's <see cref="VALLELOR.Foundation.Platforms.ImagingDeviceExtension.DetectorPitch"/> property.
        /// </param>
        public ImagingDeviceExtension(double focalLength, double detectorPitch)
        {
            // Goes through the property setters so the constructor gets the same non-negative
            // checks.
            this.FocalLength = focalLength;
            this.DetectorPitch = detectorPitch;
        }
        #endregion

        #region Cloning
        /// <summary>
        /// Initializes a new <see cref="ImagingDeviceExtension"/> instance that is a deep copy, or clone, of an existing instance.
        /// </summary>
        /// <param name="existingInstance">
        /// The <see cref="ImagingDeviceExtension"/> instance to clone.
        /// </param>
        /// <param name="context">
        /// The context for the cloning operation.
        /// </param>
        protected ImagingDeviceExtension(ImagingDeviceExtension existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The base constructor already runs with existingInstance before this check, so a null
            // may fail there first.
            if (existingInstance == null)
                throw new ArgumentNullException("existingInstance");

            // Plain doubles are copied by value and need no copy context.
            this.m_focalLength = existingInstance.m_focalLength;
            this.m_detectorPitch = existingInstance.m_detectorPitch;
        }

        /// <summary>
        /// Initializes a new <see cref="ImagingDeviceExtension"/> instance that is a deep copy, or clone, of this instance.  All
        /// members will be copied recursively.  If member objects themselves are cloneable, they will also be cloned.
        /// If a context is passed in and a particular member will be cloned, the context will be consulted to see 
        /// if the member has already been cloned.  If so, cloning of that member is skipped and a reference to the
        /// already-clone object will be used.  
        /// </summary>
        /// <param name="context">
        /// Stores information about the objects that have been cloned so far.  If <c>null</c> is passed in,
        /// a new <see cref="CopyContext"/> will be created.
        /// </param>
        /// <returns>
        /// Returns a deep copy, or clone, of this object.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new ImagingDeviceExtension(this, context);
        }
        #endregion

        #region Computation Methods
        /// <summary>
        /// Computes the ground sample distance of a pixel along a line intersecting the ground based on the given source object.
        /// In other words, this method calculates the ground distance represented in the center bin of the imaging detector 
        /// array.
        /// </summary>
        /// <param name="relativePositionFromTarget">
        /// The vector from the source pixel to the target location, defined in a standard 
        /// East-North-Up relative axis configuration at the location on an <see cref="Ellipsoid"/> that 
        /// should represent the target surface location.
        /// </param>
        /// <param name="focalConstant">
        /// The result of <see cref="ImagingDeviceExtension.DetectorPitch"/> divided by <see cref="ImagingDeviceExtension.FocalLength"/> for the pixel location.
        /// </param>
        /// <returns>
        /// Returns the ground sample distance, in meters.
        /// </returns>
        public static double ComputeGroundSampleDistance(AzimuthElevationRange relativePositionFromTarget, double focalConstant)
        {
            // Elevation is assumed to be in radians, as Math.Sin requires.
            double elevation = relativePositionFromTarget.Elevation;

            // Return NaN if the target surface location is post-occulted.
            if (elevation < 0)
                return Double.NaN;
            
            // For example, focalConstant 1e-5, range 500000 and elevation 30 degrees give 1e-5 *
            // 500000 / sqrt(0.5), about 7.07; at zero elevation it divides by zero and gives
            // infinity.
            return focalConstant * relativePositionFromTarget.Range / Math.Sqrt(Math.Sin(elevation));
        }
        #endregion

        #region Dependencies
        /// <summary>
        /// Enumerates all of the dependencies of the object passed into this method. The dependencies are enumerated via the
        /// methods on the <see cref="DependencyEnumerator"/> class.
        /// </summary>
        /// <param name="enumerator">
        /// The object enumerator.
        /// </param>
        /// <seealso cref="DependencyCollector"/>
        protected override void EnumerateDependenciesOfObjectExtensionDerivedObject(DependencyEnumerator enumerator)
        {
        }
        #endregion

        #region DefinitionalObject Implementation

        /// <summary>
        /// When overridden in a derived class, returns <c>true</c> if this object has the same definition as the given object.
        /// This method is only called after it has been verified that the objects are on the same hash chain by comparing their
        /// <see cref="ObjectExtension.DefinitionHashCode"/> and their <see cref="DefinitionalObject.DefinitionInfo"/>.  
        /// </summary>
        /// <param name="other">
        /// The other object to compare for equality.  This parameter will not be null, and will be of the same derived type as this object.
        /// The base method checks this and returns <c>false</c> if it is not true.
        /// </param>
        /// <returns>
        /// True if the objects have the same definition, false if otherwise.
        /// </returns>
        protected override bool CheckForSameDefinition(ObjectExtension other)
        {
            ImagingDeviceExtension otherObj = other as ImagingDeviceExtension;
            if (otherObj == null)
                return false;

            // Exact double equality matches the hash below, which hashes the same raw values.
            return m_focalLength == otherObj.m_focalLength
                && m_detectorPitch ==  otherObj.m_detectorPitch;
        }
        #endregion

        #region Hash Code Computation
        /// <summary>
        /// When overridden in a derived class, computes the current definitional hash code for this object.  That is, the hash
        /// code for the current state of this object, not accounting for the possibility for a hash code change in the future due
        /// to a public property change.
        /// </summary>
        /// <remarks>
        /// This method is called only when needed by <see cref="DefinitionalObject.DefinitionHashCode"/>, whose documentation should be
        /// consulted for important details regarding hash codes.  Furthermore, it is recommended that all directly derived 
        /// classes of <see cref="ObjectExtension"/> call this method to combine their fields
        /// into a hash code.  Use the utility method <see cref="HashCode.Combine(int,int,int,int,int,int,object,object,object,object,object)" /> 
        /// or <see cref="HashCode.Combine(int,int)" /> to combine together hash codes from the fields that contribute 
        /// to this object's definitional equality.  This method will always be called on an object before 
        /// that object has ever been hashed, but that might occur in a different thread, so <see cref="DefinitionHashCodes.NoDefinitionHashCode"/>
        /// should be avoided where possible.  If it is needed due to no other information being available, 
        /// or any subsequent changes in the object or its dependencies, the same result should be returned.  
        /// The result should also have the same value on every computer, so <see cref="Object.GetHashCode"/> cannot be directly called 
        /// because it may give different results on different computers.
        /// </remarks>
        /// <returns>
        /// The definitional hash code of this object.
        /// </returns>
        protected override int ComputeCurrentDefinitionHashCodeForObjectExtensionDerivedObject()
        {
            // Hashes the raw doubles, which matches the exact comparison in
            // CheckForSameDefinition.
            return HashCode.Combine(299623676, m_focalLength.GetHashCode(), m_detectorPitch.GetHashCode());
        }
        #endregion
    }
}
