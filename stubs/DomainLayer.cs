// Plain stand-in for the host forest-planning system's domain data: only the members the plug-ins call.
using Slu.Heureka.DomainLayer.CommonForestModels;
using Slu.Heureka.DomainLayer.ProductionModel;

namespace Slu.Heureka.DomainLayer
{
    public class ProductionModelControlTable
    {
        public InitialSource InitialHeightSource { get; set; }
        public double SiteIndexAdjustmentFactor { get; set; }
    }
}

namespace Slu.Heureka.DomainLayer.StandData
{
    public class StandObjectData
    {
        public double? UserDefined6 { get; set; }
        public SpeciesGroupCode? SiteIndexSpeciesOriginal { get; set; }
    }
}
