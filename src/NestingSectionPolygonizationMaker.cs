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
         version = inVersion;
         linearTolerance = inLinearTolerance;
         angularTolerance = inAngularTolerance;
         linearPolygonizationTolerance = 1.0E-05d;
         angularPolygonizationTolerance = 0.0008726646259971648d;
         section = null;
         referencePlane = null;
         geometryType = PolygonizationGeometryType.Part;
         wantsHoles = true;
         externalPointsList = new List<PointList>();
         internalPointsList = new List<PointList>();
         perimeter = 0.0d;
         area = 0.0d;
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
         get => section;
         set => section = value;
      }

      /// <summary>
      /// <see cref="ZalsaNia.Kernel.G.D3.Plane"/>
      /// </summary>
      public D3.Plane? ReferencePlane
      {
         get => referencePlane;
         set => referencePlane = value;
      }

      /// <summary>
      /// <see cref="PolygonizationGeometryType"/>
      /// </summary>
      public PolygonizationGeometryType GeometryType
      {
         get => geometryType;
         set => geometryType = value;
      }

      /// <summary>
      /// <see cref="System.Boolean"/>
      /// </summary>
      public bool WantsHoles
      {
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
         if (Section == null) { throw new Exception("No section to polygonize"); }
         ExternalPointsList.Clear();
         InternalPointsList.Clear();
         perimeter = 0.0d;

         try
         {
            CurveApproximationBiarcsMaker curveApproximationBiarcsMaker
               = new CurveApproximationBiarcsMaker(Version);
            curveApproximationBiarcsMaker.LinearTolerance
               = LinearPolygonizationTolerance;
            curveApproximationBiarcsMaker.AngularTolerance
               = AngularPolygonizationTolerance;
            curveApproximationBiarcsMaker.MaximumRadius = null;

            D3.Curves.PlanarGeometricSection cleanedSection
               = new D3.Curves.PlanarGeometricSection(D3.Plane.OXY);
            for (int i = 0; i < Section.ProfileCount; i++)
            {
               if (Section.GetProfile(i) is D3.Curves.PlanarGeometricProfile profile
                  && profile.IsClosed(LinearTolerance))
               {
                  perimeter += profile.GetLength(profile.Ts, profile.Te);
                  IntList label4Key = new IntList();
                  label4Key.Add(1);
                  label4Key.Add(i);
                  ItemMonikerKey key =
                     new ItemMonikerKey(new ItemOperationKey(label4Key));
                  GeometricProfile cleanedProfile = new GeometricProfile();
                  cleanedProfile.IsPeriodic = true;
                  cleanedProfile.Label = new ItemLabel(112,
                     0, new ItemMoniker(false, 112, key, i));
                  int label4Index = 1;
                  ItemLabel label4 = new ItemLabel(118,
                     0, new ItemMoniker(false, 118, key, label4Index));
                  label4Index ++;
                  ItemLabel label3 = ItemLabel.Empty;
                  int segmentLabelIndex = 0;
                  for (int segment = 0;
                        segment < profile.SegmentCount;
                        segment ++)
                  {
                     OrientedCurve oCurve
                        = profile.Profile2D.GetOrientedCurve(segment);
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
                        label4Index ++;
                        label3 = new ItemLabel(118,
                           0, new ItemMoniker(false, 118, key,
                           label4Index));
                        LineCurve newLine = new LineCurve(p, pe);
                        GeometricSegment newSegment
                           = new GeometricSegment(newLine, false);
                        segmentLabelIndex ++;
                        newSegment.Label = new ItemLabel(115,
                           0, new ItemMoniker(false, 115, key,
                           segmentLabelIndex));
                        cleanedProfile.Add(newSegment, label4, label3);
                     }
                     else if (oCurve.Curve is CircleCurve circleCurve)
                     {
                        label4Index ++;
                        label3 = new ItemLabel(118,
                           0, new ItemMoniker(false, 118, key,
                           label4Index));
                        CircleCurve newCircleCurve = circleCurve.Clone()
                           as CircleCurve;
                        GeometricSegment newCircle = new GeometricSegment(
                           newCircleCurve, oCurve.IsReversed);
                        segmentLabelIndex ++;
                        newCircle.Label = new ItemLabel(115,
                           0, new ItemMoniker(false, 115, key,
                           segmentLabelIndex));
                        cleanedProfile.Add(newCircle, label4, label3);
                     }
                     else
                     {
                        GeometricProfile newProfile = new GeometricProfile();
                        curveApproximationBiarcsMaker.MakeApproximation(
                           oCurve.Curve, newProfile);
                        if (oCurve.IsReversed) { newProfile.Reverse(); }
                        for (int i3 = 0;
                              i3 < newProfile.SegmentCount;
                              i3 ++)
                        {
                           OrientedCurve segment3 =
                              newProfile.GetOrientedCurve(i3);
                           if (segment3.Curve.GeometryType
                              == CurveGeometryType.Circle)
                           {
                              label4Index ++;
                              label3 = new ItemLabel(118,
                                 0, new ItemMoniker(false, 118, key,
                                 label4Index));
                              CircleCurve newCircleCurve =
                                 segment3.Curve.Clone() as CircleCurve;
                              GeometricSegment newCircle
                                 = new GeometricSegment(newCircleCurve,
                                 segment3.IsReversed);
                              segmentLabelIndex ++;
                              newCircle.Label = new ItemLabel(115,
                                 0, new ItemMoniker(false, 115, key,
                                 segmentLabelIndex));
                              cleanedProfile.Add(newCircle, label4, label3);
                           }
                           else
                           {
                              Point p;
                              Point pe;
                              if (segment3.IsReversed)
                              {
                                 p = segment3.Curve.Pe;
                                 pe = segment3.Curve.Ps;
                              }
                              else
                              {
                                 p = segment3.Curve.Ps;
                                 pe = segment3.Curve.Pe;
                              }
                              label4Index ++;
                              label3 = new ItemLabel(118,
                                 0, new ItemMoniker(false, 118, key,
                                    label4Index));
                              LineCurve newLine = new LineCurve(p, pe);
                              GeometricSegment newSegment
                                 = new GeometricSegment(newLine, false);
                              segmentLabelIndex ++;
                              newSegment.Label = new ItemLabel(115,
                                 0, new ItemMoniker(false, 115, key,
                                 segmentLabelIndex));
                              cleanedProfile.Add(newSegment, label4, label3);
                           }
                        }
                     }
                  }
                  cleanedSection.Add(cleanedProfile);
               }
            }

            PlanarSheetMaker sheetMaker
               = new PlanarSheetMaker(Version);
            sheetMaker.Section = cleanedSection;
            sheetMaker.Thicken = null;
            ItemMonikerKey itemMonikerKey =
               new ItemMonikerKey(ItemOperationKey.PreviewKey);
            Shape sheet = sheetMaker.MakeTool(null, itemMonikerKey);
            area = sheet.FindSurfaceArea();

            D3.Extent e3 = sheet.FindBox().GetExtent();
            extent = new D2.Extent(e3.XExtent, e3.YExtent);
            D3.Transform transform = new D3.Transform();
            if (ReferencePlane != null)
            {
               D3.Transform transform2 = new D3.Transform();
               transform2.SetFramePositioning(D3.Frame.OXYZ,
                  Section.Plane.Frame);
               transform = transform2;
            }
            FaceList faceList = new FaceList();
            sheet.GetFaces(faceList);
            Face face = faceList[0];
            LoopList loopList = new LoopList(sheet.LoopCount);
            sheet.GetLoops(loopList);
            for (int i = 0; i < loopList.Count; i++)
            {
               if (loopList[i].Type == LoopType.External || WantsHoles)
               {
                  EdgeList edgeList = new EdgeList();
                  BoolList boolList = new BoolList();
                  loopList[i].GetOrderedEdges(edgeList, boolList);
                  face = loopList[i].GetFace();
                  D3.Curves.Curve curveParallelToPrevious = null;
                  D3.Curves.CurveList curveList = new D3.Curves.CurveList(edgeList.Count);
                  BoolList boolList2 = new BoolList(edgeList.Count);
                  IntList intList = new IntList(edgeList.Count);
                  for (int j = 0; j < edgeList.Count; j++)
                  {
                     Edge item = edgeList[j];
                     D3.Curves.Curve geometry =
                        curveParallelToPrevious ?? item.GetGeometry(true);
                     curveList.Add(geometry);
                     bool flag;
                     if (edgeList.Count <= 2)
                     {
                        if (j == 0)
                        {
                           flag = false;
                        }
                        else
                        {
                           Edge edge = edgeList[0];
                           curveParallelToPrevious = edge.GetGeometry(true);
                           flag = !geometry.Pe.CoincidesWith(
                              curveParallelToPrevious.Ps);
                        }
                     }
                     else
                     {
                        Edge edge = edgeList[j < edgeList.Count - 1
                           ? j + 1
                           : 0];
                        curveParallelToPrevious = edge.GetGeometry(true);
                        flag = !geometry.Pe.CoincidesWith(
                           curveParallelToPrevious.Ps)
                           && !geometry.Pe.CoincidesWith(
                           curveParallelToPrevious.Pe);
                     }
                     boolList2.Add(flag);
                     if (geometry is D3.Curves.CircleCurve circleCurve)
                     {
                        D3.Vector vector = new D3.Vector(geometry.Pm,
                           circleCurve.Frame.Po);
                        D3.Vector vector2 = (D3.Vector)face.GetInsideDirectionAlongEdge(
                           Version, LinearTolerance, item, 0.5);
                        bool flag2 = (vector * vector2) < 0.0;
                        intList.Add(flag2 ? 2 : 1);
                     }
                     else
                     {
                        intList.Add(0);
                     }
                  }
                  PointList pointList = new PointList();
                  PointList pointList2 = new PointList();
                  for (int j = 0; j < curveList.Count; j++)
                  {
                     D3.Curves.Curve curve = curveList[j];
                     bool isReversed = boolList2[j];
                     int sens = intList[j];
                     try
                     {
                        PolygonizeCircleCurve(curve, sens == 2,
                           GeometryType, LinearPolygonizationTolerance,
                           AngularPolygonizationTolerance, pointList2);
                     }
                     catch
                     {
                        throw new Exception("Polygonization failed");
                     }
                     if (isReversed) { pointList2.Reverse(); }
                     if (j != 0 && !curve.IsClosed(LinearTolerance))
                     {
                        pointList2.RemoveAt(0);
                     }
                     if (ReferencePlane != null)
                     {
                        for (int k = 0; k < pointList2.Count; k++)
                        {
                           D3.Point p3d = new D3.Point(
                              pointList2[k].X, pointList2[k].Y, 0.0);
                           p3d.Transform(transform);
                           Point p2d = ReferencePlane.Value.ToRelative2D(p3d);
                           pointList2.ReplaceAt(k, p2d);
                        }
                     }
                     pointList.AddRange(pointList2);
                  }
                  try
                  {
                     if (FindIfIsClockWise(pointList)) { pointList.Reverse(); }
                  }
                  catch {}
                  Point first = pointList.GetFirst();
                  pointList.ReplaceLast(first);
                  if (loopList[i].Type == LoopType.External)
                  {
                     ExternalPointsList.Add(pointList);
                  }
                  else
                  {
                     InternalPointsList.Add(pointList);
                  }
               }
            }
            if (ReferencePlane != null)
            {
               PointList referencePoints = new PointList();
               foreach (PointList points in ExternalPointsList) { referencePoints.AddRange(points); }
               extent = referencePoints.GetExtent();
            }
         }
         catch
         {
            throw new Exception("Polygonization failed");
         }
      }

      #endregion Public Methods

      #region Private methods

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
         DoubleList doubleList = new DoubleList();
         circleCurve.MakePoints(inLinearPolygonizationTolerance,
            inAngularPolygonizationTolerance, point3DList, doubleList);
         if (point3DList.Count < 2)
         {
            point3DList.Add(circleCurve.Ps);
            point3DList.Add(circleCurve.Pe);
         }
         PointList pointList = new PointList(point3DList.Count);
         foreach (D3.Point p2 in point3DList) { pointList.Add(
            new Point(p2.X, p2.Y)); }
         if (pointList.Count == 2)
         {
            outPoints.AddRange(pointList);
            return;
         }
         if (inGeometryType == PolygonizationGeometryType.Part
            && inIsInternalCircle
            || inGeometryType == PolygonizationGeometryType.Support
            && !inIsInternalCircle)
         {
            outPoints.AddRange(pointList);
            return;
         }

         D3.Point center = circleCurve.Frame.Po;
         D3.UnitVector unit = new D3.UnitVector(center, point3DList[0]);
         D3.UnitVector unit2 = new D3.UnitVector(center, point3DList[1]);
         double angle = unit.GetAngle(unit2, circleCurve.Frame.Vz);
         double newRadius = circleCurve.Radius / Math.Cos(angle / 2.0);
         Point center2D = new Point(center.X, center.Y);
         outPoints.Add(pointList.GetFirst());
         for (int i = 0; i < pointList.Count - 1; i++)
         {
            Point point = (pointList[i] + pointList[i + 1]) / 2.0;
            UnitVector unitVector = new UnitVector(center2D, point);
            outPoints.Add(center2D + (newRadius * unitVector));
         }
         outPoints.Add(pointList.GetLast());
      }

      private bool FindIfIsClockWise(PointList inPoints)
      {
         Curve curve = null;
         Point point = Point.P0;
         double parameter = double.NaN;
         double num = -1.0;
         double to = 0.0;
         for (int i = 1; i < inPoints.Count; i++)
         {
            Point point2 = inPoints[i - 1];
            Point pe = inPoints[i];
            Curve curve2 = new LineCurve(point2, pe);
            Point extremum = curve2.GetExtremum(
               UnitVector.VX, false, false, ref to);
            UnitVector tangent = curve2.GetTangent(to);
            if (curve == null || (Math.Abs(extremum.X - point.X) <= 1.0E-08
               ? Math.Abs(tangent.Y) > num : extremum.X > point.X))
            {
               curve = curve2;
               point = extremum;
               parameter = to;
               num = Math.Abs(tangent.Y);
            }
         }
         return curve.GetDerivative(1, parameter).Y < 0.0;
      }

      #endregion

      #region Private Fields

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
      private double perimeter;
      private double area;
      private D2.Extent extent;

      #endregion
   }
}
