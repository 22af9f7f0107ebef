/*
 * Looks up the years a tree needs to reach breast height, from a table indexed by a site-index
 * class and a species template. SetupForPredictionUnit must run first to fix the stand's site
 * index. AssignYears then uses that value to fill AgeToBH for every species group. GetYears skips
 * the stored value and classes the site index it is given.
 */
using Slu.Heureka.BaseLayer.HeurekaMath;
using Slu.Heureka.DomainLayer;

using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;


using Slu.Heureka.DomainLayer.StandData;

using Slu.Heureka.BaseLayer.PluginHandling;

namespace AgeToBreastHeight_NOR
{
    public class AgeToBreastHeightNorway : IAgeToBreastHeight, IPlugin
    {
        Slu.Heureka.DomainLayer.Forest.PredictionUnit _pUnit;


        /// <summary>
        /// Set by SetupForPredictionUnit; getNbn falls back to it when no site index is passed.
        /// </summary>
        private double _siteIndex;

        #region IPLugin Members 

        public string Name { get { return "AgeToBreastHeight-NOR"; } }

        #endregion


        public AgeToBreastHeightNorway()
        {
        }

        #region IAgeToBreastHeight Members

        //Sets up the site index from user defined stand data or from the H100 site index function
        public void SetupForPredictionUnit(PredictionUnit pUnit)
        {
            _pUnit = pUnit;

            // A positive UserDefined6 overrides the calculation; null or non-positive values fall
            // through to the H100 function.
            if (pUnit.TreatmentUnit.StandObjectData.UserDefined6 != null && 
                pUnit.TreatmentUnit.StandObjectData.UserDefined6 > 0)
            {
                _siteIndex = (double)pUnit.TreatmentUnit.StandObjectData.UserDefined6;
            }
            else
            {
                // The reference age is 40 plus the site-index species' existing AgeToBH, so
                // AgeToBH must already hold a value here.
                _siteIndex = SiteIndexH100.CalculateSIHFromStandData(_pUnit.SiteData.SiteIndexSpecies, _pUnit.Before.SiteIndex, 100.0,
                40.0 + _pUnit.SiteData.AgeToBH[_pUnit.SiteData.SiteIndexSpecies]);
            }
        }

        /// <summary>
        /// Calculate the age at breast height if missing
        /// </summary>
        public void AssignYears(SiteData siteData)
        {
            var nbn = getNbn();

            foreach (SpeciesGroupCode sp in SpeciesCollectionBase<double>.Keys)
            {
                int template;

                switch (sp)
                {
                    // pine -> template 2
                    case SpeciesGroupCode.Pine:
                        template = 2;
                        break;

                    // spruce -> template 1
                    case SpeciesGroupCode.Spruce:
                        template = 1;
                        break;

                    //deciduous -> template 3
                    default:
                        template = 3;
                        break;
                }

                // Template 1, 2 or 3 selects a block of seven entries starting at 0, 7 or 14. For
                // example, pine with nbn 1 reads t13[8].
                siteData.AgeToBH[sp] = t13[nbn + (template - 1)* 7];
            }
        }
        /// <summary>
        /// Retrieves the age of a species at breast height
        /// </summary>
        public double GetYears(double siteIndex, SpeciesGroupCode sp)
        {
            int nbn = getNbn(siteIndex);

            int template;

            switch (sp)
            {
                // pine -> template 2
                case SpeciesGroupCode.Pine:
                    template = 2;
                    break;

                // spruce -> template 1
                case SpeciesGroupCode.Spruce:
                    template = 1;
                    break;

                //deciduous -> template 3
                default:
                    template = 3;
                    break;
            }

            return t13[nbn + (template - 1)* 7];
        }

        #endregion


        private int getNbn(double? siteIndex = null)
        {
            var si = siteIndex ?? _siteIndex;

            // Higher site index gives a lower class, and the int cast truncates toward zero: 20
            // gives 1.5, so 1; 26 gives -0.5, so 0.
            var nbn = (int)((26.0 - si) / 3.0 - 1 + 0.5);

            // Clamping keeps the class within 0..6, one of the seven slots in each block.
            return HMath.MinMax(0, nbn, 6);
        }

        /// <summary>
        /// Blocks of seven values whose years rise with the class, that is, as the site index
        /// falls.
        /// </summary>
        static double[] t13 = new double[]
        { 9.0, 10.0, 11.0, 13.0, 15.0, 17.0, 20.0, 8.0, 8.0, 9.0, 10.0, 12.0, 15.0, 18.0, 4.0, 5.0, 5.0, 7.0, 7.0, 7.0, 7.0, 4.0, 5.0, 5.0, 7.0, 7.0, 7.0, 7.0 };
    }

}
