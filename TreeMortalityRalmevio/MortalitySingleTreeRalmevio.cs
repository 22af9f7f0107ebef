using System;
using System.Collections.Generic;
using Slu.Heureka.DomainLayer;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;
using Slu.Heureka.DomainLayer.ProductionModel.Mortality;

namespace TreeMortalityRalmevio
{
    /// <summary>
    /// Mortality per tree calculated for trees in thinnings,
    /// Bollandas (1998)
    /// </summary>
    public class MortalitySingleTreeRalmevio : MortalitySingleTreeBase
    {
        private double _basalAreaHa;

        /// <summary>
        /// Constructor for model without control table available
        /// </summary>
        public MortalitySingleTreeRalmevio()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="prodModelControlTable"></param>
        public MortalitySingleTreeRalmevio(ProductionModelControlTable prodModelControlTable)
            : base(prodModelControlTable)
        {
        }

        /// <summary>
        /// Calculates mortality for a set of individual trees
        /// </summary>
        /// <param name="pUnit">PredictionUnit class object</param>
        /// <param name="trees">Collection of Tree class objects</param>
        /// <returns>Mortality per tree as array of double</returns>
        public override double[] CalculateMortalitySingleTree(PredictionUnit pUnit, IList<ITree> trees)
        {
            int numberOfTrees = trees.Count;
            if (numberOfTrees == 0)
            {
                // An empty tree list returns null rather than an empty array, so callers must
                // check for null.
                return null;
            }
            // The basal area is read once per call from the stand's "after" state and is shared by
            // every tree in the list.
            _basalAreaHa = pUnit.Trees.After.BasalArea;
            double[] ret = new double[numberOfTrees];
            for (int i = 0; i < numberOfTrees; i++)
            {
                var tree = trees[i];
                // Each result sits at the same index as its tree in the input list.
                ret[i] = this.getMortality(tree, _basalAreaHa);
            }
            return ret;
        }

        public override string Name => "Tree Mortality Bollandsås";

        #region mortality equations

        public double getMortality(ITree tree, double basalAreaHa)
        {
            return CalcMortality(tree.SpeciesGroup, tree.Diameter, basalAreaHa);
        }

        public static double CalcMortality(SpeciesGroupCode species, double diameter, double basalAreaPerHa)
        {
            // The coefficients below expect the diameter ten times the value stored on the tree,
            // so it is scaled before any species branch uses it.
            diameter = diameter * 10;
            if (species == SpeciesGroupCode.Birch)
            {
                // Logistic form 1 / (1 + exp(-x)), so the result always lies strictly between 0
                // and 1. Example: birch with scaled diameter 0 and basal area 0 gives x = -2.4916
                // and 1 / (1 + 12.08) ≈ 0.076.
                return Math.Pow((1 +
                                    Math.Exp(-1 * (-2.4916 - 0.02 * diameter + 0.000032 * diameter * diameter +
                                                0.0308 * basalAreaPerHa))), -1);
            }

            if (species == SpeciesGroupCode.Pine)
            {
                return Math.Pow((1 +
                                Math.Exp(-1 * (-1.8079 - 0.0267 * diameter + 0.000033 * diameter * diameter +
                                                0.055 * basalAreaPerHa))), -1);
            }
            if (species == SpeciesGroupCode.Spruce)
            {
                return Math.Pow((1 +
                                Math.Exp(-1 * (-2.1876 - 0.0157 * diameter + 0.000027 * diameter * diameter +
                                                0.0295 * basalAreaPerHa))), -1);
            }
                // Every species group other than birch, pine and spruce falls through to this set
                // of coefficients.
                return Math.Pow((1 +
                                Math.Exp(-1 * (-1.5512 - 0.0111 * diameter + 0.000014 * diameter * diameter +
                                                0.0159 * basalAreaPerHa))), -1);
            }
    }

    #endregion
}
