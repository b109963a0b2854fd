/*
 * Byte-backed option enums for polygonization, packing, rotation and compacting. PackingMode and
 * CompactingMode start at 1, so their default value 0 matches none of their named members.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalsaNia.Kernel.XK.PowerNest
{
    public enum PolygonizationMode : Byte
    {
        InsideProfile = 0,
        OutsideProfile = 1
    }

    public enum PolygonizationGeometryType : Byte
    {
        Part = 0,
        Support = 1
    }

    [Guid( "E42E0CD8-1F5F-4412-85BF-D70E1C6DCF6F" )]
    public enum PackingMode : Byte
    {
        Left = 1,
        Right = 2,
        Top = 3,
        Bottom = 4
    };

    public enum RotationType : Byte
    {
        Free = 0,
        IntervalWithStep = 1,
        Angles = 2
    };
    [Guid( "8117387D-18BF-4625-BA60-087777D913EC" )]
    public enum CompactingMode : Byte
    {
        BottomLeft = 1,
        BottomRight = 2,
        TopLeft = 3,
        TopRight = 4
    };
}
