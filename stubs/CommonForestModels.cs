// Plain stand-in for the host forest-planning system's common forest models: the species codes, species
// collections and converters that the plug-ins call. SiteIndexH100 is a small height curve of this
// stand-in's own, not the host's site index functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slu.Heureka.DomainLayer.CommonForestModels
{
    /// <summary>One value a species; the other names of the same species are aliases.</summary>
    public enum SpeciesGroupCode
    {
        Unknown = 0,
        Pine = 1, ScotsPine = Pine, PinusSylvestris = Pine,
        Spruce = 2, NorwaySpruce = Spruce, PiceaAbies = Spruce,
        Birch = 3, BetulaPendula = Birch, BirchFamily = Birch,
        BetulaPubescens = 4,
        DeciduousHigh = 5,
        Other = 6
    }

    public class SpeciesCollectionBase<T>
    {
        private readonly Dictionary<SpeciesGroupCode, T> _values = new Dictionary<SpeciesGroupCode, T>();

        /// <summary>Each distinct species once.</summary>
        public static SpeciesGroupCode[] Keys { get; } = Enum.GetValues<SpeciesGroupCode>().Distinct().ToArray();

        public T this[SpeciesGroupCode species]
        {
            get { return _values.TryGetValue(species, out T value) ? value : default; }
            set { _values[species] = value; }
        }
    }

    public class SpeciesCollection : SpeciesCollectionBase<double>
    {
        public static SpeciesGroupCode[] KeysWithoutUnknown { get; } = Keys.Where(k => k != SpeciesGroupCode.Unknown).ToArray();

        public static SpeciesCollection operator -(SpeciesCollection a, SpeciesCollection b)
        {
            var result = new SpeciesCollection();
            foreach (SpeciesGroupCode species in Keys)
                result[species] = a[species] - b[species];
            return result;
        }
    }

    public static class MeanDiameterConverter
    {
        /// <summary>Quadratic mean diameter (cm) from basal area (m²/ha) and stems per hectare.</summary>
        public static double CalculateMeanDiameterDg(double basalArea, double stems)
        {
            return Math.Sqrt(basalArea * 40000.0 / (Math.PI * stems));
        }
    }

    public static class GrowthConverter
    {
        /// <summary>Basal-area growth (cm²) of one stem of diameter d (cm) growing by increment (cm).</summary>
        public static double DiameterToBasalArea(double d, double increment)
        {
            return Math.PI / 4.0 * ((d + increment) * (d + increment) - d * d);
        }
    }

    public static class SiteIndexH100
    {
        /// <summary>
        /// The height at indexAge on the curve h(t) = c * (1 - exp(-0.03 t))^1.5 through (age, height);
        /// zero when age is not positive.
        /// </summary>
        public static double CalculateSIHFromStandData(SpeciesGroupCode species, double height, double age, double indexAge)
        {
            if (age <= 0)
                return 0;
            return height * Math.Pow((1 - Math.Exp(-0.03 * indexAge)) / (1 - Math.Exp(-0.03 * age)), 1.5);
        }
    }
}
