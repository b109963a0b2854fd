// Stand-in for the CAD system's kernel (ZalsaNia.Kernel.G.D3.Curves: curves and planar sections of
// space), which can't be had here: only the members that PowerNest (src/) uses, and the
// constructors a caller needs to build its input. The README names it.
using System;
using ZalsaNia.Kernel.G.D2.Curves;
using ZalsaNia.Kernel.SX.Collections;

namespace ZalsaNia.Kernel.G.D3.Curves
{
    /// <summary>A section: profiles of space.</summary>
    public interface IGeometricSection
    {
        /// <summary>True when the section has no profile.</summary>
        bool IsEmpty { get; }

        /// <summary>Plane of the section.</summary>
        Plane Plane { get; }

        /// <summary>True when the section lies in one plane within the tolerances.</summary>
        bool IsPlanar(double inLinearTolerance, double inAngularTolerance);
    }

    /// <summary>A section whose profiles lie in one plane.</summary>
    public class PlanarGeometricSection : IGeometricSection
    {
        private readonly SX.Collections.Generic.List<PlanarGeometricProfile> profiles = new SX.Collections.Generic.List<PlanarGeometricProfile>();

        /// <summary>An empty section in a plane.</summary>
        public PlanarGeometricSection(Plane inPlane)
        {
            Plane = inPlane;
        }

        /// <inheritdoc/>
        public Plane Plane { get; }

        /// <inheritdoc/>
        public bool IsEmpty => profiles.Count == 0;

        /// <inheritdoc/>
        public bool IsPlanar(double inLinearTolerance, double inAngularTolerance) => true;

        /// <summary>Number of profiles.</summary>
        public int ProfileCount => profiles.Count;

        /// <summary>A profile.</summary>
        public PlanarGeometricProfile GetProfile(int inIndex) => profiles[inIndex];

        /// <summary>Adds a profile given by its 2D coordinates in the plane's frame.</summary>
        public void Add(GeometricProfile inProfile)
        {
            profiles.Add(new PlanarGeometricProfile(inProfile));
        }
    }

    /// <summary>A profile lying in a plane, with a parameter running along its length.</summary>
    public class PlanarGeometricProfile
    {
        internal PlanarGeometricProfile(GeometricProfile inProfile2D)
        {
            Profile2D = inProfile2D;
        }

        /// <summary>The profile in the plane's frame.</summary>
        public GeometricProfile Profile2D { get; }

        /// <summary>Number of segments.</summary>
        public int SegmentCount => Profile2D.SegmentCount;

        /// <summary>Start parameter.</summary>
        public double Ts => 0.0;

        /// <summary>End parameter: the profile's length.</summary>
        public double Te => Profile2D.Length;

        /// <summary>Length between two parameters.</summary>
        public double GetLength(double inTs, double inTe) => inTe - inTs;

        /// <summary>True when the profile ends where it starts, within the tolerance.</summary>
        public bool IsClosed(double inTolerance)
        {
            return SegmentCount > 0 && Profile2D.GetOrientedCurve(0).Start.CoincidesWith(Profile2D.GetOrientedCurve(SegmentCount - 1).End, inTolerance);
        }
    }

    /// <summary>A curve of space.</summary>
    public abstract class Curve
    {
        /// <summary>Start point.</summary>
        public abstract Point Ps { get; }

        /// <summary>End point.</summary>
        public abstract Point Pe { get; }

        /// <summary>Middle point.</summary>
        public abstract Point Pm { get; }

        /// <summary>True when the curve ends where it starts, within the tolerance.</summary>
        public bool IsClosed(double inTolerance)
        {
            Vector aV = new Vector(Ps, Pe);
            return Math.Sqrt(aV * aV) <= inTolerance;
        }

        internal abstract Vector TangentAtMiddle { get; }

        internal abstract void AddTo(ref Extent ioExtent);
    }

    /// <summary>A straight segment of space.</summary>
    public class LineCurve : Curve
    {
        private readonly Point start;
        private readonly Point end;

        internal LineCurve(Point inPs, Point inPe)
        {
            start = inPs;
            end = inPe;
        }

        /// <inheritdoc/>
        public override Point Ps => start;

        /// <inheritdoc/>
        public override Point Pe => end;

        /// <inheritdoc/>
        public override Point Pm => start.Offset(0.5, new Vector(start, end));

        internal override Vector TangentAtMiddle => new Vector(start, end);

        internal override void AddTo(ref Extent ioExtent)
        {
            ioExtent.Include(start);
            ioExtent.Include(end);
        }
    }

    /// <summary>A circular arc of space, running counter-clockwise about its frame's Z axis from its X axis.</summary>
    public class CircleCurve : Curve
    {
        internal readonly double sweep;

        internal CircleCurve(Frame inFrame, double inRadius, double inSweep)
        {
            Frame = inFrame;
            Radius = inRadius;
            sweep = inSweep;
        }

        /// <summary>Frame of the circle, at its centre.</summary>
        public Frame Frame { get; }

        /// <summary>Radius.</summary>
        public double Radius { get; }

        private Point At(double inAngle) => Frame.ToGlobal(Radius * Math.Cos(inAngle), Radius * Math.Sin(inAngle));

        /// <inheritdoc/>
        public override Point Ps => At(0.0);

        /// <inheritdoc/>
        public override Point Pe => At(sweep);

        /// <inheritdoc/>
        public override Point Pm => At(sweep / 2.0);

        internal override Vector TangentAtMiddle => Frame.Vz.Cross(new Vector(Frame.Po, Pm));

        /// <summary>Points from Ps to Pe at one even angle step, no larger than the angular tolerance, each chord within the linear one; their angles as parameters.</summary>
        public void MakePoints(double inLinearTolerance, double inAngularTolerance, PointList outPoints, DoubleList outParameters)
        {
            int aCount = Arcs.StepCount(Radius, sweep, inLinearTolerance, inAngularTolerance);
            for (int i = 0; i <= aCount; i++)
            {
                outPoints.Add(At(sweep * i / aCount));
                outParameters.Add(sweep * i / aCount);
            }
        }

        internal override void AddTo(ref Extent ioExtent)
        {
            ioExtent.Include(Ps);
            ioExtent.Include(Pe);
            // Where the arc turns along X or Y: the angles at which that coordinate is extreme.
            foreach (double aCritical in new[] { Math.Atan2(Frame.Vy.x, Frame.Vx.x), Math.Atan2(Frame.Vy.y, Frame.Vx.y) })
            {
                for (int k = 0; k < 2; k++)
                {
                    double aAngle = aCritical + k * Math.PI;
                    aAngle -= 2.0 * Math.PI * Math.Floor(aAngle / (2.0 * Math.PI));
                    if (aAngle <= sweep)
                        ioExtent.Include(At(aAngle));
                }
            }
        }
    }

    /// <summary>A list of curves.</summary>
    public class CurveList : SX.Collections.Generic.List<Curve>
    {
        /// <summary>An empty list with room for a number of curves.</summary>
        public CurveList(int inCapacity) : base(inCapacity)
        {
        }
    }
}
