/*
 * The start: does the host's part for the eight plug-ins. Reads a stand file, builds the stand-in's
 * prediction unit, creates each plug-in (the tree-height model through its MEF export) and runs
 * three periods, printing what each model computes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using AgeToBreastHeight_NOR;
using BarkThickness;
using HelperFunctionsNorway;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;
using TreeMortalityRalmevio;

namespace Example
{
    /// <summary>
    /// Runs the plug-ins over one stand read from a file, in a fixed order each period: heights for
    /// trees lacking one, bark, individual-tree diameter growth, stand-level growth adjustment,
    /// mortality and thinning, volume, and then growing the trees into the next period.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// This value is both the loop count and the prediction unit's period count. The unit keeps
        /// Periods + 1 states, so After, which reads AfterArray[CurrentPeriod + 1], stays in range
        /// in the last period.
        /// </summary>
        public const int Periods = 3;

        /// <summary>
        /// Prints the message and returns 1 when the argument count is wrong or the stand file
        /// cannot be read or parsed. Returns 0 once all periods have run.
        /// </summary>
        public static int Main(string[] args)
        {
            PredictionUnit unit;
            // Only I/O, access and format errors become exit code 1. Any other exception thrown
            // while reading escapes Main.
            try
            {
                // A wrong argument count is raised as a FormatException so that the same catch
                // prints the usage line.
                if (args.Length != 1)
                    throw new FormatException("usage: dotnet run --project example -- <stand file>");
                unit = ReadStand(args[0]);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            var ageToBH = new AgeToBreastHeightNorway();
            var bark = new BarkThicknessNorway();
            var standGrowth = new StandGrowthNorway.StandGrowthNorway();
            var treeGrowth = new TreeGrowthRalmevio.TreeGrowthRalmevio();
            var mortality = new MortalitySingleTreeRalmevio();
            var volume = new TreeVolumeNorway.TreeVolumeNorway();
            // The height model comes from its MEF export rather than from a constructor, through
            // the same LoadTreeHeight the tests use.
            ITreeHeight height = LoadTreeHeight();

            // This is the unit's own TreesOnly list, not a copy. Every value set on these Tree
            // objects is what the unit's aggregates and each tree's Bal read.
            List<Tree> trees = unit.Trees.TreesOnly;
            // Read once before the loop, so H40 and top height use the same species in every
            // period.
            SpeciesGroupCode regen = unit.TreatmentUnit.After.RegenerationSpecies;
            for (int period = 0; period < Periods; period++)
            {
                // Set first so that the unit's Before and After point at this period's states
                // before any model is set up.
                unit.CurrentPeriod = period;
                ageToBH.SetupForPredictionUnit(unit);
                // Fills SiteData.AgeToBH, which is printed per species below.
                ageToBH.AssignYears(unit.SiteData);
                height.SetupForPredictionUnit(unit);
                // Only trees whose height is zero or negative get a modelled height; heights read
                // from the file are kept. Heights are filled before bark and growth run, so those
                // calls see a height on every tree.
                foreach (Tree t in trees.Where(t => t.Height <= 0))
                    t.Height = height.GetTreeHeight(t);
                bark.SetupForPredictionUnit(unit);
                foreach (Tree t in trees)
                    t.BarkThickness = bark.GetBarkThickness(t);
                treeGrowth.SetupForPredictionUnit(unit);
                foreach (Tree t in trees)
                    t.DiameterGrowth = treeGrowth.GetTreeGrowth(t);
                // A snapshot of the individual-tree growth, in the same order as trees. It feeds
                // the before/after printout and undoes the single-tree demonstration below.
                double[] growthBefore = trees.Select(t => t.DiameterGrowth).ToArray();

                double h40 = unit.ConvertH40To(regen);
                // The top height uses the regeneration species' stem-weighted mean age without
                // overstorey, taken from stems before this period's thinning.
                double topHeight = unit.GetTopHeight(regen, h40, unit.Trees.Before.SpeciesMeanAgeExclOverstorey[regen]);
                Console.WriteLine($"Period {period + 1}: H40 {regen} {h40:F2} m, top height {topHeight:F2} m");
                foreach (SpeciesGroupCode sp in SpeciesCollection.KeysWithoutUnknown)
                    Console.WriteLine($"  {sp}: age to breast height {unit.SiteData.AgeToBH[sp]} years, GetYears(SI {unit.SiteData.SiteIndex}) {ageToBH.GetYears(unit.SiteData.SiteIndex, sp)} years");

                // Runs only in the first period and only when there is a tree. Tree 1 is adjusted
                // on its own to show the effect, then its growth is restored from the snapshot.
                // Without the restore, the stand-wide pass below would adjust it a second time.
                if (period == 0 && trees.Count > 0)
                {
                    Tree first = trees[0];
                    standGrowth.AdjustTreeGrowth(unit, 1.0, first);
                    Console.WriteLine($"  Single-tree adjustment of tree 1: diameter growth {growthBefore[0]:F3} cm before, {first.DiameterGrowth:F3} cm after");
                    first.DiameterGrowth = growthBefore[0];
                }
                // When the stand model does not apply, each tree keeps its individual-tree growth.
                if (standGrowth.IsApplicable(unit))
                    standGrowth.AdjustTreeGrowth(unit, 1.0);

                // The list passed is a new List<ITree> holding the same trees. The result is read
                // by index, so it must follow the order of trees. With no trees, the loop below
                // never reads dead, so a null result is not indexed.
                double[] dead = mortality.CalculateMortalitySingleTree(unit, trees.ToList<ITree>());
                if (dead == null)
                    Console.WriteLine("  Mortality: the stand has no trees");
                volume.SetupForPredictionUnit(unit);
                for (int i = 0; i < trees.Count; i++)
                {
                    Tree t = trees[i];
                    // Thinning comes first, then survival. For example, 600 stems with 100 removed
                    // and mortality 0.05 leave (600 - 100) × 0.95 = 475. StemsRemoved is then
                    // reset so the next period's before- and after-thinning figures start equal.
                    t.Stems = (t.Stems - t.StemsRemoved) * (1 - dead[i]);
                    t.StemsRemoved = 0;
                    Console.WriteLine($"  Tree {i + 1} {t.SpeciesGroup}: diameter {t.Diameter:F2} cm, height {t.Height:F1} dm, bark {t.BarkThickness:F3} cm, " +
                        $"diameter growth {growthBefore[i]:F3} cm before / {t.DiameterGrowth:F3} cm after stand adjustment, mortality {dead[i]:F4}, " +
                        $"{t.Stems:F1} stems/ha left, volume {volume.GetTreeVolume(t):F1} dm3");
                }

                // Each tree's arrays gain one entry per period, holding the values it started that
                // period with. Entry p therefore belongs to period p, the index the
                // volume-under-bark loop later passes.
                foreach (Tree t in trees)
                {
                    t.DiameterArray.Add(t.Diameter);
                    t.HeightArray.Add(t.Height);
                    t.BarkThicknessArray.Add(t.BarkThickness);
                    // Height grows by the model's change between the old and new diameter rather
                    // than being replaced by the model value, so a measured height keeps its
                    // offset from the curve. For example, 180 dm, with the model giving 171 dm at
                    // 20 cm and 180 dm at 21 cm, becomes 189 dm. heightNow must be taken before
                    // the diameter grows.
                    double heightNow = height.GetTreeHeight(t);
                    t.Diameter += (float)t.DiameterGrowth;
                    t.Height += height.GetTreeHeight(t) - heightNow;
                    // Age advances by the treatment unit's length for this period.
                    t.Age += unit.TreatmentUnit.GetPeriodLength(period);
                }
            }

            // Runs after the loop, with CurrentPeriod still at the last period and the trees as
            // grown over all periods.
            Console.WriteLine($"H40 of {regen} from its mean height and age (CalculateHSpeciesH40_SweFunction): {unit.CalculateHSpeciesH40_SweFunction(regen):F2} m");
            for (int period = 0; period < Periods; period++)
            {
                double[] underBark = volume.GetVolumeUnderBark(unit, period);
                // An empty array gets its own message instead of an empty list of figures.
                Console.WriteLine(underBark.Length == 0
                    ? $"Period {period + 1} volume under bark: the stand has no trees"
                    : $"Period {period + 1} volume under bark: {string.Join(", ", underBark.Select(v => v.ToString("F1", CultureInfo.InvariantCulture)))} dm3");
            }
            return 0;
        }

        /// <summary>Loads the tree-height model through its MEF export, as the host does.</summary>
        public static ITreeHeight LoadTreeHeight()
        {
            // The catalog covers only the assembly that holds TreeHeightRalmevio. GetExportedValue
            // throws unless exactly one ITreeHeight export is found there.
            var catalog = new AssemblyCatalog(typeof(TreeHeightRalmevio.TreeHeightRalmevio).Assembly);
            using (var container = new CompositionContainer(catalog))
                return container.GetExportedValue<ITreeHeight>();
        }

        /// <summary>
        /// Reads the site line (latitude altitude siteIndexH100 siteIndexSpecies regenerationSpecies
        /// dominantSpecies [UserDefined6]) and one line a tree (species diameter height age stems
        /// overstorey removedStems); '#' starts a comment.
        /// </summary>
        public static PredictionUnit ReadStand(string path)
        {
            var site = new SiteData();
            var treatmentUnit = new TreatmentUnit();
            var trees = new List<Tree>();
            bool siteRead = false;
            // A missing file or folder raises an IOException subtype, which Main catches.
            string[] lines = File.ReadAllLines(path);
            for (int n = 0; n < lines.Length; n++)
            {
                // Text from the first '#' on is dropped, and the rest is split on whitespace with
                // empty parts removed. Blank and comment-only lines give no fields and are
                // skipped.
                string[] f = lines[n].Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                    continue;
                string where = $"{path} line {n + 1}";
                // The first line that has fields is the site line; every later one must be a tree.
                if (!siteRead)
                {
                    if (f.Length != 6 && f.Length != 7)
                        throw new FormatException($"{where}: expected latitude altitude siteIndexH100 siteIndexSpecies regenerationSpecies dominantSpecies [UserDefined6]");
                    site.Latitude = Number(f[0], where);
                    site.Altitude = Number(f[1], where);
                    site.SiteIndex = Number(f[2], where);
                    site.SiteIndexSpecies = Species(f[3], where);
                    treatmentUnit.After.RegenerationSpecies = Species(f[4], where);
                    treatmentUnit.After.DominantSpecies = Species(f[5], where);
                    // With six fields, UserDefined6 stays null.
                    if (f.Length == 7)
                        treatmentUnit.StandObjectData.UserDefined6 = Number(f[6], where);
                    siteRead = true;
                    continue;
                }
                // The overstorey flag must be exactly "yes" or "no", in lower case.
                if (f.Length != 7 || (f[5] != "yes" && f[5] != "no"))
                    throw new FormatException($"{where}: expected species diameter height age stems overstorey(yes/no) removedStems");
                // Diameter is narrowed to float. A height of zero or less is filled from the
                // height model in Main.
                trees.Add(new Tree
                {
                    SpeciesGroup = Species(f[0], where),
                    Diameter = (float)Number(f[1], where),
                    Height = Number(f[2], where),
                    Age = Number(f[3], where),
                    Stems = Number(f[4], where),
                    Type = f[5] == "yes" ? TreeType.Overstorey : TreeType.Main,
                    StemsRemoved = Number(f[6], where)
                });
            }
            // A file with a site line but no trees is accepted and gives an empty tree collection.
            if (!siteRead)
                throw new FormatException($"{path}: no site line");
            return new PredictionUnit(treatmentUnit, site, new TreeCollection(trees), Periods);
        }

        private static double Number(string s, string where)
        {
            // Uses the invariant culture, so the decimal separator is '.'. NumberStyles.Float also
            // allows a sign, an exponent and surrounding whitespace, but not thousands separators.
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new FormatException($"{where}: '{s}' is not a number");
            return value;
        }

        private static SpeciesGroupCode Species(string s, string where)
        {
            // Names match case-insensitively, and aliases such as ScotsPine parse to their shared
            // value. Enum.TryParse also accepts numeric text: IsDefined rejects undefined numbers,
            // and the digit check rejects defined ones such as "2". The name Unknown is accepted.
            if (!Enum.TryParse(s, true, out SpeciesGroupCode sp) || !Enum.IsDefined(sp) || char.IsDigit(s[0]))
                throw new FormatException($"{where}: unknown species '{s}'");
            return sp;
        }
    }
}
