namespace ZalsaNia.Kernel.XK.PowerNest {
    using ZalsaNia.Kernel.SX.Resources;
    
    
    /// <summary>
    ///   Classe de ressource fortement typée, destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    internal static class Resources {
        private static ResourceManager manager;
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        public static ResourceManager Manager {
            get {
                // Created on first access and reused afterwards; ReferenceEquals checks the
                // reference directly, bypassing any equality operator ResourceManager might
                // define.
                if (object.ReferenceEquals(manager, null)) {
                    manager = new ResourceManager(typeof(Resources));
                }
                return manager;
            }
        }
    }
}
