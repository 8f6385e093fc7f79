using System.Collections.Generic;
using static RandomCaseGeneration.RCGDatabase;

namespace RandomCaseGeneration
{

  

  /// <summary>
  /// Adds baked-in minigame configurations; the constructor leaves MinigameConfigurations null.
  /// </summary>
  public class RCGData : IDRCGData
  {
    
    //Here, we add the mini-games baked in the case.
    public List<MinigameSceneModel.RCGMinigameConfig> MinigameConfigurations;



    public RCGData(string consultantID) : base(consultantID)
    {
    
    }
  }
}
