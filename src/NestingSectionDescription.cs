/*
 * Holds the nesting data of one section: its profile points, its outer and hole polygons, a second
 * pair of outer and hole polygon lists under the security names, and the reference transform,
 * reference points and packing transform used to place it. It has no logic of its own. The
 * constructor makes every member non-null so callers can fill the lists directly, and each setter
 * replaces a whole reference.
 */
using ZalsaNia.Kernel.G;
using ZalsaNia.Kernel.G.D2;
using ZalsaNia.Kernel.TX.Items;
using ZalsaNia.Kernel.TX.Miscellaneous;
using ZalsaNia.Kernel.XK.PowerNest;
using ZalsaNia.Kernel.SX.Collections;
using ZalsaNia.Kernel.SX.Collections.Generic;

namespace ZalsaNia.Kernel.XK.PowerNest
{
    public class NestingSectionDescription
    {
        private PointList points;
        private List<PointList> holeProfilePointList;
        private List<PointList> externalProfilePointList;
        
        private List<PointList> securityHoleProfilePointList;
        private List<PointList> securityExternalProfilePointList;

        private Kernel.G.D3.Transform refTransform;
        private Point refPoint;
        private Point byEnclosingBoxRefPoint;
        private Transform packingTransform;
        
        public NestingSectionDescription()
        {
            // Lists start empty, transforms at identity and points at the origin, so a new
            // description stands for an unplaced section with no geometry yet.
            points = new PointList();

            holeProfilePointList = new List<PointList>();
            externalProfilePointList = new List<PointList>();

            securityHoleProfilePointList = new List<PointList>();
            securityExternalProfilePointList = new List<PointList>();

            refTransform = Kernel.G.D3.Transform.Identity;
            refPoint = Point.P0;
            byEnclosingBoxRefPoint = Point.P0;
            
            packingTransform = Transform.Identity;
        }

        /// <summary>
        /// Liste des points du profil sans translation,
        /// utilise pour les bounding box
        /// </summary>
        public PointList Points { get => points; set => points = value; }

        /// <summary>
        /// Getters return the stored lists themselves, so adding to a returned list changes this
        /// description.
        /// </summary>
        public List<PointList> HoleProfilePointList { get => holeProfilePointList; set => holeProfilePointList = value; }

        public List<PointList> ExternalProfilePointList { get => externalProfilePointList; set => externalProfilePointList = value; }

        public List<PointList> SecurityHoleProfilePointList { get => securityHoleProfilePointList; set => securityHoleProfilePointList = value; }

        public List<PointList> SecurityExternalProfilePointList { get => securityExternalProfilePointList; set => securityExternalProfilePointList = value; }

        /// <summary>
        /// RefTransform is explicitly the 3D transform type, while PackingTransform uses the
        /// unqualified Transform from the imported namespaces.
        /// </summary>
        public Kernel.G.D3.Transform RefTransform { get => refTransform; set => refTransform = value; }

        public Point RefPoint { get => refPoint; set => refPoint = value; }

        /// <summary>
        /// Point de reference lors du packing de bounding suivant polygone
        /// </summary>
        public Point ByEnclosingBoxRefPoint { get => byEnclosingBoxRefPoint; set => byEnclosingBoxRefPoint = value; }

        public Transform PackingTransform { get => packingTransform; set => packingTransform = value; }
    }
}
