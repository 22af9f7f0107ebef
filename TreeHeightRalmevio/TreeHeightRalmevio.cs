/*
 * Predicts a single tree's height from its diameter, using a separate exponential curve for each
 * species group. getCommonData reads altitude and latitude from the prediction unit's site data
 * and converts the site index to H40, storing all three in fields. calculateTreeHeight passes
 * those fields, with the tree's species group and diameter, to the static CalcHeight. So
 * getCommonData's values must be set before calculateTreeHeight uses them.
 */
using System;
using Slu.Heureka.DomainLayer;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.ProductionModel;
using Slu.Heureka.DomainLayer.Forest;
using HelperFunctionsNorway;

namespace TreeHeightRalmevio
{
    public partial class TreeHeightRalmevio : TreeHeightBase
    {
        /// <summary>
        /// Uses the site index as the initial height source, with an adjustment factor of 1.
        /// </summary>
        public TreeHeightRalmevio() : base(InitialSource.SiteIndex, 1) { }

        public TreeHeightRalmevio(ProductionModelControlTable table) 
            : base(table.InitialHeightSource, table.SiteIndexAdjustmentFactor) { }

        /// <summary>
        /// Returns 0 for a non-positive diameter, which keeps zero away from the negative powers in
        /// CalcHeight.
        /// </summary>
        protected override double calculateTreeHeight(Tree tree)
        {
            if (tree.Diameter > 0)
            {
                return CalcHeight(
                    tree.SpeciesGroup, 
                    tree.Diameter, 
                    _latitude, 
                    _altitude, 
                    _siteIndexH40);
            }
            return 0.0;
        }

        public static double CalcHeight(
            SpeciesGroupCode species, 
            double d, 
            double latitude, 
            double altitude, 
            double siteIndexH40)
        {
            // Handover from cm to mm
            d *= 10;
            // Every branch computes 13 + a * g(site index, latitude[, altitude]) * exp(y_a). Since
            // y_a is negative and shrinks toward zero as d grows, height rises from 13 toward an
            // asymptote set by the site.
            double height = 0;

            if (species == SpeciesGroupCode.NorwaySpruce)
            {
                // Norway spruce
                double y_a = -37.5651 * Math.Pow(d, -0.6693);
                height = 13 + 17141.5 * (Math.Pow(siteIndexH40, 0.2491) * Math.Pow(latitude, -1.0428) * Math.Pow(altitude, -0.0149)) * Math.Exp(y_a);
            }
            else if (species == SpeciesGroupCode.Pine)
            {
                // Pine
                double y_a = -123.6 * Math.Pow(d, -1.0175);
                // Pine, unlike spruce and birch, has no altitude term.
                height = 13 + 17124.5 * (Math.Pow(siteIndexH40, 0.4604) * Math.Pow(latitude, -1.328)) * Math.Exp(y_a);
            }
            else if (species == SpeciesGroupCode.Birch)
            {
                // Broadleaves
                double y_a = -16.3469 * Math.Pow(d, -0.564);
                height = 13 + 1605.5 * (Math.Pow(siteIndexH40, 0.4606) * Math.Pow(latitude, -0.6737) * Math.Pow(altitude, -0.0224)) * Math.Exp(y_a);
            }
            else
            {
                // Other species
                double y_a = -14.8331 * Math.Pow(d, -0.5207);
                height = 13 + 131104 * (Math.Pow(siteIndexH40, 0.3723) * Math.Pow(latitude, -1.6993)) * Math.Exp(y_a);
            }
            return height;
        }

        protected override void getCommonData(PredictionUnit pUnit)
        {
            _altitude = pUnit.SiteData.Altitude;
            _latitude = pUnit.SiteData.Latitude;
            SpeciesGroupCode speciesGroupCodeForHeightGrowth = pUnit.TreatmentUnit.After.RegenerationSpecies;
            // Converts using the treatment unit's regeneration species, not each tree's species,
            // so every tree shares one H40.
            _siteIndexH40 = SiteIndexConversionNorway.ConvertH40To(pUnit, speciesGroupCodeForHeightGrowth);
        }

        public override string Name
        {
            get { return "Tree Height Bollandsås"; }
        }
    }
}
