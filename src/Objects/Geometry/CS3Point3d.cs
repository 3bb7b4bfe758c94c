/*
 * Points and vectors in model space. Both are value types, so a mesh that copies a point holds a
 * copy of its own, and moving it moves no other mesh's point.
 */
using System;

namespace ClimateStudio.Objects.Geometry
{
    public readonly struct CS3Point3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public CS3Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static CS3Point3d Origin => new CS3Point3d(0, 0, 0);

        public static CS3Vector3d operator -(CS3Point3d a, CS3Point3d b)
        {
            return new CS3Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }
    }

    public readonly struct CS3Vector3d
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public CS3Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public double Dot(CS3Vector3d v)
        {
            return X * v.X + Y * v.Y + Z * v.Z;
        }

        public static CS3Vector3d operator /(CS3Vector3d v, double d)
        {
            return new CS3Vector3d(v.X / d, v.Y / d, v.Z / d);
        }
    }
}
