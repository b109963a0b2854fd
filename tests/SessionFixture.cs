using System;
using Xunit;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.XK.PowerNest;
using D3 = ZalsaNia.Kernel.G.D3;
using Nest = ZalsaNia.Kernel.XK.PowerNest.PowerNest;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerNest.Tests
{
    /// <summary>
    /// Tests that need a nesting session. The licence check refuses PowerNest.CreateSession, so they begin
    /// behind it: a raw session of the kernel stand-in, with no key set, becomes the current one.
    /// </summary>
    public abstract class SessionFixture : IDisposable
    {
        protected SessionFixture()
        {
            // xUnit builds a new fixture for each test, so every test starts with a fresh current
            // session. Because CurrentSession is set statically, parallel tests would overwrite
            // each other's session, hence parallelization is off.
            Nest.CurrentSession = Wrapper.PN2_CreateSession();
        }

        public void Dispose()
        {
            // Runs after every test so the next one starts without this test's nesting or session.
            Nest.DeleteNesting();
            Nest.DeleteSession();
        }

        protected static PartFreedoms Angles(params double[] inAngles)
        {
            DoubleList aAngles = new DoubleList();
            aAngles.AddRange(inAngles);
            return new PartFreedoms(RotationType.Angles, aAngles, false);
        }

        /// <summary>A sheet from a rectangular section (metres), with its border gaps (left, right, bottom, top).</summary>
        protected static IntPtr Sheet(double inLength, double inWidth, double inLeft = 0, double inRight = 0, double inBottom = 0, double inTop = 0)
        {
            // CreateSheet takes the gaps as top, bottom, left, right, unlike this method's left,
            // right, bottom, top order.
            return Nest.CreateSheet(1.0E-06, 1.0E-03, Sections.Section(D3.Plane.OXY, Sections.Rectangle(0, 0, inLength, inWidth)), null, 1.0E-04, 0.01,
                                    0, inTop, inBottom, inLeft, inRight, PackingMode.Left, out _, out _, out _);
        }

        protected static NestingSectionDescription Rectangle(double inX0, double inY0, double inX1, double inY1)
        {
            // The first corner is repeated to close the list, in counter-clockwise order.
            return new NestingSectionDescription { Points = Sections.Points(inX0, inY0, inX1, inY0, inX1, inY1, inX0, inY1, inX0, inY0) };
        }

        /// <summary>The kernel shapes of the descriptions, holes filling allowed, with a part gap.</summary>
        protected static IntPtr[] Shapes(double inGap, params NestingSectionDescription[] inDescriptions)
        {
            IntList aQuantities = new IntList();
            BoolList aHolesFilling = new BoolList();
            DoubleList aGaps = new DoubleList();
            // The four lists are parallel: entry i of each belongs to description i, so they must
            // grow together.
            ZalsaNia.Kernel.SX.Collections.Generic.List<NestingSectionDescription> aDescriptions = new ZalsaNia.Kernel.SX.Collections.Generic.List<NestingSectionDescription>();
            foreach (NestingSectionDescription aDescription in inDescriptions)
            {
                aQuantities.Add(1);
                aHolesFilling.Add(true);
                aGaps.Add(inGap);
                aDescriptions.Add(aDescription);
            }
            // A false return fails the test here rather than handing back unusable shapes.
            Assert.True(Nest.CreateShapes(aQuantities, aHolesFilling, aGaps, aDescriptions, out IntPtr[] aShapes, out _));
            return aShapes;
        }

        /// <summary>Parts of a rectangle (0, 0)-(inLength, inWidth) turned at fixed angles (degrees).</summary>
        protected static IntPtr[] Parts(double inLength, double inWidth, int inQuantity, params double[] inAngles)
        {
            // No angles means a single 0° orientation. Only the first shape is used, with a part
            // gap of 0.
            Nest.CreatePartsFromAShape(Shapes(0, Rectangle(0, 0, inLength, inWidth))[0], Angles(inAngles.Length == 0 ? new[] { 0.0 } : inAngles), inQuantity, out IntPtr[] aParts);
            return aParts;
        }

        /// <summary>Where the part is nested in the sheet result (metres), or null.</summary>
        protected static (double X, double Y)? Pose(IntPtr inSheetResult, IntPtr inPart)
        {
            // Only a return of 1 counts as nested; any other value gives null.
            return Nest.GetNestedPart(inSheetResult, inPart, out _, out Nest.Position aPosition) == 1 ? (aPosition.x, aPosition.y) : null;
        }

        protected static Nest.Position At(double inX, double inY) => new Nest.Position(inX, inY);

        protected static IntList Ints(params int[] inValues)
        {
            IntList aList = new IntList();
            aList.AddRange(inValues);
            return aList;
        }
    }
}
