// Stand-in for the CAD system's kernel (ZalsaNia.Kernel.G.D3, space geometry), which can't be had
// here: only the members that PowerNest (src/) uses, and the constructors a caller needs to build
// its input. The README names it.
using System;

namespace ZalsaNia.Kernel.G.D3
{
    /// <summary>A point of space.</summary>
    public struct Point
    {
        /// <summary>The point (x, y, z).</summary>
        public Point(double inX, double inY, double inZ)
        {
            X = inX;
            Y = inY;
            Z = inZ;
        }

        /// <summary>X coordinate.</summary>
        public double X { get; private set; }

        /// <summary>Y coordinate.</summary>
        public double Y { get; private set; }

        /// <summary>Z coordinate.</summary>
        public double Z { get; private set; }

        /// <summary>Moves the point by the transform.</summary>
        public void Transform(Transform inTransform)
        {
            this = inTransform.Apply(this);
        }

        /// <summary>True when the points are nearer than the kernel's default tolerance (1e-6).</summary>
        public bool CoincidesWith(Point inOther)
        {
            Vector aV = new Vector(this, inOther);
            return Math.Sqrt(aV * aV) <= 1.0E-06;
        }

        internal Point Offset(double inScale, Vector inV) => new Point(X + inScale * inV.x, Y + inScale * inV.y, Z + inScale * inV.z);
    }

    /// <summary>A list of points.</summary>
    public class PointList : SX.Collections.Generic.List<Point>
    {
    }

    /// <summary>A vector of space.</summary>
    public class Vector
    {
        internal readonly double x, y, z;

        internal Vector(double inX, double inY, double inZ)
        {
            x = inX;
            y = inY;
            z = inZ;
        }

        /// <summary>The vector from one point to another.</summary>
        public Vector(Point inFrom, Point inTo) : this(inTo.X - inFrom.X, inTo.Y - inFrom.Y, inTo.Z - inFrom.Z)
        {
        }

        /// <summary>Dot product.</summary>
        public static double operator *(Vector inA, Vector inB) => inA.x * inB.x + inA.y * inB.y + inA.z * inB.z;

        internal Vector Negated => new Vector(-x, -y, -z);

        internal Vector Cross(Vector inB) => new Vector(y * inB.z - z * inB.y, z * inB.x - x * inB.z, x * inB.y - y * inB.x);
    }

    /// <summary>A vector of length one.</summary>
    public class UnitVector : Vector
    {
        internal UnitVector(Vector inV) : base(inV.x / Math.Sqrt(inV * inV), inV.y / Math.Sqrt(inV * inV), inV.z / Math.Sqrt(inV * inV))
        {
        }

        /// <summary>The direction from one point to another.</summary>
        public UnitVector(Point inFrom, Point inTo) : this(new Vector(inFrom, inTo))
        {
        }

        /// <summary>The angle from this direction to another about an axis (radians, counter-clockwise).</summary>
        public double GetAngle(UnitVector inOther, UnitVector inAxis) => Math.Atan2(Cross(inOther) * inAxis, this * inOther);
    }

    /// <summary>An orthonormal frame.</summary>
    public class Frame
    {
        /// <summary>The frame at an origin with its X and Y axes (Z completes it).</summary>
        public Frame(Point inOrigin, UnitVector inVx, UnitVector inVy)
        {
            Po = inOrigin;
            Vx = inVx;
            Vy = inVy;
            Vz = new UnitVector(inVx.Cross(inVy));
        }

        /// <summary>Origin.</summary>
        public Point Po { get; }

        /// <summary>X axis.</summary>
        public UnitVector Vx { get; }

        /// <summary>Y axis.</summary>
        public UnitVector Vy { get; }

        /// <summary>Z axis.</summary>
        public UnitVector Vz { get; }

        /// <summary>The world frame.</summary>
        public static Frame OXYZ { get; } = new Frame(new Point(0, 0, 0), new UnitVector(new Vector(1, 0, 0)), new UnitVector(new Vector(0, 1, 0)));

        internal Point ToGlobal(double inX, double inY) => Po.Offset(inX, Vx).Offset(inY, Vy);
    }

    /// <summary>A plane, with its frame.</summary>
    public struct Plane
    {
        /// <summary>The plane XY of a frame.</summary>
        public Plane(Frame inFrame)
        {
            Frame = inFrame;
        }

        /// <summary>Frame of the plane.</summary>
        public Frame Frame { get; private set; }

        /// <summary>The world plane XY.</summary>
        public static Plane OXY => new Plane(Frame.OXYZ);

        /// <summary>Moves the plane by the transform.</summary>
        public void Transform(Transform inTransform)
        {
            Frame = new Frame(inTransform.Apply(Frame.Po), new UnitVector(inTransform.Apply(Frame.Vx)), new UnitVector(inTransform.Apply(Frame.Vy)));
        }

        /// <summary>The point's 2D coordinates in the plane's frame.</summary>
        public D2.Point ToRelative2D(Point inPoint)
        {
            Vector aV = new Vector(Frame.Po, inPoint);
            return new D2.Point(aV * Frame.Vx, aV * Frame.Vy);
        }
    }

    /// <summary>An affine transform of space.</summary>
    public class Transform
    {
        // Rows of the 3x4 matrix: p' = m p + t
        private double[] m = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        private double[] t = { 0, 0, 0 };

        /// <summary>A new identity.</summary>
        public static Transform Identity => new Transform();

        /// <summary>Makes this transform map a point with coordinates c in one frame to the point with coordinates c in another.</summary>
        public void SetFramePositioning(Frame inFrom, Frame inTo)
        {
            Vector[] aFrom = { inFrom.Vx, inFrom.Vy, inFrom.Vz };
            Vector[] aTo = { inTo.Vx, inTo.Vy, inTo.Vz };
            double[] aTos = { inTo.Po.X, inTo.Po.Y, inTo.Po.Z };
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    m[3 * i + j] = Component(aTo[0], i) * Component(aFrom[0], j) + Component(aTo[1], i) * Component(aFrom[1], j) + Component(aTo[2], i) * Component(aFrom[2], j);
            }
            for (int i = 0; i < 3; i++)
                t[i] = aTos[i] - (m[3 * i] * inFrom.Po.X + m[3 * i + 1] * inFrom.Po.Y + m[3 * i + 2] * inFrom.Po.Z);
        }

        private static double Component(Vector inV, int inIndex) => inIndex == 0 ? inV.x : inIndex == 1 ? inV.y : inV.z;

        internal Vector Apply(Vector inV) => new Vector(m[0] * inV.x + m[1] * inV.y + m[2] * inV.z, m[3] * inV.x + m[4] * inV.y + m[5] * inV.z, m[6] * inV.x + m[7] * inV.y + m[8] * inV.z);

        internal Point Apply(Point inP)
        {
            Vector aV = Apply(new Vector(inP.X, inP.Y, inP.Z));
            return new Point(aV.x + t[0], aV.y + t[1], aV.z + t[2]);
        }

        /// <summary>The transform that applies the right one, then the left one.</summary>
        public static Transform operator *(Transform inLeft, Transform inRight)
        {
            Transform aResult = new Transform();
            for (int j = 0; j < 3; j++)
            {
                Vector aColumn = inLeft.Apply(new Vector(inRight.m[j], inRight.m[3 + j], inRight.m[6 + j]));
                aResult.m[j] = aColumn.x;
                aResult.m[3 + j] = aColumn.y;
                aResult.m[6 + j] = aColumn.z;
            }
            Point aOrigin = inLeft.Apply(new Point(inRight.t[0], inRight.t[1], inRight.t[2]));
            aResult.t = new[] { aOrigin.X, aOrigin.Y, aOrigin.Z };
            return aResult;
        }
    }

    /// <summary>An axis-aligned box's ranges.</summary>
    public struct Extent
    {
        internal Interval x;
        internal Interval y;

        /// <summary>Range along X.</summary>
        public Interval XExtent => x;

        /// <summary>Range along Y.</summary>
        public Interval YExtent => y;

        internal void Include(Point inP)
        {
            x.Include(inP.X);
            y.Include(inP.Y);
        }
    }

    /// <summary>An axis-aligned box.</summary>
    public class Box
    {
        private readonly Extent extent;

        internal Box(Extent inExtent)
        {
            extent = inExtent;
        }

        /// <summary>The box's ranges.</summary>
        public Extent GetExtent() => extent;
    }
}
