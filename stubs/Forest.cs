// Plain stand-in for the host forest-planning system's forest data model: the prediction unit, its
// site, treatment unit and trees, with the stand figures computed from the trees.
using System;
using System.Collections.Generic;
using System.Linq;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.StandData;

namespace Slu.Heureka.DomainLayer.Forest
{
    public class PredictionUnit
    {
        /// <summary>Holds one state per period boundary, each starting with the site's site index.</summary>
        public PredictionUnit(TreatmentUnit treatmentUnit, SiteData siteData, TreeCollection trees, int periods)
        {
            TreatmentUnit = treatmentUnit;
            SiteData = siteData;
            Trees = trees;
            AfterArray = new PredictionUnitState[periods + 1];
            for (int i = 0; i <= periods; i++)
                AfterArray[i] = new PredictionUnitState { SiteIndex = siteData.SiteIndex };
        }

        public TreatmentUnit TreatmentUnit { get; }
        public SiteData SiteData { get; }
        public TreeCollection Trees { get; }
        public int CurrentPeriod { get; set; }
        public PredictionUnitState[] AfterArray { get; }

        /// <summary>The state the current period starts from.</summary>
        public PredictionUnitState Before => AfterArray[CurrentPeriod];

        /// <summary>The state the current period predicts.</summary>
        public PredictionUnitState After => AfterArray[CurrentPeriod + 1];
    }

    public class PredictionUnitState
    {
        public double SiteIndex { get; set; }
        public double TopHeight { get; set; }
    }

    public class TreatmentUnit
    {
        public StandObjectData StandObjectData { get; set; } = new StandObjectData();
        public TreatmentUnitState After { get; } = new TreatmentUnitState();
        public int PeriodLength { get; set; } = 5;

        public int GetPeriodLength(int period)
        {
            return PeriodLength;
        }
    }

    public class TreatmentUnitState
    {
        public SpeciesGroupCode RegenerationSpecies { get; set; }
        public SpeciesGroupCode DominantSpecies { get; set; }
    }

    public class SiteData
    {
        public SpeciesGroupCode SiteIndexSpecies { get; set; }
        public double SiteIndex { get; set; }
        public double? SiteIndexH { get; set; }
        public SpeciesCollection AgeToBH { get; } = new SpeciesCollection();
        public double Latitude { get; set; }
        public double Altitude { get; set; }
    }

    public enum TreeType { Main, Overstorey }

    public interface ITree
    {
        SpeciesGroupCode SpeciesGroup { get; }
        float Diameter { get; }
        double Height { get; }
        double Bal { get; }
        double BarkThickness { get; }
        IList<double> HeightArray { get; }
        IList<double> DiameterArray { get; }
        IList<double> BarkThicknessArray { get; }
    }

    public class Tree : ITree
    {
        public SpeciesGroupCode SpeciesGroup { get; set; }
        /// <summary>Diameter in cm.</summary>
        public float Diameter { get; set; }
        /// <summary>Height in dm.</summary>
        public double Height { get; set; }
        public double BarkThickness { get; set; }
        /// <summary>Total age in years.</summary>
        public double Age { get; set; }
        /// <summary>Stems per hectare before the period's thinning.</summary>
        public double Stems { get; set; }
        /// <summary>Stems per hectare the period's thinning removes.</summary>
        public double StemsRemoved { get; set; }
        /// <summary>Predicted diameter growth in cm for the period.</summary>
        public double DiameterGrowth { get; set; }
        public TreeType Type { get; set; }
        public IList<double> HeightArray { get; } = new List<double>();
        public IList<double> DiameterArray { get; } = new List<double>();
        public IList<double> BarkThicknessArray { get; } = new List<double>();
        internal TreeCollection Collection { get; set; }

        /// <summary>Basal area (m²/ha) of the trees thicker than this one, before thinning.</summary>
        public double Bal => Collection.TreesOnly.Where(t => t.Diameter > Diameter).Sum(t => t.BasalArea(t.Stems));

        public bool IsTypeOf(TreeType type)
        {
            return Type == type;
        }

        /// <summary>Basal area in m²/ha of the given stems per hectare of this tree.</summary>
        public double BasalArea(double stems)
        {
            return stems * Math.PI * Diameter * Diameter / 40000.0;
        }
    }

    public class TreeList : List<Tree>
    {
        public bool Exists(TreeType type)
        {
            return Exists(t => t.IsTypeOf(type));
        }
    }

    public class TreeCollection
    {
        public TreeCollection(IEnumerable<Tree> trees)
        {
            foreach (Tree tree in trees)
            {
                tree.Collection = this;
                TreesOnly.Add(tree);
            }
        }

        public TreeList TreesOnly { get; } = new TreeList();
        public int Count => TreesOnly.Count;
        public ITree this[int index] => TreesOnly[index];

        /// <summary>Figures before the period's thinning.</summary>
        public AggregatedValues Before => new AggregatedValues(TreesOnly, t => t.Stems);

        /// <summary>Figures after the period's thinning.</summary>
        public AggregatedValues After => new AggregatedValues(TreesOnly, t => t.Stems - t.StemsRemoved);

        /// <summary>Stand figures per hectare; mean ages and heights are weighted by stems.</summary>
        public class AggregatedValues
        {
            public AggregatedValues(IEnumerable<Tree> trees, Func<Tree, double> stemsOf)
            {
                var ageOverstorey = new SpeciesCollection();
                var ageExclOverstorey = new SpeciesCollection();
                var heightExclOverstorey = new SpeciesCollection();
                double heightOverstorey = 0;
                foreach (Tree t in trees)
                {
                    double stems = stemsOf(t), basalArea = t.BasalArea(stems);
                    SpeciesGroupCode sp = t.SpeciesGroup;
                    BasalArea += basalArea;
                    SpeciesBasalArea[sp] += basalArea;
                    SpeciesNoOfStems[sp] += stems;
                    if (t.IsTypeOf(TreeType.Overstorey))
                    {
                        SpeciesNoOfStemsOverstorey[sp] += stems;
                        NoOfStemsOverstorey += stems;
                        ageOverstorey[sp] += stems * t.Age;
                        heightOverstorey += stems * t.Height * 0.1;
                    }
                    else
                    {
                        SpeciesBasalAreaExclOverstorey[sp] += basalArea;
                        NoOfStemsExclOverstorey += stems;
                        ageExclOverstorey[sp] += stems * t.Age;
                        heightExclOverstorey[sp] += stems * t.Height * 0.1;
                    }
                }
                SpeciesCollection stemsExclOverstorey = SpeciesNoOfStems - SpeciesNoOfStemsOverstorey;
                foreach (SpeciesGroupCode sp in SpeciesCollection.Keys)
                {
                    SpeciesMeanAgeOverstorey[sp] = SpeciesNoOfStemsOverstorey[sp] > 0 ? ageOverstorey[sp] / SpeciesNoOfStemsOverstorey[sp] : 0;
                    SpeciesMeanAgeExclOverstorey[sp] = stemsExclOverstorey[sp] > 0 ? ageExclOverstorey[sp] / stemsExclOverstorey[sp] : 0;
                    SpeciesMeanHeightExclOverstorey[sp] = stemsExclOverstorey[sp] > 0 ? heightExclOverstorey[sp] / stemsExclOverstorey[sp] : 0;
                }
                MeanHeightOverstorey = NoOfStemsOverstorey > 0 ? heightOverstorey / NoOfStemsOverstorey : 0;
            }

            public double BasalArea { get; }
            public SpeciesCollection SpeciesBasalArea { get; } = new SpeciesCollection();
            public SpeciesCollection SpeciesBasalAreaExclOverstorey { get; } = new SpeciesCollection();
            public SpeciesCollection SpeciesNoOfStems { get; } = new SpeciesCollection();
            public SpeciesCollection SpeciesNoOfStemsOverstorey { get; } = new SpeciesCollection();
            public SpeciesCollection SpeciesMeanAgeOverstorey { get; } = new SpeciesCollection();
            public SpeciesCollection SpeciesMeanAgeExclOverstorey { get; } = new SpeciesCollection();
            /// <summary>Mean height in m of each species without the overstorey.</summary>
            public SpeciesCollection SpeciesMeanHeightExclOverstorey { get; } = new SpeciesCollection();
            public double NoOfStemsOverstorey { get; }
            public double NoOfStemsExclOverstorey { get; }
            /// <summary>Mean height of the overstorey in m.</summary>
            public double MeanHeightOverstorey { get; }
        }
    }
}
