// Stand-in for the CAD system's kernel (ZalsaNia.Kernel.G.D3.Shapes: planar sheets, their faces,
// loops and edges), which can't be had here: only the members that PowerNest (src/) uses.
// The README names it.
using System;
using System.Linq;
using ZalsaNia.Kernel.G.D2.Curves;
using ZalsaNia.Kernel.G.D2.Curves.Thicken;
using ZalsaNia.Kernel.G.D3.Curves;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.TX.Items;
using Version = ZalsaNia.Kernel.SX.Version;

namespace ZalsaNia.Kernel.G.D3.Shapes
{
    /// <summary>Kinds of loops of a face.</summary>
    public enum LoopType
    {
        /// <summary>The outer boundary of a face.</summary>
        External = 0,
        /// <summary>The outer boundary of a face (another name of External).</summary>
        Outer = External,
        /// <summary>A hole of a face.</summary>
        Internal = 1
    }

    /// <summary>A shape: planar faces.</summary>
    public class Shape
    {
        internal readonly FaceList faces = new FaceList();

        /// <summary>Number of loops of all faces.</summary>
        public int LoopCount => faces.Sum(aFace => aFace.loops.Count);

        /// <summary>Adds the loops of all faces, each face's outer loop first.</summary>
        public void GetLoops(LoopList outLoops)
        {
            foreach (Face aFace in faces)
                outLoops.AddRange(aFace.loops);
        }

        /// <summary>Adds the faces.</summary>
        public void GetFaces(FaceList outFaces) => outFaces.AddRange(faces);

        /// <summary>Area of the faces, less their holes.</summary>
        public double FindSurfaceArea()
        {
            double aArea = 0.0;
            foreach (Face aFace in faces)
            {
                foreach (Loop aLoop in aFace.loops)
                    aArea += aLoop.Type == LoopType.External ? Math.Abs(aLoop.profile.SignedArea) : -Math.Abs(aLoop.profile.SignedArea);
            }
            return aArea;
        }

        /// <summary>The box of the faces.</summary>
        public Box FindBox()
        {
            Extent aExtent = new Extent { x = Interval.Empty, y = Interval.Empty };
            foreach (Face aFace in faces)
            {
                foreach (Loop aLoop in aFace.loops)
                {
                    EdgeList aEdges = new EdgeList();
                    aLoop.GetOrderedEdges(aEdges, new BoolList());
                    foreach (Edge aEdge in aEdges)
                        aEdge.curve.AddTo(ref aExtent);
                }
            }
            return new Box(aExtent);
        }
    }

    /// <summary>A planar face.</summary>
    public class Face
    {
        internal Plane plane;
        internal readonly LoopList loops = new LoopList(1);

        /// <summary>A vector perpendicular to the edge at the parameter (the stand-in: its middle), pointing into the face's material.</summary>
        public Vector GetInsideDirectionAlongEdge(Version inVersion, double inTolerance, Edge inEdge, double inParameter)
        {
            // The loops run with the material on their left.
            return plane.Frame.Vz.Cross(inEdge.curve.TangentAtMiddle);
        }
    }

    /// <summary>A loop of a face: outer ones run counter-clockwise about the face's normal, holes clockwise.</summary>
    public class Loop
    {
        internal readonly Face face;
        internal readonly GeometricProfile profile;

        internal Loop(Face inFace, GeometricProfile inProfile, LoopType inType)
        {
            face = inFace;
            profile = inProfile;
            Type = inType;
        }

        /// <summary>Kind of the loop.</summary>
        public LoopType Type { get; }

        /// <summary>The face of the loop.</summary>
        public Face GetFace() => face;

        /// <summary>Adds the edges in loop order, each one's end meeting the next one's start, and for each whether it runs against its curve (never, here).</summary>
        public void GetOrderedEdges(EdgeList outEdges, BoolList outIsReversed)
        {
            Frame aFrame = face.plane.Frame;
            for (int i = 0; i < profile.SegmentCount; i++)
            {
                OrientedCurve aSegment = profile.GetOrientedCurve(i);
                Point aStart = aFrame.ToGlobal(aSegment.Start.X, aSegment.Start.Y);
                if (aSegment.Curve is D2.Curves.CircleCurve aArc)
                {
                    // Its frame makes the arc run counter-clockwise about its Z axis from the loop's start to end.
                    Point aCentre = aFrame.ToGlobal(aArc.centre.X, aArc.centre.Y);
                    UnitVector aVx = new UnitVector(aCentre, aStart);
                    UnitVector aVz = aSegment.IsReversed ? new UnitVector(aFrame.Vz.Negated) : aFrame.Vz;
                    outEdges.Add(new Edge(new D3.Curves.CircleCurve(new Frame(aCentre, aVx, new UnitVector(aVz.Cross(aVx))), aArc.radius, aArc.sweep)));
                }
                else
                {
                    outEdges.Add(new Edge(new D3.Curves.LineCurve(aStart, aFrame.ToGlobal(aSegment.End.X, aSegment.End.Y))));
                }
                outIsReversed.Add(false);
            }
        }
    }

    /// <summary>An edge of a loop.</summary>
    public class Edge
    {
        internal readonly D3.Curves.Curve curve;

        internal Edge(D3.Curves.Curve inCurve)
        {
            curve = inCurve;
        }

        /// <summary>The edge's curve, run in the loop's sense.</summary>
        public D3.Curves.Curve GetGeometry(bool inIsOriented) => curve;
    }

    /// <summary>A list of loops.</summary>
    public class LoopList : SX.Collections.Generic.List<Loop>
    {
        /// <summary>An empty list with room for a number of loops.</summary>
        public LoopList(int inCapacity) : base(inCapacity)
        {
        }
    }

    /// <summary>A list of edges.</summary>
    public class EdgeList : SX.Collections.Generic.List<Edge>
    {
    }

    /// <summary>A list of faces.</summary>
    public class FaceList : SX.Collections.Generic.List<Face>
    {
    }
}

namespace ZalsaNia.Kernel.G.D3.Shapes.PlanarSheets
{
    /// <summary>Makes a planar sheet from a section.</summary>
    public class PlanarSheetMaker
    {
        /// <summary>Maker for a version.</summary>
        public PlanarSheetMaker(Version inVersion)
        {
        }

        /// <summary>The planar section (a PlanarGeometricSection).</summary>
        public IGeometricSection Section { get; set; }

        /// <summary>How the sheet is thickened; null for none (the only kind this stand-in makes).</summary>
        public ThickenParameters Thicken { get; set; }

        /// <summary>
        /// The sheet: one planar face per outer profile, holding as holes the profiles inside it
        /// (a profile inside an odd number of others is a hole).
        /// </summary>
        public Shape MakeTool(Shape inTarget, ItemMonikerKey inKey)
        {
            if (Thicken != null)
                throw new NotSupportedException("The kernel stand-in makes sheets with no thickness only.");
            PlanarGeometricSection aSection = (PlanarGeometricSection)Section;
            int aCount = aSection.ProfileCount;
            D2.PointList[] aPolygons = new D2.PointList[aCount];
            for (int i = 0; i < aCount; i++)
            {
                aPolygons[i] = new D2.PointList();
                aSection.GetProfile(i).Profile2D.MakePoints(1.0E-06, null, aPolygons[i]);
            }
            // The profiles that hold each one, and its depth: how many hold it.
            IntList[] aHolders = new IntList[aCount];
            for (int i = 0; i < aCount; i++)
            {
                aHolders[i] = new IntList();
                for (int j = 0; j < aCount; j++)
                {
                    if (j != i && IsInside(aPolygons[i][0], aPolygons[j]))
                        aHolders[i].Add(j);
                }
            }
            Shape aShape = new Shape();
            Face[] aFaces = new Face[aCount];
            for (int i = 0; i < aCount; i++)
            {
                if (aHolders[i].Count % 2 == 0)
                {
                    aFaces[i] = new Face { plane = aSection.Plane };
                    aFaces[i].loops.Add(new Loop(aFaces[i], Oriented(aSection.GetProfile(i).Profile2D, false), LoopType.External));
                    aShape.faces.Add(aFaces[i]);
                }
            }
            for (int i = 0; i < aCount; i++)
            {
                foreach (int j in aHolders[i])
                {
                    if (aHolders[i].Count % 2 == 1 && aHolders[j].Count == aHolders[i].Count - 1)
                        aFaces[j].loops.Add(new Loop(aFaces[j], Oriented(aSection.GetProfile(i).Profile2D, true), LoopType.Internal));
                }
            }
            return aShape;
        }

        private static bool IsInside(D2.Point inPoint, D2.PointList inPolygon)
        {
            bool aIsInside = false;
            for (int i = 0, j = inPolygon.Count - 1; i < inPolygon.Count; j = i++)
            {
                D2.Point a = inPolygon[i];
                D2.Point b = inPolygon[j];
                if ((a.Y > inPoint.Y) != (b.Y > inPoint.Y) && inPoint.X < a.X + (inPoint.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                    aIsInside = !aIsInside;
            }
            return aIsInside;
        }

        private static GeometricProfile Oriented(GeometricProfile inProfile, bool inIsClockWise)
        {
            GeometricProfile aCopy = new GeometricProfile { IsPeriodic = true };
            for (int i = 0; i < inProfile.SegmentCount; i++)
                aCopy.Add(new GeometricSegment(inProfile.GetOrientedCurve(i).Curve, inProfile.GetOrientedCurve(i).IsReversed), null, null);
            if (aCopy.FindIfIsClockWise() != inIsClockWise)
                aCopy.Reverse();
            return aCopy;
        }
    }
}

namespace ZalsaNia.Kernel.G.D3.Shapes.Modifications
{
    /// <summary>Moves a shape.</summary>
    public class ShapeTransformer
    {
        /// <summary>Transformer of a shape for a version.</summary>
        public ShapeTransformer(Version inVersion, Shape inShape)
        {
        }

        /// <summary>The transform to apply.</summary>
        public Transform Transformation { get; set; }

        /// <summary>Moves the shape's geometry in place.</summary>
        public void Transform(Shape ioShape)
        {
            foreach (Face aFace in ioShape.faces)
                aFace.plane.Transform(Transformation);
        }
    }
}

namespace ZalsaNia.Kernel.G.D3.Shapes.Creations
{
    internal class NamespaceMarker
    {
    }
}
