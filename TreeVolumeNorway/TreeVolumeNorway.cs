/*
 * Computes single-tree volume from species group, height, diameter and bark thickness through one
 * static formula. GetTreeVolume passes a tree's current values with bark kept, while
 * GetVolumeUnderBark loops over a prediction unit's trees, reads each tree's entries for the given
 * period and asks for the under-bark variant. Both scale height by 0.1 before calling CalcTreeVol.
 * SetupForPredictionUnit keeps no state, so calls need no set order.
 */
using Slu.Heureka.DomainLayer;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;

namespace TreeVolumeNorway
{
    public class TreeVolumeNorway : TreeVolumeBase
    {
      public override void SetupForPredictionUnit(PredictionUnit p)
      { }

      public override double GetTreeVolume(ITree tree)
      {
        return CalcTreeVol(tree.SpeciesGroup,tree.Height*0.1, tree.Diameter, tree.BarkThickness, true);
      }

      public override double[] GetVolumeUnderBark(PredictionUnit pUnit, int period)
      {
        int n = pUnit.Trees.Count;
        double[] treeVolUB = new double[n];

        for (int i = 0; i < n; i ++)
        {
          ITree tree = pUnit.Trees[i];
          // Slot i of the result matches tree i of pUnit.Trees, and period must be a valid index
          // into each per-period array.
          treeVolUB[i] = CalcTreeVol(tree.SpeciesGroup, tree.HeightArray[period]*0.1, tree.DiameterArray[period],
                                     tree.BarkThicknessArray[period], false);
        }

        return treeVolUB;
      }

      public override string Name
      {
        get { return "Tree Volume Norway"; }
      }

        public static double CalcTreeVol(SpeciesGroupCode speciesCode, double height, double diam, double bark, bool withBark)
        {
          const double edge = double.Epsilon;
          // A zero or negative diameter returns 0 before any bark is removed.
          if (diam < edge) return 0;
          double volume;
          double diamB = diam;
          // With bark removed, diameter 20 and bark 1 give 19; bark larger than the diameter
          // leaves a negative value that the next check turns into 0.
          if (!withBark)
            diam = diam - bark;
          if (diam < 0 || height < 1.3)
            return 0;
          if (speciesCode == SpeciesGroupCode.PiceaAbies)
          {
            // The band is picked by diamB, the diameter before bark removal, so the under-bark
            // variant keeps the same formula.
            if (diamB <= 10)
              volume = 0.52 + 0.02403 * diam * diam * height + 0.01463 * diam * height * height - 0.10983 * height * height +
                       0.15195 * diam * height;
            else if (diamB < 13)
              volume = -31.57 + 0.0016 * diam * height * height + 0.0186 * height * height + 0.63 * diam * height -
                    2.34 * height + 3.2 * diam;
            else 
              volume = 10.14 + 0.0124 * diam * diam * height + 0.03117 * diam * height * height - 0.36381 * height * height +
                       0.28578 * diam * height;
          }
          else if (speciesCode == SpeciesGroupCode.PinusSylvestris)
          {
            if (diamB <= 12)
              volume = 2.912 + 0.039994 * diam * diam * height - 0.001091 * diam * height * height;
            else
              volume = 8.6524 + 0.076844 * diam * diam + 0.031573 * diam * diam * height;
          }
          else if (speciesCode == SpeciesGroupCode.BirchFamily)
          {
            // This formula subtracts a bark term whether or not withBark is set.
            volume = -1.25409 + 0.12739 * diam * diam + 0.03166 * diam * diam * height + 0.0009752 * diam * height * height -
                     0.01226 * height * height -
                     0.004214 * diam * diam * bark * 10;
          }
          else // Egen funksjon for lövträt. 
          {
              // Any species group other than the three above falls here.
              volume = (-0.04755 + diam * 0.00699 - diam * diam * 0.00023 + diam * diam * height * 0.00004) * 1000;
          }

            // Results below 1, including negatives from the constant terms, return 0.
            if (volume >= 1) // minste kreverte volum er 0.5 (0.0005 * 10 ^ 6), men jeg beregner med desimaler.
                return volume;
          return 0;
        }
    }
}
