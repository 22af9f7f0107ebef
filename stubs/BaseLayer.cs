// Plain stand-in for the host forest-planning system's base layer: only the members the plug-ins call.
using System;

namespace Slu.Heureka.BaseLayer.PluginHandling
{
    public interface IPlugin
    {
        string Name { get; }
    }
}

namespace Slu.Heureka.BaseLayer.HeurekaMath
{
    public static class HMath
    {
        /// <summary>Clamps value to the range min..max.</summary>
        public static int MinMax(int min, int value, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }
}
