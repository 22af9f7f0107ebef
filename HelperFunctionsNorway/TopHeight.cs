/*
 * Estimates stand top height per species from an H40 site index and age, using a separate height
 * curve for spruce, pine and each birch species. GetTopHeight turns total age into age since
 * breast height and takes the period length. When the previous age is positive it also passes the
 * previous top height. It then stores the result in After.TopHeight. CalcHO evaluates the curve at
 * the current and previous age. If there is a previous height it advances that height by the
 * curve's increment; otherwise it returns the curve value directly.
 */
using System;
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.Forest;

namespace HelperFunctionsNorway;
public static class TopHeight
{
    /// <summary>
    /// Estimate top height (Höjdöverhöjd) for a stand
    /// </summary>
    /// <param name="predictionUnit">The prediction unit under calculation</param>
    /// <param name="species">The species code to calculate for</param>
    /// <param name="siteIndexH40">H40 for the species to calculate for</param>
    /// <param name="ageTot">The total age of the stand</param>
    /// <returns></returns>
    public static double GetTopHeight(this PredictionUnit predictionUnit,
        SpeciesGroupCode species, double siteIndexH40, double ageTot)
    {
        var currentPeriod = predictionUnit.CurrentPeriod;
        // No earlier top height is read in period 0, so the first period uses the curve value
        // itself.
        var previousHO = currentPeriod > 0 ? predictionUnit.AfterArray[currentPeriod].TopHeight : 0.0;
        var periodLength = predictionUnit.TreatmentUnit.GetPeriodLength(predictionUnit.CurrentPeriod);

        var thisAge = ageTot - predictionUnit.SiteData.AgeToBH[species];
        var previousAge = thisAge - periodLength;
        // If the period began before breast height, the earlier height and age are zeroed, so
        // CalcHO returns the absolute curve height.
        if (previousAge <= 0)
        {
            previousHO = 0;
            previousAge = 0;
        }

        var topH = CalcHO(species, siteIndexH40, previousAge, thisAge, previousHO);

        predictionUnit.After.TopHeight = topH;
        return topH;
    }
    /// <summary>
    /// Index 0 of the age and height arrays holds the current age and index 1 the previous age.
    /// </summary>
    public static double CalcHO(SpeciesGroupCode speciesCode, double siteIndex, double previousAge,
        double thisAge, double previousHO)
    {
        double sp;
        var ageTot = new double[2];
        ageTot[0] = thisAge;
        ageTot[1] = previousAge;
        double height;
        var n = 1;
        // With a current age of 0 or less, only index 0 is evaluated and hoArr[1] stays 0.
        if (thisAge <= 0) n = 0;

        var hoArr = new double[2];

        if (speciesCode == SpeciesGroupCode.PiceaAbies)
        {
            for (var i = 0; i <= n; i++)
            {
                double s;
                // Example at age 40: s1 = 0, so s = 3.0. The height term is 4.55, sp is about
                // 3.854 and sp^2.1 is about 17.0. The curve then gives about (siteIndex - 17) +
                // 17, which is roughly siteIndex.
                if (ageTot[i] < 100)
                {
                    var s1 = (ageTot[i] - 40.0) / 10;
                    var s2 = s1 * s1;
                    s = 3.0 + 0.40183 * s1 - 0.104701 * s2 + 0.679104 * s1 * s2 / 100 +
                        0.184402 * s2 * s2 / 100 - 0.224249 * s1 * s2 * s2 / 1000;
                }
                else
                {
                    s = 3.755;
                }

                height = ageTot[i] * 0.1 + 0.55;
                sp = height / (0.430606 + 0.164818 * height);

                if (sp > 0)
                {
                    hoArr[i] = (siteIndex - 17) * s / 3 + Math.Pow(sp, 2.1);
                }
            }
        }

        else if (speciesCode == SpeciesGroupCode.PinusSylvestris)
        {
            for (var i = 0; i <= n; i++)
            {
                double s;
                // At age 40, s is 3.0. The base height works out to 24.7 * 0.514 + 1.3, about
                // 14.0, so the curve returns roughly siteIndex.
                if (ageTot[i] < 119)
                {
                    var s1 = (ageTot[i] - 40.0) / 10;
                    var s2 = s1 * s1;
                    s = 3.0 + 0.394624 * s1 - 0.0649695 * s2 + 0.487394 * s1 * s2 / 100 - 0.141827 * s2 * s2 / 1000;
                }
                else
                {
                    s = 3.913;
                }

                sp = 1.0 - Math.Exp(-0.02105 * ageTot[i]);

                if (sp > 0)
                {
                    var h = 24.7 * Math.Pow(sp, 1.18029) + 1.3;
                    hoArr[i] = (siteIndex - 14) * s / 3 + h;
                }
            }
        }
        else if (speciesCode == SpeciesGroupCode.BetulaPendula)
        {
            for (var i = 0; i <= n; i++)
            {
                // The curve parameter comes from siteIndex alone. The age then gives a base height
                // h, which the closing polynomial in h and age adjusts.
                sp = 1.099981440 - 0.009184 * (siteIndex - 1.032);
                sp = Math.Sqrt(sp);
                var a = (1.0488 - sp) / 0.004592;
                sp = 40.0 / (a - 1.3);
                sp = (sp - 0.6956) / 1.12 * (1 + 0.003 * ageTot[i]) + 0.01739 * ageTot[i];
                var h = ageTot[i] / sp + 1.3;
                hoArr[i] = h + 2.336 - 0.0552 * h - 0.0326 * ageTot[i] + 0.0026 * h * ageTot[i] -
                           0.00005740 * h * h * ageTot[i];
            }
        }
        else if (speciesCode == SpeciesGroupCode.BetulaPubescens)
        {
            for (var i = 0; i <= n; i++)
                if (ageTot[i] > 0)
                {
                    double dummy;
                    dummy = (ageTot[i] + 5.94064) / (2.19443 + 0.6426 * (ageTot[i] + 5.94064));
                    dummy = Math.Pow(dummy, 8.07005);
                    sp = Math.Pow((ageTot[i] + 4.89477) / (2.25222 + 0.55797 * (ageTot[i] + 4.89477)), 6.30208) +
                         0.0262 - (dummy + 0.1103);
                    // This equals (dummy + 0.1103) + (siteIndex - 20) * sp / 3, a base curve
                    // shifted in proportion to how far siteIndex is from 20.
                    hoArr[i] = -20 * sp / 3 + (dummy + 0.1103) + siteIndex * sp / 3;
                }
                else
                {
                    hoArr[i] = 0;
                }
        }
        else
        {
            // Species outside these four get a top height of 0.
            return 0;
        }

        // Example: previousHO 15 with curve values 18 now and 16 before gives 17. The result is
        // capped at 40 and floored at 0.
        if (previousHO > 0)
        {
            var h = previousHO + (hoArr[0] - hoArr[1]);
            if (h > 40)
                return 40;
            if (h > 0)
                return h;
            return 0;
        }

        // Without a previous height, a non-positive curve value is reported as 0.
        if (hoArr[0] > 0)
            return hoArr[0];
        return 0;
    }
}
