using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;

namespace VALLELOR.Foundation.Terrain
{
	/// <summary>
	/// Base class for providing terrain data over a geodetic extent.
	/// </summary>
    public abstract class TerrainProvider
	{
		private Ellipsoid m_shape = WorldGeodeticSystem1984.Shape;
		/// <summary>
		/// Field initializers run for each instance, so the earth frame is read from the current
		/// context at construction.
		/// </summary>
		private ReferenceFrame m_shapeFixedFrame = CentralBodiesFacet.GetFromContext().Earth.FixedFrame;
		private TerrainProvider m_referenceSurface;
		private HeightReference m_heightReference;
		private CartographicExtent m_boundingExtent;
		private CartographicExtent m_boundingExtentNativeUnits;
		private Double m_radiansToNative = 1.0;
		private Double m_nativeToMeters = 1.0;

		/// <summary>
		/// Gets the shape on which this terrain provider was created to represent terrain.
		/// </summary>
		public Ellipsoid Shape
		{
			get { return m_shape; }
			protected set { m_shape = value; }
		}

		/// <summary>
		/// Gets the fixed reference frame used to determine the direction of "up" when measuring
		/// height upwards from the <see cref="Shape"/>.
		/// </summary>
		public ReferenceFrame ShapeFixedFrame
		{
			get { return m_shapeFixedFrame; }
			protected set { m_shapeFixedFrame = value; }
		}

		/// <summary>
		/// Gets a terrain model that defines a reference surface for this provider.
		/// </summary>
		/// <remarks>
		/// In many cases the height of the terrain is defined relative to both the shape of the central 
		/// body and some other reference surface, such as the geoid. When this terrain provider is defined relative 
		/// to some other surface (not the central body shape), the method returns the other reference surface.
		/// Otherwise, if this terrain provider is defined relative to the central body shape, either
		/// the method returns null or returns some other reference surface which the central body
		/// is defined relative to. For example, on a geoid model surface, the elevation (height)
		/// of the terrain, retrieved from GetHeight(), is relative to the geoid, which in turn is defined relative to the WGS84 standard.
		/// This provider is defined relative to the geoid, and therefore, returns an instance of
		/// the geoid model as the reference surface.
		/// </remarks>
		public TerrainProvider ReferenceSurface
		{
			get { return m_referenceSurface; }
			protected set { m_referenceSurface = value; }
		}

		/// <summary>
		/// Gets the relationship to the shape for heights relative to this terrain provider.
		/// </summary>
		/// <remarks>
		/// If this method returns <see cref="HeightReference.Shape"/>, heights are measured
		/// relative to the central body's ellipsoid shape. In this case, it is possible for negative
		/// heights to occur. If this method returns <see cref="HeightReference.ReferenceSurface"/>, 
		/// heights are measured relative to the other surface provided by ReferenceSurface.
		/// </remarks>
		public HeightReference HeightReference
		{
			get { return m_heightReference; }
			protected set { m_heightReference = value; }
		}

		/// <summary>
		/// Gets the minimum sample spacing estimate of terrain data.
		/// </summary>
		/// <remarks>
		/// This value is used to determine a sample spacing for all tiles precise enough to capture
		/// every minimum sampled point.
		/// </remarks>
		public virtual Double MinimumSampleSpacing
		{
			// The default of 0 means the provider gives no sample spacing estimate.
			get { return 0.0; }
		}

		/// <summary>
		/// Gets the geodetic range of the terrain, in radians.
		/// </summary>
		public CartographicExtent BoundingExtent
		{
			get { return m_boundingExtent; }
			protected set { m_boundingExtent = value; }
		}

		/// <summary>
		/// Gets the geodetic range of the terrain, in native units.
		/// </summary>
		public CartographicExtent BoundingExtentNativeUnits
		{
			get { return m_boundingExtentNativeUnits; }
			protected set { m_boundingExtentNativeUnits = value; }
		}

		/// <summary>
		/// Gets or sets the units to native units conversion scale factor.
		/// </summary>
		public double RadiansToNative
		{
			get { return m_radiansToNative; }
			protected set { m_radiansToNative = value; }
		}

		/// <summary>
		/// Gets or sets the native units to meters conversion scale factor.
		/// </summary>
		/// <value>The native to meters.</value>
		public double NativeToMeters
		{
			get { return m_nativeToMeters; }
			protected set { m_nativeToMeters = value; }
		}

		/// <summary>
		/// Gets the height of the terrain surface relative to <see cref="Shape"/> at a given
		/// longitude and latitude, in meters.
		/// </summary>
		/// <param name="longitude">The longitude at which to calculate the terrain height, in
		/// radians.</param>
		/// <param name="latitude">The latitude at which to calculate the terrain height, in
		/// radians.</param>
		/// <returns>The height above or below the shape, in meters, if data exists at the requested
		/// longitude and latitude. <see cref="System.Double.NaN"/> if there is no data at the requested
		/// location.</returns>
		public Double GetHeightRelativeToShape(Double longitude, Double latitude)
		{
			Double height = GetHeight(longitude, latitude);
			if (!Double.IsNaN(height))
			{
				TerrainProvider currProvider = this;
				// Each reference surface's height is added in turn until a provider measures from
				// the shape. Every step must share this provider's Shape and frame objects by
				// reference. A NaN from this provider skips the chain entirely; a NaN later in the
				// chain carries into the sum.
				while (currProvider.HeightReference == HeightReference.ReferenceSurface)
				{
					currProvider = currProvider.ReferenceSurface;
					if (!ReferenceEquals(currProvider.Shape, Shape) || !ReferenceEquals(currProvider.ShapeFixedFrame, ShapeFixedFrame))
					{
						throw new InvalidOperationException(ModelsLocalization.GetHeightRelativeToShapeProvidersMustHaveSameProperties);
					}
					Double nextHeight = currProvider.GetHeight(longitude, latitude);
					height += nextHeight;
				}
			}
			return height;
		}

		/// <summary>
		/// Gets the height of the terrain surface at a given longitude and latitude, in meters.
		/// The height is reported relative to the provider's reference height.
		/// </summary>
		/// <param name="longitude">The longitude at which to calculate the terrain height, in
		/// radians.</param>
		/// <param name="latitude">The latitude at which to calculate the terrain height, in
		/// radians.</param>
		/// <returns>The height above or below the reference height, in meters, if data exists
		/// at the requested longitude and latitude. <see cref="System.Double.NaN"/> if there
		/// is no data at the requested location.</returns>
		public abstract Double GetHeight(Double longitude, Double latitude);

		/// <summary>
		/// Gets the height of the terrain surface at a given longitude and latitude, in native model data units.
		/// The height is reported relative to the provider's reference height.
		/// </summary>
		/// <param name="longitude">The longitude at which to calculate the terrain height, in
		/// radians.</param>
		/// <param name="latitude">The latitude at which to calculate the terrain height, in
		/// radians.</param>
		/// <returns>The height above or below the reference height, in native units, if data exists
		/// at the requested longitude and latitude. <see cref="System.Double.NaN"/> if there
		/// is no data at the requested location.</returns>
		public abstract Double GetHeightNativeUnits(Double longitude, Double latitude);

		/// <summary>
		/// Gets the gradient (the vector of partial derivatives) for the height surface in
		/// east, north, and up coordinates.
		/// The gradient is the vector derivative with respect to xEast, yNorth, and zUp, and
		/// not the partials with respect to longitude and latitude returned by
		/// <see cref="TerrainProvider.GetFirstPartials(double,double)">GetFirstPartials</see>.
		/// </summary>
		/// <param name="longitude">The longitude at which to evaluate the derivatives, in radians.</param>
		/// <param name="latitude">The latitude at which to evaluate the derivatives, in radians.</param>
		public Cartesian GetGradient(Double longitude, Double latitude)
		{
			FirstPartialsOfHeight partials = GetFirstPartials(longitude, latitude);

			Cartesian positionWithoutHeightOffset = Shape.CartographicToCartesian(longitude, latitude);
			UnitQuaternion rotationTransposed = AxesEastNorthUp.ComputeFixedToEastNorthUpRotation(Shape, positionWithoutHeightOffset).Conjugate();

			// This is the distance from the polar axis, which converts a per-radian longitude
			// change into metres east. It is zero at the poles.
			Double eastRadius = (positionWithoutHeightOffset - positionWithoutHeightOffset.Dot(UnitCartesian.UnitZ) * UnitCartesian.UnitZ).Magnitude;
			Double northRadius = RadiusOfCurvature(Shape, longitude, latitude, 0.0);

			// Per-radian partials become slopes per metre. For example, 64 m/rad over a 6.4e6 m
			// radius gives 1e-5.
			Double deltaLongitude = partials.LongitudePartial / eastRadius;
			Double deltaLatitude = partials.LatitudePartial / northRadius;

			// This is the gradient of up minus the height, so flat terrain gives a pure up vector.
			Cartesian gradient = new Cartesian(-deltaLongitude, -deltaLatitude, 1.0);
			gradient = gradient.Rotate(rotationTransposed);
			return gradient;
		}

		/// <summary>
		/// Gets the Hessian (the second derivative) at a given longitude and latitude.
		/// The Hessian is with respect to xEast, yNorth, and zUp, and not the derivatives
		/// with respect to changes in longitude and latitude.
		/// </summary>
		/// <param name="longitude">The longitude of the desired Hessian.</param>
		/// <param name="latitude">The latitude of the desired Hessian.</param>
		public Matrix3By3 GetHessian(Double longitude, Double latitude)
		{
			SecondPartialsOfHeight partials = GetSecondPartials(longitude, latitude);

			Cartesian positionWithoutHeightOffset = Shape.CartographicToCartesian(longitude, latitude);
			UnitQuaternion rotation = AxesEastNorthUp.ComputeFixedToEastNorthUpRotation(Shape, positionWithoutHeightOffset);

			Double eastRadius = (positionWithoutHeightOffset - positionWithoutHeightOffset.Dot(UnitCartesian.UnitZ) * UnitCartesian.UnitZ).Magnitude;
			Double northRadius = RadiusOfCurvature(Shape, longitude, latitude, 0.0);

			// Each second partial is scaled by the two radii of its directions; both mixed terms
			// use the same mixed partial.
			Double eastEast = partials.LongitudeLongitudePartial / (eastRadius * eastRadius);
			Double northEast = partials.LongitudeLatitudeMixedPartial / (eastRadius * northRadius);
			Double eastNorth = partials.LongitudeLatitudeMixedPartial / (northRadius * eastRadius);
			Double northNorth = partials.LatitudeLatitudePartial / (northRadius * northRadius);

			// The terms are negated to match the gradient's sign. The up row and column are zero
			// because the surface function is linear in up.
			Matrix3By3 hessianLongitudeLatitude = new Matrix3By3(
				-eastEast, -northEast, 0.0,
				-eastNorth, -northNorth, 0.0,
				0.0, 0.0, 0.0
				);

			Matrix3By3 matrixFixedToENU = new Matrix3By3(rotation);
			// The east-north-up matrix is transformed by the rotation matrix and its transpose.
			Matrix3By3 hessianENU = matrixFixedToENU.Transpose().Multiply(hessianLongitudeLatitude.Multiply(matrixFixedToENU));
			return hessianENU;
		}

		/// <summary>
		/// Callers here always pass a heading of 0; the longitude argument is not used.
		/// </summary>
		internal static Double RadiusOfCurvature(Ellipsoid shape, Double longitude, Double latitude, Double heading)
		{
			Double polarRadius = shape.SemiminorAxisLength;
			Double equatorialRadius = shape.SemimajorAxisLength;
			Double ratioOfRadii = polarRadius / equatorialRadius;
			Double ratioOfRadii2 = ratioOfRadii * ratioOfRadii;

			Double cosLatitude = Math.Cos(latitude);
			Double cosLatitude2 = cosLatitude * cosLatitude;
			Double sinLatitude2 = 1.0 - cosLatitude2;

			Double term = cosLatitude2 + ratioOfRadii2 * sinLatitude2;
			Double denom = Math.Sqrt(term);

			Double rPrimeV = equatorialRadius / denom;
			Double rPrime = rPrimeV * ratioOfRadii2 / term;

			Double cosHeading = Math.Cos(heading);
			Double cosHeading2 = cosHeading * cosHeading;
			Double sinHeading2 = 1.0 - cosHeading2;

			// The two principal radii are combined by a harmonic weighting according to the
			// heading.
			return 1.0 / (cosHeading2 / rPrime + sinHeading2 / rPrimeV);
		}

		/// <summary>
		/// Gets the normal for the height surface in east, north, and up coordinates.
		/// </summary>
		/// <param name="longitude">The longitude at which to evaluate the normal, in radians.</param>
		/// <param name="latitude">The latitude at which to evaluate the normal, in radians.</param>
		public UnitCartesian GetNormal(Double longitude, Double latitude)
		{
			Cartesian gradient = GetGradient(longitude, latitude);
			// An undefined gradient gives an undefined normal instead of being normalized.
			if (!gradient.IsUndefined)
			{
				return gradient.Normalize();
			}

			return UnitCartesian.Undefined;
		}

		/// <summary>
		/// Gets the first partials of the terrain surface at a given longitude and latitude,
		/// in meters.
		/// </summary>
		/// <param name="longitude">The longitude at which to calculate the terrain gradient, in
		/// radians.</param>
		/// <param name="latitude">The latitude at which to calculate the terrain gradient, in
		/// radians.</param>
		/// <returns>Returns the first partials of the height of the terrain with respect to both
		/// longitude and latitude.</returns>
		public abstract FirstPartialsOfHeight GetFirstPartials(Double longitude, Double latitude);

		/// <summary>
		/// Gets the second partials of the terrain surface at a given longitude and latitude, in
		/// meters.
		/// </summary>
		/// <param name="longitude">The longitude at which to calculate the terrain gradient, in
		/// radians.</param>
		/// <param name="latitude">The latitude at which to calculate the terrain gradient, in
		/// radians.</param>
		/// <returns>Returns the second partials of the height of the terrain with respect to both
		/// longitude and latitude.</returns>
		public abstract SecondPartialsOfHeight GetSecondPartials(Double longitude, Double latitude);

		/// <summary>
		/// Provides a hint to the provider that the specified regions data will be needed in the near future.
		/// </summary>
		/// <param name="extent">The range to load.</param>
		/// <remarks>
		/// Every terrain provider will implement this method differently. A provider that caches the data will
		/// load it from disk, whereas one that is serving data under a web service may do nothing at all.
		/// </remarks>
		public abstract void PreloadExtent(CartographicExtent extent);

		/// <summary>
		/// Provides a hint to the provider that the specified regions data will not be needed for the foreseeable
		/// future and can be removed from memory.
		/// </summary>
		/// <param name="extent">The range to unload.</param>
		/// <remarks>
		/// Every terrain provider will implement this method differently. A provider that caches the data will
		/// unload it from memory, whereas one that is serving data under a web service may do nothing at all.
		/// </remarks>
		public abstract void UnloadExtent(CartographicExtent extent);
	}
}
