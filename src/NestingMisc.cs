/*
 * Builds the nesting kernel's sheet from a planar 3D section, and switches kernel call logging on
 * and off. CreateSheet polygonizes the section and moves its biggest outer polygon so that the
 * minimum corner of its extent sits at the origin. It then rotates the outline according to the
 * packing mode and moves it back to the origin, returning the transforms used. A rectangular
 * outline becomes a plain metal sheet with one gap per side; any other outline becomes a polygonal
 * sheet with a uniform gap. Holes of the main section and outer polygons of an optional defect
 * section are then added as sheet defects.
 */
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.SX.Collections;
using System;

using static ZalsaNia.Kernel.XK.PowerNest.Wrapper;

namespace ZalsaNia.Kernel.XK.PowerNest
{
    public static partial class PowerNest
    {
        #region --- Nesting Misc ---

        /// <summary>
        /// Start logging all function calls
        /// </summary>
        /// <remarks>
        /// Warning: this function overwrites the log file! You need to call this before any other functions
        /// and stop logging before exiting the program.
        /// </remarks>
        public static bool StartLogFunctionCalls()
        {
            // Any exception from creating the folder, the file or the kernel call is turned into a
            // false return instead of propagating.
            try
            {
                // GetTempPath returns a path ending with a separator, so plain concatenation gives
                // a sub-folder; its trailing backslash lets the file name be appended directly
                // below.
                String aTempFolder = System.IO.Path.GetTempPath() + "MS Nesting\\";

                if (!System.IO.Directory.Exists(aTempFolder))
                    System.IO.Directory.CreateDirectory(aTempFolder);

                string aTempLogFile = aTempFolder + "nesting.log";

                // Creating and immediately closing a writer leaves an empty file, so the path
                // exists before it is handed to the kernel; an existing file is not touched here.
                if (!System.IO.File.Exists(aTempLogFile))
                    System.IO.File.CreateText(aTempLogFile).Close();
                // A nonzero result from the kernel is reported as success.
                return (Wrapper.PN2_LogFunctionCalls(aTempLogFile) != 0);
            }
            catch
            {
                return false;
            }
       }

        /// <summary>
        /// Stop logging all function calls
        /// </summary>
        /// <remarks>
        /// Warning: you must call this before exiting your program!
        /// </remarks>
        public static bool StopLogFunctionCalls()
        {
            try
            {
                // A null path is what ends logging; as when starting, a nonzero result means
                // success and an exception gives false.
                return (Wrapper.PN2_LogFunctionCalls(null) != 0);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region --- Nesting Support & Misc Geometries ---

        /// <summary>
        /// Requires a current session. All lengths are in metres and are multiplied by 1000 before
        /// reaching the kernel. Returns the kernel's sheet handle; an invalid section or a kernel
        /// refusal throws an exception carrying the same message.
        /// </summary>
        public unsafe static IntPtr CreateSheet(
            Double inLinearTolerance,
            Double inAngularTolerance,
            IGeometricSection inSection,
            IGeometricSection inDefectSection,
            Double inLinearPolygonizationTolerance,
            Double inAngularPolygonizationTolerance,
            Double inUniformBorderGap,
            Double inTopBorderGap,
            Double inBottomBorderGap,
            Double inLeftBorderGap,
            Double inRightBorderGap,
            PackingMode inPackingMode,
            out ZalsaNia.Kernel.G.D3.Transform outRefTransform,
            out Point outRefPoint,
            out ZalsaNia.Kernel.G.D2.Transform outPackingTransform)
        {
            // The out parameters are set first, so they hold the origin and identity transforms if
            // an exception leaves the method early.
            outRefPoint = Point.P0;
            outRefTransform = ZalsaNia.Kernel.G.D3.Transform.Identity;
            outPackingTransform = ZalsaNia.Kernel.G.D2.Transform.Identity;

            CheckCurrentSession();

            // Main section (required)
            if (inSection.IsEmpty)
                throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));

            // Planarity is tested with the same tolerances that are later given to the
            // polygonizer.
            if (!inSection.IsPlanar(inLinearTolerance, inAngularTolerance))
                throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));

            ZalsaNia.Kernel.G.D3.Frame aPlaneFrame = inSection.Plane.Frame;
            // This transform is built from the section's plane frame and the OXYZ frame; it is
            // only returned to the caller and is never applied to the polygons below.
            outRefTransform.SetFramePositioning(aPlaneFrame, ZalsaNia.Kernel.G.D3.Frame.OXYZ);

            // WantsHoles makes the polygonizer fill InternalPointsList with the inner profiles,
            // which are later added to the sheet as defects.
            NestingSectionPolygonizationMaker aPolygonizer = new NestingSectionPolygonizationMaker(ZalsaNia.Kernel.SX.Version.Current, inLinearTolerance, inAngularTolerance);
            aPolygonizer.LinearPolygonizationTolerance = inLinearPolygonizationTolerance;
            aPolygonizer.AngularPolygonizationTolerance = inAngularPolygonizationTolerance;
            aPolygonizer.Section = inSection as PlanarGeometricSection;
            aPolygonizer.GeometryType = PolygonizationGeometryType.Support;
            aPolygonizer.WantsHoles = true;

            try
            {
                // Any polygonization failure is replaced by the generic creation exception, so the
                // original error detail is not kept.
                aPolygonizer.Polygonize();
            }
            catch
            {
                throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));
            }

            // 1) Selects the biggest external sub-polygon
            Int32 aCurrentPolygon = GeometryHelper.GetBiggestPolygon(aPolygonizer.ExternalPointsList);
            // Only the biggest external polygon becomes the sheet outline, but every external and
            // internal polygon still goes through the same transforms so that they stay aligned
            // with it.
            Extent aExtent = aPolygonizer.ExternalPointsList[aCurrentPolygon].GetExtent();

            // 2) Translates according to extents
            Point aExtentTopLeft = new Point(aExtent.XMin, aExtent.YMin);
            // outRefPoint keeps the extent minimum in section coordinates before any move. For
            // example, an extent with XMin 2 and YMin 3 gives a translation of (-2, -3), which
            // moves that corner to the origin.
            outRefPoint = aExtentTopLeft;
            Transform aTranslationTransform = new Transform();
            aTranslationTransform.SetTranslation(new Vector(aExtentTopLeft, Point.P0));

            // Outer and inner polygons get the same translation, so holes keep their place
            // relative to the outline.
            GeometryHelper.TransformPolygons(aPolygonizer.ExternalPointsList, aTranslationTransform);
            GeometryHelper.TransformPolygons(aPolygonizer.InternalPointsList, aTranslationTransform);

            // 3) Rotates according to packing mode
            Double aAngle = 0;

            // Top turns the outline by 90 degrees, Right by 180 and Bottom by 270; any other mode
            // keeps an angle of 0.
            if (inPackingMode == PackingMode.Top)
                aAngle = Global.HalfPI;
            else if (inPackingMode == PackingMode.Right)
                aAngle = Math.PI;
            else if (inPackingMode == PackingMode.Bottom)
                aAngle = 3 * Global.HalfPI;

            Transform aRotationTransform = new Transform();
            // The rotation is about the origin, so the outline can end up at negative coordinates;
            // the second translation below brings it back.
            aRotationTransform.SetRotation(Point.P0, aAngle);

            GeometryHelper.TransformPolygons(aPolygonizer.ExternalPointsList, aRotationTransform);
            GeometryHelper.TransformPolygons(aPolygonizer.InternalPointsList, aRotationTransform);

            // 4) Translates according to extents again
            aExtent = aPolygonizer.ExternalPointsList[aCurrentPolygon].GetExtent();
            // The extent is measured again after the rotation. For example, a 4 by 2 rectangle at
            // the origin turned by 90 degrees spans x from -2 to 0, so it is shifted by (2, 0).
            aExtentTopLeft = new Point(aExtent.XMin, aExtent.YMin);
            Transform aSecondTranslationTransform = new Transform();
            aSecondTranslationTransform.SetTranslation(new Vector(aExtentTopLeft, Point.P0));

            // The packing transform combines only the rotation and this second translation; the
            // first translation is not part of it and is returned only as outRefPoint.
            GeometryHelper.TransformPolygons(aPolygonizer.ExternalPointsList, aSecondTranslationTransform);
            GeometryHelper.TransformPolygons(aPolygonizer.InternalPointsList, aSecondTranslationTransform);

            // 5) Concatenates both transforms for the packing
            outPackingTransform = aSecondTranslationTransform * aRotationTransform;

            // 6) Creates the PowerNest sheet
            IntPtr aSheet = IntPtr.Zero;

            // The rectangle test runs on the outline after all three moves, and its length and
            // width come out in metres.
            PointList aExternalPointList = aPolygonizer.ExternalPointsList[aCurrentPolygon];
            Double aLength;
            Double aWidth;

            if (GeometryHelper.IsRectangularPolygon(inLinearTolerance, inAngularTolerance, aExternalPointList, out aLength, out aWidth))
            {
                // The width is passed before the length.
                aSheet = PN2_AddMetalSheet(CurrentSession, aWidth * 1000, aLength * 1000);

                // The gaps given by the caller follow the sides of the unrotated outline. Because
                // the sheet has been turned, each kernel side takes the gap of the side that moved
                // there; with any other packing mode the gaps stay as given.
                Double aLeftBorderGap = inLeftBorderGap;
                Double aRightBorderGap = inRightBorderGap;
                Double aBottomBorderGap = inBottomBorderGap;
                Double aTopBorderGap = inTopBorderGap;

                // For Top, the left side takes the top gap, the right side the bottom gap, the
                // bottom the left gap and the top the right gap.
                if (inPackingMode == PackingMode.Top)
                {
                    aLeftBorderGap = inTopBorderGap;
                    aRightBorderGap = inBottomBorderGap;
                    aBottomBorderGap = inLeftBorderGap;
                    aTopBorderGap = inRightBorderGap;
                }
                else if (inPackingMode == PackingMode.Right)
                {
                    aLeftBorderGap = inRightBorderGap;
                    aRightBorderGap = inLeftBorderGap;
                    aBottomBorderGap = inTopBorderGap;
                    aTopBorderGap = inBottomBorderGap;
                }
                else if (inPackingMode == PackingMode.Bottom)
                {
                    aLeftBorderGap = inBottomBorderGap;
                    aRightBorderGap = inTopBorderGap;
                    aBottomBorderGap = inRightBorderGap;
                    aTopBorderGap = inLeftBorderGap;
                }

                // A negative kernel result means the gaps were refused.
                if( PN2_SheetAddBorderGaps(CurrentSession, aSheet, aLeftBorderGap * 1000, aRightBorderGap * 1000, aBottomBorderGap * 1000, aTopBorderGap * 1000) < 0)
                    throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));
            }
            else
            {
                // Polygonal metal sheet
                PointList aSheetPointsList = aPolygonizer.ExternalPointsList[aCurrentPolygon];
                // Each vertex of the transformed outline is converted to kernel units.
                Int32 aNbSheetPoint = aSheetPointsList.Count;
                PN2_Point[] aPoints = new PN2_Point[aNbSheetPoint];
                for (Int32 aPtIndex = 0; aPtIndex < aNbSheetPoint; aPtIndex++)
                {
                    Point aCurrPoint = aSheetPointsList[aPtIndex];
                    aPoints[aPtIndex] = PN2_CreatePoint(aCurrPoint.X * 1000, aCurrPoint.Y * 1000);
                }

                fixed (PN2_Point* aPointsFix = aPoints)
                {
                    // Only the uniform gap applies here; Math.Abs makes it nonnegative, so -0.005
                    // m becomes 5.
                    aSheet = PN2_AddPolygonalSheetWithBorderGap(CurrentSession, aPointsFix, aNbSheetPoint, Math.Abs(inUniformBorderGap * 1000));
                    // A negative handle means the kernel refused the polygon.
                    if (aSheet.ToInt64() < 0)
                        throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));
                }
            }

            //=> Adds the main internal polygon
            if (!aPolygonizer.InternalPointsList.IsEmpty)
            {
                // Every internal polygon from the polygonizer, not only the holes of the chosen
                // outline, becomes a defect on the sheet.
                for (Int32 aProfIndex = 0; aProfIndex < aPolygonizer.InternalPointsList.Count; aProfIndex++)
                {
                    PointList aInternPointsList = aPolygonizer.InternalPointsList[aProfIndex];
                    Int32 aNbSheetPoint = aInternPointsList.Count;
                    PN2_Point[] aPoints = new PN2_Point[aNbSheetPoint];
                    for (Int32 aPtIndex = 0; aPtIndex < aNbSheetPoint; aPtIndex++)
                    {
                        Point aCurrPoint = aInternPointsList[aPtIndex];
                        aPoints[aPtIndex] = PN2_CreatePoint(aCurrPoint.X * 1000, aCurrPoint.Y * 1000);
                    }

                    fixed (PN2_Point* aPointsFix = aPoints)
                    {
                        if (PN2_SheetAddDefect(CurrentSession,
                                                aSheet,
                                                aPointsFix,
                                                aNbSheetPoint) < 0)
                            throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));
                    }
                }
            }

            //=> Adds the defects sections
            if (inDefectSection != null)
            {
                // The defect section is optional, but when it is given it must be non-empty and
                // planar like the main section.
                if (inDefectSection.IsEmpty)
                    throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));

                if (!inDefectSection.IsPlanar(inLinearTolerance, inAngularTolerance))
                    throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));

                // The defect polygonizer uses the same settings as the main one.
                NestingSectionPolygonizationMaker aDefectPolygonizer = new NestingSectionPolygonizationMaker(ZalsaNia.Kernel.SX.Version.Current, inLinearTolerance, inAngularTolerance);
                aDefectPolygonizer.LinearPolygonizationTolerance = inLinearPolygonizationTolerance;
                aDefectPolygonizer.AngularPolygonizationTolerance = inAngularPolygonizationTolerance;
                aDefectPolygonizer.Section = inDefectSection as PlanarGeometricSection;
                aDefectPolygonizer.GeometryType = PolygonizationGeometryType.Support;
                aDefectPolygonizer.WantsHoles = true;

                try
                {
                    aDefectPolygonizer.Polygonize();
                }
                catch
                {
                    throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));
                }

                // A defect section with inner profiles is rejected; only its outer polygons are
                // used.
                if (aDefectPolygonizer.InternalPointsList.Count > 0)
                    throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));

                // 2 ) Translates according to extents
                GeometryHelper.TransformPolygons(aDefectPolygonizer.ExternalPointsList, aTranslationTransform);

                // 3) Rotates according to packing mode
                GeometryHelper.TransformPolygons(aDefectPolygonizer.ExternalPointsList, aRotationTransform);

                // 4) Translates according to extents again
                GeometryHelper.TransformPolygons(aDefectPolygonizer.ExternalPointsList, aSecondTranslationTransform);

                // Each defect outline went through the three transforms computed from the main
                // outline, so it lines up with the sheet before it is added.
                for (int aSectionIndex = 0; aSectionIndex < aDefectPolygonizer.ExternalPointsList.Count; aSectionIndex++)
                {
                    PointList aSectionPointsList = aDefectPolygonizer.ExternalPointsList[aSectionIndex];
                    Int32 aNbPoint = aSectionPointsList.Count;
                    PN2_Point[] aNestingPoints = new PN2_Point[aNbPoint];
                    for (Int32 aPtIndex = 0; aPtIndex < aNbPoint; aPtIndex++)
                    {
                        Point aCurrPoint = aSectionPointsList[aPtIndex];
                        aNestingPoints[aPtIndex] = PN2_CreatePoint(aCurrPoint.X * 1000, aCurrPoint.Y * 1000);
                    }

                    fixed (PN2_Point* aNestingPointsFix = aNestingPoints)
                    {
                        if (PN2_SheetAddDefect(CurrentSession,
                                               aSheet,
                                               aNestingPointsFix,
                                               aNbPoint) < 0)
                            throw new Exception(Resources.Manager.GetString("Nesting support creation failed."));
                    }
                }
            }
            // On success the out parameters hold the reference point, the plane transform and the
            // packing transform used above.
            return aSheet;
        }
        #endregion
    }
}
