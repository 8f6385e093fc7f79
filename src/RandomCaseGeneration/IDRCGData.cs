/*
 * Plain data record for one generated random case. It holds the consultant, originator, cause of
 * death, weapon, location, start and end narratives, victim and suspect, and the chosen packages.
 * It also holds either one minigame configuration per package body or a single forced one.
 * RCGeneratorLogic.GenerateRandomCaseData fills it.
 */
using System.Collections.Generic;
using NarrativesSystem;
using RandomCaseGeneration;
using UnityEngine;
using static RandomCaseGeneration.RCGAttributesDatabase;
using static RandomCaseGeneration.RCGDatabase;

namespace RandomCaseGeneration
{

  

  public class IDRCGData 
  {
    
   
    

    //This is the ID of the consultant for which this case will be generated
    public string ConsultantID;
    
    //Unique-semi random config
    public RCGAttributesDatabase.LocalizedEntry Location;
    public ECharactersList Originator;
    public RCGAttributesDatabase.LocalizedEntry CauseOfDeath;
    public RCGAttributesDatabase.LocalizedEntry Weapon;

    public string StartNarrativeID;
    public string EndNarrativeID;

    public RCGPerson Victim;
    public RCGPerson Suspect;

    /// <summary>
    /// Stays null when generation used a forced minigame.
    /// </summary>
    public List<RCGPackageConfig> CasePackages;

    public List<MinigameSceneModel.IDRCGMinigameConfig> IdMinigameConfigurations;

    public IDRCGData(string consultantID)
    {
      ConsultantID = consultantID;
    }
    
    [System.Serializable]

    public class RCGPerson
    {
      /// <summary>
      /// The generator stores the person's first name here.
      /// </summary>
      public string Surname;
      public string Lastname;
      public int Age;
      public string Gender;
    }
  }
}
