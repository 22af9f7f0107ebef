/*
 * Gives the H40 site index for a requested species from a source H40 and its species. The source
 * H40 is either a user-entered stand value or one computed with the Swedish functions.
 * Cross-species conversion uses fixed linear equations between spruce, pine and the two birches,
 * and every converted result is floored at 5.0.
 */
using System;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;
using Slu.Heureka.DomainLayer.ProductionModel;

namespace HelperFunctionsNorway;
public static class SiteIndexConversionNorway
{
    /// <summary>
    /// Convert site index in H40 to another species
    /// </summary>
    /// <param name="predictionUnit"></param>
    /// <param name="toSpecies">Species to convert to</param>
    /// <returns></returns>
    public static double ConvertH40To(this PredictionUnit predictionUnit, SpeciesGroupCode toSpecies)
    {
        var standObj = predictionUnit.TreatmentUnit.StandObjectData;
        var siteData = predictionUnit.SiteData;
        SpeciesGroupCode fromSpecies;
        double h40;
        // A positive UserDefined6 on the stand object is taken as a ready H40. Its species is
        // SiteIndexSpeciesOriginal only when that is set, nonzero and differs from the site's
        // species; otherwise it is the site's species. Without such a value, H40 is computed from
        // the site index of the site's species.
        if (standObj != null && standObj.UserDefined6 != null && standObj.UserDefined6 > 0)
        {
            h40 = (double)standObj.UserDefined6;
            if (standObj.SiteIndexSpeciesOriginal != null && standObj.SiteIndexSpeciesOriginal != 0 && standObj.SiteIndexSpeciesOriginal != siteData.SiteIndexSpecies)
            {
                fromSpecies = (SpeciesGroupCode)standObj.SiteIndexSpeciesOriginal;
            }
            else
            {
                fromSpecies = siteData.SiteIndexSpecies;
            }
        }
        else
        {
            fromSpecies = siteData.SiteIndexSpecies;
            h40 = predictionUnit.ConvertToH40_SweFunction();
        }
        // When the species already match, the value is returned unchanged, so the 5.0 floor in
        // H40Convert does not apply.
        if (toSpecies == fromSpecies)
        {
            return h40;
        }
        return H40Convert(toSpecies, fromSpecies, h40);
    }

    /// <summary>
    /// Chooses one linear equation by target and source species. The birch equations switch at a
    /// source H40 of 15.5. Any pair not listed, including a target outside the three groups, leaves
    /// hCorr at 0, which the floor then turns into 5.0.
    /// </summary>
    private static double H40Convert(SpeciesGroupCode toSp, SpeciesGroupCode fromSp, double H40)
    {
        {
            double hCorr = 0;
            if (toSp == SpeciesGroupCode.PiceaAbies)
            {
                if (fromSp == SpeciesGroupCode.PinusSylvestris)
                {
                    // Example: pine H40 = 20 gives -3.73 + 23.906 = 20.18 for spruce.
                    hCorr = -3.73 + 1.1953 * H40;
                }
                else if (fromSp == SpeciesGroupCode.BetulaPendula ||
                         fromSp == SpeciesGroupCode.BetulaPubescens)
                {
                    // Example: birch H40 = 10 is at or below 15.5, so spruce gets 0.546 + 9.804 =
                    // 10.35.
                    hCorr = (H40 > 15.5) ? -0.982 + 0.9969 * H40 : 0.546 + 0.9804 * H40;
                }
            }
            else if (toSp == SpeciesGroupCode.PinusSylvestris)
            {
                if (fromSp == SpeciesGroupCode.PiceaAbies)
                {
                    // Example: spruce H40 = 20 gives 5.703 + 12.55 = 18.25 for pine.
                    hCorr = 5.703 + 0.6275 * H40;
                }
                else if (fromSp == SpeciesGroupCode.BetulaPendula ||
                         fromSp == SpeciesGroupCode.BetulaPubescens)
                {
                    hCorr = H40 > 15.5 ? 0.284 + 0.9338 * H40 : 3.836 + 0.727 * H40;
                }
            }
            else if (toSp == SpeciesGroupCode.BetulaPendula ||
                     toSp == SpeciesGroupCode.BetulaPubescens)
            {
                if (fromSp == SpeciesGroupCode.PiceaAbies)
                {
                    hCorr = H40 > 15.5 ? 7.411 + 0.625 * H40 : 3.308 + 0.6548 * H40;
                }
                else if (fromSp == SpeciesGroupCode.PinusSylvestris)
                {
                    hCorr = H40 > 15.5 ? 3.401 + 0.8218 * H40 : -0.142 + 0.9502 * H40;
                }
                else if (fromSp == SpeciesGroupCode.BetulaPendula ||
                         fromSp == SpeciesGroupCode.BetulaPubescens)
                {
                    // Either birch species converts to either birch species one to one.
                    hCorr = H40;
                }
            }

            if (toSp == fromSp)
            {
                hCorr = H40;
            }

            // Every result below 5.0, including the unmatched-pair case, comes back as 5.0.
            if (hCorr < 5.0)
            {
                hCorr = 5.0;
            } 

            return hCorr;
        }
    }
}
