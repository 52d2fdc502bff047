using System;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// Elementary rotations of the coordinate axes: R·v gives the components of v in axes turned
    /// by the angle (radians, counterclockwise about the axis).
    /// </summary>
    public static class AxesTransformations
    {
        public static Matrix Rotation_X(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix(new double[,] { { 1, 0, 0 }, { 0, c, s }, { 0, -s, c } });
        }

        public static Matrix Rotation_Y(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix(new double[,] { { c, 0, -s }, { 0, 1, 0 }, { s, 0, c } });
        }

        public static Matrix Rotation_Z(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix(new double[,] { { c, s, 0 }, { -s, c, 0 }, { 0, 0, 1 } });
        }
    }
}
