// Stand-in for the CAD system's kernel (ZalsaNia.Kernel.G.D2.Curves: lines, circular arcs and
// profiles of the plane), which can't be had here: only the members that PowerNest (src/) uses.
// The README names it.
using System;
using System.Linq;
using ZalsaNia.Kernel.TX.Items;
using Version = ZalsaNia.Kernel.SX.Version;

namespace ZalsaNia.Kernel.G.D2.Curves
{
    /// <summary>Kinds of curves.</summary>
    public enum CurveGeometryType
    {
        /// <summary>A straight line.</summary>
        Line,
        /// <summary>A circular arc.</summary>
        Circle
    }

    /// <summary>A curve of the plane, with a parameter running from 0 at its start to 1 at its end.</summary>
    public abstract class Curve
    {
        /// <summary>Start point.</summary>
        public Point Ps => PointAt(0.0);

        /// <summary>End point.</summary>
        public Point Pe => PointAt(1.0);

        /// <summary>Kind of the curve.</summary>
        public abstract CurveGeometryType GeometryType { get; }

        internal abstract Point PointAt(double inT);

        /// <summary>The n-th derivative at a parameter.</summary>
        public abstract Vector GetDerivative(int inOrder, double inT);

        /// <summary>True when the curve is straight within the tolerance.</summary>
        public abstract bool IsLinear(double inTolerance);

        /// <summary>A copy.</summary>
        public abstract Curve Clone();

        internal abstract double Length { get; }

        /// <summary>The unit tangent at a parameter.</summary>
        public UnitVector GetTangent(double inT)
        {
            Vector aDerivative = GetDerivative(1, inT);
            return new UnitVector(aDerivative.X, aDerivative.Y);
        }

        /// <summary>The point of the curve farthest along a direction, and its parameter.</summary>
        public Point GetExtremum(UnitVector inDirection, bool inIsMinimum, bool inIsStrict, ref double ioT)
        {
            double aBest = double.NegativeInfinity;
            foreach (double aT in Candidates(inDirection))
            {
                Point aPoint = PointAt(aT);
                double aValue = aPoint.X * inDirection.X + aPoint.Y * inDirection.Y;
                if (aValue > aBest)
                {
                    aBest = aValue;
                    ioT = aT;
                }
            }
            return PointAt(ioT);
        }

        internal virtual double[] Candidates(UnitVector inDirection) => new[] { 0.0, 1.0 };
    }

    /// <summary>A straight segment.</summary>
    public class LineCurve : Curve
    {
        private readonly Point start;
        private readonly Point end;

        /// <summary>The segment from one point to another.</summary>
        public LineCurve(Point inPs, Point inPe)
        {
            start = inPs;
            end = inPe;
        }

        /// <inheritdoc/>
        public override CurveGeometryType GeometryType => CurveGeometryType.Line;

        internal override Point PointAt(double inT) => new Point(start.X + inT * (end.X - start.X), start.Y + inT * (end.Y - start.Y));

        /// <inheritdoc/>
        public override Vector GetDerivative(int inOrder, double inT) => inOrder == 1 ? new Vector(start, end) : new Vector(0.0, 0.0);

        /// <inheritdoc/>
        public override bool IsLinear(double inTolerance) => true;

        /// <inheritdoc/>
        public override Curve Clone() => new LineCurve(start, end);

        internal override double Length => new Vector(start, end).Norm;
    }

    /// <summary>A circular arc, running counter-clockwise from its start angle to its end angle.</summary>
    public class CircleCurve : Curve
    {
        internal readonly Point centre;
        internal readonly double radius;
        internal readonly double startAngle;
        internal readonly double sweep;

        /// <summary>The arc of a circle between two angles (radians; the end angle above the start angle).</summary>
        public CircleCurve(Point inCentre, double inRadius, double inStartAngle, double inEndAngle)
        {
            centre = inCentre;
            radius = inRadius;
            startAngle = inStartAngle;
            sweep = inEndAngle - inStartAngle;
        }

        /// <inheritdoc/>
        public override CurveGeometryType GeometryType => CurveGeometryType.Circle;

        internal override Point PointAt(double inT)
        {
            double aAngle = startAngle + inT * sweep;
            return new Point(centre.X + radius * Math.Cos(aAngle), centre.Y + radius * Math.Sin(aAngle));
        }

        /// <inheritdoc/>
        public override Vector GetDerivative(int inOrder, double inT)
        {
            double aAngle = startAngle + inT * sweep + inOrder * Math.PI / 2.0;
            double aScale = radius * Math.Pow(sweep, inOrder);
            return new Vector(aScale * Math.Cos(aAngle), aScale * Math.Sin(aAngle));
        }

        /// <inheritdoc/>
        public override bool IsLinear(double inTolerance) => false;

        /// <inheritdoc/>
        public override Curve Clone() => new CircleCurve(centre, radius, startAngle, startAngle + sweep);

        internal override double Length => radius * sweep;

        internal override double[] Candidates(UnitVector inDirection)
        {
            double aT = (Math.Atan2(inDirection.Y, inDirection.X) - startAngle) / (2.0 * Math.PI);
            aT = (aT - Math.Floor(aT)) * 2.0 * Math.PI / sweep;
            return aT <= 1.0 ? new[] { 0.0, 1.0, aT } : base.Candidates(inDirection);
        }
    }

    /// <summary>A curve with its sense of travel.</summary>
    public class OrientedCurve
    {
        internal OrientedCurve(Curve inCurve, bool inIsReversed)
        {
            Curve = inCurve;
            IsReversed = inIsReversed;
        }

        /// <summary>The curve.</summary>
        public Curve Curve { get; }

        /// <summary>True when the curve is run from its end to its start.</summary>
        public bool IsReversed { get; }

        internal Point Start => IsReversed ? Curve.Pe : Curve.Ps;

        internal Point End => IsReversed ? Curve.Ps : Curve.Pe;

        /// <summary>Signed area swept from the origin: positive counter-clockwise, arcs counted exactly.</summary>
        internal double SignedArea
        {
            get
            {
                double aArea = (Start.X * End.Y - End.X * Start.Y) / 2.0;
                if (Curve is CircleCurve aArc)
                {
                    double aSegment = aArc.radius * aArc.radius * (aArc.sweep - Math.Sin(aArc.sweep)) / 2.0;
                    aArea += IsReversed ? -aSegment : aSegment;
                }
                return aArea;
            }
        }

        /// <summary>Adds the points of the curve, in its sense, to a list (its start only when the list is empty).</summary>
        internal void AddPoints(double inLinearTolerance, double? inAngularTolerance, PointList ioPoints)
        {
            int aCount = Curve is CircleCurve aArc ? Arcs.StepCount(aArc.radius, aArc.sweep, inLinearTolerance, inAngularTolerance) : 1;
            for (int i = ioPoints.Count == 0 ? 0 : 1; i <= aCount; i++)
                ioPoints.Add(Curve.PointAt(IsReversed ? 1.0 - (double)i / aCount : (double)i / aCount));
        }
    }

    /// <summary>A labelled segment of a profile.</summary>
    public class GeometricSegment : OrientedCurve
    {
        /// <summary>The segment of a curve, run in its sense or against it.</summary>
        public GeometricSegment(Curve inCurve, bool inIsReversed) : base(inCurve, inIsReversed)
        {
        }

        /// <summary>Label of the segment.</summary>
        public ItemLabel Label { get; set; }
    }

    /// <summary>A chain of segments.</summary>
    public class GeometricProfile
    {
        private readonly SX.Collections.Generic.List<OrientedCurve> segments = new SX.Collections.Generic.List<OrientedCurve>();

        /// <summary>True when the profile is a closed loop.</summary>
        public bool IsPeriodic { get; set; }

        /// <summary>Label of the profile.</summary>
        public ItemLabel Label { get; set; }

        /// <summary>Number of segments.</summary>
        public int SegmentCount => segments.Count;

        /// <summary>Appends a segment, with the labels of its start and end.</summary>
        public void Add(GeometricSegment inSegment, ItemLabel inStartLabel, ItemLabel inEndLabel)
        {
            segments.Add(inSegment);
        }

        /// <summary>A segment with its sense of travel.</summary>
        public OrientedCurve GetOrientedCurve(int inIndex) => segments[inIndex];

        /// <summary>Runs the profile the other way.</summary>
        public void Reverse()
        {
            segments.Reverse();
            for (int i = 0; i < segments.Count; i++)
                segments[i] = new GeometricSegment(segments[i].Curve, !segments[i].IsReversed);
        }

        /// <summary>The profile as a polyline, arcs kept within the tolerances; for a closed profile the last point is the first.</summary>
        public void MakePoints(double inLinearTolerance, double? inAngularTolerance, PointList outPoints)
        {
            outPoints.Clear();
            foreach (OrientedCurve aSegment in segments)
                aSegment.AddPoints(inLinearTolerance, inAngularTolerance, outPoints);
        }

        internal double SignedArea => segments.Sum(aSegment => aSegment.SignedArea);

        internal double Length => segments.Sum(aSegment => aSegment.Curve.Length);

        /// <summary>True when the closed profile runs clockwise.</summary>
        public bool FindIfIsClockWise() => SignedArea < 0.0;
    }

    /// <summary>Approximates curves by lines and arcs.</summary>
    public class CurveApproximationBiarcsMaker
    {
        /// <summary>Maker for a version.</summary>
        public CurveApproximationBiarcsMaker(Version inVersion)
        {
        }

        /// <summary>Largest distance from the curve.</summary>
        public double LinearTolerance { get; set; }

        /// <summary>Largest angle between tangents.</summary>
        public double AngularTolerance { get; set; }

        /// <summary>Largest radius of an arc; none when null.</summary>
        public double? MaximumRadius { get; set; }

        /// <summary>
        /// Approximates a curve by arcs. This stand-in has only lines and arcs, which PowerNest never hands
        /// to it (it copies them as they are), so there is no other curve to approximate.
        /// </summary>
        public void MakeApproximation(Curve inCurve, GeometricProfile outProfile)
        {
            throw new NotSupportedException("The kernel stand-in has no curve other than lines and arcs to approximate.");
        }
    }
}

namespace ZalsaNia.Kernel.G.D2.Curves.Thicken
{
    /// <summary>How a planar sheet is thickened; null for a sheet with no thickness.</summary>
    public class ThickenParameters
    {
    }
}
