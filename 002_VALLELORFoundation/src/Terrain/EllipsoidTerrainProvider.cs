using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Geometry.Shapes;

namespace VALLELOR.Foundation.Terrain
{
	/// <summary>
	/// A trivial terrain provider that's just a pass-through around a base ellipsoid - 0 height everywhere.
	/// </summary>
    public class EllipsoidTerrainProvider : TerrainProvider
	{
		/// <summary>
		/// Creates a new instance based on the earth's shape and fixed frame.
		/// </summary>
		public EllipsoidTerrainProvider() : this(CentralBodiesFacet.GetFromContext().Earth.Shape, CentralBodiesFacet.GetFromContext().Earth.FixedFrame)
		{}

		/// <summary>
		/// Gets a new terrain provider based on a base ellipsoid - 0 height everywhere.
		/// </summary>
		public EllipsoidTerrainProvider(Ellipsoid shape, ReferenceFrame shapeFixedFrame)
		{
			Shape = shape;
			ShapeFixedFrame = shapeFixedFrame;
			// Heights are relative to the shape itself, so GetHeightRelativeToShape never walks a
			// reference chain for this provider.
			ReferenceSurface = null;
			HeightReference = HeightReference.Shape;
			// Covers the whole globe in radians. Native units equal radians because
			// RadiansToNative stays 1.
			BoundingExtent = new CartographicExtent(-Math.PI, -Constants.HalfPi, Math.PI, Constants.HalfPi);
			BoundingExtentNativeUnits = BoundingExtent;
		}

		/// <inheritdoc/>
		public override Double GetHeight(Double longitude, Double latitude)
		{
			return 0;
		}

		/// <inheritdoc/>
		public override Double GetHeightNativeUnits(Double longitude, Double latitude)
		{
			return 0;
		}

		/// <inheritdoc/>
		public override void PreloadExtent(CartographicExtent extent)
		{}

		/// <inheritdoc/>
		public override void UnloadExtent(CartographicExtent extent)
		{}

		/// <inheritdoc/>
		public override FirstPartialsOfHeight GetFirstPartials(Double longitude, Double latitude)
		{
			// Zero partials make the gradient pure up and the Hessian zero everywhere.
			return FirstPartialsOfHeight.Zero;
		}

		/// <inheritdoc/>
		public override SecondPartialsOfHeight GetSecondPartials(Double longitude, Double latitude)
		{
			return SecondPartialsOfHeight.Zero;
		}
	}
}
