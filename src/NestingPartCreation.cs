/*
 * Turns part section descriptions into nesting kernel shapes, and shapes into kernel parts with
 * their allowed orientations. CreateShapes builds one shape per entry of the quantity list, either
 * from a single outline or from several outlines, then adds holes and either a protection offset
 * or protection lines. CreateParts, or CreatePartsFromAShape for a single shape, clones each shape
 * into as many parts as its quantity, with orientations built by MakeOrientations. The input lists
 * are all read at the same shape index, so they must run in parallel. Coordinates and gaps are
 * multiplied by 1000 before reaching the kernel, and failures show up as a false return or an
 * exception.
 */
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.SX.Collections.Generic;

using System;

using static ZalsaNia.Kernel.XK.PowerNest.Wrapper;

namespace ZalsaNia.Kernel.XK.PowerNest
{
    public static partial class PowerNest
    {
        #region --- Nesting Parts ---

        /// <summary>
        /// Creates the shapes of the parts from their section descriptions.
        /// Returns false if the nesting kernel refused a shape.
        /// </summary>
        public unsafe static bool CreateShapes(
            IntList inPartQuantityList,
            BoolList inPartHolesFillingAllowedList,
            DoubleList inPartGapValueList,
            List<NestingSectionDescription> inPartSectionDescriptionList,
            out IntPtr[] ioShapes,
            out Int32 ioPartsNumber)
        {
            // The quantity list sets the shape count, and the other lists are read at the same
            // index, so each of them needs at least as many entries.
            Int32 aShapeNumber = inPartQuantityList.Count;
            ioShapes = new IntPtr[aShapeNumber];

            // ioPartsNumber is the sum of all quantities; for example, quantities 2 and 3 give 5.
            // It is meant for sizing the parts array passed to CreateParts. On an early false
            // return it counts only the shapes reached so far.
            ioPartsNumber = 0;

            for (Int32 aShapeIndex = 0; aShapeIndex < aShapeNumber; aShapeIndex++)
            {
                Int32 aPartQuantity = inPartQuantityList[aShapeIndex];
                ioPartsNumber += aPartQuantity;

                NestingSectionDescription aPartSectionDescription = inPartSectionDescriptionList[aShapeIndex];
                // Points is the main outline of the shape.
                PointList aGeomPointList = aPartSectionDescription.Points;

                // No special section setup : this is a simple shape
                if (aPartSectionDescription.ExternalProfilePointList.Count == 0)
                {
                    // The outline needs at least one point, because its first converted point is
                    // also read on its own as the last argument of the call.
                    Int32 aPointNumber = aGeomPointList.Count;
                    PN2_Point[] aPointListArray = new PN2_Point[aPointNumber];
                    for (Int32 l = 0; l < aPointNumber; l++)
                    {
                        Point aPoint = aGeomPointList[l];
                        aPointListArray[l] = PN2_CreatePoint(aPoint.X * 1000, aPoint.Y * 1000);
                    }

                    fixed (PN2_Point* aPointsFix = aPointListArray)
                        ioShapes[aShapeIndex] = PN2_AddShape(CurrentSession, aPointsFix, aPointNumber, aPointListArray[0]);
                }
                else
                {                 // Special section setup : this is a complex shape
                    // The main outline comes first and each extra external profile is appended in
                    // order. aProfilesPointsCount lets the kernel split the flat array: a main
                    // outline of 4 points plus profiles of 3 and 5 points gives 3 profiles, counts
                    // of 4, 3 and 5, and 12 points.
                    List<PointList> aExternalProfilePointList = aPartSectionDescription.ExternalProfilePointList;
                    Int32 aTotalPointNumber = aGeomPointList.Count;
                    Int32 aProfilesNumber = aExternalProfilePointList.Count + 1; // +1 for external profile
                    PointList aCombinedComplexPointList = new PointList();
                    aCombinedComplexPointList.AddRange(aGeomPointList);
                    Int32[] aProfilesPointsCount = new Int32[aProfilesNumber];
                    aProfilesPointsCount[0] = aGeomPointList.Count;

                    for (var iExtProf = 0; iExtProf < aExternalProfilePointList.Count; iExtProf++)
                    {
                        PointList aNextProfilePointList = aExternalProfilePointList[iExtProf];
                        aCombinedComplexPointList.AddRange(aNextProfilePointList);
                        aTotalPointNumber += aNextProfilePointList.Count;
                        aProfilesPointsCount[iExtProf + 1] = aNextProfilePointList.Count;
                    }

                    // All profiles are converted together, so index 0 is still the first point of
                    // the main outline.
                    PN2_Point[] aPointListArray = new PN2_Point[aTotalPointNumber];
                    for (Int32 l = 0; l < aTotalPointNumber; l++)
                    {
                        Point aPoint = aCombinedComplexPointList[l];
                        aPointListArray[l] = PN2_CreatePoint(aPoint.X * 1000, aPoint.Y * 1000);
                    }

                    fixed (PN2_Point* aPointsFix = aPointListArray)
                    {
                        fixed (Int32* aProfilesPointsCountFix = aProfilesPointsCount)
                        {
                            ioShapes[aShapeIndex] = PN2_AddComplexShape(CurrentSession,
                                                                        aPointsFix,
                                                                        aProfilesPointsCountFix,
                                                                        aProfilesNumber,
                                                                        aPointListArray[0]);
                        }
                    }
                }

                // A negative handle means the kernel refused the shape. Shapes created before it
                // stay in ioShapes and in the session.
                if ((Int64)ioShapes[aShapeIndex] < 0)
                    return false;

                // Internal points
                if (inPartHolesFillingAllowedList[aShapeIndex])
                {
                    if (aPartSectionDescription.HoleProfilePointList.Count > 0)
                    {
                        for (Int32 l = 0; l < aPartSectionDescription.HoleProfilePointList.Count; l++)
                        {
                            PointList aHolePointList = aPartSectionDescription.HoleProfilePointList[l];

                            Int32 aNbHolePoint = aHolePointList.Count;
                            PN2_Point[] aNestingHolePoints = new PN2_Point[aNbHolePoint];
                            for (Int32 aPtIndex = 0; aPtIndex < aNbHolePoint; aPtIndex++)
                            {
                                Point aCurrPoint = aHolePointList[aPtIndex];
                                aNestingHolePoints[aPtIndex] = PN2_CreatePoint(aCurrPoint.X * 1000, aCurrPoint.Y * 1000);
                            }

                            fixed (PN2_Point* aNestingHolePointsFix = aNestingHolePoints)
                            {
                                // Each hole is added on its own, and the first refusal stops the
                                // whole method.
                                if (PN2_ShapeAddHole(CurrentSession,
                                                     ioShapes[aShapeIndex],
                                                     aNestingHolePointsFix,
                                                     aNbHolePoint) < 0)
                                    return false;
                            }
                        }
                    }
                }

                // Without security profiles, the part gap in metres becomes a uniform protection
                // offset; for example, 0.002 becomes 2.
                if (aPartSectionDescription.SecurityExternalProfilePointList.Count == 0)
                {
                    if (PN2_ShapeSetProtectionOffset(CurrentSession, ioShapes[aShapeIndex], inPartGapValueList[aShapeIndex] * 1000) < 0)
                        return false;
                }
                else
                {
                    // A single security profile uses the simple protection line call.
                    if (aPartSectionDescription.SecurityExternalProfilePointList.Count == 1)
                    {
                        Int32 aSecurityPointNumber = aPartSectionDescription.SecurityExternalProfilePointList[0].Count;
                        PointList aSecurityExternalProfilePointList = aPartSectionDescription.SecurityExternalProfilePointList[0];
                        PN2_Point[] aNestingSecurityExternalPoints = new PN2_Point[aSecurityPointNumber];
                        for (Int32 aPtIndex = 0; aPtIndex < aSecurityPointNumber; aPtIndex++)
                        {
                            Point aCurrPoint = aSecurityExternalProfilePointList[aPtIndex];
                            aNestingSecurityExternalPoints[aPtIndex] = PN2_CreatePoint(aCurrPoint.X * 1000, aCurrPoint.Y * 1000);
                        }
                        fixed (PN2_Point* aNestingSecurityExternalPointsFix = aNestingSecurityExternalPoints)
                        {
                            if (PN2_ShapeSetProtectionLine(CurrentSession,
                                                           ioShapes[aShapeIndex],
                                                           aNestingSecurityExternalPointsFix,
                                                           aSecurityPointNumber) < 0)
                                return false;
                        }
                    }
                    else
                    {
                        // With several security profiles, the points are flattened and the
                        // per-profile counts are passed along, in the same layout as a complex
                        // shape.
                        Int32 aSecurityProfileNumber = aPartSectionDescription.SecurityExternalProfilePointList.Count;
                        Int32 aTotalSecurityNumber = 0;
                        Int32[] aSecurityTotalPointsCount = new Int32[aSecurityProfileNumber];
                        for (var l = 0; l < aSecurityProfileNumber; l++)
                        {
                            aSecurityTotalPointsCount[l] = aPartSectionDescription.SecurityExternalProfilePointList[l].Count;
                            aTotalSecurityNumber += aSecurityTotalPointsCount[l];
                        }

                        // aSecurityPointNumber is the running write index across all profiles, so
                        // each profile continues where the previous one stopped.
                        Int32 aSecurityPointNumber = 0;
                        PN2_Point[] aNestingSecurityExternalPoints = new PN2_Point[aTotalSecurityNumber];
                        for (Int32 aProfIndex = 0; aProfIndex < aPartSectionDescription.SecurityExternalProfilePointList.Count; aProfIndex++)
                        {
                            PointList aSecurityExternalProfilePointList = aPartSectionDescription.SecurityExternalProfilePointList[aProfIndex];
                            Int32 aPtNumber = aSecurityExternalProfilePointList.Count;
                            for (var aPtIndex = 0; aPtIndex < aPtNumber; aPtIndex++)
                            {
                                Point aCurrPoint = aSecurityExternalProfilePointList[aPtIndex];
                                aNestingSecurityExternalPoints[aSecurityPointNumber] = PN2_CreatePoint(aCurrPoint.X * 1000, aCurrPoint.Y * 1000);
                                aSecurityPointNumber++;
                            }
                        }

                        fixed (PN2_Point* aNestingSecurityExternalPointsFix = aNestingSecurityExternalPoints)
                        {
                            fixed (Int32* aSecurityTotalPointsCountFix = aSecurityTotalPointsCount)
                            {
                                if (PN2_ComplexShapeSetProtectionLine(CurrentSession,
                                                                      ioShapes[aShapeIndex],
                                                                      aNestingSecurityExternalPointsFix,
                                                                      aSecurityTotalPointsCountFix,
                                                                      aSecurityProfileNumber) < 0)
                                    return false;
                            }
                        }
                    }

                    // Security internal polygons
                    if (inPartHolesFillingAllowedList[aShapeIndex])
                    {
                        // This is reached only when security external profiles exist; with a plain
                        // protection offset, security holes are not sent.
                        if (aPartSectionDescription.SecurityHoleProfilePointList.Count > 0)
                        {
                            for (Int32 aProfIndex = 0; aProfIndex < aPartSectionDescription.SecurityHoleProfilePointList.Count; aProfIndex++)
                            {
                                Int32 aNbHolePoint = aPartSectionDescription.SecurityHoleProfilePointList[aProfIndex].Count;
                                PointList aSecurityHolePointList = aPartSectionDescription.SecurityHoleProfilePointList[aProfIndex];
                                PN2_Point[] aNestingSecurityHolePoints = new PN2_Point[aNbHolePoint];
                                for (Int32 aPtIndex = 0; aPtIndex < aNbHolePoint; aPtIndex++)
                                {
                                    Point aCurrPoint = aSecurityHolePointList[aPtIndex];
                                    aNestingSecurityHolePoints[aPtIndex] = PN2_CreatePoint(aCurrPoint.X * 1000, aCurrPoint.Y * 1000);
                                }

                                fixed (PN2_Point* aNestingSecurityHolePointsFix = aNestingSecurityHolePoints)
                                {
                                    if (PN2_HoleSetProtectionLine(CurrentSession,
                                                                  ioShapes[aShapeIndex],
                                                                  aNestingSecurityHolePointsFix,
                                                                  aNbHolePoint) < 0)
                                        return false;
                                }
                            }
                        }
                    }
                }
            }

            // True is returned only after every shape has been created and set up.
            return true;
        }

        /// <summary>
        /// Creates several parts from a shape.
        /// The parts are cloned in the PNP session and have the same possible orientations.
        /// </summary>
        public unsafe static void CreatePartsFromAShape(IntPtr inPNShape,
                                                        PartFreedoms inFreedoms,
                                                        Int32 inQuantity,
                                                        out IntPtr[] outParts)
        {
            // outParts stays null when an exception is thrown before the array is allocated.
            outParts = null;

            CheckCurrentSession();

            // A zero shape handle or a quantity of zero is rejected before any kernel call.
            if (inPNShape == IntPtr.Zero || inQuantity == 0)
            {
                throw new System.Exception(Resources.Manager.GetString("Nesting part creation failed."));
            }

            Int32 aOrientationCount;
            PN2_Orientation[] aOrientations;
            MakeOrientations(inFreedoms, out aOrientations, out aOrientationCount);

            if (aOrientations == null)
            {
                throw new System.Exception(Resources.Manager.GetString("Nesting part creation failed."));
            }

            // The array is sized by the quantity, and the kernel fills it with the new part
            // handles through the pinned pointer.
            outParts = new IntPtr[inQuantity];

            fixed (PN2_Orientation* aOrientationsFix = aOrientations)
            {
                fixed (IntPtr* aPartsFix = outParts)
                {
                    // Every clone gets the same orientation array; a negative result is turned
                    // into an exception.
                    if (PN2_AddSeveralParts(CurrentSession, inPNShape, aOrientationsFix, aOrientationCount, inQuantity, aPartsFix) < 0)
                    {
                        throw new System.Exception(Resources.Manager.GetString("Nesting part creation failed."));
                    }
                }
            }
        }

        /// <summary>
        /// Creates all the parts.
        /// </summary>
        /// <param name="ioPartNumber">Number of parts that made it to the session</param>
        /// <param name="ioGlobalPartShapeIndexes">Contains the index of the shape of each part.</param>
        public unsafe static bool CreateParts(
            IntPtr[] inShapes,
            IntList inPartQuantityList,
            List<PartFreedoms> inPartFreedomsList,
            IntList inPartPriorityList,
            IntList inPartIndexes,
            IntPtr[] ioParts,
            IntList ioPartShapeIndexes,
            IntList ioGlobalPartShapeIndexes,
            out Int32 ioPartNumber)
        {
            // ioPartNumber doubles as the next write index into ioParts, so ioParts must be
            // allocated for the total quantity beforehand.
            ioPartNumber = 0;

            CheckCurrentSession();

            // Shapes are read by the same index from inShapes, the freedoms, the priorities and
            // inPartIndexes.
            for (Int32 aShapeIndex = 0; aShapeIndex < inPartQuantityList.Count; aShapeIndex++)
            {
                Int32 aPartQuantity = inPartQuantityList[aShapeIndex];

                // Get part freedom (orientations)
                Int32 aOrientationCount;
                PN2_Orientation[] aOrientations;

                // Orientations are rebuilt for each shape from that shape's freedoms.
                MakeOrientations(inPartFreedomsList[aShapeIndex],
                                 out aOrientations,
                                 out aOrientationCount);

                if (aPartQuantity == 1)
                {
                    fixed (PN2_Orientation* aOrientationsFixed = aOrientations)
                    {
                        // A single part is added directly rather than through the several-parts
                        // call.
                        ioParts[ioPartNumber] = PN2_AddPart(CurrentSession, inShapes[aShapeIndex], aOrientationsFixed, aOrientationCount);
                    }

                    // An empty priority list means that no priority is set; otherwise it must hold
                    // one entry per shape.
                    if (inPartPriorityList.Count > 0)
                    {
                        Int32 aCurrPartPriority = inPartPriorityList[aShapeIndex];
                        if (PN2_PartSetPriority(CurrentSession, ioParts[ioPartNumber], aCurrPartPriority) < 0)
                            return false;
                    }

                    ioPartNumber++;
                    // Each part adds one entry to both index lists, so they stay parallel to
                    // ioParts. For example, quantities 1 and 2 give shape indexes 0, 1 and 1.
                    ioPartShapeIndexes.Add(aShapeIndex);
                    // The global index comes from inPartIndexes, which maps this local shape
                    // position to the caller's own numbering.
                    Int32 aGlobalShapeIndex = inPartIndexes[aShapeIndex];
                    // Positive and / or negative and / or hole part index
                    ioGlobalPartShapeIndexes.Add(aGlobalShapeIndex);
                }
                else
                {
                    // Multiple parts
                    IntPtr[] aParts = new IntPtr[aPartQuantity];

                    // A quantity of zero also takes this branch; its loop then adds no part and no
                    // index entry.
                    fixed (PN2_Orientation* aOrientationsFixed = aOrientations)
                    {
                        fixed (IntPtr* aPartsFix = aParts)
                        {
                            if (PN2_AddSeveralParts(CurrentSession, inShapes[aShapeIndex], aOrientationsFixed, aOrientationCount, aPartQuantity, aPartsFix) < 0)
                            {
                                // An early false leaves ioParts, ioPartNumber and both index lists
                                // holding the parts added so far.
                                return false;
                            }
                        }
                    }

                    for (Int32 aPartIndex = 0; aPartIndex < aPartQuantity; aPartIndex++)
                    {
                        // The handles returned by the kernel are copied one by one after those
                        // already in ioParts.
                        Int32 aLastValidPartIndex = ioPartNumber;

                        ioParts[aLastValidPartIndex] = aParts[aPartIndex];

                        if (inPartPriorityList.Count > 0)
                        {
                            Int32 aCurrPartPriority = inPartPriorityList[aShapeIndex];
                            if (PN2_PartSetPriority(CurrentSession, ioParts[aLastValidPartIndex], aCurrPartPriority) < 0)
                                return false;
                        }

                        // ioPartNumber advances only after any priority has been set successfully.
                        ioPartNumber++;

                        ioPartShapeIndexes.Add(aShapeIndex);
                        Int32 aGlobalShapeIndex = inPartIndexes[aShapeIndex];
                        // Positive part index negative part index hole part index
                        ioGlobalPartShapeIndexes.Add(aGlobalShapeIndex);
                    }
                }
            }
            // On success, ioPartNumber equals the sum of all quantities.
            return true;
        }
        #endregion

        #region --- Private Methods : POINTS LISTS ---

        /// <summary>
        /// Creates all the points.
        /// </summary>
        private static PN2_Point[] CreatePoints(PointList inPoints)
        {
            // Converts one point list to kernel points, scaling each coordinate by 1000.
            PN2_Point[] aPoints = new PN2_Point[inPoints.Count];

            for (Int32 i = 0; i < inPoints.Count; i++)
            {
                Point aPoint = inPoints[i];
                aPoints[i] = PN2_CreatePoint(aPoint.X * 1000, aPoint.Y * 1000);
            }

            return aPoints;
        }

        /// <summary>
        /// Creates all the points in a set of list.
        /// </summary>
        private static PN2_Point[] CreateAllPoints(List<PointList> inPointList, ref Int32[] outProfilePointCount)
        {
            // First pass: count the points so the flat array can be allocated once.
            Int32 aTotalPointNb = 0;

            for (Int32 aListIndex = 0; aListIndex < inPointList.Count; aListIndex++)
            {
                aTotalPointNb += inPointList[aListIndex].Count;
            }

            PN2_Point[] aPoints = new PN2_Point[aTotalPointNb];

            // The ref array is replaced with a new one holding one count per list; for lists of 3
            // and 2 points it becomes 3 and 2, with 5 points in all.
            outProfilePointCount = new Int32[inPointList.Count];

            // Despite its name, aCurrProfile counts the points written, not the profiles.
            Int32 aCurrProfile = 0;

            for (Int32 aListIndex = 0; aListIndex < inPointList.Count; aListIndex++)
            {
                outProfilePointCount[aListIndex] = inPointList[aListIndex].Count;
                for (Int32 aPointIndex = 0; aPointIndex < inPointList[aListIndex].Count; aPointIndex++)
                {
                    Point aCurrPoint = inPointList[aListIndex][aPointIndex];
                    aPoints[aCurrProfile] = PN2_CreatePoint(aCurrPoint.X * 1000, aCurrPoint.Y * 1000);
                    aCurrProfile++;
                }
            }

            return aPoints;
        }

        /// <summary>
        /// Makes the possible orientations of a part from its freedoms.
        /// </summary>
        private static void MakeOrientations(PartFreedoms inFreedoms, out PN2_Orientation[] outOrientations, out Int32 outOrientationCount)
        {
            // Neither output is left null on return: free rotation gives one entry, otherwise
            // there is one entry per angle.
            outOrientations = null;
            outOrientationCount = 0;

            // Free rotation
            if (inFreedoms.RotationType == RotationType.Free)
            {
                // Free rotation needs only a single orientation, carrying the vertical-symmetry
                // flag.
                outOrientationCount = 1;
                outOrientations = new PN2_Orientation[1];
                outOrientations[0] = PN2_CreateFreeOrientation(inFreedoms.SymmetryAroundVerticalAxis);
                return;
            }

            // Given rotation angles
            outOrientationCount = inFreedoms.RotationAngles.Count;
            // An empty angle list gives an empty array with a count of zero.
            outOrientations = new PN2_Orientation[outOrientationCount];

            for (Int32 aAngleIndex = 0; aAngleIndex < outOrientationCount; aAngleIndex++)
            {
                // With symmetry allowed, every given angle becomes an x-flipped orientation; for
                // example, angles 0 and 90 give two flipped orientations.
                if (inFreedoms.SymmetryAroundVerticalAxis)
                    outOrientations[aAngleIndex] = PN2_CreateXFlippedOrientation(inFreedoms.RotationAngles[aAngleIndex]);
                else
                    outOrientations[aAngleIndex] = PN2_CreateOrientation(inFreedoms.RotationAngles[aAngleIndex]);
            }
        }
        #endregion        
    }
}
