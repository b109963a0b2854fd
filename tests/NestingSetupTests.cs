/*
 * Drives the nesting wrapper through session creation, call logging, thread count, sheet, shape
 * and part creation. Most results are checked by placing parts: a small square part is tried at
 * chosen spots, and acceptance or refusal shows where a gap, hole, defect or outline lies. Each
 * test builds its geometry with the Sections helpers, then calls CreateNesting or MultiNest before
 * asking the kernel. The loops that nest a part, probe and remove it share one nesting, so each
 * removal must come before the next pass. Kernel refusals come back either as false or as
 * exceptions whose messages are compared in full.
 */
using System;
using System.IO;
using Xunit;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.XK.PowerNest;
using D3 = ZalsaNia.Kernel.G.D3;
using Nest = ZalsaNia.Kernel.XK.PowerNest.PowerNest;

namespace PowerNest.Tests
{
    /// <summary>Sessions, the call log, sheets, shapes and parts.</summary>
    public class NestingSetupTests : SessionFixture
    {
        [Fact]
        public void CreateSession_IsRefusedByTheLicenceCheck_AndClearsTheSessionAndResult()
        {
            // A non-zero handle is set first so the asserts can show that a refused CreateSession
            // resets MultiResult as well as CurrentSession.
            Nest.MultiResult = new IntPtr(1);

            Nest.CreateSession();

            Assert.Equal(IntPtr.Zero, Nest.CurrentSession);
            Assert.Equal(IntPtr.Zero, Nest.MultiResult);
            // With no session, CheckCurrentSession throws a plain Exception.
            Assert.Equal("Power Nest session is not defined", Assert.Throws<Exception>(() => Nest.CheckCurrentSession()).Message);
        }

        [Fact]
        public void LogFunctionCalls_NamesTheCallsMadeUntilStopped()
        {
            Assert.True(Nest.StartLogFunctionCalls());
            Nest.SetProcessorNumber(2);
            Assert.True(Nest.StopLogFunctionCalls());
            // This call comes after StopLogFunctionCalls, so it must not add a line to the log.
            Nest.SetProcessorNumber(3);

            // The log holds the start call itself and the thread-count call, under the kernel's
            // function names; the stop call is not written.
            Assert.Equal(new[] { "PN2_LogFunctionCalls", "PN2_SetSessionNbThreads" }, File.ReadAllLines(Path.GetTempPath() + "MS Nesting\\nesting.log"));
        }

        [Fact]
        public void SetProcessorNumber_AcceptsOneOrMore()
        {
            Assert.True(Nest.SetProcessorNumber(2));
            // Zero threads is refused by returning false, not by throwing.
            Assert.False(Nest.SetProcessorNumber(0));
        }

        // A 1 x 0.5 section at (0.2, 0.1) of its plane, with the gaps left 10, right 20, bottom 30 and top 40 mm;
        // the kernel's sheet (mm) turned by the packing mode, and where the section's corner lands.
        [Theory]
        [InlineData(PackingMode.Left, 10, 20, 30, 40, 1000, 500, 0, 0)]
        [InlineData(PackingMode.Top, 40, 30, 10, 20, 500, 1000, 500, 0)]
        [InlineData(PackingMode.Right, 20, 10, 40, 30, 1000, 500, 1000, 500)]
        [InlineData(PackingMode.Bottom, 30, 40, 20, 10, 500, 1000, 0, 1000)]
        public void CreateSheet_TurnsARectangleAndItsGapsByThePackingMode(PackingMode inMode, double inLeft, double inRight, double inBottom, double inTop, double inLength, double inWidth, double inCornerX, double inCornerY)
        {
            D3.Plane aPlane = Sections.Plane(1, 2, 3);
            // After a uniform gap of 0, the side gaps go in as top 0.04, bottom 0.03, left 0.01,
            // right 0.02, which matches the Left row's 10, 20, 30, 40 mm.
            IntPtr aSheet = Nest.CreateSheet(1.0E-06, 1.0E-03, Sections.Section(aPlane, Sections.Rectangle(0.2, 0.1, 1.2, 0.6)), null, 1.0E-04, 0.01,
                                             0, 0.04, 0.03, 0.01, 0.02, inMode, out D3.Transform aRefTransform, out Point aRefPoint, out Transform aPackingTransform);

            // The reference point is the low corner of the section's box in its own plane.
            Assert.True(aRefPoint.CoincidesWith(new Point(0.2, 0.1), 1.0E-12));
            // The plane's origin is (1, 2, 3), its X axis along world Y and its Y axis along world
            // Z, so the plane point (0.2, 0.1) is world (1, 2.2, 3.1).
            D3.Point aSectionCorner = new D3.Point(1, 2.2, 3.1);
            aSectionCorner.Transform(aRefTransform);
            // The reference transform must bring that world point onto (0.2, 0.1, 0); the squared
            // length of the vector between them is checked to be zero.
            Assert.Equal(0.0, new D3.Vector(new D3.Point(0.2, 0.1, 0), aSectionCorner) * new D3.Vector(new D3.Point(0.2, 0.1, 0), aSectionCorner), 12);
            // For Top, a quarter turn counter-clockwise sends the 1 x 0.5 box to x in [-0.5, 0],
            // and the shift of 0.5 puts the section's corner at (500, 0) mm; Bottom turns the
            // other way and lands at (0, 1000).
            Point aCorner = Point.P0;
            aCorner.Transform(aPackingTransform);
            Assert.True(aCorner.CoincidesWith(new Point(inCornerX / 1000, inCornerY / 1000), 1.0E-09));

            // A 0.1 square part fits against the gaps, and not inside them.
            IntPtr aPart = Parts(0.1, 0.1, 1)[0];
            Nest.CreateNesting(aSheet);
            (double X, double Y) aLow = (inLeft, inBottom), aHigh = (inLength - inRight - 100, inWidth - inTop - 100);
            Func<double, double, bool> aFits = (x, y) => Nest.InteractiveNestingTryNestPart(aPart, 0, At(x / 1000, y / 1000));
            // Positions are in mm on the turned sheet, divided by 1000 back to section units; 100
            // is the part's side. For Left the low spot is (10, 30) and the high one is (1000 - 20
            // - 100, 500 - 40 - 100) = (880, 360).
            Assert.True(aFits(aLow.X, aLow.Y) && aFits(aHigh.X, aHigh.Y));
            // One mm past either limit on any side is refused, so each gap is kept to within 1 mm.
            Assert.False(aFits(aLow.X - 1, aLow.Y) || aFits(aLow.X, aLow.Y - 1) || aFits(aHigh.X + 1, aHigh.Y) || aFits(aHigh.X, aHigh.Y + 1));
        }

        [Fact]
        public void CreateSheet_KeepsTheUniformGapInsideAPolygon()
        {
            // The 0.01 here is the uniform gap, with all side gaps zero; the L-shaped outline
            // leaves a notch above and right of (0.4, 0.4).
            IntPtr aSheet = Nest.CreateSheet(1.0E-06, 1.0E-03, Sections.Section(D3.Plane.OXY, Sections.Polygon(0, 0, 1, 0, 1, 0.4, 0.4, 0.4, 0.4, 1, 0, 1)), null, 1.0E-04, 0.01,
                                             0.01, 0, 0, 0, 0, PackingMode.Left, out _, out _, out _);
            IntPtr aPart = Parts(0.1, 0.1, 1)[0];
            Nest.CreateNesting(aSheet);

            // At (0.01, 0.01) the part touches the gap on two sides; at (0.89, 0.29) its far
            // corner (0.99, 0.39) touches the gap below the notch edge at 0.4.
            Assert.True(Nest.InteractiveNestingTryNestPart(aPart, 0, At(0.01, 0.01)));
            Assert.True(Nest.InteractiveNestingTryNestPart(aPart, 0, At(0.89, 0.29)));
            // 0.005 is inside the left gap; at (0.89, 0.3) the top reaches 0.4, the notch edge
            // itself; (0.5, 0.5) lies in the notch, off the sheet.
            Assert.False(Nest.InteractiveNestingTryNestPart(aPart, 0, At(0.005, 0.01)));
            Assert.False(Nest.InteractiveNestingTryNestPart(aPart, 0, At(0.89, 0.3)));
            Assert.False(Nest.InteractiveNestingTryNestPart(aPart, 0, At(0.5, 0.5)));
        }

        [Fact]
        public void CreateSheet_MakesDefectsOfTheHolesAndTheDefectSection()
        {
            // The circle in the sheet section and the square in the second section must both keep
            // parts out.
            IntPtr aSheet = Nest.CreateSheet(1.0E-06, 1.0E-03, Sections.Section(D3.Plane.OXY, Sections.Rectangle(0, 0, 1, 0.5), Sections.Circle(0.5, 0.25, 0.05)),
                                             Sections.Section(D3.Plane.OXY, Sections.Rectangle(0.8, 0.1, 0.9, 0.2)), 1.0E-04, 0.01,
                                             0, 0, 0, 0, 0, PackingMode.Left, out _, out _, out _);
            IntPtr aPart = Parts(0.1, 0.1, 1)[0];
            Nest.CreateNesting(aSheet);

            Assert.True(Nest.InteractiveNestingTryNestPart(aPart, 0, At(0.1, 0.1)));
            // Spanning 0.45 to 0.55 by 0.2 to 0.3 covers the hole's centre (0.5, 0.25); spanning
            // 0.75 to 0.85 by 0.05 to 0.15 overlaps the defect square from (0.8, 0.1).
            Assert.False(Nest.InteractiveNestingTryNestPart(aPart, 0, At(0.45, 0.2)));
            Assert.False(Nest.InteractiveNestingTryNestPart(aPart, 0, At(0.75, 0.05)));
        }

        [Fact]
        public void CreateSheet_RefusesAnEmptySectionAndADefectWithAHole()
        {
            // A section with no profile and a defect that has a hole of its own both fail with the
            // same message.
            Exception aEmpty = Assert.Throws<Exception>(() => Nest.CreateSheet(1.0E-06, 1.0E-03, Sections.Section(D3.Plane.OXY), null, 1.0E-04, 0.01, 0, 0, 0, 0, 0, PackingMode.Left, out _, out _, out _));
            Exception aHoled = Assert.Throws<Exception>(() => Nest.CreateSheet(1.0E-06, 1.0E-03, Sections.Section(D3.Plane.OXY, Sections.Rectangle(0, 0, 1, 0.5)),
                                                                               Sections.Section(D3.Plane.OXY, Sections.Rectangle(0.1, 0.1, 0.3, 0.3), Sections.Circle(0.2, 0.2, 0.05)),
                                                                               1.0E-04, 0.01, 0, 0, 0, 0, 0, PackingMode.Left, out _, out _, out _));

            Assert.Equal("Nesting support creation failed.", aEmpty.Message);
            Assert.Equal("Nesting support creation failed.", aHoled.Message);
        }

        [Fact]
        public void CreateShapes_GivesAComplexShapeTheBoxOfAllItsOutlines()
        {
            // The second outline makes one shape of two 0.1 squares with an empty 0.1 strip
            // between them, covering x from 0 to 0.3.
            NestingSectionDescription aComplex = Rectangle(0, 0, 0.1, 0.1);
            aComplex.ExternalProfilePointList.Add(Sections.Points(0.2, 0, 0.3, 0, 0.3, 0.1, 0.2, 0.1, 0.2, 0));
            IntPtr[] aShapes = Shapes(0, Rectangle(0, 0, 0.1, 0.1), aComplex);
            Nest.CreatePartsFromAShape(aShapes[0], Angles(0), 1, out IntPtr[] aSimple);
            Nest.CreatePartsFromAShape(aShapes[1], Angles(0), 1, out IntPtr[] aTwoOutlines);
            Nest.CreateNesting(Sheet(1, 1));

            Nest.InteractiveNestingNestPart(aTwoOutlines[0], 0, At(0, 0));

            // The strip between the outlines stays taken: a 0.1 square at x = 0.15 is refused and
            // fits only from 0.3, past the box of both outlines.
            Assert.False(Nest.InteractiveNestingTryNestPart(aSimple[0], 0, At(0.15, 0)));
            Assert.True(Nest.InteractiveNestingTryNestPart(aSimple[0], 0, At(0.3, 0)));
        }

        [Fact]
        public void CreateShapes_SendsHolesOnlyWhenHoleFillingIsAllowed_WithTheirProtectionLines()
        {
            // A 0.3 square frame with a hole from 0.05 to 0.25; the protected copy adds its outer
            // outline as a protection line and a hole protection line from 0.07 to 0.23.
            NestingSectionDescription aFrame = Rectangle(0, 0, 0.3, 0.3);
            aFrame.HoleProfilePointList.Add(Sections.Points(0.05, 0.05, 0.25, 0.05, 0.25, 0.25, 0.05, 0.25, 0.05, 0.05));
            NestingSectionDescription aProtectedFrame = Rectangle(0, 0, 0.3, 0.3);
            aProtectedFrame.HoleProfilePointList.AddRange(aFrame.HoleProfilePointList);
            aProtectedFrame.SecurityExternalProfilePointList.Add(aFrame.Points);
            aProtectedFrame.SecurityHoleProfilePointList.Add(Sections.Points(0.07, 0.07, 0.23, 0.07, 0.23, 0.23, 0.07, 0.23, 0.07, 0.07));
            // Hole filling is allowed for the first and third descriptions only; the second is the
            // same frame as the first.
            BoolList aHolesFilling = new BoolList { true, false, true };
            ZalsaNia.Kernel.SX.Collections.Generic.List<NestingSectionDescription> aDescriptions = new ZalsaNia.Kernel.SX.Collections.Generic.List<NestingSectionDescription> { aFrame, aFrame, aProtectedFrame };
            Assert.True(Nest.CreateShapes(Ints(1, 1, 1), aHolesFilling, new DoubleList { 0, 0, 0 }, aDescriptions, out IntPtr[] aShapes, out int aPartCount));
            Assert.Equal(3, aPartCount);
            IntPtr aSmall = Parts(0.1, 0.1, 1)[0];
            Nest.CreateNesting(Sheet(1, 1));
            // One slot per frame for the centred probe; the last slot is overwritten on each pass,
            // so only the protected frame's result is kept.
            bool[] aFits = new bool[4];

            for (int i = 0; i < 3; i++)
            {
                Nest.CreatePartsFromAShape(aShapes[i], Angles(0), 1, out IntPtr[] aFrameParts);
                Nest.InteractiveNestingNestPart(aFrameParts[0], 0, At(0, 0));
                // At (0.1, 0.1) the small part spans 0.1 to 0.2, inside both the hole and its
                // protection line.
                aFits[i] = Nest.InteractiveNestingTryNestPart(aSmall, 0, At(0.1, 0.1));
                // At (0.06, 0.1) it is still inside the hole but crosses the protection line at
                // 0.07.
                aFits[3] = Nest.InteractiveNestingTryNestPart(aSmall, 0, At(0.06, 0.1));
                // Removed so the next frame is placed alone on the same nesting.
                Nest.InteractiveNestingRemovePart(aFrameParts[0]);
            }

            Assert.Equal(new[] { true, false, true, false }, aFits);
        }

        [Fact]
        public void CreateShapes_KeepsThePartGapOrTheProtectionLinesFreeOfOtherParts()
        {
            NestingSectionDescription aProtected = Rectangle(0, 0, 0.1, 0.1);
            aProtected.SecurityExternalProfilePointList.Add(Sections.Points(-0.02, -0.02, 0.12, -0.02, 0.12, 0.12, -0.02, 0.12, -0.02, -0.02));
            NestingSectionDescription aTwiceProtected = Rectangle(0, 0, 0.1, 0.1);
            aTwiceProtected.SecurityExternalProfilePointList.Add(Sections.Points(-0.02, -0.02, 0.05, -0.02, 0.05, 0.12, -0.02, 0.12, -0.02, -0.02));
            aTwiceProtected.SecurityExternalProfilePointList.Add(Sections.Points(0.05, -0.02, 0.15, -0.02, 0.15, 0.12, 0.05, 0.12, 0.05, -0.02));
            IntPtr[] aShapes = Shapes(0.01, Rectangle(0, 0, 0.1, 0.1), aProtected, aTwiceProtected);
            IntPtr aPlain = Parts(0.1, 0.1, 1)[0];
            Nest.CreateNesting(Sheet(1, 1));
            // Reach from the nested part's low x: its 0.1 width plus the 0.01 given to Shapes, the
            // protection line at 0.12, and the second protection outline's right side at 0.15;
            // with a protection line the expected reach adds no gap on top.
            double[] aReach = { 0.11, 0.12, 0.15 };

            for (int i = 0; i < 3; i++)
            {
                Nest.CreatePartsFromAShape(aShapes[i], Angles(0), 1, out IntPtr[] aParts);
                Nest.InteractiveNestingNestPart(aParts[0], 0, At(0.25, 0.25));
                Assert.True(Nest.InteractiveNestingTryNestPart(aPlain, 0, At(0.25 + aReach[i], 0.25)));
                // 0.005 short of each reach is refused.
                Assert.False(Nest.InteractiveNestingTryNestPart(aPlain, 0, At(0.245 + aReach[i], 0.25)));
                Nest.InteractiveNestingRemovePart(aParts[0]);
            }
        }

        [Fact]
        public void CreateShapes_ReturnsFalseWhenTheKernelRefusesAShape()
        {
            IntList aOne = Ints(1);
            // A single open segment that encloses no area.
            ZalsaNia.Kernel.SX.Collections.Generic.List<NestingSectionDescription> aLine = new ZalsaNia.Kernel.SX.Collections.Generic.List<NestingSectionDescription> { new NestingSectionDescription { Points = Sections.Points(0, 0, 0.1, 0) } };

            // The refusal comes back as false rather than an exception, unlike sheet and part
            // creation.
            Assert.False(Nest.CreateShapes(aOne, new BoolList { false }, new DoubleList { 0 }, aLine, out _, out _));
        }

        [Fact]
        public void CreateParts_NumbersThePartsAndTheirShapes_AndTheKernelNestsHigherPriorityFirst()
        {
            IntPtr[] aShapes = Shapes(0, Rectangle(0, 0, 0.4, 0.4), Rectangle(0, 0, 0.2, 0.2));
            IntPtr[] aParts = new IntPtr[4];
            IntList aShapeIndexes = new IntList(), aGlobalIndexes = new IntList();

            // One 0.4 square and three 0.2 squares, with priorities 1 and 5 and global indexes 7
            // and 9; the three lists are filled one entry per part.
            Assert.True(Nest.CreateParts(aShapes, Ints(1, 3), new ZalsaNia.Kernel.SX.Collections.Generic.List<PartFreedoms> { Angles(0), Angles(0) }, Ints(1, 5), Ints(7, 9),
                                         aParts, aShapeIndexes, aGlobalIndexes, out int aPartCount));

            Assert.Equal(4, aPartCount);
            // Adding IntPtr.Zero to the set of handles and taking one off gives 4 only if all four
            // handles are distinct and none is zero.
            Assert.Equal(4, new System.Collections.Generic.HashSet<IntPtr>(aParts) { IntPtr.Zero }.Count - 1);
            // Each part carries the index of its shape and that shape's global index, in shape
            // order.
            Assert.Equal(new[] { 0, 1, 1, 1 }, aShapeIndexes);
            Assert.Equal(new[] { 7, 9, 9, 9 }, aGlobalIndexes);
            // Room for the big part and two small ones, or for the three small ones: their priority goes first.
            Nest.MultiNest(new[] { Sheet(0.6, 0.4) }, 1, Ints(1), aParts, 4, 10);
            // On the 0.6 x 0.4 sheet the 0.4 square would leave a 0.2 x 0.4 strip for two small
            // parts; priority 5 over 1 places the three small parts and leaves the big one out.
            IntPtr aResult = Nest.GetResult(0, out _);
            Assert.Null(Pose(aResult, aParts[0]));
            Assert.All(aParts[1..], p => Assert.NotNull(Pose(aResult, p)));
        }

        [Fact]
        public void CreatePartsFromAShape_TurnsThePartsAsTheirFreedomsAllow()
        {
            // A 0.2 x 0.1 part fits on a 0.15 x 1 sheet only turned a quarter.
            IntPtr aShape = Shapes(0, Rectangle(0, 0, 0.2, 0.1))[0];
            // Two parts per pass, on a sheet long enough for both once turned.
            IntPtr aSheet = Sheet(0.15, 1);
            // Freedom sets: default, 0 only, 0 and 90, and 90 with mirroring about the vertical
            // axis.
            PartFreedoms aFlipped = Angles(90);
            aFlipped.SymmetryAroundVerticalAxis = true;
            PartFreedoms aStraight = Angles(0);
            PartFreedoms aTurned = (PartFreedoms)aStraight.Clone();
            aTurned.RotationAngles.Add(90);
            PartFreedoms[] aFreedoms = { new PartFreedoms(), aStraight, aTurned, aFlipped };
            string[] aPoses = new string[4];

            for (int i = 0; i < 4; i++)
            {
                Nest.CreatePartsFromAShape(aShape, aFreedoms[i], 2, out IntPtr[] aParts);
                Nest.MultiNest(new[] { aSheet }, 1, Ints(1), aParts, 2, 10);
                // No result means nothing fitted; otherwise the second part's pose is read, with
                // the angle taken modulo 180 so 90 and 270 both read 90.
                aPoses[i] = Nest.GetMultiResultInfos() == 0 ? "none"
                          : Nest.GetNestedPart(Nest.GetResult(0, out _), aParts[1], out Nest.Orientation aOrientation, out _) == 1 ? aOrientation.horizontalFlip + "/" + aOrientation.minimumAngle % 180 : "one";
            }

            // The default freedoms allow the quarter turn, 0 alone fits nothing, and the mirrored
            // set reports horizontalFlip 1.
            Assert.Equal(new[] { "0/90", "none", "0/90", "1/90" }, aPoses);
            // A zero shape handle and a count of zero both throw with the same message.
            Assert.Equal("Nesting part creation failed.", Assert.Throws<Exception>(() => Nest.CreatePartsFromAShape(IntPtr.Zero, Angles(0), 1, out _)).Message);
            Assert.Equal("Nesting part creation failed.", Assert.Throws<Exception>(() => Nest.CreatePartsFromAShape(aShape, Angles(0), 0, out _)).Message);
        }
    }
}
