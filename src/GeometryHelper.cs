/*
 * Shared static helpers that turn a planar nesting section into 2D polygons and then measure or
 * move those polygons. MakeSectionPolygons checks the section, builds a planar tool shape from it,
 * and applies the caller's transform to both that shape and the section plane. It then tessellates
 * each kept loop into a closed point list, reversed when the profile is clockwise, and sorts the
 * lists into outer and inner results. Those lists can be passed to GetBiggestPolygon to pick the
 * one with the widest extent, to TransformPolygons to move them in place, or to
 * IsRectangularPolygon to detect an axis-aligned rectangle and read its size.
 */
using System;
using System.Linq;
using System.Text;
using ZalsaNia.Kernel.G;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D2.Curves;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.G.D3.Shapes;
using ZalsaNia.Kernel.G.D3.Shapes.PlanarSheets;
using ZalsaNia.Kernel.G.D3.Shapes.Modifications;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.TX.Curves;
using ZalsaNia.Kernel.TX.Items;
using ZalsaNia.Kernel.TX.Miscellaneous;
using ZalsaNia.Kernel.XK.PowerNest;

using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.SX.Collections.Generic;
using ZalsaNia.Kernel.TX.Properties;
using ZalsaNia.Kernel.TX.Units;

namespace ZalsaNia.Kernel.XK.PowerNest
{
    /// <summary>
    /// Class permettant de factoriser les méthodes communes
    /// </summary>
    public static class GeometryHelper
    {
        /// <summary>
        /// Methode permettant d'obtenir les polygones extérieurs et eventuellement intérieurs de la section en 2D
        /// </summary>
        /// <param name="inLinearTolerance"></param>
        /// <param name="inAngularTolerance"></param>
        /// <param name="inSection">Section</param>
        /// <param name="inLinearPolygonizationTolerance">Tolerance de polygonalisation</param>
        /// <param name="inAngularPolygonizationTolerance">Tolerance de polygonalisation angulaire</param>
        /// <param name="inForPart">Est ce pour une piece?</param>
        /// <param name="inWantsHoles">Veut on les boucles internes?</param>
        /// <param name="inTransform">La Transformation a appliquer</param>
        /// <param name="outExternalPointList">Liste de points externes</param>
        /// <param name="outInternalPointList">Liste de points internes</param>
        /// 

        public static void MakeSectionPolygons(double inLinearTolerance, double inAngularTolerance, IGeometricSection inSection, 
                                   double inLinearPolygonizationTolerance, double inAngularPolygonizationTolerance,
                                   bool inForPart, bool inWantsHoles, Kernel.G.D3.Transform inTransform,
                                   List<PointList> outExternalPointList, List<PointList> outInternalPointList)
        {
            // Both output lists are cleared first, so after the call they hold only this section's
            // loops, and they are left empty when one of the checks below throws.
            outExternalPointList.Clear();
            outInternalPointList.Clear();

            if (inSection.IsEmpty)
            {
                throw new Exception(Resources.Manager.GetString("Nesting section is empty."));
            }

            // The plane and 2D profile built below need a flat section, so a non-planar section is
            // rejected with an exception instead of being projected.
            if (!inSection.IsPlanar(inLinearTolerance, inAngularTolerance))
            {
                throw new Exception(Resources.Manager.GetString("Nesting section is not planar."));
            }

            Kernel.G.D3.Plane sectionPlane = inSection.Plane;

            // The plane gets the same transform as the tool shape below, so the transformed edges
            // lie in it when they are turned into a 2D profile.
            sectionPlane.Transform(inTransform);

            PlanarSheetMaker planarMaker = new PlanarSheetMaker(Kernel.SX.Version.Current);
            planarMaker.Section = inSection;
            // Thicken is left null, so no thickness is requested when the tool shape is made from
            // the section.
            planarMaker.Thicken = null;

            //previewkey: we don't want design start and end datum
            ItemMonikerKey moniker = new ItemMonikerKey(ItemOperationKey.PreviewKey);

            Shape planarToolShape = planarMaker.MakeTool(null, moniker);

            ShapeTransformer transformer = new ShapeTransformer(Kernel.SX.Version.Current, planarToolShape)
            {
                Transformation = inTransform
            };

            // The shape is transformed before its loops are read, so every point produced below is
            // already in the target frame.
            transformer.Transform(planarToolShape);
            LoopList firstLoopList = new LoopList(planarToolShape.LoopCount);
            
            planarToolShape.GetLoops(firstLoopList);

            for (int i = 0; i < firstLoopList.Count; i++)
            {
                // Outer loops are always kept; every other loop is kept only when holes are
                // requested.
                if (firstLoopList[i].Type == LoopType.Outer || inWantsHoles)
                {
                    EdgeList edgeList = new EdgeList();

                    BoolList edgeOrientation = new BoolList();

                    // Edges are collected in their order along the loop, so the profile and its
                    // points follow the contour.
                    firstLoopList[i].GetOrderedEdges(edgeList, edgeOrientation);

                    //D2 profile
                    GeometricProfile profile = edgeList.MakeD2GeometricProfile(inLinearTolerance, inAngularTolerance, sectionPlane);

                    PointList planProfile2DPoints = new PointList();

                    //tesselletion en 2d
                    profile.MakePoints(inLinearPolygonizationTolerance, inAngularPolygonizationTolerance, planProfile2DPoints);

                    //On remplace le dernier point par le premier
                    if (planProfile2DPoints.Count >= 2)
                    {
                        // The last tessellated point is overwritten with the first so the polygon
                        // closes exactly; a square tessellated to 5 points ends on a copy of point
                        // 0 rather than on a point that is only within tolerance of it. A list of
                        // fewer than two points is left as is.
                        planProfile2DPoints.ReplaceAt(planProfile2DPoints.Count - 1, planProfile2DPoints.GetFirst());
                    }

                    //Test d'inversion du profil
                    if (profile.FindIfIsClockWise())
                    {
                        // Reversing clockwise profiles gives the kept point lists a single winding
                        // direction.
                        planProfile2DPoints.Reverse();
                    }

                    //Liste de points transformes
                    if (firstLoopList[i].Type == LoopType.Outer)
                    {
                        // The loop type decides the target list, so holes never land among the
                        // outer polygons.
                        outExternalPointList.Add(planProfile2DPoints);
                    }
                    else
                    {
                        outInternalPointList.Add(planProfile2DPoints);
                    }
                }
            }
        }

        /// <summary>
        /// On recupere l'index du polygone le plus grand
        /// </summary>
        /// <param name="inPointsList"></param>
        /// <returns></returns>
        public static int GetBiggestPolygon(List<PointList> inPointsList)
        {
            // Returns -1 for a null or empty list, and also when every entry in it is null or
            // empty.
            if (inPointsList == null || inPointsList.IsEmpty)
                return -1;

            int returnValue = -1;

            Extent subExtent;

            double extentArea = 0;

            for (int i = 0; i < inPointsList.Count; i++)
            {
                PointList outerPointList = inPointsList[i];

                if (outerPointList == null || outerPointList.IsEmpty)
                    continue;

                // Size is judged by the area of the bounding extent, not of the polygon itself, so
                // an L shape counts as its full enclosing box.
                subExtent = outerPointList.GetExtent();

                // The first usable polygon seeds the maximum; later ones replace it only when
                // strictly larger, so ties keep the earliest index: extents of area 4, 9 and 9
                // give index 1.
                if (returnValue == -1)
                {
                    extentArea = subExtent.Area;
                    returnValue = i;
                }
                else if (subExtent.Area > extentArea)
                {
                    extentArea = subExtent.Area;
                    returnValue = i;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Transformation de nos polygones 2D
        /// </summary>
        /// <param name="inPointsList"></param>
        /// <param name="inTransform"></param>
        public static void TransformPolygons(List<PointList> inPointsList, Transform inTransform)
        {
            if (inPointsList == null || inPointsList.IsEmpty)
                return;

            for (int i = 0; i < inPointsList.Count; i++)
            {
                PointList pointsList = inPointsList[i];

                for (int j= 0; j < pointsList.Count; j++)
                {
                    Point point = pointsList[j];
                    // Each point is transformed in a local and written back with ReplaceAt, so the
                    // caller's polygons are changed in place and nothing new is returned.
                    point.Transform(inTransform);
                    pointsList.ReplaceAt(j,point);
                }
            }
        }

        /// <summary>
        /// Returns true and the rectangle's sizes when the points form a closed, axis-aligned
        /// rectangle; on any false result both outputs stay 0.
        /// </summary>
        public static bool IsRectangularPolygon(double inLinearTolerance, double inAngularTolerance, PointList inPoints, out double outLength, out double outWidth)
        {
            outLength = 0;

            outWidth = 0;

            // A closed rectangle is four corners plus a repeated first point, so exactly five
            // points are accepted.
            if (inPoints == null || inPoints.Count != 5) return false;

            // La polyline est elle fermé ?
            if (inPoints.GetFirst().CoincidesWith(inPoints.GetLast(), inLinearTolerance) == false)
                return false;

            //les vecteurs partant du premier point
            Vector vector1 = new Vector(inPoints[0], inPoints[1]);

            // Opposite sides are compared as 0→1 against 3→2, so both vectors run in the same
            // direction along a true rectangle.
            Vector vector2 = new Vector(inPoints[3], inPoints[2]);

            // 0.05 degres
            if (vector1.IsParallelTo(vector2, false, 0.0008726646259971648) == false)
                return false;

            //les autres vecteurs
            Vector vector3 = new Vector(inPoints[1], inPoints[2]);

            // Once both pairs of opposite sides are parallel the shape is a parallelogram; the
            // right angle at point 0, checked next, makes it a rectangle.
            Vector vector4 = new Vector(inPoints[0], inPoints[3]);

            // 0.05 degres
            if (vector3.IsParallelTo(vector4, false, 0.0008726646259971648) == false)
            {
                return false;
            }


            //les deux vecteurs du premier point doivent être orthogonaux

            if (vector1.IsOrthoTo(vector4, inAngularTolerance) == false)
                return false;

            // Only axis-aligned rectangles pass, and outLength is always the side along X:
            // (0,0),(10,0),(10,4),(0,4),(0,0) has side 0→1 along X, giving length 10 and width 4,
            // while (0,0),(0,4),(10,4),(10,0),(0,0) has side 0→1 along Y, so the two norms swap
            // and again give 10 and 4.
            if (vector1.IsParallelTo(UnitVector.VX, false, inAngularTolerance))
            {
                outLength = vector1.Norm;
                outWidth = vector4.Norm;
            }
            else if (vector1.IsParallelTo(UnitVector.VY, false, inAngularTolerance))
            {
                outLength = vector4.Norm;
                outWidth = vector1.Norm;
            }
            else
                return false;

            return true;
        }
    }
}
