/*
 * Checks the PowerNest geometry helpers. The tests turn a planar section into closed 2D outer and
 * inner polygons and reject empty or non-planar sections. They also pick the largest polygon by
 * extent, move polygons by a 2D transform and recognise axis-aligned rectangles. Each test builds
 * its own input and compares the results with hand-worked values.
 */
using System;
using Xunit;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.XK.PowerNest;
using D3 = ZalsaNia.Kernel.G.D3;
using List = ZalsaNia.Kernel.SX.Collections.Generic.List<ZalsaNia.Kernel.G.D2.PointList>;

namespace PowerNest.Tests
{
    public class GeometryHelperTests
    {
        /// <summary>A caller's own section that doesn't lie in a plane.</summary>
        private class WarpedSection : IGeometricSection
        {
            public bool IsEmpty => false;

            public D3.Plane Plane => D3.Plane.OXY;

            public bool IsPlanar(double inLinearTolerance, double inAngularTolerance) => false;
        }

        [Fact]
        public void MakeSectionPolygons_GivesTheOuterAndInnerLoopsInTheSectionPlane()
        {
            // A transform that is not the identity, from the world frame onto another plane's
            // frame, so the call is exercised with a real placement.
            D3.Transform aTransform = new D3.Transform();
            aTransform.SetFramePositioning(D3.Frame.OXYZ, Sections.Plane(5, 6, 7).Frame);
            List aOuter = new List();
            List aInner = new List();

            // Both trailing flags are true here; the repeat call below sets the last one to false
            // and no inner loop comes back, so that flag decides whether holes are collected.
            GeometryHelper.MakeSectionPolygons(1.0E-06, 1.0E-03, Sections.Slot(Sections.Plane(1, 2, 3)), 1.0E-04, 0.01, true, true, aTransform, aOuter, aInner);

            PointList aOuterPoints = Assert.Single(aOuter);
            PointList aHole = Assert.Single(aInner);
            // Equal first and last points: the outer loop is returned closed.
            Assert.Equal(aOuterPoints.GetFirst(), aOuterPoints.GetLast());
            // Both loops have positive signed area by the same measure, so the hole is not wound
            // opposite to the outer loop.
            Assert.True(Sections.SignedArea(aOuterPoints) > 0 && Sections.SignedArea(aHole) > 0);
            Assert.Equal(0.0, aOuterPoints.GetExtent().XMin, 9);
            // The outer extent covers 0.25 × 0.1 = 0.025, checked to four places.
            Assert.Equal(0.25 * 0.1, aOuterPoints.GetExtent().Area, 4);
            Assert.Equal(0.08, aHole.GetExtent().XMin, 6);

            // The same lists are reused and hold exactly one outer and no inner polygon
            // afterwards, so the call empties its outputs before filling them.
            GeometryHelper.MakeSectionPolygons(1.0E-06, 1.0E-03, Sections.Slot(Sections.Plane(1, 2, 3)), 1.0E-04, 0.01, true, false, aTransform, aOuter, aInner);
            Assert.Single(aOuter);
            Assert.Empty(aInner);
        }

        [Fact]
        public void MakeSectionPolygons_RefusesAnEmptyOrNonPlanarSection()
        {
            List aOuter = new List();
            List aInner = new List();

            // xUnit's Throws matches the exact type, so these also require a plain Exception
            // rather than a subclass.
            Exception aEmpty = Assert.Throws<Exception>(() => GeometryHelper.MakeSectionPolygons(1.0E-06, 1.0E-03, Sections.Section(D3.Plane.OXY), 1.0E-04, 0.01, true, true, D3.Transform.Identity, aOuter, aInner));
            Exception aWarped = Assert.Throws<Exception>(() => GeometryHelper.MakeSectionPolygons(1.0E-06, 1.0E-03, new WarpedSection(), 1.0E-04, 0.01, true, true, D3.Transform.Identity, aOuter, aInner));

            Assert.Equal("Nesting section is empty.", aEmpty.Message);
            Assert.Equal("Nesting section is not planar.", aWarped.Message);
        }

        [Fact]
        public void GetBiggestPolygon_GivesTheIndexOfTheLargestExtent()
        {
            // Extents are 1×1, none, 3×1 and 2×1; the 3×1 at index 2 wins, and an empty list
            // yields -1.
            List aPolygons = new List { Sections.Points(0, 0, 1, 0, 1, 1), new PointList(), Sections.Points(0, 0, 3, 0, 3, 1), Sections.Points(0, 0, 2, 0, 2, 1) };

            Assert.Equal(2, GeometryHelper.GetBiggestPolygon(aPolygons));
            Assert.Equal(-1, GeometryHelper.GetBiggestPolygon(new List()));
        }

        [Fact]
        public void TransformPolygons_MovesEveryPoint()
        {
            List aPolygons = new List { Sections.Points(1, 0, 2, 0), Sections.Points(0, 1) };
            Transform aRotation = new Transform();
            // A quarter turn counter-clockwise about the origin maps (2, 0) to (0, 2) and (0, 1)
            // to (-1, 0).
            aRotation.SetRotation(Point.P0, Math.PI / 2);

            // The polygons are changed in place; the same list is read back.
            GeometryHelper.TransformPolygons(aPolygons, aRotation);

            Assert.Equal(2.0, aPolygons[0][1].Y, 12);
            Assert.Equal(0.0, aPolygons[0][1].X, 12);
            Assert.Equal(-1.0, aPolygons[1][0].X, 12);
        }

        [Fact]
        public void IsRectangularPolygon_TellsAxisAlignedRectanglesWithTheirLengths()
        {
            double aLength, aWidth;

            Assert.True(GeometryHelper.IsRectangularPolygon(1.0E-06, 1.0E-03, Sections.Points(0, 0, 3, 0, 3, 2, 0, 2, 0, 0), out aLength, out aWidth));
            Assert.Equal((3.0, 2.0), (aLength, aWidth));
            // The same rectangle, traced up from the origin and then left, still gives 3 by 2.
            Assert.True(GeometryHelper.IsRectangularPolygon(1.0E-06, 1.0E-03, Sections.Points(0, 0, 0, 2, -3, 2, -3, 0, 0, 0), out aLength, out aWidth));
            Assert.Equal((3.0, 2.0), (aLength, aWidth));

            // Bottom edge of 2 with slanted sides: a parallelogram, refused.
            Assert.False(GeometryHelper.IsRectangularPolygon(1.0E-06, 1.0E-03, Sections.Points(0, 0, 2, 0, 3, 1, 1, 1, 0, 0), out aLength, out aWidth));
            // Last point (0, 1) differs from the first, so this open outline is refused although
            // its points lie on a rectangle.
            Assert.False(GeometryHelper.IsRectangularPolygon(1.0E-06, 1.0E-03, Sections.Points(0, 0, 3, 0, 3, 2, 0, 2, 0, 1), out aLength, out aWidth));
        }
    }
}
