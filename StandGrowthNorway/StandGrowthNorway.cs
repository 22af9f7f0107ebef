/*
 * Predicts stand basal-area growth with species-specific formulas and uses it to scale single-tree
 * growth, with overstorey and remaining trees handled as separate passes. Initialize must run
 * first for the chosen layer. It loads that layer's species basal areas, stem counts, mean ages,
 * total stems, site index and top height into fields. GetBasalAreaGrowthFromStandFunction then
 * reads only those fields. Both AdjustTreeGrowth overloads compare its result with the single-tree
 * estimate and pass both to the inherited AdjustTreeGrowth.
 */
using HelperFunctionsNorway;
using Slu.Heureka.BaseLayer.PluginHandling;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;
using System;

namespace StandGrowthNorway
{
  public class StandGrowthNorway : StandGrowthBase, IStandGrowth, IPlugin
  {

    private double _minDiameter;
    private PredictionUnit _pUnit;
    private SpeciesCollection _baBeforeThin;
    private SpeciesCollection _baAfterThinfor;
    private SpeciesCollection _baAfterThin;
    private SpeciesCollection _stemsAfterThin;
    private SpeciesCollection _meanAge;
    private double _n1;
    private double _siteIndexH40;
    private double _topHeight;

    public StandGrowthNorway()
      : base()
    {
    }

    public override void AdjustTreeGrowth(PredictionUnit pUnit, double basalAreaGrowthFactor)
    {
      // initialises the object with the pUnit
      Initialize(pUnit);
      // Overstorey runs first and only when overstorey trees exist; the pass for the remaining
      // trees always runs.
      var overstorey = new bool[] { true, false };

      bool hasOverstorey = pUnit.Trees.TreesOnly.Exists(TreeType.Overstorey);
      foreach (bool isOverstorey in overstorey)
      {
        if (!isOverstorey || hasOverstorey)
        {
          // initialises the object with the pUnit and overstorey flag
          Initialize(pUnit, isOverstorey);
          double treeModelGrowth = GetBasalAreaGrowthFromSingleTreeFunction(pUnit, isOverstorey, _minDiameter);
          double standModelGrowth = GetBasalAreaGrowthFromStandFunction(isOverstorey);
          AdjustTreeGrowth(
            pUnit, 
            basalAreaGrowthFactor, 
            standModelGrowth, 
            treeModelGrowth, 
            isOverstorey, 
            _minDiameter,
            pUnit.Trees.TreesOnly);
        }
      }
    }

    public double GetBasalAreaGrowthFromStandFunction(bool isOverstorey = false)
    {
      // A negative top height or fewer than one stem gives zero growth rather than invalid
      // logarithms.
      if (_topHeight < 0)
      {
        return 0;
      }

      if (_n1 < 1)
      {
        return 0;
      }

      // Top height is capped at 45 before it enters any formula.
      if (_topHeight > 45.0)
      {
        _topHeight = 45.0;
      }

      // When spacing exceeds 25 % of top height and stems are below 400, the stem count is
      // replaced by 160000/h², the count that gives exactly 25 %. Example: h=20, n1=300 gives
      // spacing 5.77 m, which is 28.9 %, so n1 becomes 400.
      double n1 = 100.0 * Math.Sqrt(10000.0 / _n1) / _topHeight > 25.0 && _n1 < 400.0 ? Math.Pow(100.0, 4.0) / (625.0 * _topHeight * _topHeight) : _n1;

      double standGrowth = 0.0, toCalculate = 0.0;
      foreach (SpeciesGroupCode code in SpeciesCollection.KeysWithoutUnknown)
      {
        if (_stemsAfterThin[code] > 0.0)
        {
          double dg = MeanDiameterConverter.CalculateMeanDiameterDg(_baAfterThin[code], _stemsAfterThin[code]);
          double mgt = _meanAge[code] - _pUnit.SiteData.AgeToBH[code];
          // A negative age above breast height for any species returns zero for the whole layer
          // and drops sums already made for other species.
          if (mgt < 0)
          {
            return 0;
          }

          if (code == SpeciesGroupCode.Spruce)
          {
            toCalculate = Math.Exp(7.65355 + 0.1315 * Math.Log(_topHeight) - 0.1901 * Math.Log(_siteIndexH40) - 0.4713 * Math.Log(n1) - 0.8364 * Math.Log(mgt) - 0.0101 * Math.Log(dg));
          }
          else if (code == SpeciesGroupCode.Pine)
          {
            toCalculate = Math.Exp(6.19685 + 0.1883 * Math.Log(_topHeight) + 0.3886 * Math.Log(_siteIndexH40) - 0.4927 * Math.Log(n1) - 0.6634 * Math.Log(mgt) - 0.3355 * Math.Log(dg));
          }
          else if (code == SpeciesGroupCode.DeciduousHigh)
          {
            // This species group uses a power form driven by the before/after thinning basal-area
            // ratio, so heavier thinning raises predicted growth; site index and dg are not used.
            double baBeforeThin = _baBeforeThin[code];
            double baAfterThin = _baAfterThin[code];
            toCalculate = 12.32068 * Math.Pow(_topHeight, 1.20725) * Math.Pow(baBeforeThin, -0.08344) * (Math.Pow(baBeforeThin / baAfterThin, 0.78905) * Math.Pow(n1, -0.25922) * Math.Pow(mgt, -0.79291));
          }
          else
          {
            toCalculate = Math.Exp(8.38323 + 1.6871 * Math.Log(_topHeight) - 1.1495 * Math.Log(_siteIndexH40) - 0.4455 * Math.Log(n1) - 1.5151 * Math.Log(mgt) - 0.1373 * Math.Log(dg));
          }

          // The per-species prediction is capped at 7 before any reduction.
          if (toCalculate > 7.0)
          {
            toCalculate = 7.0;
          }

          int mot = 0;

          int over = 0;

          // Stands under 2000 stems get a linear reduction from none at 2000 to 25 % at 100.
          // Example: 1050 stems give 1 − 0.25·950/1900 = 0.875.
          if (_n1 < 2000.0)
          {
            if (over > 0 || mot == 0)
            {
              toCalculate *= 1.0 - 0.25 * (2000.0 - _n1) / (2000.0 - 100.0);
            }
          }

          // Half the capped value (5 × 0.1) is passed as the increment on dg, then multiplied by
          // the species' stem count.
          standGrowth += _stemsAfterThin[code] * GrowthConverter.DiameterToBasalArea(dg, 5.0 * toCalculate * 0.1);
        }
      }

      return standGrowth * 0.0001;
    }

    /// <summary>
    /// Applies the same comparison to one tree, using the layer that tree belongs to.
    /// </summary>
    public override void AdjustTreeGrowth(PredictionUnit pUnit, double basalAreaGrowthFactor, Tree t)
    {
      // initialises the object with the pUnit and the layer of the tree
      Initialize(pUnit, t.IsTypeOf(TreeType.Overstorey));

      bool isOverstorey = t.IsTypeOf(TreeType.Overstorey);

      double treeModelGrowth = GetBasalAreaGrowthFromSingleTreeFunction(pUnit, isOverstorey, _minDiameter);
      double standModelGrowth = GetBasalAreaGrowthFromStandFunction(isOverstorey);
      AdjustTreeGrowth(pUnit, basalAreaGrowthFactor, standModelGrowth, treeModelGrowth, isOverstorey, _minDiameter, new Tree[] { t });
    }

    public void Initialize(PredictionUnit pUnit, bool overstorey = false)
    {
      _pUnit = pUnit;

      TreeCollection.AggregatedValues beforeThinning = _pUnit.Trees.Before, afterThinning = _pUnit.Trees.After;

      // Overstorey figures are the total minus the figures excluding overstorey.
      _baBeforeThin = overstorey ? beforeThinning.SpeciesBasalArea - beforeThinning.SpeciesBasalAreaExclOverstorey : beforeThinning.SpeciesBasalAreaExclOverstorey;

      _baAfterThin = overstorey ? afterThinning.SpeciesBasalArea - afterThinning.SpeciesBasalAreaExclOverstorey : afterThinning.SpeciesBasalAreaExclOverstorey;

      _stemsAfterThin = overstorey ? afterThinning.SpeciesNoOfStemsOverstorey : afterThinning.SpeciesNoOfStems - afterThinning.SpeciesNoOfStemsOverstorey;

      _meanAge = overstorey ? beforeThinning.SpeciesMeanAgeOverstorey : beforeThinning.SpeciesMeanAgeExclOverstorey;

      _n1 = overstorey ? afterThinning.NoOfStemsOverstorey : afterThinning.NoOfStemsExclOverstorey;

      SpeciesGroupCode regenerationSpecies = pUnit.TreatmentUnit.After.RegenerationSpecies;

      _siteIndexH40 = SiteIndexConversionNorway.ConvertH40To(pUnit, regenerationSpecies);

      // Overstorey uses its measured mean height. Other trees get a top height from site index and
      // mean age, taken from the regeneration species when it has an age and otherwise from the
      // dominant species.
      if (overstorey)
      {
        _topHeight = afterThinning.MeanHeightOverstorey;
      }
      else
      {
        if (_meanAge[regenerationSpecies] > 0.0)
        {
          _topHeight = TopHeight.GetTopHeight(_pUnit, regenerationSpecies, _siteIndexH40, _meanAge[regenerationSpecies]);
        }
        else
        {
          _topHeight = TopHeight.GetTopHeight(_pUnit, pUnit.TreatmentUnit.After.DominantSpecies, _siteIndexH40, _meanAge[pUnit.TreatmentUnit.After.DominantSpecies]);
        }
      }
    }

    /// <summary>
    /// The model accepts every prediction unit.
    /// </summary>
    public override bool IsApplicable(PredictionUnit pUnit)
    {
      return true;
    }

    public string Name
    {
      get
      {
        return "Blingsmo/Braastad/Opdahl";
      }
    }
  }
}
