/*
 * Builds the planar sections and point lists the tests hand to PowerNest, all in plane
 * coordinates. Curves become a profile, profiles on one plane form a section, and point lists are
 * read back with a shoelace area. Polygons and rectangles are closed by a last line back to their
 * first point.
 */
using System;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D2.Curves;
using D3 = ZalsaNia.Kernel.G.D3;

namespace PowerNest.Tests
{
    /// <summary>Sections and profiles built as the CAD system hands them to PowerNest.</summary>
    internal static class Sections
    {
        internal static D3.Plane Plane(double inX, double inY, double inZ)
        {
            // A vertical plane: its X axis along the world Y, its Y axis along the world Z.
            D3.Point aOrigin = new D3.Point(inX, inY, inZ);
            return new D3.Plane(new D3.Frame(aOrigin, new D3.UnitVector(aOrigin, new D3.Point(inX, inY + 1, inZ)), new D3.UnitVector(aOrigin, new D3.Point(inX, inY, inZ + 1))));
        }

        internal static GeometricProfile Profile(params Curve[] inCurves)
        {
            GeometricProfile aProfile = new GeometricProfile();
            // Curves become segments in the order given, so callers pass them end to end.
            foreach (Curve aCurve in inCurves)
                aProfile.Add(new GeometricSegment(aCurve, false), null, null);
            return aProfile;
        }

        internal static GeometricProfile Polygon(params double[] inXY)
        {
            // One line per (x, y) pair; a trailing odd value is dropped by the integer division.
            Curve[] aLines = new Curve[inXY.Length / 2];
            for (int i = 0; i < aLines.Length; i++)
            {
                int j = (i + 1) % aLines.Length;
                aLines[i] = new LineCurve(new Point(inXY[2 * i], inXY[2 * i + 1]), new Point(inXY[2 * j], inXY[2 * j + 1]));
            }
            return Profile(aLines);
        }

        /// <summary>
        /// Corners in counter-clockwise order, starting at the low corner.
        /// </summary>
        internal static GeometricProfile Rectangle(double inX0, double inY0, double inX1, double inY1) => Polygon(inX0, inY0, inX1, inY0, inX1, inY1, inX0, inY1);

        /// <summary>
        /// A full turn, from angle 0 to 2π.
        /// </summary>
        internal static GeometricProfile Circle(double inX, double inY, double inRadius) => Profile(new CircleCurve(new Point(inX, inY), inRadius, 0.0, 2.0 * Math.PI));

        internal static D3.Curves.PlanarGeometricSection Section(D3.Plane inPlane, params GeometricProfile[] inProfiles)
        {
            D3.Curves.PlanarGeometricSection aSection = new D3.Curves.PlanarGeometricSection(inPlane);
            foreach (GeometricProfile aProfile in inProfiles)
                aSection.Add(aProfile);
            return aSection;
        }

        /// <summary>A 0.2 x 0.1 bar with a half-round right end (radius 0.05) and a hole of radius 0.02 at (0.1, 0.05).</summary>
        internal static D3.Curves.PlanarGeometricSection Slot(D3.Plane inPlane)
        {
            // The outline runs along the bottom, round the arc from (0.2, 0) to (0.2, 0.1), back
            // along the top to (0, 0.1) and down to the start; the circle is a separate profile.
            return Section(inPlane,
                Profile(new LineCurve(new Point(0, 0), new Point(0.2, 0)),
                        new CircleCurve(new Point(0.2, 0.05), 0.05, -Math.PI / 2, Math.PI / 2),
                        new LineCurve(new Point(0.2, 0.1), new Point(0, 0.1)),
                        new LineCurve(new Point(0, 0.1), new Point(0, 0))),
                Circle(0.1, 0.05, 0.02));
        }

        internal static PointList Points(params double[] inXY)
        {
            PointList aPoints = new PointList();
            // Values are read in pairs, and the list is not closed, so callers repeat the first
            // point at the end.
            for (int i = 0; i < inXY.Length; i += 2)
                aPoints.Add(new Point(inXY[i], inXY[i + 1]));
            return aPoints;
        }

        internal static double SignedArea(PointList inPoints)
        {
            double aArea = 0.0;
            // Shoelace sum over consecutive points with no wrap-around term, so the list must
            // already end on its first point. Unit square (0,0), (1,0), (1,1), (0,1), (0,0): terms
            // 0 + 1 + 1 + 0 = 2, area 1; clockwise order gives -1.
            for (int i = 1; i < inPoints.Count; i++)
                aArea += inPoints[i - 1].X * inPoints[i].Y - inPoints[i].X * inPoints[i - 1].Y;
            return aArea / 2.0;
        }
    }
}
