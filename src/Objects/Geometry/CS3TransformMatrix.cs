/*
 * An affine transformation: a 3x3 linear part in rows M[0..2, 0..2] and a translation in column
 * M[.., 3]. A point p maps to M * (p, 1).
 */
namespace ClimateStudio.Objects.Geometry
{
    public class CS3TransformMatrix
    {
        private readonly double[,] m = new double[3, 4];

        /// <summary>Scales by <paramref name="factor"/> about <paramref name="centre"/>, which stays where it is.</summary>
        public static CS3TransformMatrix Scale(CS3Point3d centre, double factor)
        {
            var t = new CS3TransformMatrix();
            t.m[0, 0] = t.m[1, 1] = t.m[2, 2] = factor;
            t.m[0, 3] = centre.X * (1 - factor);
            t.m[1, 3] = centre.Y * (1 - factor);
            t.m[2, 3] = centre.Z * (1 - factor);
            return t;
        }

        public CS3Point3d Apply(CS3Point3d p)
        {
            return new CS3Point3d(
                m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3],
                m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3],
                m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);
        }
    }
}
