/*
 * Checks that NestingSectionPolygonizationMaker turns a slot section into closed counter-clockwise
 * point lists and reports the section's area, perimeter and extent. Each test starts from the same
 * maker, changes at most one setting (geometry type, holes, reference plane or section), calls
 * Polygonize, then reads the outer and hole polygons. For the geometry type, the arc points are
 * measured against the true circle radii to see which side of each curve the polygon runs on.
 */
using System;
using Xunit;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.XK.PowerNest;
using D3 = ZalsaNia.Kernel.G.D3;

namespace PowerNest.Tests
{
    public class PolygonizationTests
    {
        private static NestingSectionPolygonizationMaker Maker(PolygonizationGeometryType inType)
        {
            // Each test gets its own maker on the slot in the vertical plane at (1, 2, 3), so one
            // test's settings never carry into another.
            return new NestingSectionPolygonizationMaker(ZalsaNia.Kernel.SX.Version.Current, 1.0E-06, 1.0E-03)
            {
                Section = Sections.Slot(Sections.Plane(1, 2, 3)),
                GeometryType = inType,
                LinearPolygonizationTolerance = 1.0E-03,
                AngularPolygonizationTolerance = 0.3
            };
        }

        /// <summary>
        /// Distance from a polygon point to an arc's centre, used to tell whether the point lies
        /// outside or inside the arc.
        /// </summary>
        private static double Radius(Point inP, double inX, double inY) => Math.Sqrt((inP.X - inX) * (inP.X - inX) + (inP.Y - inY) * (inP.Y - inY));

        [Theory]
        [InlineData(PolygonizationGeometryType.Part)]
        [InlineData(PolygonizationGeometryType.Support)]
        public void Polygonize_GivesClosedCounterClockwisePolygons_ArcsOnTheSideOfTheGeometryType(PolygonizationGeometryType inType)
        {
            NestingSectionPolygonizationMaker aMaker = Maker(inType);
            aMaker.Polygonize();

            // The expected values are those of the exact curves: the 0.2 x 0.1 bar plus a half
            // disc of radius 0.05 minus a hole of radius 0.02; the perimeter is 0.2 + 0.1 + 0.2
            // plus the half circle and the hole's circumference.
            Assert.Equal(0.2 * 0.1 + Math.PI * 0.05 * 0.05 / 2 - Math.PI * 0.02 * 0.02, aMaker.Area, 9);
            Assert.Equal(0.5 + Math.PI * 0.05 + 2 * Math.PI * 0.02, aMaker.Perimeter, 9);
            // With no reference plane the points stay in the section's own plane, so the box runs
            // from (0, 0) to (0.25, 0.1), the arc's far point being at 0.2 + 0.05.
            Assert.Equal(0.0, aMaker.Extent.XMin, 9);
            Assert.Equal(0.0, aMaker.Extent.YMin, 9);
            Assert.Equal(0.25 * 0.1, aMaker.Extent.Area, 9);

            PointList aOuter = Assert.Single(aMaker.ExternalPointsList);
            PointList aHole = Assert.Single(aMaker.InternalPointsList);
            foreach (PointList aPolygon in new[] { aOuter, aHole })
            {
                Assert.Equal(aPolygon.GetFirst(), aPolygon.GetLast());
                // The shoelace area is positive only for counter-clockwise order, and the hole is
                // expected counter-clockwise too.
                Assert.True(Sections.SignedArea(aPolygon) > 0);
            }

            // A Part keeps its material whole: convex arcs polygonized outside the circle, holes inside; a Support the other way round.
            double aOuterArc = 0.0, aHoleMax = 0.0, aHoleMin = 1.0;
            foreach (Point aP in aOuter)
            {
                // Only arc points lie beyond x = 0.2; the small tolerance keeps the arc's two end
                // points on the bar out.
                if (aP.X > 0.2 + 1.0E-9)
                    aOuterArc = Math.Max(aOuterArc, Radius(aP, 0.2, 0.05));
            }
            foreach (Point aP in aHole)
            {
                aHoleMax = Math.Max(aHoleMax, Radius(aP, 0.1, 0.05));
                aHoleMin = Math.Min(aHoleMin, Radius(aP, 0.1, 0.05));
            }
            if (inType == PolygonizationGeometryType.Part)
            {
                // Part: some outer arc point lies beyond radius 0.05, and no hole point lies
                // beyond 0.02.
                Assert.True(aOuterArc > 0.05 + 1.0E-6);
                Assert.True(aHoleMax <= 0.02 + 1.0E-9);
            }
            else
            {
                // Support: no outer arc point lies beyond 0.05, no hole point lies within 0.02,
                // and some lie beyond it.
                Assert.True(aOuterArc <= 0.05 + 1.0E-9);
                Assert.True(aHoleMin >= 0.02 - 1.0E-9 && aHoleMax > 0.02 + 1.0E-6);
            }
        }

        [Fact]
        public void Polygonize_WithoutHoles_GivesNoInternalPolygon()
        {
            NestingSectionPolygonizationMaker aMaker = Maker(PolygonizationGeometryType.Part);
            // With holes off, only the outer polygon comes back.
            aMaker.WantsHoles = false;
            aMaker.Polygonize();

            Assert.Single(aMaker.ExternalPointsList);
            Assert.Empty(aMaker.InternalPointsList);
        }

        [Fact]
        public void Polygonize_InAReferencePlane_ExpressesThePointsInThatPlane()
        {
            NestingSectionPolygonizationMaker aMaker = Maker(PolygonizationGeometryType.Part);
            // This plane's origin is (1, 0, 0), and it has the same axes as the section's plane.
            aMaker.ReferencePlane = Sections.Plane(1, 0, 0);
            aMaker.Polygonize();

            // The section's plane lies 2 along its X axis and 3 along its Y axis from the reference plane.
            Point aFirst = aMaker.ExternalPointsList[0].GetFirst();
            // The outline starts at the section's (0, 0), which lies 2 along X and 3 along Y from
            // the reference origin, so it lands at (2, 3).
            Assert.Equal(2.0, aFirst.X, 9);
            Assert.Equal(3.0, aFirst.Y, 9);
            Assert.Equal(2.0, aMaker.ExternalPointsList[0].GetExtent().XMin, 9);
        }

        [Fact]
        public void Polygonize_WithoutSection_Throws()
        {
            NestingSectionPolygonizationMaker aMaker = Maker(PolygonizationGeometryType.Part);
            aMaker.Section = null;

            Assert.Throws<Exception>(() => aMaker.Polygonize());
        }
    }
}
