// Plain stand-in for the host forest-planning system's production-model API: the interfaces the
// plug-ins implement and the base classes they derive from, with only the members they call.
using System;
using System.Collections.Generic;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;

namespace Slu.Heureka.DomainLayer.ProductionModel
{
    public interface IAgeToBreastHeight
    {
        void SetupForPredictionUnit(PredictionUnit pUnit);
        void AssignYears(SiteData siteData);
        double GetYears(double siteIndex, SpeciesGroupCode sp);
    }

    public interface IBarkThickness
    {
        void SetupForPredictionUnit(PredictionUnit pUnit);
        double GetBarkThickness(ITree tree);
    }

    public interface ITreeGrowth
    {
        void SetupForPredictionUnit(PredictionUnit pUnit);
        double GetTreeGrowth(ITree tree);
    }

    public interface IStandGrowth
    {
        void AdjustTreeGrowth(PredictionUnit pUnit, double basalAreaGrowthFactor);
        void AdjustTreeGrowth(PredictionUnit pUnit, double basalAreaGrowthFactor, Tree tree);
        bool IsApplicable(PredictionUnit pUnit);
    }

    public interface ITreeHeight
    {
        void SetupForPredictionUnit(PredictionUnit pUnit);
        double GetTreeHeight(Tree tree);
    }

    public enum InitialSource { SiteIndex }

    public abstract class StandGrowthBase : IStandGrowth
    {
        public abstract void AdjustTreeGrowth(PredictionUnit pUnit, double basalAreaGrowthFactor);
        public abstract void AdjustTreeGrowth(PredictionUnit pUnit, double basalAreaGrowthFactor, Tree tree);
        public abstract bool IsApplicable(PredictionUnit pUnit);

        /// <summary>The layer's basal-area growth (m²/ha) summed from its trees' predicted diameter growth.</summary>
        protected double GetBasalAreaGrowthFromSingleTreeFunction(PredictionUnit pUnit, bool isOverstorey, double minDiameter)
        {
            double growth = 0;
            foreach (Tree t in LayerTrees(pUnit.Trees.TreesOnly, isOverstorey, minDiameter))
                growth += (t.Stems - t.StemsRemoved) * GrowthConverter.DiameterToBasalArea(t.Diameter, t.DiameterGrowth);
            return growth * 0.0001;
        }

        /// <summary>
        /// Scales the diameter growth of the given trees of the layer so their basal-area growth is
        /// multiplied by factor × standGrowth ÷ treeGrowth; nothing changes when treeGrowth is not positive.
        /// </summary>
        protected void AdjustTreeGrowth(PredictionUnit pUnit, double factor, double standGrowth, double treeGrowth,
            bool isOverstorey, double minDiameter, IEnumerable<Tree> trees)
        {
            if (treeGrowth <= 0)
                return;
            double ratio = factor * standGrowth / treeGrowth;
            foreach (Tree t in LayerTrees(trees, isOverstorey, minDiameter))
            {
                double basalAreaGrowth = ratio * GrowthConverter.DiameterToBasalArea(t.Diameter, t.DiameterGrowth);
                t.DiameterGrowth = Math.Sqrt(t.Diameter * t.Diameter + 4.0 * basalAreaGrowth / Math.PI) - t.Diameter;
            }
        }

        private static IEnumerable<Tree> LayerTrees(IEnumerable<Tree> trees, bool isOverstorey, double minDiameter)
        {
            foreach (Tree t in trees)
                if (t.IsTypeOf(TreeType.Overstorey) == isOverstorey && t.Diameter >= minDiameter)
                    yield return t;
        }
    }

    public abstract class TreeHeightBase : ITreeHeight
    {
        /// <summary>The stand-in does not use the initial height source or the adjustment factor.</summary>
        protected TreeHeightBase(InitialSource initialSource, double siteIndexAdjustmentFactor)
        {
        }

        public abstract string Name { get; }

        public void SetupForPredictionUnit(PredictionUnit pUnit)
        {
            getCommonData(pUnit);
        }

        public double GetTreeHeight(Tree tree)
        {
            return calculateTreeHeight(tree);
        }

        protected abstract void getCommonData(PredictionUnit pUnit);
        protected abstract double calculateTreeHeight(Tree tree);
    }

    public abstract class TreeVolumeBase
    {
        public abstract string Name { get; }
        public abstract void SetupForPredictionUnit(PredictionUnit pUnit);
        public abstract double GetTreeVolume(ITree tree);
        public abstract double[] GetVolumeUnderBark(PredictionUnit pUnit, int period);
    }
}

namespace Slu.Heureka.DomainLayer.ProductionModel.Mortality
{
    public abstract class MortalitySingleTreeBase
    {
        protected MortalitySingleTreeBase()
        {
        }

        /// <summary>The stand-in does not use the control table.</summary>
        protected MortalitySingleTreeBase(ProductionModelControlTable table)
        {
        }

        public abstract string Name { get; }
        public abstract double[] CalculateMortalitySingleTree(PredictionUnit pUnit, IList<ITree> trees);
    }
}
