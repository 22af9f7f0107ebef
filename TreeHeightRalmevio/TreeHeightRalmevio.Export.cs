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
  public partial class TreeHeightRalmevio : TreeHeightBase {

    private double _latitude;
    private double _altitude;
    private double _siteIndexH40;
  }
}
