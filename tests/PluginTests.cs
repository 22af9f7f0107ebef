// One test a job through the plug-ins as example/ joins them with the stand-in, then the branches
// they rest on. Expected figures are worked out by hand from the plug-ins' formulas.
using System;
using System.Collections.Generic;
using System.Linq;
using AgeToBreastHeight_NOR;
using BarkThickness;
using HelperFunctionsNorway;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using TreeMortalityRalmevio;
using Xunit;
using static Slu.Heureka.DomainLayer.CommonForestModels.SpeciesGroupCode;

namespace Tests
{
    internal static class Stand
    {
        /// <summary>A stand at 60° and 200 m, H100 26 m, whose site, regeneration and dominant species is species.</summary>
        public static PredictionUnit Unit(SpeciesGroupCode species, double? userDefined6, params Tree[] trees)
        {
            var site = new SiteData { SiteIndexSpecies = species, SiteIndex = 26, Latitude = 60, Altitude = 200 };
            var treatmentUnit = new TreatmentUnit();
            treatmentUnit.StandObjectData.UserDefined6 = userDefined6;
            treatmentUnit.After.RegenerationSpecies = species;
            treatmentUnit.After.DominantSpecies = species;
            return new PredictionUnit(treatmentUnit, site, new TreeCollection(trees), 3);
        }

        /// <summary>
        /// Trees built here have height 0 and diameter growth 0 unless these are set afterwards.
        /// </summary>
        public static Tree T(SpeciesGroupCode species, float diameter, double stems, double removed = 0, double age = 50) =>
            new Tree { SpeciesGroup = species, Diameter = diameter, Stems = stems, StemsRemoved = removed, Age = age };

        /// <summary>Ages to breast height as the example assigns them: with H40 20 m, spruce 10 and pine 8 years.</summary>
        public static PredictionUnit WithAgeToBH(PredictionUnit unit)
        {
            var ageToBH = new AgeToBreastHeightNorway();
            ageToBH.SetupForPredictionUnit(unit);
            ageToBH.AssignYears(unit.SiteData);
            return unit;
        }

        /// <summary>
        /// The same sum the stand growth base class computes, but over all given trees with no
        /// layer or diameter filter. For example, a 20 cm tree with 500 stems left, growing 1 cm,
        /// adds 500 × π/4 × (21² − 20²) ≈ 16101 cm², or 1.6101 m²/ha after the 0.0001 factor.
        /// </summary>
        public static double BasalAreaGrowth(IEnumerable<Tree> trees) =>
            trees.Sum(t => (t.Stems - t.StemsRemoved) * GrowthConverter.DiameterToBasalArea(t.Diameter, t.DiameterGrowth)) * 0.0001;
    }

    public class AgeToBreastHeightTests
    {
        [Fact]
        public void AssignYearsUsesUserDefined6OrTheH100SiteIndexAndGetYearsClampsTheClass()
        {
            // UserDefined6 14: class (26 - 14) / 3 - 1 + 0.5 = 3.5 -> 3.
            PredictionUnit unit = Stand.WithAgeToBH(Stand.Unit(Spruce, 14));
            Assert.Equal(new[] { 13.0, 10.0, 7.0 }, new[] { unit.SiteData.AgeToBH[Spruce], unit.SiteData.AgeToBH[Pine], unit.SiteData.AgeToBH[Other] });

            // H100 26 at age 100 gives 16.40 m at age 40 on the stand-in's curve: class 2.
            unit = Stand.WithAgeToBH(Stand.Unit(Spruce, null));
            Assert.Equal(new[] { 11.0, 9.0, 5.0 }, new[] { unit.SiteData.AgeToBH[Spruce], unit.SiteData.AgeToBH[Pine], unit.SiteData.AgeToBH[Birch] });

            // This model is never set up for a unit, so GetYears is exercised with its arguments
            // alone.
            var model = new AgeToBreastHeightNorway();
            Assert.Equal(9.0, model.GetYears(30, Spruce));  // class -1.83 truncates to -1, clamped to 0
            Assert.Equal(18.0, model.GetYears(2, Pine));     // class 7.5 -> 7, clamped to the last column 6
        }
    }

    public class BarkThicknessTests
    {
        [Theory]
        [InlineData(Spruce, 20f, 150.0, 1.41297653333)]
        [InlineData(Pine, 20f, 150.0, 2.49812333333)]
        [InlineData(Birch, 20f, 150.0, 2.092)]
        [InlineData(Spruce, 2f, 300.0, 0.01)]  // the formula goes below 5 % of diameter
        [InlineData(Pine, 20f, 0.0, 0.0)]
        public void BarkThicknessPerSpeciesWithFloorAndZeroHeight(SpeciesGroupCode species, float diameter, double height, double expected)
        {
            // Only species, diameter and height are set; the comparison holds to 9 decimal places.
            var tree = new Tree { SpeciesGroup = species, Diameter = diameter, Height = height };
            Assert.Equal(expected, new BarkThicknessNorway().GetBarkThickness(tree), 9);
        }
    }

    public class StandGrowthTests
    {
        /// <summary>
        /// Builds two main-layer spruces with 900 stems left after thinning (500 + 400), and passes
        /// H40 20 as UserDefined6. Extra trees are appended, so the first extra tree is at index 2.
        /// </summary>
        private static PredictionUnit SpruceStand(params Tree[] extra)
        {
            var trees = new[] { Stand.T(Spruce, 20, 600, removed: 100), Stand.T(Spruce, 25, 400) };
            trees[0].DiameterGrowth = 1.0;
            trees[1].DiameterGrowth = 1.2;
            return Stand.WithAgeToBH(Stand.Unit(Spruce, 20, trees.Concat(extra).ToArray()));
        }

        [Fact]
        public void AdjustTreeGrowthMakesTheTreesGrowAsTheStandFunction()
        {
            // Top height 20.0006 m at 40 years above breast height, dg 22.36 cm from 900 stems after thinning:
            // 2.7154 cm a year after the reduction for stems under 2000, as basal area 4.4222 m²/ha.
            PredictionUnit unit = SpruceStand();
            var model = new StandGrowthNorway.StandGrowthNorway();
            Assert.True(model.IsApplicable(unit));
            model.AdjustTreeGrowth(unit, 1.0);
            // Both trees are in the main layer, so after the pass their summed basal-area growth
            // should equal the stand function's value.
            Assert.Equal(4.422157146564, Stand.BasalAreaGrowth(unit.Trees.TreesOnly), 9);
        }

        [Fact]
        public void AdjustTreeGrowthOfOneTreeScalesOnlyThatTree()
        {
            PredictionUnit unit = SpruceStand();
            List<Tree> trees = unit.Trees.TreesOnly;
            // Both figures are taken before the call. The trees' current sum is about 1.6101 +
            // 1.9302 = 3.5403 m²/ha, so ratio ≈ 1.249, and tree 1's basal-area growth should end
            // near 1.249 × 1.6101 ≈ 2.011 m²/ha.
            double ratio = 4.422157146564 / Stand.BasalAreaGrowth(trees), before = Stand.BasalAreaGrowth(trees.Take(1));
            new StandGrowthNorway.StandGrowthNorway().AdjustTreeGrowth(unit, 1.0, trees[0]);
            Assert.Equal(ratio * before, Stand.BasalAreaGrowth(trees.Take(1)), 9);
            // An exact comparison: the tree that was not passed must keep its growth unchanged.
            Assert.Equal(1.2, trees[1].DiameterGrowth);

            // An overstorey tree grows as the overstorey layer's pass makes it grow.
            Tree Over() => new Tree { SpeciesGroup = Spruce, Diameter = 35, Stems = 50, Age = 90, Height = 280, DiameterGrowth = 1.5, Type = TreeType.Overstorey };
            // Over() builds a fresh tree for each unit because TreeCollection binds each tree to
            // the collection built last. A shared tree would compute Bal against the other unit.
            PredictionUnit layered = SpruceStand(Over()), single = SpruceStand(Over());
            new StandGrowthNorway.StandGrowthNorway().AdjustTreeGrowth(layered, 1.0);
            new StandGrowthNorway.StandGrowthNorway().AdjustTreeGrowth(single, 1.0, single.Trees.TreesOnly[2]);
            Assert.Equal(layered.Trees.TreesOnly[2].DiameterGrowth, single.Trees.TreesOnly[2].DiameterGrowth, 9);
        }

        [Fact]
        public void StandFunctionIsZeroUnderOneStemOrWithANegativeAgeAboveBreastHeight()
        {
            var model = new StandGrowthNorway.StandGrowthNorway();
            PredictionUnit unit = SpruceStand();
            unit.Trees.TreesOnly.ForEach(t => t.StemsRemoved = t.Stems - 0.25);  // half a stem left in all
            // Initialize is called directly so the stand function's value can be read without
            // adjusting any tree.
            model.Initialize(unit);
            Assert.Equal(0.0, model.GetBasalAreaGrowthFromStandFunction());

            // A pine of 5 years has not reached its 8 years to breast height.
            model.Initialize(SpruceStand(Stand.T(Pine, 10, 200, age: 5)));
            Assert.Equal(0.0, model.GetBasalAreaGrowthFromStandFunction());
        }
    }

    public class SiteIndexTests
    {
        private static double ConvertWithUserDefined6(SpeciesGroupCode siteSpecies, SpeciesGroupCode? original, double h40, SpeciesGroupCode to)
        {
            // The H40 is passed in as UserDefined6, and siteSpecies becomes the site, regeneration
            // and dominant species. A null original leaves SiteIndexSpeciesOriginal unset.
            PredictionUnit unit = Stand.Unit(siteSpecies, h40);
            unit.TreatmentUnit.StandObjectData.SiteIndexSpeciesOriginal = original;
            return unit.ConvertH40To(to);
        }

        [Fact]
        public void ConvertH40ToSameSpeciesConvertedUnlistedAndOriginalSpecies()
        {
            Assert.Equal(4.0, ConvertWithUserDefined6(Spruce, null, 4, Spruce));         // no 5 m floor
            Assert.Equal(18.253, ConvertWithUserDefined6(Spruce, null, 20, Pine), 9);     // 5.703 + 0.6275 * 20
            Assert.Equal(5.0, ConvertWithUserDefined6(Other, null, 20, Spruce));          // no relation: floored
            Assert.Equal(20.176, ConvertWithUserDefined6(Spruce, Pine, 20, Spruce), 9);   // from the original pine
        }

        [Fact]
        public void SwedishFunctionsUseSiteIndexHWhenSetAndTheSpeciesMeanHeightAndAge()
        {
            Tree tree = Stand.T(Spruce, 20, 500, age: 40);
            tree.Height = 180;
            PredictionUnit unit = Stand.Unit(Spruce, null, tree);
            // Age to breast height is set by hand instead of through the age model, so the
            // expected values rest on 10 years alone.
            unit.SiteData.AgeToBH[Spruce] = 10;
            // H100 at age 100 taken to age 50 on the stand-in's curve.
            Assert.Equal(19.220484686561, unit.ConvertToH40_SweFunction(), 9);
            // Setting SiteIndexH changes the result, so the second expectation covers the branch
            // that uses it.
            unit.SiteData.SiteIndexH = 24;
            Assert.Equal(17.741985864518, unit.ConvertToH40_SweFunction(), 9);
            // Height 1.1 * 18 m at age 40, taken to age 50.
            Assert.Equal(23.208808332096, unit.CalculateHSpeciesH40_SweFunction(Spruce), 9);
        }
    }

    public class TopHeightTests
    {
        [Fact]
        public void GetTopHeightStartsFromTheCurveThenCarriesThePreviousPeriodForward()
        {
            // Starts in period 0, where Before is AfterArray[0].
            PredictionUnit unit = Stand.Unit(Spruce, 20);
            unit.SiteData.AgeToBH[Spruce] = 10;
            Assert.Equal(18.000582283755, unit.GetTopHeight(Spruce, 18, 50), 9);
            // With CurrentPeriod 1, Before is AfterArray[1], the state the first call's period
            // predicted, which the second call carries forward.
            unit.CurrentPeriod = 1;
            // 18.0006 + (H40 20 curve at 45 - at 40)
            Assert.Equal(19.541521113966, unit.GetTopHeight(Spruce, 20, 55), 9);
        }

        [Fact]
        public void CalcHOIsCappedAt40AndZeroForUnsupportedSpecies()
        {
            // CalcHO is static and needs no unit.
            Assert.Equal(40.0, TopHeight.CalcHO(Spruce, 20, 40, 45, 39.9));
            Assert.Equal(0.0, TopHeight.CalcHO(Other, 20, 40, 45, 10));
        }
    }

    public class TreeGrowthTests
    {
        [Fact]
        public void GetTreeGrowthUsesTheUnitsBasalAreaBalAndSiteIndex()
        {
            // bal 19.635 m²/ha from the thicker tree, stand basal area 35.343 m²/ha, H40 20, latitude 60.
            PredictionUnit unit = Stand.Unit(Spruce, 20, Stand.T(Spruce, 20, 500), Stand.T(Spruce, 25, 400));
            var model = new TreeGrowthRalmevio.TreeGrowthRalmevio();
            // The model is set up on the unit before a tree's growth is requested, as the example
            // does.
            model.SetupForPredictionUnit(unit);
            Assert.Equal(1.72296610395, model.GetTreeGrowth(unit.Trees[0]), 9);
        }

        [Theory]
        [InlineData(Pine, 10.0, 1.68421)]
        [InlineData(Other, 10.0, 1.18328344)]
        [InlineData(Birch, 10.0, 1.425743)]
        [InlineData(Spruce, 200.0, 0.0)]  // -44.05 mm clamped
        public void GetTreeGrowthPerSpeciesGroupAndClampedAtZero(SpeciesGroupCode species, double bal, double expected)
        {
            Assert.Equal(expected, TreeGrowthRalmevio.TreeGrowthRalmevio.GetTreeGrowth(species, 20, bal, 20, 25, 60), 9);
        }
    }

    public class TreeHeightTests
    {
        [Theory]
        [InlineData(Spruce, 20f, 171.186679124)]
        [InlineData(Pine, 20f, 181.500052196)]
        [InlineData(Birch, 20f, 170.669306365)]
        [InlineData(Other, 20f, 161.655125477)]
        [InlineData(Spruce, 0f, 0.0)]
        public void HeightFromTheMefExportPerSpeciesGroup(SpeciesGroupCode species, float diameter, double expected)
        {
            // Loaded the same way as in the example, so the test also covers the MEF export.
            var height = Example.Program.LoadTreeHeight();
            height.SetupForPredictionUnit(Stand.Unit(Spruce, 20));
            Assert.Equal(expected, height.GetTreeHeight(new Tree { SpeciesGroup = species, Diameter = diameter }), 6);
        }
    }

    public class MortalityTests
    {
        [Fact]
        public void MortalityPerSpeciesGroupFromTheBasalAreaAfterThinning()
        {
            // Four trees of 20 cm with 400 stems left each: 50.265 m²/ha.
            var trees = new[] { Birch, Pine, Spruce, Other }.Select(sp => Stand.T(sp, 20, 500, removed: 100)).ToArray();
            PredictionUnit unit = Stand.Unit(Spruce, 20, trees);
            double[] dead = new MortalitySingleTreeRalmevio().CalculateMortalitySingleTree(unit, trees.ToList<ITree>());
            // Sequences are compared exactly, so each value is rounded to 12 places first.
            Assert.Equal(new[] { 0.025003376301, 0.044646800596, 0.059257992534, 0.082263799988 }, dead.Select(d => Math.Round(d, 12)));
        }

        [Fact]
        public void MortalityOfAnEmptyListIsNull()
        {
            // A null result is what the example checks for with an empty stand.
            Assert.Null(new MortalitySingleTreeRalmevio().CalculateMortalitySingleTree(Stand.Unit(Spruce, 20), new List<ITree>()));
        }
    }

    public class TreeVolumeTests
    {
        [Fact]
        public void VolumeWithBarkAndUnderBarkForAPeriodPerSpecies()
        {
            var model = new TreeVolumeNorway.TreeVolumeNorway();
            Assert.Equal(228.68175, model.GetTreeVolume(new Tree { SpeciesGroup = Spruce, Diameter = 20, Height = 150, BarkThickness = 1 }), 9);

            // Entry 0 of each array holds zeros, and entry 1 holds the values of the single tree
            // above, with the same bark. The call for period 1 is expected to use entry 1.
            var trees = new[] { Spruce, Pine, Birch, Other }.Select(sp => new Tree { SpeciesGroup = sp }).ToArray();
            foreach (Tree t in trees)
            {
                t.DiameterArray.Add(0);
                t.HeightArray.Add(0);
                t.BarkThicknessArray.Add(0);
                t.DiameterArray.Add(20);
                t.HeightArray.Add(150);
                t.BarkThicknessArray.Add(1);
            }
            double[] underBark = model.GetVolumeUnderBark(Stand.Unit(Spruce, 20, trees), 1);
            // Results come in the order of the trees: spruce, pine, birch, other.
            Assert.Equal(new[] { 210.1278, 207.360879, 202.37054, 218.83 }, underBark.Select(v => Math.Round(v, 9)));
        }

        [Theory]
        [InlineData(10.0, 55.1437)]  // up to 10 cm over bark
        [InlineData(12.0, 80.625)]   // under 13 cm
        [InlineData(0.0, 0.0)]
        public void SpruceVolumeUnderBarkByDiameterClassAndZeroPaths(double diameter, double expected)
        {
            Assert.Equal(expected, TreeVolumeNorway.TreeVolumeNorway.CalcTreeVol(Spruce, 15, diameter, 1, false), 9);
        }

        [Fact]
        public void VolumeIsZeroBelowBreastHeightOrWithBarkAboveDiameter()
        {
            Assert.Equal(0.0, TreeVolumeNorway.TreeVolumeNorway.CalcTreeVol(Spruce, 1.2, 20, 1, true));
            // Pine's formula would give 19.1 for the -5 cm left under bark.
            Assert.Equal(0.0, TreeVolumeNorway.TreeVolumeNorway.CalcTreeVol(Pine, 15, 2, 7, false));
        }
    }
}
