// Stand-in for the CAD system's kernel (ZalsaNia.Kernel.SX), which can't be had here:
// only the members that PowerNest (src/) uses. The README names it.
using System;

namespace ZalsaNia.Kernel.SX
{
    /// <summary>A version of the kernel's algorithms.</summary>
    public class Version
    {
        /// <summary>The current version.</summary>
        public static Version Current { get; } = new Version();
    }

    /// <summary>Global constants.</summary>
    public static class Global
    {
        /// <summary>Half of pi.</summary>
        public const double HalfPI = Math.PI / 2.0;
    }
}

namespace ZalsaNia.Kernel.SX.Resources
{
    /// <summary>Looks up the texts stored in the resources of a type's assembly.</summary>
    public class ResourceManager
    {
        private readonly System.Resources.ResourceManager store;

        /// <summary>Manager of the resources named after the type.</summary>
        public ResourceManager(Type inType)
        {
            store = new System.Resources.ResourceManager(inType);
        }

        /// <summary>The text stored for that name; the name itself where none is stored (the names are the English texts).</summary>
        public string GetString(string inName)
        {
            try
            {
                return store.GetString(inName) ?? inName;
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                return inName;
            }
        }
    }
}

namespace ZalsaNia.Kernel.SX.UI
{
    /// <summary>Listens to the keyboard for an interrupt.</summary>
    public static class KeyboardListener
    {
        /// <summary>True when Esc has been pressed on an interactive console; false when input is redirected.</summary>
        public static bool IsInterrupted()
        {
            try
            {
                while (!Console.IsInputRedirected && Console.KeyAvailable)
                {
                    if (Console.ReadKey(true).Key == ConsoleKey.Escape)
                        return true;
                }
            }
            catch (InvalidOperationException)
            {
            }
            return false;
        }
    }
}

namespace ZalsaNia.Kernel.SX.Collections.Generic
{
    /// <summary>A list.</summary>
    public class List<T> : System.Collections.Generic.List<T>
    {
        /// <summary>An empty list.</summary>
        public List()
        {
        }

        /// <summary>An empty list with room for a number of items.</summary>
        public List(int inCapacity) : base(inCapacity)
        {
        }

        /// <summary>True when the list holds nothing.</summary>
        public bool IsEmpty => Count == 0;
    }
}

namespace ZalsaNia.Kernel.SX.Collections
{
    /// <summary>A list of integers.</summary>
    public class IntList : Generic.List<int>
    {
        /// <summary>An empty list.</summary>
        public IntList()
        {
        }

        /// <summary>An empty list with room for a number of items.</summary>
        public IntList(int inCapacity) : base(inCapacity)
        {
        }
    }

    /// <summary>A list of booleans.</summary>
    public class BoolList : Generic.List<bool>
    {
        /// <summary>An empty list.</summary>
        public BoolList()
        {
        }

        /// <summary>An empty list with room for a number of items.</summary>
        public BoolList(int inCapacity) : base(inCapacity)
        {
        }
    }

    /// <summary>A list of doubles.</summary>
    public class DoubleList : Generic.List<double>
    {
    }
}

namespace ZalsaNia.Kernel.SX.Diagnostics
{
    internal class NamespaceMarker
    {
    }
}

namespace ZalsaNia.Kernel.SX.IO
{
    internal class NamespaceMarker
    {
    }
}

namespace ZalsaNia.Kernel.SX.Tools.Xml
{
    internal class NamespaceMarker
    {
    }
}
