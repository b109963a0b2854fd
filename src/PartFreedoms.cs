/*
 * Describes how a part may be moved when it is nested: a rotation type, a list of rotation angles,
 * and whether it may be mirrored about a vertical axis. Clone goes through the copy constructor,
 * so each copy gets its own angle list.
 */
using System;
using ZalsaNia.Kernel.G;
using ZalsaNia.Kernel.G.D3;
using ZalsaNia.Kernel.G.D3.Shapes;
using ZalsaNia.Kernel.SX;
using ZalsaNia.Kernel.SX.IO;
using ZalsaNia.Kernel.SX.Tools.Xml;
using ZalsaNia.Kernel.SX.Collections;

namespace ZalsaNia.Kernel.XK.PowerNest
{
    /// <summary>
    /// Classe des libertés d'une pièce
    /// </summary>
    public class PartFreedoms : ICloneable
    {
        private RotationType rotationType;
        private DoubleList rotationAngles;
        private bool symmetryAroundVerticalAxis;

        public PartFreedoms()
        {
            // By default rotation is Free, no angles are listed and mirroring is off.
            rotationType = RotationType.Free;
            rotationAngles = new DoubleList();
            symmetryAroundVerticalAxis = false;
        }

        public PartFreedoms(RotationType inRotationType, DoubleList inRotationAngles, bool inSymmetryAroundVerticalAxis)
        {
            rotationType = inRotationType;
            // The given list is stored as is, not copied, so later changes made by the caller
            // through that list show up here.
            rotationAngles = inRotationAngles;
            symmetryAroundVerticalAxis = inSymmetryAroundVerticalAxis;
        }

        public PartFreedoms(PartFreedoms inOriginal)
        {
            rotationType = inOriginal.rotationType;

            // A new list is filled with the original's values, so the copy and the original no
            // longer share their angles.
            rotationAngles = new DoubleList();
            rotationAngles.AddRange(inOriginal.rotationAngles);

            symmetryAroundVerticalAxis = inOriginal.symmetryAroundVerticalAxis;
        }

        public RotationType RotationType { get => rotationType; set => rotationType = value; }

        public DoubleList RotationAngles { get => rotationAngles; set => rotationAngles = value; }

        public bool SymmetryAroundVerticalAxis { get => symmetryAroundVerticalAxis; set => symmetryAroundVerticalAxis = value; }

        public object Clone()
        {
            return new PartFreedoms(this);
        }
    }
}
