/*
 * Estimates a tree's bark thickness from its diameter and scaled height, choosing a spruce, pine
 * or fallback formula by species group; no per-unit setup is needed.
 */
using Slu.Heureka.DomainLayer;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;
using Slu.Heureka.BaseLayer.PluginHandling;

namespace BarkThickness
{
    public class BarkThicknessNorway : IBarkThickness, IPlugin {
        private PredictionUnit _pUnit;

        public BarkThicknessNorway() { }

        public string Name {
            get { return "Vestjordet/Brantseg/Braastad"; }
        }

        public void SetupForPredictionUnit(PredictionUnit p) {}

        /// <summary>
        /// Returns bark thickness for the tree.
        /// </summary>
        /// <param name="t">Tree</param>
        /// <returns>the bark thickness in cm</returns>
        public double GetBarkThickness(ITree t) {
            float diam = t.Diameter;
            double height = t.Height * 0.1;
            double barkthickness = 0;
            // Non-positive height returns 0, which also keeps the spruce and pine formulas from
            // dividing by zero.
            if (height <= 0.0)
              return 0;
            if (t.SpeciesGroup == SpeciesGroupCode.Spruce)         //Spruce
              barkthickness = -0.34 + 0.831648 * diam - 0.002832 * diam * diam - 0.010112 * height * height +
                              0.700203 * diam * diam / (height * height);
            else {
              // Any species group other than spruce or pine falls to the linear broadleaf formula.
              if (t.SpeciesGroup == SpeciesGroupCode.Pine)       //Pine
                barkthickness = 2.9571 + 1.1499 * diam - 0.7304 * diam / height;
              else // Broadleaves
                barkthickness = 1.046 * diam;
            }
            // Floor at 5% of diameter: a diameter of 20 gives at least 1.0, returned as 0.1.
            if (barkthickness < diam * 0.05)
              barkthickness = diam * 0.05;
            return 0.1 * barkthickness;
          }
    }
}
