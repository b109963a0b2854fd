using System;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.G.D2.Curves;
using ZalsaNia.Kernel.XK.PowerNest;
using D3 = ZalsaNia.Kernel.G.D3;

// What the CAD system does with PowerNest: polygonize a part's section, then ask for a nesting session.

// A 0.2 x 0.1 m bar with a half-round right end and a hole of radius 0.02 m, on a vertical plane.
D3.Point aOrigin = new D3.Point(1, 2, 3);
D3.Plane aPlane = new D3.Plane(new D3.Frame(aOrigin, new D3.UnitVector(aOrigin, new D3.Point(1, 3, 3)), new D3.UnitVector(aOrigin, new D3.Point(1, 2, 4))));
GeometricProfile aOutline = new GeometricProfile();
aOutline.Add(new GeometricSegment(new LineCurve(new Point(0, 0), new Point(0.2, 0)), false), null, null);
aOutline.Add(new GeometricSegment(new CircleCurve(new Point(0.2, 0.05), 0.05, -Math.PI / 2, Math.PI / 2), false), null, null);
aOutline.Add(new GeometricSegment(new LineCurve(new Point(0.2, 0.1), new Point(0, 0.1)), false), null, null);
aOutline.Add(new GeometricSegment(new LineCurve(new Point(0, 0.1), new Point(0, 0)), false), null, null);
GeometricProfile aHole = new GeometricProfile();
aHole.Add(new GeometricSegment(new CircleCurve(new Point(0.1, 0.05), 0.02, 0, 2 * Math.PI), false), null, null);
D3.Curves.PlanarGeometricSection aSection = new D3.Curves.PlanarGeometricSection(aPlane);
aSection.Add(aOutline);
aSection.Add(aHole);

NestingSectionPolygonizationMaker aPolygonizer = new NestingSectionPolygonizationMaker(ZalsaNia.Kernel.SX.Version.Current, 1.0E-06, 1.0E-03);
aPolygonizer.Section = aSection;
aPolygonizer.LinearPolygonizationTolerance = 1.0E-04;
aPolygonizer.AngularPolygonizationTolerance = 0.1;
aPolygonizer.Polygonize();
Console.WriteLine($"External polygon: {aPolygonizer.ExternalPointsList[0].Count} points");
Console.WriteLine($"Internal polygon: {aPolygonizer.InternalPointsList[0].Count} points");
Console.WriteLine($"Area: {aPolygonizer.Area:F6} m2, perimeter: {aPolygonizer.Perimeter:F6} m");

// The nesting kernel checks the licence key: its stand-in accepts none.
PowerNest.CreateSession();
try
{
    PowerNest.CheckCurrentSession();
    Console.WriteLine("Nesting session granted.");
}
catch (Exception aException)
{
    Console.WriteLine($"No nesting session: {aException.Message}");
}
