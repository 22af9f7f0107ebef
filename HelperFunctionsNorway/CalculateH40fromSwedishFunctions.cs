/*
 * Extension methods on PredictionUnit that derive an H40 value through
 * SiteIndexH100.CalculateSIHFromStandData. Both use a target age of 40 plus the species' AgeToBH
 * entry. The first starts from the unit's stored site index; the second starts from one species'
 * mean height and mean age, excluding the overstorey.
 */
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;

namespace HelperFunctionsNorway;

public static class CalculateH40fromSwedishFunctions
{
    /// <summary>
    /// Converts the site index to H40 using the Swedish functions.
    /// </summary>
    /// <param name="pUnit"> the prediction unit</param>
    /// <returns>A 40 year site index</returns>
    public static double ConvertToH40_SweFunction(this PredictionUnit pUnit)
    {
        double indexAge = 40.0 + pUnit.SiteData.AgeToBH[pUnit.SiteData.SiteIndexSpecies];
        // SiteIndexH wins when present; SiteIndex is used only when SiteIndexH is null.
        double si = pUnit.SiteData.SiteIndexH ?? pUnit.SiteData.SiteIndex;
        return SiteIndexH100.CalculateSIHFromStandData( pUnit.SiteData.SiteIndexSpecies, si, 100, indexAge);
    }  

    public static double CalculateHSpeciesH40_SweFunction(this PredictionUnit pUnit, SpeciesGroupCode toSpecies)
    {
        var indexAge = 40 + pUnit.SiteData.AgeToBH[toSpecies];
        var meanAge = pUnit.Trees.After.SpeciesMeanAgeExclOverstorey[toSpecies];
        // The mean height is raised by 10% before it goes into the site index calculation.
        var height = pUnit.Trees.After.SpeciesMeanHeightExclOverstorey[toSpecies] * 1.1;
        return SiteIndexH100.CalculateSIHFromStandData(toSpecies, height, meanAge, indexAge);
    }
}
