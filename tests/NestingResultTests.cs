/*
 * Drives PowerNest's automatic nesting, pre-nesting, compaction, spreading and interactive nesting
 * through the Nest facade. Each outcome is checked by reading part poses back from results.
 * Results persist between calls: MultiNest, MultiPreNest and MultiNestMore fill a multi-result
 * that GetMultiResultInfos counts and GetResult(i) reads, and CompleteMultiResultWithFillerParts,
 * Compact and Spread then work from it. Interactive nesting keeps its own current nesting, opened
 * by CreateNesting and dropped by DeleteNesting or DeleteSession. The callbacks on Nest are static
 * fields, so a test that replaces them restores them.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.XK.PowerNest;
using D2 = ZalsaNia.Kernel.G.D2;
using D3 = ZalsaNia.Kernel.G.D3;
using Nest = ZalsaNia.Kernel.XK.PowerNest.PowerNest;

namespace PowerNest.Tests
{
    /// <summary>Automatic nesting, its results, and interactive nesting.</summary>
    public class NestingResultTests : SessionFixture
    {
        /// <summary>The poses (metres) of the parts nested in each sheet result of the multi-result.</summary>
        private static List<List<(double X, double Y)>> Poses(IntPtr[] inParts)
        {
            // One list per sheet result, in result order. A part missing from a result is skipped,
            // so the per-sheet counts show how the parts were shared out.
            List<List<(double X, double Y)>> aSheets = new List<List<(double X, double Y)>>();
            for (int i = 0; i < Nest.GetMultiResultInfos(); i++)
            {
                // The sheet handle given through out is not needed here.
                IntPtr aResult = Nest.GetResult(i, out _);
                aSheets.Add(new List<(double X, double Y)>());
                foreach (IntPtr aPart in inParts)
                {
                    if (Pose(aResult, aPart) is (double X, double Y) aPose)
                        aSheets[i].Add(aPose);
                }
            }
            return aSheets;
        }

        /// <summary>Pre-nests 0.25 x 0.125 parts at the given places (metres) on one sheet.</summary>
        private static IntPtr[] PreNest(IntPtr inSheet, params double[] inXY)
        {
            IntPtr[] aParts = Parts(0.25, 0.125, inXY.Length / 2);
            D3.PointList aPositions = new D3.PointList();
            DoubleList aAngles = new DoubleList();
            for (int i = 0; i < inXY.Length; i += 2)
            {
                aPositions.Add(new D3.Point(inXY[i], inXY[i + 1], 0));
                // Every pre-nested part is at angle 0.
                aAngles.Add(0);
            }
            Nest.MultiPreNest(1, new[] { inSheet }, Ints(aParts.Length), aParts, aAngles, aPositions);
            return aParts;
        }

        [Fact]
        public void MultiNest_PutsThePartsInsideTheSheetsTheyNeed_WithoutOverlap()
        {
            // Usable area is 0.01..0.7 by 0.02..0.45, that is 0.69 × 0.43. It holds two 0.3-wide
            // parts across and two 0.2-high parts up, so four go on the first sheet and the
            // remaining two on a second.
            IntPtr[] aParts = Parts(0.3, 0.2, 6);

            Nest.MultiNest(new[] { Sheet(0.7, 0.45, 0.01, 0, 0.02, 0) }, 1, Ints(5), aParts, 6, 10);

            List<List<(double X, double Y)>> aPoses = Poses(aParts);
            Assert.Equal(new[] { 4, 2 }, aPoses.ConvertAll(s => s.Count));
            foreach (List<(double X, double Y)> aSheet in aPoses)
            {
                foreach ((double X, double Y) a in aSheet)
                {
                    // A pose is the part's lower-left corner; the part must lie inside the usable
                    // area, with 1e-9 slack for rounding.
                    Assert.True(a.X >= 0.01 - 1.0E-9 && a.X + 0.3 <= 0.7 + 1.0E-9 && a.Y >= 0.02 - 1.0E-9 && a.Y + 0.2 <= 0.45 + 1.0E-9);
                    // Two parts are apart when one lies wholly left, right, below or above the
                    // other; a == b lets a part pass against itself.
                    Assert.All(aSheet, b => Assert.True(a == b || a.X + 0.3 <= b.X + 1.0E-9 || b.X + 0.3 <= a.X + 1.0E-9 || a.Y + 0.2 <= b.Y + 1.0E-9 || b.Y + 0.2 <= a.Y + 1.0E-9));
                }
            }
            Nest.GetResultInfos(Nest.GetResult(0, out _), out double aLength, out int aCount);
            // 0.61 = 0.01 margin + 2 × 0.3, the X reach of the first sheet's nesting.
            Assert.Equal(0.61, aLength, 9);
            Assert.Equal(4, aCount);
        }

        [Fact]
        public unsafe void MultiNest_AsksTheStopCallbackBeforeEachPart_AndReportsEachBetterNesting()
        {
            // The original callbacks are kept so the counting wrappers can call through and the
            // finally block can put them back.
            Wrapper.PN2_StopNesting aShouldStop = Nest.StopNesting;
            Wrapper.PN2_MultiUpdateBest aBetterNesting = Nest.MultiUpdateBest;
            int aStops = 0, aUpdates = 0;
            IntPtr[] aParts = Parts(0.25, 0.25, 3);
            try
            {
                Nest.StopNesting = d => { aStops++; return aShouldStop(d); };
                Nest.MultiUpdateBest = (d, s, r) => { aUpdates++; aBetterNesting(d, s, r); };
                Nest.MultiNest(new[] { Sheet(1, 1) }, 1, Ints(1), aParts, 3, 10);
                Assert.Equal(3, Poses(aParts)[0].Count);
                // Three parts give one stop query and one better-nesting report each.
                Assert.Equal((3, 3), (aStops, aUpdates));

                // A stop callback that always asks to stop leaves no result at all.
                Nest.StopNesting = d => true;
                Nest.MultiNest(new[] { Sheet(1, 1) }, 1, Ints(1), aParts, 3, 10);
                Assert.Equal(0, Nest.GetMultiResultInfos());
            }
            finally
            {
                Nest.StopNesting = aShouldStop;
                Nest.MultiUpdateBest = aBetterNesting;
            }
        }

        [Fact]
        public void MultiPreNest_PutsThePartsWhereTheyAreGiven_SheetAfterSheet()
        {
            IntPtr[] aParts = Parts(0.25, 0.125, 3, 0, 90);
            IntPtr aSheet = Sheet(1, 1);
            D3.PointList aPositions = new D3.PointList { new D3.Point(0.125, 0.25, 0), new D3.Point(0.5, 0.5, 0), new D3.Point(0.75, 0.25, 0) };

            // Both sheets are the same handle. Angles go in as radians: part 1's π/2 is read back
            // below as 90 degrees.
            Nest.MultiPreNest(2, new[] { aSheet, aSheet }, Ints(1, 2), aParts, new DoubleList { 0, Math.PI / 2, 0 }, aPositions);

            Assert.Equal(2, Nest.GetMultiResultInfos());
            Assert.Equal((0.125, 0.25), Pose(Nest.GetResult(0, out _), aParts[0]));
            // Part 1 is not in the first result; it is found in the second.
            Assert.Null(Pose(Nest.GetResult(0, out _), aParts[1]));
            Assert.Equal(1, Nest.GetNestedPart(Nest.GetResult(1, out IntPtr aSecondSheet), aParts[1], out Nest.Orientation aOrientation, out Nest.Position aPosition));
            Assert.Equal((0.5, 0.5, 90.0), (aPosition.x, aPosition.y, aOrientation.minimumAngle));
            Assert.Equal(aSheet, aSecondSheet);
        }

        [Fact]
        public void MultiNestMore_KeepsTheEarlierParts_AndAddsTheNewOnesFirstInTheFreeRoom()
        {
            IntPtr aSheet = Sheet(1, 0.5);
            IntPtr[] aFirst = Parts(0.25, 0.25, 2);
            Nest.MultiNest(new[] { aSheet }, 1, Ints(1), aFirst, 2, 10);
            List<(double X, double Y)> aBefore = Poses(aFirst)[0];
            IntPtr[] aMore = Parts(0.25, 0.25, 8);

            Nest.MultiNestMore(new[] { aSheet }, 1, Ints(2), aMore, 8, 10);

            Assert.Equal(aBefore, Poses(aFirst)[0]);
            // A 1 × 0.5 sheet holds 4 × 2 = 8 such squares. Two are already taken, so six new ones
            // fit on it and the other two open a second sheet. The earlier poses stay untouched.
            Assert.Equal(new[] { 6, 2 }, Poses(aMore).ConvertAll(s => s.Count));
        }

        [Fact]
        public void CompleteMultiResultWithFillerParts_FillsTheExistingSheetsOnly()
        {
            IntPtr[] aFirst = Parts(0.25, 0.25, 2);
            Nest.MultiNest(new[] { Sheet(1, 0.5) }, 1, Ints(3), aFirst, 2, 10);
            IntPtr[] aFillers = Parts(0.25, 0.25, 10);

            // Ten fillers, but the single sheet only has room for 8 − 2 = 6; no new sheet is
            // opened, so four stay out.
            Nest.CompleteMultiResultWithFillerParts(aFillers, 10, 10);

            Assert.Equal(new[] { 6 }, Poses(aFillers).ConvertAll(s => s.Count));
            Assert.Equal(2, Poses(aFirst)[0].Count);
        }

        // Usable area 0.01..0.98 x 0.03..0.46 m; A at (0.5, 0.25) and B at (0.125, 0.25), each 0.25 x 0.125.
        [Theory]
        [InlineData(CompactingMode.BottomLeft, 0.01, 0.155, 0.01, 0.03)]
        [InlineData(CompactingMode.BottomRight, 0.73, 0.03, 0.73, 0.155)]
        [InlineData(CompactingMode.TopLeft, 0.26, 0.335, 0.01, 0.335)]
        [InlineData(CompactingMode.TopRight, 0.73, 0.335, 0.48, 0.335)]
        public void Compact_SlidesEachPartTowardTheCornerUntilItMeetsAnother(CompactingMode inMode, double inAX, double inAY, double inBX, double inBY)
        {
            IntPtr[] aParts = PreNest(Sheet(1, 0.5, 0.01, 0.02, 0.03, 0.04), 0.5, 0.25, 0.125, 0.25);
            IntPtr aResult = Nest.GetResult(0, out _);

            // For BottomLeft, B ends in the corner (0.01, 0.03). A ends at X 0.01, resting on B at
            // Y 0.03 + 0.125 = 0.155.
            IntPtr aCompacted = Nest.Compact(aResult, (int)inMode, 10);

            Assert.Equal((inAX, inAY), Pose(aCompacted, aParts[0]));
            Assert.Equal((inBX, inBY), Pose(aCompacted, aParts[1]));
            // Compact returns a new result; the one it was given still has A at its pre-nested
            // place.
            Assert.Equal((0.5, 0.25), Pose(aResult, aParts[0]));
            // Mode 0 yields a null handle instead of a result.
            Assert.Equal(IntPtr.Zero, Nest.Compact(aResult, 0, 10));
        }

        [Fact]
        public void Spread_StretchesTheDistancesFromTheLowerEdge_AndFromTheLeftEdgeOnTheWholeSheet()
        {
            IntPtr[] aParts = PreNest(Sheet(1, 0.5), 0, 0, 0, 0.125, 0.25, 0);
            IntPtr aResult = Nest.GetResult(0, out _);

            IntPtr aUp = Nest.Spread(aResult, false, 10);
            IntPtr aWhole = Nest.Spread(aResult, true, 10);

            // Without the whole-sheet flag only the gaps from the lower edge stretch. The part at
            // Y 0.125 goes to 0.375 = 0.5 − 0.125, while X 0.25 stays.
            Assert.Equal(new (double, double)?[] { (0, 0), (0, 0.375), (0.25, 0) }, Array.ConvertAll(aParts, p => Pose(aUp, p)));
            // With the flag, X stretches too: 0.25 becomes 0.75 = 1 − 0.25.
            Assert.Equal(new (double, double)?[] { (0, 0), (0, 0.375), (0.75, 0) }, Array.ConvertAll(aParts, p => Pose(aWhole, p)));
        }

        [Fact]
        public void InteractiveNesting_PutsTriesAndRemovesParts()
        {
            IntPtr[] aParts = Parts(0.25, 0.25, 3);
            Assert.False(Nest.HasCurrentNesting());
            // Before CreateNesting there is no current nesting, and the check throws with this
            // message.
            Assert.Equal("Power Nest nesting is not defined", Assert.Throws<Exception>(() => Nest.CheckCurrentNesting()).Message);

            Nest.CreateNesting(Sheet(1, 0.5));

            Assert.True(Nest.HasCurrentNesting());
            Assert.Equal(0, Nest.InteractiveNestingNestPart(aParts[0], 0, At(0, 0)));
            // Part 1 at (0.125, 0) would overlap part 0 at the origin.
            Assert.False(Nest.InteractiveNestingTryNestPart(aParts[1], 0, At(0.125, 0)));
            // Part 0 itself may be tried there, so a try ignores the part's own current placement.
            Assert.True(Nest.InteractiveNestingTryNestPart(aParts[0], 0, At(0.125, 0)));
            Assert.True(Nest.InteractiveNestingTryNestPartAround(aParts[1], 0, At(0.125, 0.0625), out Nest.Position aFound));
            // The search around (0.125, 0.0625) lands just right of part 0's 0.25 width.
            Assert.Equal((0.25, 0.0625), (aFound.x, aFound.y));
            Assert.Equal(0, Nest.InteractiveNestingNestParts(new[] { aParts[1], aParts[2] }, new ZalsaNia.Kernel.SX.Collections.Generic.List<Nest.Orientation> { new Nest.Orientation(0, 0, 0), new Nest.Orientation(0, 0, 0) },
                                                             Sections.Points(0.5, 0, 0.75, 0.25), 2));
            // At (0.625, 0.125), part 0 would overlap part 1 at (0.5, 0).
            Assert.False(Nest.InteractiveNestingTryNestPart(aParts[0], 0, At(0.625, 0.125)));
            Assert.Equal(0, Nest.InteractiveNestingRemovePart(aParts[1]));
            // Removing a part that is no longer placed gives a negative value.
            Assert.True(Nest.InteractiveNestingRemovePart(aParts[1]) < 0);
            Assert.Equal(0, Nest.InteractiveNestingRemoveParts(new[] { aParts[0], aParts[2] }, 2));
            // With all three parts removed, the spot refused earlier is free.
            Assert.True(Nest.InteractiveNestingTryNestPart(aParts[1], 0, At(0.125, 0)));

            Nest.DeleteNesting();
            Assert.False(Nest.HasCurrentNesting());
            // The kernel frees a session's nesting with it.
            Nest.CreateNesting(Sheet(1, 0.5));
            Nest.DeleteSession();
            Assert.False(Nest.HasCurrentNesting());
        }

        [Fact]
        public void InteractiveNesting_SqueezesAPartTowardItsObjective_SlidingOnContactsWhenAsked()
        {
            IntPtr[] aParts = Parts(0.25, 0.25, 2);
            Nest.CreateNesting(Sheet(1, 0.5));
            Nest.InteractiveNestingNestPart(aParts[0], 0, At(0.5, 0));

            // Moving from (0, 0.125) toward (0.75, 0.25), the part touches part 0's left side at X
            // 0.25. By then it has risen 0.125 × 0.25 / 0.75 = 0.125 / 3.
            Assert.True(Nest.InteractiveNestingTrySqueezePart(aParts[1], 0, At(0, 0.125), At(0.75, 0.25), false, out Nest.Position aStopped));
            // With sliding on, the part passes over part 0's top edge and reaches its objective.
            Assert.True(Nest.InteractiveNestingTrySqueezePart(aParts[1], 0, At(0, 0.125), At(0.75, 0.25), true, out Nest.Position aSlid));
            // Starting at (0.5, 0.125), the part already overlaps part 0, so the squeeze fails.
            Assert.False(Nest.InteractiveNestingTrySqueezePart(aParts[1], 0, At(0.5, 0.125), At(0.75, 0.25), true, out _));

            Assert.Equal(0.25, aStopped.x, 9);
            Assert.Equal(0.125 + 0.125 / 3, aStopped.y, 9);
            Assert.Equal((0.75, 0.25), (aSlid.x, aSlid.y));
        }
    }
}
