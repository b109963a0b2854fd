/*
 * Converts the closed profiles of a planar section into 2D polygons and also reports the total
 * profile length, the area and the XY extent. Polygonize rebuilds each closed profile on the OXY
 * plane using only lines and circular arcs, with biarcs standing in for other curves, and turns
 * that rebuilt section into a planar sheet. It then walks the sheet's loops and orients each edge
 * along its loop. Each edge is sampled through PolygonizeCircleCurve, and the points are
 * optionally mapped into ReferencePlane. Clockwise loops are reversed using FindIfIsClockWise, and
 * each loop is filed as external or internal. Settings must be assigned before Polygonize runs,
 * and the result properties hold its output.
 */
using System;
using ZalsaNia.Kernel.G;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D2.Curves;
using ZalsaNia.Kernel.G.D2.Curves.Thicken;
using ZalsaNia.Kernel.G.D3.Shapes;
using ZalsaNia.Kernel.G.D3.Shapes.Creations;
using ZalsaNia.Kernel.G.D3.Shapes.PlanarSheets;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.SX.Collections.Generic;
using ZalsaNia.Kernel.TX.Items;
using D2 = ZalsaNia.Kernel.G.D2;
using D3 = ZalsaNia.Kernel.G.D3;
using Version = ZalsaNia.Kernel.SX.Version;

namespace ZalsaNia.Kernel.XK.PowerNest
{
   /// <summary>
   /// Implementation of the NestingSectionPolygonizationMaker component
   /// </summary>
   public class NestingSectionPolygonizationMaker
   {
      #region Constructor

      /// <summary>
      /// Constructor of the component.
      /// </summary>
      public NestingSectionPolygonizationMaker(Version inVersion, double inLinearTolerance, double inAngularTolerance)
      {
         // Stores the modelling tolerances used for closure, linearity and inside-direction tests.
         // The polygonization tolerances, section, reference plane, geometry type and hole flag
         // get defaults here and can be changed through their properties before Polygonize.
         version = inVersion;
         linearTolerance = inLinearTolerance;
         angularTolerance = inAngularTolerance;
         // Default chordal and angular tolerances for the biarc approximation and for circle
         // sampling, kept separate from the modelling tolerances above.
         linearPolygonizationTolerance = 1.0E-05d;
         angularPolygonizationTolerance = 0.0008726646259971648d;
         section = null;
         referencePlane = null;
         geometryType = PolygonizationGeometryType.Part;
         wantsHoles = true;
         // The result lists are created once. Polygonize clears and refills these same instances,
         // so references taken from the properties see each new run.
         externalPointsList = new List<PointList>();
         internalPointsList = new List<PointList>();
         perimeter = 0.0d;
         area = 0.0d;
         // Results stay zero and empty until Polygonize runs.
         extent = D2.Extent.Empty;
      }

      #endregion

      #region Properties

      /// <summary>
      /// <see cref="ZalsaNia.Kernel.SX.Version"/>
      /// </summary>
      public Version Version => version;

      /// <summary>
      /// <see cref="System.Double"/>
      /// </summary>
      public double LinearTolerance
      {
         // Decides whether a profile is closed, whether a segment counts as a line and whether a
         // sampled curve is closed, and is passed to the face's inside-direction query.
         get => linearTolerance;
         set => linearTolerance = value;
      }

      /// <summary>
      /// <see cref="System.Double"/>
      /// </summary>
      public double AngularTolerance
      {
         get => angularTolerance;
         set => angularTolerance = value;
      }

      /// <summary>
      /// <see cref="System.Double"/>
      /// </summary>
      public double LinearPolygonizationTolerance
      {
         // Chordal tolerance given both to the biarc approximation of free curves and to circle
         // sampling; a smaller value gives more points per arc.
         get => linearPolygonizationTolerance;
         set => linearPolygonizationTolerance = value;
      }

      /// <summary>
      /// <see cref="System.Double"/>
      /// </summary>
      public double AngularPolygonizationTolerance
      {
         get => angularPolygonizationTolerance;
         set => angularPolygonizationTolerance = value;
      }

      /// <summary>
      /// <see cref="ZalsaNia.Kernel.G.D3.Curves.PlanarGeometricSection"/>
      /// </summary>
      public D3.Curves.PlanarGeometricSection Section
      {
         // Must be set before Polygonize, which throws otherwise. Only its closed planar profiles
         // are used, and its plane's frame positions the points when ReferencePlane is set.
         get => section;
         set => section = value;
      }

      /// <summary>
      /// <see cref="ZalsaNia.Kernel.G.D3.Plane"/>
      /// </summary>
      public D3.Plane? ReferencePlane
      {
         // When set, output points are placed on the section's plane in 3D and expressed in this
         // plane's 2D coordinates, and Extent comes from the external loops in those coordinates.
         // When null, points stay in the section's own 2D frame.
         get => referencePlane;
         set => referencePlane = value;
      }

      /// <summary>
      /// <see cref="PolygonizationGeometryType"/>
      /// </summary>
      public PolygonizationGeometryType GeometryType
      {
         // Chooses which arcs keep inscribed chords and which get circumscribed tangent edges in
         // PolygonizeCircleCurve; defaults to Part.
         get => geometryType;
         set => geometryType = value;
      }

      /// <summary>
      /// <see cref="System.Boolean"/>
      /// </summary>
      public bool WantsHoles
      {
         // When false, only external loops are polygonized and InternalPointsList stays empty.
         get => wantsHoles;
         set => wantsHoles = value;
      }

      /// <summary>
      /// <see cref="ZalsaNia.Kernel.SX.Collections.Generic.List{ZalsaNia.Kernel.G.D2.PointList}"/>
      /// </summary>
      public List<PointList> ExternalPointsList => externalPointsList;

      /// <summary>
      /// <see cref="ZalsaNia.Kernel.SX.Collections.Generic.List{ZalsaNia.Kernel.G.D2.PointList}"/>
      /// </summary>
      public List<PointList> InternalPointsList => internalPointsList;

      /// <summary>
      /// <see cref="System.Double"/>
      /// </summary>
      public double Perimeter => perimeter;

      /// <summary>
      /// <see cref="System.Double"/>
      /// </summary>
      public double Area => area;

      /// <summary>
      /// <see cref="ZalsaNia.Kernel.G.D2.Extent"/>
      /// </summary>
      public D2.Extent Extent => extent;

      #endregion

      #region Public Methods

      /// <summary>
      /// Polygonize the Section
      /// </summary>
      public void Polygonize()
      {
         // Results of any earlier run are discarded here; area and extent are overwritten later in
         // the run.
         if (Section == null) { throw new Exception("No section to polygonize"); }
         ExternalPointsList.Clear();
         InternalPointsList.Clear();
         perimeter = 0.0d;

         try
         {
            // Biarcs with no radius cap replace every segment that is neither linear nor circular,
            // so the sheet built below sees only lines and arcs.
            CurveApproximationBiarcsMaker curveApproximationBiarcsMaker
               = new CurveApproximationBiarcsMaker(Version);
            curveApproximationBiarcsMaker.LinearTolerance
               = LinearPolygonizationTolerance;
            curveApproximationBiarcsMaker.AngularTolerance
               = AngularPolygonizationTolerance;
            curveApproximationBiarcsMaker.MaximumRadius = null;

            // The rebuilt section lies on OXY, so the sheet and its loops are in the section's 2D
            // coordinates with Z at zero.
            D3.Curves.PlanarGeometricSection cleanedSection
               = new D3.Curves.PlanarGeometricSection(D3.Plane.OXY);
            for (int i = 0; i < Section.ProfileCount; i++)
            {
               // Open profiles and other profile types are skipped entirely: they add nothing to
               // the perimeter and yield no loops.
               if (Section.GetProfile(i) is D3.Curves.PlanarGeometricProfile profile
                  && profile.IsClosed(LinearTolerance))
               {
                  // Perimeter sums the original profile lengths over their full parameter range,
                  // before any approximation.
                  perimeter += profile.GetLength(profile.Ts, profile.Te);
                  IntList keyLabels = new IntList();
                  keyLabels.Add(1);
                  keyLabels.Add(i);
                  // Every label of profile i shares a key built from 1 and i. Profiles use kind
                  // 112, vertices 118 and segments 115, with vertex and segment indices counted
                  // upward within each profile.
                  ItemMonikerKey key =
                     new ItemMonikerKey(new ItemOperationKey(keyLabels));
                  GeometricProfile cleanedProfile = new GeometricProfile();
                  cleanedProfile.IsPeriodic = true;
                  cleanedProfile.Label = new ItemLabel(112,
                     0, new ItemMoniker(false, 112, key, i));
                  int vertexLabelIndex = 1;
                  ItemLabel startLabel = new ItemLabel(118,
                     0, new ItemMoniker(false, 118, key, vertexLabelIndex));
                  vertexLabelIndex ++;
                  ItemLabel endLabel = ItemLabel.Empty;
                  int segmentLabelIndex = 0;
                  for (int segment = 0;
                        segment < profile.SegmentCount;
                        segment ++)
                  {
                     OrientedCurve oCurve
                        = profile.Profile2D.GetOrientedCurve(segment);
                     // Lines are rebuilt from their traversal start to their traversal end, so the
                     // new segment is never flagged reversed. For example, a reversed curve from A
                     // to B becomes a line from B to A.
                     if (oCurve.Curve.IsLinear(LinearTolerance))
                     {
                        Point p;
                        Point pe;
                        if (oCurve.IsReversed)
                        {
                           p = oCurve.Curve.Pe;
                           pe = oCurve.Curve.Ps;
                        }
                        else
                        {
                           p = oCurve.Curve.Ps;
                           pe = oCurve.Curve.Pe;
                        }
                        vertexLabelIndex ++;
                        endLabel = new ItemLabel(118,
                           0, new ItemMoniker(false, 118, key,
                           vertexLabelIndex));
                        LineCurve newLine = new LineCurve(p, pe);
                        GeometricSegment newSegment
                           = new GeometricSegment(newLine, false);
                        segmentLabelIndex ++;
                        newSegment.Label = new ItemLabel(115,
                           0, new ItemMoniker(false, 115, key,
                           segmentLabelIndex));
                        cleanedProfile.Add(newSegment, startLabel, endLabel);
                     }
                     else if (oCurve.Curve is CircleCurve circleCurve)
                     {
                        vertexLabelIndex ++;
                        endLabel = new ItemLabel(118,
                           0, new ItemMoniker(false, 118, key,
                           vertexLabelIndex));
                        // Circular arcs are cloned unchanged and keep their reversed flag instead
                        // of being rebuilt.
                        CircleCurve newCircleCurve = circleCurve.Clone()
                           as CircleCurve;
                        GeometricSegment newCircle = new GeometricSegment(
                           newCircleCurve, oCurve.IsReversed);
                        segmentLabelIndex ++;
                        newCircle.Label = new ItemLabel(115,
                           0, new ItemMoniker(false, 115, key,
                           segmentLabelIndex));
                        cleanedProfile.Add(newCircle, startLabel, endLabel);
                     }
                     else
                     {
                        GeometricProfile newProfile = new GeometricProfile();
                        // The approximation follows the curve's own direction, so it is reversed
                        // as a whole when the profile runs the curve backwards. Its pieces are
                        // then copied the same way as the lines and arcs above.
                        curveApproximationBiarcsMaker.MakeApproximation(
                           oCurve.Curve, newProfile);
                        if (oCurve.IsReversed) { newProfile.Reverse(); }
                        for (int approximationIndex = 0;
                              approximationIndex < newProfile.SegmentCount;
                              approximationIndex ++)
                        {
                           OrientedCurve approximationSegment =
                              newProfile.GetOrientedCurve(approximationIndex);
                           if (approximationSegment.Curve.GeometryType
                              == CurveGeometryType.Circle)
                           {
                              vertexLabelIndex ++;
                              endLabel = new ItemLabel(118,
                                 0, new ItemMoniker(false, 118, key,
                                 vertexLabelIndex));
                              CircleCurve newCircleCurve =
                                 approximationSegment.Curve.Clone() as CircleCurve;
                              GeometricSegment newCircle
                                 = new GeometricSegment(newCircleCurve,
                                 approximationSegment.IsReversed);
                              segmentLabelIndex ++;
                              newCircle.Label = new ItemLabel(115,
                                 0, new ItemMoniker(false, 115, key,
                                 segmentLabelIndex));
                              cleanedProfile.Add(newCircle, startLabel, endLabel);
                           }
                           else
                           {
                              Point p;
                              Point pe;
                              if (approximationSegment.IsReversed)
                              {
                                 p = approximationSegment.Curve.Pe;
                                 pe = approximationSegment.Curve.Ps;
                              }
                              else
                              {
                                 p = approximationSegment.Curve.Ps;
                                 pe = approximationSegment.Curve.Pe;
                              }
                              vertexLabelIndex ++;
                              endLabel = new ItemLabel(118,
                                 0, new ItemMoniker(false, 118, key,
                                    vertexLabelIndex));
                              LineCurve newLine = new LineCurve(p, pe);
                              GeometricSegment newSegment
                                 = new GeometricSegment(newLine, false);
                              segmentLabelIndex ++;
                              newSegment.Label = new ItemLabel(115,
                                 0, new ItemMoniker(false, 115, key,
                                 segmentLabelIndex));
                              cleanedProfile.Add(newSegment, startLabel, endLabel);
                           }
                        }
                     }
                  }
                  cleanedSection.Add(cleanedProfile);
               }
            }

            // The sheet is built without thickness under the preview key. Its surface area becomes
            // Area and the XY part of its bounding box becomes Extent.
            PlanarSheetMaker sheetMaker
               = new PlanarSheetMaker(Version);
            sheetMaker.Section = cleanedSection;
            sheetMaker.Thicken = null;
            ItemMonikerKey itemMonikerKey =
               new ItemMonikerKey(ItemOperationKey.PreviewKey);
            Shape sheet = sheetMaker.MakeTool(null, itemMonikerKey);
            area = sheet.FindSurfaceArea();

            D3.Extent extent3D = sheet.FindBox().GetExtent();
            extent = new D2.Extent(extent3D.XExtent, extent3D.YExtent);
            // Stays the identity unless ReferencePlane is set; it then carries points from the OXY
            // frame of the rebuilt sheet onto the original section's plane frame.
            D3.Transform transform = new D3.Transform();
            if (ReferencePlane != null)
            {
               transform.SetFramePositioning(D3.Frame.OXYZ,
                  Section.Plane.Frame);
            }
            FaceList faceList = new FaceList();
            sheet.GetFaces(faceList);
            // Only a starting value: each processed loop replaces it with its own face before the
            // inside direction is queried.
            Face face = faceList[0];
            LoopList loopList = new LoopList(sheet.LoopCount);
            sheet.GetLoops(loopList);
            for (int i = 0; i < loopList.Count; i++)
            {
               if (loopList[i].Type == LoopType.External || WantsHoles)
               {
                  EdgeList edgeList = new EdgeList();
                  BoolList edgeOrientations = new BoolList();
                  loopList[i].GetOrderedEdges(edgeList, edgeOrientations);
                  face = loopList[i].GetFace();
                  D3.Curves.Curve nextCurve = null;
                  D3.Curves.CurveList curveList = new D3.Curves.CurveList(edgeList.Count);
                  BoolList reversedCurves = new BoolList(edgeList.Count);
                  IntList circleKinds = new IntList(edgeList.Count);
                  for (int j = 0; j < edgeList.Count; j++)
                  {
                     Edge edge = edgeList[j];
                     // nextCurve holds the geometry already read as the previous edge's successor,
                     // so in loops of more than two edges each edge's geometry is fetched once.
                     D3.Curves.Curve geometry =
                        nextCurve ?? edge.GetGeometry(true);
                     curveList.Add(geometry);
                     bool isReversed;
                     // With one or two edges, the first curve is taken as forward and the second
                     // counts as reversed when its end misses the first curve's start. With more
                     // edges, a curve counts as reversed when its end meets neither end of the
                     // next curve.
                     if (edgeList.Count <= 2)
                     {
                        if (j == 0)
                        {
                           isReversed = false;
                        }
                        else
                        {
                           Edge nextEdge = edgeList[0];
                           nextCurve = nextEdge.GetGeometry(true);
                           isReversed = !geometry.Pe.CoincidesWith(
                              nextCurve.Ps);
                        }
                     }
                     else
                     {
                        Edge nextEdge = edgeList[j < edgeList.Count - 1
                           ? j + 1
                           : 0];
                        nextCurve = nextEdge.GetGeometry(true);
                        isReversed = !geometry.Pe.CoincidesWith(
                           nextCurve.Ps)
                           && !geometry.Pe.CoincidesWith(
                           nextCurve.Pe);
                     }
                     reversedCurves.Add(isReversed);
                     if (geometry is D3.Curves.CircleCurve circleCurve)
                     {
                        // Kind 2 marks an arc whose centre lies against the face's inside
                        // direction at the edge midpoint, as around a hole. Kind 1 marks an arc
                        // whose centre lies on the inside side. Kind 0 marks any other curve.
                        D3.Vector toCentre = new D3.Vector(geometry.Pm,
                           circleCurve.Frame.Po);
                        D3.Vector insideDirection = face.GetInsideDirectionAlongEdge(
                           Version, LinearTolerance, edge, 0.5);
                        bool isInternalCircle = (toCentre * insideDirection) < 0.0;
                        circleKinds.Add(isInternalCircle ? 2 : 1);
                     }
                     else
                     {
                        circleKinds.Add(0);
                     }
                  }
                  PointList loopPoints = new PointList();
                  PointList curvePoints = new PointList();
                  for (int j = 0; j < curveList.Count; j++)
                  {
                     D3.Curves.Curve curve = curveList[j];
                     bool isReversed = reversedCurves[j];
                     int circleKind = circleKinds[j];
                     try
                     {
                        // Every curve goes through PolygonizeCircleCurve, which returns just the
                        // two end points for non-circular curves. curvePoints is cleared and
                        // refilled on each call.
                        PolygonizeCircleCurve(curve, circleKind == 2,
                           GeometryType, LinearPolygonizationTolerance,
                           AngularPolygonizationTolerance, curvePoints);
                     }
                     catch
                     {
                        throw new Exception("Polygonization failed");
                     }
                     if (isReversed) { curvePoints.Reverse(); }
                     // After the first curve, the first point repeats the previous curve's last
                     // point, so it is dropped; closed curves such as full circles keep it.
                     if (j != 0 && !curve.IsClosed(LinearTolerance))
                     {
                        curvePoints.RemoveAt(0);
                     }
                     if (ReferencePlane != null)
                     {
                        // Each point is lifted to Z zero, placed on the section's plane by the
                        // transform, then expressed in the reference plane's 2D coordinates.
                        for (int k = 0; k < curvePoints.Count; k++)
                        {
                           D3.Point p3d = new D3.Point(
                              curvePoints[k].X, curvePoints[k].Y, 0.0);
                           p3d.Transform(transform);
                           Point p2d = ReferencePlane.Value.ToRelative2D(p3d);
                           curvePoints.ReplaceAt(k, p2d);
                        }
                     }
                     loopPoints.AddRange(curvePoints);
                  }
                  try
                  {
                     // Clockwise loops are reversed, so holes run counterclockwise just like outer
                     // loops. If the test throws, as it does with fewer than two points, the loop
                     // keeps its order.
                     if (FindIfIsClockWise(loopPoints)) { loopPoints.Reverse(); }
                  }
                  catch {}
                  // The last point is overwritten with the first, so every loop ends exactly where
                  // it starts.
                  Point first = loopPoints.GetFirst();
                  loopPoints.ReplaceLast(first);
                  if (loopList[i].Type == LoopType.External)
                  {
                     ExternalPointsList.Add(loopPoints);
                  }
                  else
                  {
                     InternalPointsList.Add(loopPoints);
                  }
               }
            }
            // With a reference plane, the box extent no longer matches the output coordinates, so
            // Extent is rebuilt from the external loop points only.
            if (ReferencePlane != null)
            {
               PointList referencePoints = new PointList();
               foreach (PointList points in ExternalPointsList) { referencePoints.AddRange(points); }
               extent = referencePoints.GetExtent();
            }
         }
         catch
         {
            // Any failure, including the one raised by the inner catch, surfaces as this general
            // exception. The point lists may already hold the loops finished before the failure.
            throw new Exception("Polygonization failed");
         }
      }

      #endregion Public Methods

      #region Private methods

      /// <summary>
      /// Returns one edge's points in 2D with Z dropped. A non-circular curve gives its start and
      /// end. A circle gives its samples as chords, or as tangent edges outside the circle. With
      /// Part, kind 1 arcs get tangents and kind 2 arcs keep chords, so edges stay on the side away
      /// from the face interior; Support swaps this.
      /// </summary>
      private void PolygonizeCircleCurve(D3.Curves.Curve inCurve,
         bool inIsInternalCircle, PolygonizationGeometryType inGeometryType,
         double inLinearPolygonizationTolerance,
         double inAngularPolygonizationTolerance,
         PointList outPoints)
      {
         outPoints.Clear();
         D3.Curves.CircleCurve circleCurve = inCurve as D3.Curves.CircleCurve;
         if (circleCurve == null)
         {
            outPoints.Add(new Point(inCurve.Ps.X, inCurve.Ps.Y));
            outPoints.Add(new Point(inCurve.Pe.X, inCurve.Pe.Y));
            return;
         }

         D3.PointList point3DList = new D3.PointList();
         DoubleList parameters = new DoubleList();
         circleCurve.MakePoints(inLinearPolygonizationTolerance,
            inAngularPolygonizationTolerance, point3DList, parameters);
         // When sampling yields fewer than two points, the arc's end points are appended so that
         // at least a chord remains.
         if (point3DList.Count < 2)
         {
            point3DList.Add(circleCurve.Ps);
            point3DList.Add(circleCurve.Pe);
         }
         PointList pointList = new PointList(point3DList.Count);
         foreach (D3.Point point3D in point3DList) { pointList.Add(
            new Point(point3D.X, point3D.Y)); }
         // A single chord has no inner samples to push outward, so it is returned as is.
         if (pointList.Count == 2)
         {
            outPoints.AddRange(pointList);
            return;
         }
         // Chords lie inside the circle, so this case keeps the sampled points unchanged.
         if (inGeometryType == PolygonizationGeometryType.Part
            && inIsInternalCircle
            || inGeometryType == PolygonizationGeometryType.Support
            && !inIsInternalCircle)
         {
            outPoints.AddRange(pointList);
            return;
         }

         D3.Point center = circleCurve.Frame.Po;
         D3.UnitVector firstDirection = new D3.UnitVector(center, point3DList[0]);
         D3.UnitVector secondDirection = new D3.UnitVector(center, point3DList[1]);
         double angle = firstDirection.GetAngle(secondDirection, circleCurve.Frame.Vz);
         // Tangent lines at two neighbouring samples meet on their bisector at radius / cos(angle
         // / 2). For example, radius 10 with samples 90 degrees apart gives 10 / cos(45°), about
         // 14.14. The step is measured on the first two samples and applied to every pair.
         double newRadius = circleCurve.Radius / Math.Cos(angle / 2.0);
         Point center2D = new Point(center.X, center.Y);
         // Output is the first sample, then one tangent intersection per pair of samples, then the
         // last sample. For example, 3 samples at 0, 45 and 90 degrees give 4 points, and the ends
         // still meet the neighbouring edges.
         outPoints.Add(pointList.GetFirst());
         for (int i = 0; i < pointList.Count - 1; i++)
         {
            Point middle = (pointList[i] + pointList[i + 1]) / 2.0;
            UnitVector direction = new UnitVector(center2D, middle);
            outPoints.Add(center2D + (newRadius * direction));
         }
         outPoints.Add(pointList.GetLast());
      }

      /// <summary>
      /// Decides orientation at the rightmost point of the polyline: there a counterclockwise loop
      /// moves upward, so a negative Y derivative means clockwise. It needs at least two points;
      /// otherwise no segment is chosen and the final call throws.
      /// </summary>
      private bool FindIfIsClockWise(PointList inPoints)
      {
         Curve rightmostCurve = null;
         Point rightmostPoint = Point.P0;
         double rightmostParameter = double.NaN;
         double rightmostTangentY = -1.0;
         double t = 0.0;
         for (int i = 1; i < inPoints.Count; i++)
         {
            Point ps = inPoints[i - 1];
            Point pe = inPoints[i];
            Curve segment = new LineCurve(ps, pe);
            Point extremum = segment.GetExtremum(
               UnitVector.VX, false, false, ref t);
            UnitVector tangent = segment.GetTangent(t);
            // Ties in X within 1.0E-08 go to the segment whose tangent is steeper in Y. For the
            // square (0,0),(1,0),(1,1),(0,1),(0,0), the vertical segment from (1,0) to (1,1) wins
            // the tie at X 1. Its derivative Y is positive, so the square is not clockwise.
            if (rightmostCurve == null || (Math.Abs(extremum.X - rightmostPoint.X) <= 1.0E-08
               ? Math.Abs(tangent.Y) > rightmostTangentY : extremum.X > rightmostPoint.X))
            {
               rightmostCurve = segment;
               rightmostPoint = extremum;
               rightmostParameter = t;
               rightmostTangentY = Math.Abs(tangent.Y);
            }
         }
         return rightmostCurve.GetDerivative(1, rightmostParameter).Y < 0.0;
      }

      #endregion

      #region Private Fields

      /// <summary>
      /// Fixed at construction and handed to every maker and to the inside-direction query.
      /// </summary>
      private readonly Version version;
      private double linearTolerance;
      private double angularTolerance;
      private double linearPolygonizationTolerance;
      private double angularPolygonizationTolerance;
      private D3.Curves.PlanarGeometricSection section;
      private D3.Plane? referencePlane;
      private PolygonizationGeometryType geometryType;
      private bool wantsHoles;
      private List<PointList> externalPointsList;
      private List<PointList> internalPointsList;
      /// <summary>
      /// Perimeter is accumulated profile by profile, while area and extent are assigned whole
      /// during Polygonize.
      /// </summary>
      private double perimeter;
      private double area;
      private D2.Extent extent;

      #endregion
   }
}
