using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;
using Slu.Heureka.BaseLayer.PluginHandling;
using HelperFunctionsNorway;

namespace TreeGrowthRalmevio
{
    public class TreeGrowthRalmevio : ITreeGrowth, IPlugin
    {
        private double _basalAreaHa;
        private double _latitude;
        private double _siteIndexH40;

        /// <summary>
        /// Name of the plugin
        /// </summary>
        public string Name => "Bollandsås 2007";

        /// <summary>
        /// Returns the predicted diameter growth for a tree as equations in Bollandsås (2007)
        /// </summary>
        /// <param name="tree"></param>
        /// <returns>The predicted diameter growth for the tree (2 yearly increment)</returns>
        public double GetTreeGrowth(ITree tree)
        {
            return GetTreeGrowth(tree.SpeciesGroup, tree.Diameter, tree.Bal, _siteIndexH40, _basalAreaHa, _latitude);
        }

        public static double GetTreeGrowth(SpeciesGroupCode species, double diam, double bal, double siteIndexH40, double basalAreaHa, double latitude)
        {
            diam = diam * 10; //Heureka gets diam in cm, so convert to mm.

            double retVal;

            switch (species)
            {
                case SpeciesGroupCode.NorwaySpruce:
                    retVal = 17.8393 + 0.04762 * diam - 0.00011585 * diam * diam - 0.34116 * bal + 0.90604 * siteIndexH40 - 0.02414 * basalAreaHa - 0.26781 * latitude;
                    break;

                case SpeciesGroupCode.ScotsPine:
                    retVal = 25.5426 + 0.02509 * diam - 0.000056600 * diam * diam - 0.21622 * bal + 0.69814 * siteIndexH40 - 0.12318 * basalAreaHa - 0.33626 * latitude;
                    break;

                case SpeciesGroupCode.Other:
                    retVal = 11.8084 + 0.0000961600 * diam * diam - 0.0000000958457 * diam * diam * diam + 0.51850 * siteIndexH40 - 0.15176 * basalAreaHa - 0.16052 * latitude;
                    break;

                // Any species group not listed falls here; this equation ignores bal and latitude.
                default: //Treat as broadleaf
                    retVal = 2.20413 + 0.0631 * diam - 0.0000832 * diam * diam + 0.35904 * siteIndexH40 - 0.17678 * basalAreaHa;
                    break;
            }

            // Clamping happens in millimetres before the cm conversion, so a tree never shrinks
            // even when high competition, basal area or latitude drive the equation below zero.
            if (retVal < 0)
            {
                retVal = 0;
            }

            // Example: a result of 12 mm becomes 1.2 cm of diameter growth over two years.
            retVal = retVal * 0.1; //2 yearly increment in cm

            return retVal;
        }

        private void setCommonVar(PredictionUnit pUnit)
        {
            _basalAreaHa = pUnit.Trees.Before.BasalArea;
            _latitude = pUnit.SiteData.Latitude;
            SpeciesGroupCode regSpec = pUnit.TreatmentUnit.After.RegenerationSpecies;
            // Site index is converted for the regeneration species after treatment, not for each
            // tree's own species, so all trees in the unit share one value.
            _siteIndexH40 = SiteIndexConversionNorway.ConvertH40To(pUnit, regSpec);
        }

        /// <summary>
        /// Set up the tree growth function for a new prediction unit
        /// </summary>
        /// <param name="p">Prediction unit</param>
        public void SetupForPredictionUnit(PredictionUnit p)
        {
            // Stand-level inputs are cached here, so every GetTreeGrowth(ITree) call until the
            // next setup uses this unit's values; calling it before any setup leaves them at zero.
            setCommonVar(p);
        }
    }
}
