// Stand-in for the CAD system's kernel (ZalsaNia.Kernel.G and G.D2, plane geometry), which can't
// be had here: only the members that PowerNest (src/) uses. The README names it.
using System;

namespace ZalsaNia.Kernel.G
{
    /// <summary>A closed range of values.</summary>
    public struct Interval
    {
        internal double min;
        internal double max;

        internal static Interval Empty => new Interval { min = double.PositiveInfinity, max = double.NegativeInfinity };

        internal void Include(double inValue)
        {
            min = Math.Min(min, inValue);
            max = Math.Max(max, inValue);
        }
    }

    internal static class Arcs
    {
        /// <summary>The number of even steps of an arc: none larger than the angular tolerance, each chord within the linear one.</summary>
        internal static int StepCount(double inRadius, double inSweep, double inLinearTolerance, double? inAngularTolerance)
        {
            double aStep = inLinearTolerance < inRadius ? 2.0 * Math.Acos(1.0 - inLinearTolerance / inRadius) : Math.PI / 2.0;
            if (inAngularTolerance is double aAngular && aAngular > 0.0)
                aStep = Math.Min(aStep, aAngular);
            return Math.Max(1, (int)Math.Ceiling(inSweep / Math.Min(aStep, Math.PI / 2.0) - 1.0E-9));
        }
    }
}

namespace ZalsaNia.Kernel.G.D2
{
    /// <summary>A point of the plane.</summary>
    public struct Point
    {
        /// <summary>The point (x, y).</summary>
        public Point(double inX, double inY)
        {
            X = inX;
            Y = inY;
        }

        /// <summary>Abscissa.</summary>
        public double X { get; private set; }

        /// <summary>Ordinate.</summary>
        public double Y { get; private set; }

        /// <summary>The origin.</summary>
        public static Point P0 => new Point(0.0, 0.0);

        /// <summary>Moves the point by the transform.</summary>
        public void Transform(Transform inTransform)
        {
            this = inTransform.Apply(this);
        }

        /// <summary>True when the points are nearer than the tolerance.</summary>
        public bool CoincidesWith(Point inOther, double inTolerance)
        {
            return new Vector(this, inOther).Norm <= inTolerance;
        }

        /// <summary>Sum of the coordinates.</summary>
        public static Point operator +(Point inA, Point inB) => new Point(inA.X + inB.X, inA.Y + inB.Y);

        /// <summary>Coordinates divided by a number.</summary>
        public static Point operator /(Point inA, double inDivisor) => new Point(inA.X / inDivisor, inA.Y / inDivisor);

        /// <summary>The point moved by the vector.</summary>
        public static Point operator +(Point inA, Vector inV) => new Point(inA.X + inV.X, inA.Y + inV.Y);
    }

    /// <summary>A vector of the plane.</summary>
    public struct Vector
    {
        internal Vector(double inX, double inY)
        {
            X = inX;
            Y = inY;
        }

        /// <summary>The vector from one point to another.</summary>
        public Vector(Point inFrom, Point inTo) : this(inTo.X - inFrom.X, inTo.Y - inFrom.Y)
        {
        }

        /// <summary>X component.</summary>
        public double X { get; }

        /// <summary>Y component.</summary>
        public double Y { get; }

        /// <summary>Length.</summary>
        public double Norm => Math.Sqrt(X * X + Y * Y);

        private double AngleTo(Vector inOther) => Math.Atan2(Math.Abs(X * inOther.Y - Y * inOther.X), X * inOther.X + Y * inOther.Y);

        /// <summary>True when the vectors are parallel within the angle, in the same sense when asked.</summary>
        public bool IsParallelTo(Vector inOther, bool inSameSense, double inAngularTolerance)
        {
            double aAngle = AngleTo(inOther);
            return aAngle <= inAngularTolerance || (!inSameSense && Math.PI - aAngle <= inAngularTolerance);
        }

        /// <summary>True when the vectors are perpendicular within the angle.</summary>
        public bool IsOrthoTo(Vector inOther, double inAngularTolerance)
        {
            return Math.Abs(AngleTo(inOther) - Math.PI / 2.0) <= inAngularTolerance;
        }
    }

    /// <summary>A vector of length one.</summary>
    public class UnitVector
    {
        internal UnitVector(double inX, double inY)
        {
            double aNorm = Math.Sqrt(inX * inX + inY * inY);
            X = inX / aNorm;
            Y = inY / aNorm;
        }

        /// <summary>The direction from one point to another.</summary>
        public UnitVector(Point inFrom, Point inTo) : this(inTo.X - inFrom.X, inTo.Y - inFrom.Y)
        {
        }

        /// <summary>X component.</summary>
        public double X { get; }

        /// <summary>Y component.</summary>
        public double Y { get; }

        /// <summary>The X axis.</summary>
        public static UnitVector VX { get; } = new UnitVector(1.0, 0.0);

        /// <summary>The Y axis.</summary>
        public static UnitVector VY { get; } = new UnitVector(0.0, 1.0);

        /// <summary>The same direction as a vector.</summary>
        public static implicit operator Vector(UnitVector inV) => new Vector(inV.X, inV.Y);

        /// <summary>The unit vector scaled.</summary>
        public static Vector operator *(double inScale, UnitVector inV) => new Vector(inScale * inV.X, inScale * inV.Y);
    }

    /// <summary>An affine transform of the plane.</summary>
    public class Transform
    {
        // x' = a x + b y + c ; y' = d x + e y + f
        private double a = 1.0, b, c, d, e = 1.0, f;

        /// <summary>A new identity.</summary>
        public static Transform Identity => new Transform();

        /// <summary>Makes this transform the translation by the vector.</summary>
        public void SetTranslation(Vector inVector)
        {
            a = 1.0; b = 0.0; c = inVector.X;
            d = 0.0; e = 1.0; f = inVector.Y;
        }

        /// <summary>Makes this transform the rotation about a centre by an angle (radians, counter-clockwise).</summary>
        public void SetRotation(Point inCentre, double inAngle)
        {
            double aCos = Math.Cos(inAngle);
            double aSin = Math.Sin(inAngle);
            a = aCos; b = -aSin; c = inCentre.X - aCos * inCentre.X + aSin * inCentre.Y;
            d = aSin; e = aCos; f = inCentre.Y - aSin * inCentre.X - aCos * inCentre.Y;
        }

        internal Point Apply(Point inP) => new Point(a * inP.X + b * inP.Y + c, d * inP.X + e * inP.Y + f);

        /// <summary>The transform that applies the right one, then the left one.</summary>
        public static Transform operator *(Transform inLeft, Transform inRight)
        {
            return new Transform
            {
                a = inLeft.a * inRight.a + inLeft.b * inRight.d,
                b = inLeft.a * inRight.b + inLeft.b * inRight.e,
                c = inLeft.a * inRight.c + inLeft.b * inRight.f + inLeft.c,
                d = inLeft.d * inRight.a + inLeft.e * inRight.d,
                e = inLeft.d * inRight.b + inLeft.e * inRight.e,
                f = inLeft.d * inRight.c + inLeft.e * inRight.f + inLeft.f
            };
        }
    }

    /// <summary>An axis-aligned rectangle.</summary>
    public struct Extent
    {
        private Interval x;
        private Interval y;

        /// <summary>The rectangle of the ranges of a 3D extent.</summary>
        public Extent(Interval inXExtent, Interval inYExtent)
        {
            x = inXExtent;
            y = inYExtent;
        }

        /// <summary>The empty extent.</summary>
        public static Extent Empty => new Extent(Interval.Empty, Interval.Empty);

        /// <summary>Lowest abscissa.</summary>
        public double XMin => x.min;

        /// <summary>Lowest ordinate.</summary>
        public double YMin => y.min;

        /// <summary>Area; zero when empty.</summary>
        public double Area => x.max < x.min ? 0.0 : (x.max - x.min) * (y.max - y.min);

        internal void Include(Point inP)
        {
            x.Include(inP.X);
            y.Include(inP.Y);
        }
    }

    /// <summary>A list of points.</summary>
    public class PointList : SX.Collections.Generic.List<Point>
    {
        /// <summary>An empty list.</summary>
        public PointList()
        {
        }

        /// <summary>An empty list with room for a number of points.</summary>
        public PointList(int inCapacity) : base(inCapacity)
        {
        }

        /// <summary>Replaces the point at an index.</summary>
        public void ReplaceAt(int inIndex, Point inPoint) => this[inIndex] = inPoint;

        /// <summary>Replaces the last point.</summary>
        public void ReplaceLast(Point inPoint) => this[Count - 1] = inPoint;

        /// <summary>The first point.</summary>
        public Point GetFirst() => this[0];

        /// <summary>The last point.</summary>
        public Point GetLast() => this[Count - 1];

        /// <summary>The extent of the points.</summary>
        public Extent GetExtent()
        {
            Extent aExtent = Extent.Empty;
            foreach (Point aPoint in this)
                aExtent.Include(aPoint);
            return aExtent;
        }
    }
}
