// Stand-in for the CAD system's kernel (ZalsaNia.Kernel.TX), which can't be had here:
// only the members that PowerNest (src/) uses. The README names it.
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D2.Curves;
using ZalsaNia.Kernel.G.D3;
using ZalsaNia.Kernel.G.D3.Shapes;
using ZalsaNia.Kernel.SX.Collections;
using D3 = ZalsaNia.Kernel.G.D3;

namespace ZalsaNia.Kernel.TX.Items
{
    /// <summary>Key of the operation that made an item.</summary>
    public class ItemOperationKey
    {
        internal readonly IntList labels;

        /// <summary>Key made of labels.</summary>
        public ItemOperationKey(IntList inLabels)
        {
            labels = inLabels;
        }

        /// <summary>Key of the items of a preview.</summary>
        public static ItemOperationKey PreviewKey { get; } = new ItemOperationKey(new IntList());
    }

    /// <summary>Key of an item's moniker.</summary>
    public class ItemMonikerKey
    {
        internal readonly ItemOperationKey operationKey;

        /// <summary>Moniker key of an operation.</summary>
        public ItemMonikerKey(ItemOperationKey inOperationKey)
        {
            operationKey = inOperationKey;
        }
    }

    /// <summary>Name of an item.</summary>
    public class ItemMoniker
    {
        internal readonly bool isDesign;
        internal readonly int type;
        internal readonly ItemMonikerKey key;
        internal readonly int index;

        /// <summary>Moniker of the item of a type and an index under a key.</summary>
        public ItemMoniker(bool inIsDesign, int inType, ItemMonikerKey inKey, int inIndex)
        {
            isDesign = inIsDesign;
            type = inType;
            key = inKey;
            index = inIndex;
        }
    }

    /// <summary>Label of an item.</summary>
    public class ItemLabel
    {
        internal readonly int type;
        internal readonly int version;
        internal readonly ItemMoniker moniker;

        /// <summary>Label of a type, version and moniker.</summary>
        public ItemLabel(int inType, int inVersion, ItemMoniker inMoniker)
        {
            type = inType;
            version = inVersion;
            moniker = inMoniker;
        }

        /// <summary>The empty label.</summary>
        public static ItemLabel Empty { get; } = new ItemLabel(0, 0, null);
    }
}

namespace ZalsaNia.Kernel.TX.Curves
{
    /// <summary>Curves made of edges.</summary>
    public static class EdgeListExtensions
    {
        /// <summary>The edges, in order, as a 2D profile in the plane's frame.</summary>
        public static GeometricProfile MakeD2GeometricProfile(this EdgeList inEdges, double inLinearTolerance, double inAngularTolerance, Plane inPlane)
        {
            GeometricProfile aProfile = new GeometricProfile();
            foreach (Edge aEdge in inEdges)
            {
                D3.Curves.Curve aCurve = aEdge.GetGeometry(true);
                G.D2.Point aStart = inPlane.ToRelative2D(aCurve.Ps);
                if (aCurve is D3.Curves.CircleCurve aArc)
                {
                    // An arc running clockwise in the plane is the counter-clockwise arc from its end, reversed.
                    bool aIsReversed = aArc.Frame.Vz * inPlane.Frame.Vz < 0.0;
                    G.D2.Point aCentre = inPlane.ToRelative2D(aArc.Frame.Po);
                    G.D2.Point aFrom = aIsReversed ? inPlane.ToRelative2D(aCurve.Pe) : aStart;
                    double aAngle = System.Math.Atan2(aFrom.Y - aCentre.Y, aFrom.X - aCentre.X);
                    aProfile.Add(new GeometricSegment(new G.D2.Curves.CircleCurve(aCentre, aArc.Radius, aAngle, aAngle + aArc.sweep), aIsReversed), null, null);
                }
                else
                {
                    aProfile.Add(new GeometricSegment(new G.D2.Curves.LineCurve(aStart, inPlane.ToRelative2D(aCurve.Pe)), false), null, null);
                }
            }
            return aProfile;
        }
    }
}

namespace ZalsaNia.Kernel.TX.Miscellaneous
{
    internal class NamespaceMarker
    {
    }
}

namespace ZalsaNia.Kernel.TX.Properties
{
    internal class NamespaceMarker
    {
    }
}

namespace ZalsaNia.Kernel.TX.Units
{
    internal class NamespaceMarker
    {
    }
}
