using System;
using System.ComponentModel.Composition;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;
using HelperFunctionsNorway;

namespace TreeHeightRalmevio {
  /// <summary>
  ///     Klass som innehar data och metoder för att beräkna sannolika höjder
  ///     baserat på Bollandsås modell för medelträd
  ///     Beräkning hanteras i Height-funktioner
  /// </summary>
  [Export(typeof(ITreeHeight))]
  public class TreeHeightRalmevio : TreeHeightBase {

    private double _latitude;
    private double _altitude;
    private double _siteIndexH40;

    public TreeHeightRalmevio() : base(InitialSource.New, 1.0) { }

    public TreeHeightRalmevio(ProductionModelControlTable table) :
      base(table.InitialHeightSource, table.SiteIndexAdjustmentFactor) { }

    /// <summary>
    /// Uses the site values stored by the latest getCommonData call, so the same latitude, altitude
    /// and site index apply to every tree of that unit.
    /// </summary>
    protected override double calculateTreeHeight(Tree tree) {
      // Without this guard, a zero diameter would still give the constant 13, because the exponent
      // term goes to zero.
      if (tree.Diameter <= 0) return 0;

      return CalcHeight(tree.SpeciesGroup, tree.Diameter, _latitude, _altitude, _siteIndexH40);
    }

    public static double CalcHeight(SpeciesGroupCode species, double d, double latitude, double altitude, double siteIndexH40) {
      // converts table values from cm to mm
      d *= 10;
      double height;
      // The formulas use Math.Pow with negative exponents. If altitude is zero, spruce and birch
      // heights become infinite.
      if (species == SpeciesGroupCode.Spruce) {
        var dExp = -37.5651 * Math.Pow(d, -0.6693);
        height = 13 +
          17141.5 * (Math.Pow(siteIndexH40, 0.2491) * Math.Pow(latitude, -1.0428) * Math.Pow(altitude, -0.0149)) *
          Math.Exp(dExp);
      }
      else if (species == SpeciesGroupCode.Pine) {
        // Pine and the final branch leave altitude out of the formula.
        var dExp = -123.6 * Math.Pow(d, -1.0175);
        height = 13 +
          17124.5 * (Math.Pow(siteIndexH40, 0.4604) * Math.Pow(latitude,-1.328)) *
          Math.Exp(dExp);
      }
      else if (species == SpeciesGroupCode.Birch) {
        var dExp = -16.3469 * Math.Pow(d, -0.564);
        height = 13 +
          1605.5 * (Math.Pow(siteIndexH40, 0.4606) * Math.Pow(latitude,-0.6737) * Math.Pow(altitude, -0.0224)) *
          Math.Exp(dExp);
      }
      else {
        var dExp = -14.8331 * Math.Pow(d, -0.5207);
        height = 13 +
          131104 * (Math.Pow(siteIndexH40, 0.3723) * Math.Pow(latitude, -1.6993)) *
          Math.Exp(dExp);
      }
      return height;
    }

    protected override void getCommonData(PredictionUnit pUnit) {
      _altitude = pUnit.SiteData.Altitude;
      _latitude = pUnit.SiteData.Latitude;

      // The H40 site index is converted for the regeneration species. That one value then serves
      // every species group.
      SpeciesGroupCode species = pUnit.TreatmentUnit.After.RegenerationSpecies;
      _siteIndexH40 = SiteIndexConversionNorway.ConvertH40To(pUnit, species);
    }

    public override string Name {
      get { return "Tree Height Bollandsås"; }
    }
  }
}
