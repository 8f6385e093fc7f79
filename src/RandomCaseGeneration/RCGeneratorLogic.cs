/*
 * Builds random cases from asset data. LoadThemesAndPackages fills the static theme and package
 * lists from two asset bundles, and GenerateRandomCaseData reads both. Generation draws
 * originator, cause of death, weapon, location and names from the injected databases, and picks
 * narratives by originator. It then either copies a forced minigame or selects packages, at most
 * one tagged "HO", and gives every package body a random unused variation that fits the body's
 * theme rules. The static Get*Config methods turn a chosen variation plus a base config into the
 * concrete config for one minigame type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using static MGHiddenObject;
using static MGMatch;
using static MGReveal;
using static MGScan;
using RandomCaseGeneration;
using UnityEngine;
using Variation = RandomCaseGeneration.Variation;
using static MGInteractivePuzzle;

namespace RandomCaseGeneration
{

  public class RCGeneratorLogic
  {

    /// <summary>
    /// Filled by LoadThemesAndPackages, which must finish before any case is generated.
    /// </summary>
    public static List<RCGThemeConfig> AllThemes = new List<RCGThemeConfig>();

    private RCGAttributesDatabase _database;
    private RCGOriginatorDatabase _originatorNarrativeDB;
    private RCGNamesDatabase _namesDB;

    /// <summary>
    /// Used only to turn TaskLimit into a package count.
    /// </summary>
    private const int tasksPerPackage = 2;
    private const int maxPackagesPerCase = 3;

    public static RCGPackageConfig[] AllPackages = default(RCGPackageConfig[]);

   
    public RCGeneratorLogic(RCGAttributesDatabase db, RCGOriginatorDatabase originatorDB, RCGNamesDatabase nameDB)
    {
      _database = db;
      _originatorNarrativeDB = originatorDB;
      _namesDB = nameDB;
    }

    /// <summary>
    /// Tasks allowed at the current district's safety rank; a rank past the end of the list uses
    /// the last entry, so list [2,4,6] with rank 5 gives 6.
    /// </summary>
    public int TaskLimit
    {
      get
      {
        var rankList = GlobalConfigManager.Instance.Consultant.TasksPerSafetyRank;
        int currentSafetyRank = PlayerProfile.Instance.GetCurrentDistrictData().SafetyRank;

        if (currentSafetyRank >= rankList.Count)
          currentSafetyRank = rankList.Count - 1;

        return rankList[currentSafetyRank];
      }
    }


    public static IEnumerator LoadThemesAndPackages()
    {
      string[] bundlesToLoad = new string[]
      {
        "rcg-themes",
        "rcg-packages"
      };

      // Operations are added in bundlesToLoad order, so ops[0] holds themes and ops[1] packages
      // below.
      var ops = new List<AssetBundleLoadAllAssetsOperation>();

      foreach (var bundleName in bundlesToLoad)
      {
        ops.Add(AssetBundleManager.LoadAllAssets<Object>(bundleName, true));
      }

      // Waits one frame at a time until both loads report done.
      while (ops.Any(x => !x.IsDone()))
      {
        yield return null;
      }

      var themesFilesObjs = ops[0].GetAssets<RCGThemeConfig>();
      AllPackages = ops[1].GetAssets<RCGPackageConfig>();
      AllThemes = themesFilesObjs.ToList();
    }

    /// <summary>
    /// Yields a single frame and does nothing else.
    /// </summary>
    public IEnumerator Init()
    {

      yield return null;
    }


    /// <summary>
    /// Returns null when no package qualifies or some package body has no unused matching
    /// variation; otherwise every case field is set, except CasePackages on the forced-minigame
    /// path.
    /// </summary>
    public IDRCGData GenerateRandomCaseData(string consultantID = "", List<string> forcedPackages = null, MinigameSceneModel.IDRCGMinigameConfig forcedMinigame = null)
    {
      IDRCGData caseData = new IDRCGData(consultantID);


      // Case structure.
      caseData.Originator = _database.originatorDB[Random.Range(0, _database.originatorDB.Length)];
      // Integer Random.Range excludes its upper bound, so each pick is a valid index into its
      // array.
      caseData.CauseOfDeath = _database.causeOfDeathDB[Random.Range(0, _database.causeOfDeathDB.Length)];
      caseData.Weapon = _database.weaponDB[Random.Range(0, _database.weaponDB.Length)];
      caseData.Location = _database.locationsDB[Random.Range(0, _database.locationsDB.Length)];

      //victim config
      var isVictimMale = UnityEngine.Random.value > 0.5F;
      // Random.value > 0.5 picks male for about half of victims; the stored gender key follows the
      // same flag.
      string victimName = isVictimMale ? 
                          _namesDB.firstnameMales[UnityEngine.Random.Range(0, _namesDB.firstnameMales.Length)] :  
                          _namesDB.firstnameFemales[UnityEngine.Random.Range(0, _namesDB.firstnameFemales.Length)];
      string victimLastname = _namesDB.lastNames[UnityEngine.Random.Range(0, _namesDB.lastNames.Length)];
      // The integer Range excludes 80, so ages run from 18 to 79.
      int victimAge = UnityEngine.Random.Range(18, 80);
      string victimGender = isVictimMale ? _namesDB.maleKey : _namesDB.femaleKey;
     
      caseData.Victim = new IDRCGData.RCGPerson { Surname = victimName, Lastname = victimLastname, Age = victimAge, Gender = victimGender};



      //suspect config
      var isSuspectMale = UnityEngine.Random.value > 0.5F;

      var allFirstName = isSuspectMale ? _namesDB.firstnameMales : _namesDB.firstnameFemales;

      // The suspect's first name is drawn from this filtered list, so it never equals the
      // victim's, even across genders.
      var allExceptVictim = allFirstName.Where(x => x != victimName).ToList();

      string suspectName = allExceptVictim[Random.Range(0,allExceptVictim.Count)];

      string suspectLastname = _namesDB.lastNames[UnityEngine.Random.Range(0, _namesDB.lastNames.Length)];
      int suspectAge = UnityEngine.Random.Range(18, 80);
      string suspectGender = isSuspectMale ? _namesDB.maleKey : _namesDB.femaleKey;

      caseData.Suspect = new IDRCGData.RCGPerson{ Surname = suspectName, Lastname = suspectLastname, Age = suspectAge, Gender = suspectGender};



        // Narratives.
      var narrativeConfig = _originatorNarrativeDB.NarrativeDB[caseData.Originator];
      // Start and end narratives come from the narrative config registered for the chosen
      // originator.
      caseData.StartNarrativeID = narrativeConfig.StartNarrativeIDs[UnityEngine.Random.Range(0, narrativeConfig.StartNarrativeIDs.Length)];
      caseData.EndNarrativeID = narrativeConfig.EndNarrativeIDs[UnityEngine.Random.Range(0, narrativeConfig.EndNarrativeIDs.Length)];


      //generate our minigames

      if(forcedMinigame !=null)
      {
        // Copied field by field so the case holds its own object rather than the caller's; package
        // selection is skipped on this path.
        var configCopy = new MinigameSceneModel.IDRCGMinigameConfig
        {
          InNarrative = forcedMinigame.InNarrative,
          OutNarrative = forcedMinigame.OutNarrative,
          MinigameType = forcedMinigame.MinigameType,
          ThemeFileName = forcedMinigame.ThemeFileName,
          TallyCluePath = forcedMinigame.TallyCluePath,
          IndexInRawTheme = forcedMinigame.IndexInRawTheme
        };

        caseData.IdMinigameConfigurations = new List<MinigameSceneModel.IDRCGMinigameConfig>();
        caseData.IdMinigameConfigurations.Add(configCopy);
      }
      else
      {
        var validPackages = GetValidPackages(caseData, AllPackages, forcedPackages);

        if (validPackages.Count > 0)
        {
          // Shuffling first makes both the HO pick and the order of the remaining packages random.
          ListUtilities.Shuffle(ref validPackages);

          List<RCGPackageConfig> selectedPackages = new List<RCGPackageConfig>();

          var firstHO = GetFirstHO(validPackages);

          if (firstHO != null)
          {
            selectedPackages.Add(firstHO);
          }

          // Target count is the HO package if found, plus the forced count or TaskLimit /
          // tasksPerPackage; TaskLimit 5 with an HO found gives 1 + 5 / 2 = 3.
          int casePackageCount = selectedPackages.Count + ((forcedPackages !=null && forcedPackages.Count > 0) ? forcedPackages.Count : TaskLimit / tasksPerPackage);

        

          // Adds only packages without the "HO" tag, so at most one HO package is chosen; stops at
          // the target or at the end of the shuffled list, so fewer may be picked.
          for (int i = 0; selectedPackages.Count < casePackageCount && i < validPackages.Count; i++)
          {
            if (validPackages[i].packageTags.Count == 0 || (!validPackages[i].packageTags.Contains("HO")))
            {
              selectedPackages.Add((validPackages[i]));
            }
          }

          caseData.CasePackages = selectedPackages;

          var mgConfigurationsList = new List<MinigameSceneModel.IDRCGMinigameConfig>();
         
          int currentMG = 0;
          int mgListIdx = 0;
          foreach (var pack in caseData.CasePackages)
          {
            currentMG++;

            foreach (var body in pack.body)
            {
              // Passing the configs built so far rules out reusing any variation within this case.
              var possibleValidVariations = GetPossibleValidVariations(body.theme, AllThemes, mgConfigurationsList);

              // A single body with no candidate discards the whole case.
              if (possibleValidVariations.Count <= 0)
              {
                return null;
              }

              var randomIndex = UnityEngine.Random.Range(0, possibleValidVariations.Count);
              // Each key is a Variation and each value the theme that owns it; the random index
              // picks one pair in enumeration order.
              var randomVariationPair = possibleValidVariations.ElementAt(randomIndex);
              var randomVariation = randomVariationPair.Key; // -> this is a Variation
              var randomTheme = randomVariationPair.Value;// -> this is a Variation's associated Theme

          string outNarrativeId;
          string inNarrativeId;
          var hasFoundDialogue = Singleton<AssignmentCaseManager>.Instance.NarrativesDatabase.GetNarratives(body.theme.gameType, pack.originator, randomVariation.tags.ToArray(), out inNarrativeId, out outNarrativeId);


              var themeData = new MinigameSceneModel.IDRCGMinigameConfig
              {
                InNarrative = inNarrativeId,
                OutNarrative = outNarrativeId,
                MinigameType = body.theme.gameType,
                ThemeFileName = randomVariationPair.Value.name,
                TallyCluePath = randomVariationPair.Value.TallyCluePath
              };

              // IndexInRawTheme is the variation's position in the theme's array for its game
              // type; a variation missing there or not of the cast type gives -1, and unlisted
              // game types leave it unset.
              switch (body.theme.gameType)
              {
                case RCGGameTypes.Scan:
                  themeData.IndexInRawTheme = System.Array.IndexOf(randomTheme.scanVariations, randomVariation as ScanVariation);
                  break;

                case RCGGameTypes.Match:
                  themeData.IndexInRawTheme = System.Array.IndexOf(randomTheme.matchVariations, randomVariation as MatchVariation);
                  break;
                 
                case RCGGameTypes.Reveal:
                   themeData.IndexInRawTheme = System.Array.IndexOf(randomTheme.revealVariations, randomVariation as RevealVariation);
                  break;
                 
                case RCGGameTypes.TimeGate:
                   themeData.IndexInRawTheme = System.Array.IndexOf(randomTheme.timegateVariations, randomVariation as TimeGateVariation);
                  break;
                  
                case RCGGameTypes.Inspect:
                   themeData.IndexInRawTheme = System.Array.IndexOf(randomTheme.inspectVariations, randomVariation as InspectVariation);
                  break;

                    case RCGGameTypes.HiddenObject:
                        themeData.IndexInRawTheme = System.Array.IndexOf(randomTheme.hiddenObjectVariations, randomVariation as HiddenObjectVariation);
                        break;

                    case RCGGameTypes.Autopsy:
                        themeData.IndexInRawTheme = System.Array.IndexOf(randomTheme.autopsyVariations, randomVariation as AutopsyVariation);
                        break;

                 
              }

              mgConfigurationsList.Add(themeData);


              mgListIdx++;
            }
          }


          caseData.IdMinigameConfigurations = mgConfigurationsList;
        }
        else
        {
          return null;
        }
      }

      return caseData;
    }


    /// <summary>
    /// Creates new ScanElement objects, taking the position from the clue's first two CluePosition
    /// values and casting its type to ScanElementType.
    /// </summary>
    public static RCGScanConfig GetRCGScanConfig(Variation randomVariation, MinigameSceneModel.RCGMinigameConfig config )
    {

      var variation = randomVariation as ScanVariation;

      List<ScanElement> _cluesToScan = new List<ScanElement>();

      foreach (var clue in variation.elementsToScan)
      {
        var copy = new ScanElement()
        {
          CluePosition = new Vector2(clue.CluePosition[0], clue.CluePosition[1]),
          Type = (ScanElementType)clue.Type
        };

        _cluesToScan.Add(copy);
      }

      var configMinigame = new RCGScanConfig(config)
      {
        SceneIndex = variation.SceneIndexOverride,
        ForegroundImagePath = variation.foregroundImage,
        ScannedBackgroundImage = variation.scannedBackgroundImage,
        ElementsToScan = _cluesToScan,
        MultiplyColor = variation.multiplyColor
      };


      return configMinigame;
    }

    /// <summary>
    /// Copies the scene index and the clue and layout asset paths from the MatchVariation onto a
    /// config built from the base config.
    /// </summary>
    public static RCGMatchConfig GetRCGMatchConfig(Variation randomVariation, MinigameSceneModel.RCGMinigameConfig config)
    {
      var configMinigame = new RCGMatchConfig(config);

      var variation = randomVariation as MatchVariation;

      configMinigame.SceneIndex = variation.SceneIndexOverride;
      configMinigame.PartialCluesPaths = variation.PartialCluesPaths;
      configMinigame.ReconstructedClueBackgroundImagePath = variation.ReconstructedClueBackgroundImagePath;
      configMinigame.ReconstructedClueAreaLayoutPrefabPath = variation.ReconstructedClueAreaLayoutPrefabPath;
      configMinigame.DatabaseCluesPaths = variation.DatabaseCluesPaths;

      return configMinigame;
    }

    public static RCGRevealConfig GetRCGRevealConfig(Variation randomVariation,
      MinigameSceneModel.RCGMinigameConfig config)
    {
      var configMinigame = new RCGRevealConfig(config);

      var variation = randomVariation as RevealVariation;

      configMinigame.SceneIndex = variation.SceneIndexOverride;
      configMinigame.OriginalImagePath = variation.OriginalImagePath;
      configMinigame.RevealImagePath = variation.RevealImagePath;
      configMinigame.ColorImagePath = variation.ColorImagePath;
      configMinigame.IncorrectCluesColors = variation.IncorrectCluesColors;
      configMinigame.MainToolType = variation.MainToolType;

      return configMinigame;
    }

    public static RCGMinigame.RCGTimeGateConfig GetRCGTimeGateConfig(Variation randomVariation, MinigameSceneModel.RCGMinigameConfig config)
    {
      var configMinigame = new RCGMinigame.RCGTimeGateConfig(config);

      // A direct cast, so a variation of another type throws InvalidCastException here, whereas
      // the scan, match and reveal builders use as.
      var variation = (TimeGateVariation)randomVariation;

      configMinigame.MinutesToComplete = variation.MinutesToComplete;
      configMinigame.TimeGateStepsPrefabPath = variation.TimeGateStepsPrefabPath;
      configMinigame.RushCost = variation.RushCost;

      return configMinigame;
    }

    public static RCGInspectConfig GetRCGInspectConfig(Variation randomVariation, MinigameSceneModel.RCGMinigameConfig config)
    {
      var configMinigame = new RCGInspectConfig(config);

      var variation = (InspectVariation)randomVariation;

      configMinigame.patternIndex = variation.patternIndex;
      configMinigame.sceneIndex = variation.sceneIndex;
      return configMinigame;
    }

        public static RCGHiddenObjectConfig GetRCGHOConfig(Variation randomVariation, MinigameSceneModel.RCGMinigameConfig config)
        {
            var configMinigame = new RCGHiddenObjectConfig(config);

            var variation = (HiddenObjectVariation)randomVariation;

            configMinigame.sceneIndex = variation.sceneIndex;
            configMinigame.elementsIndexes = variation.elementIndexes;
            configMinigame.archiveVersionId = variation.archiveVersionId;

            return configMinigame;
        }

        public static AutopsyController.RCGAutopsyConfig GetRCGAutopsyConfig(Variation randomVariation, MinigameSceneModel.RCGMinigameConfig config)
        {
            var configMinigame = new AutopsyController.RCGAutopsyConfig(config);

            // The autopsy config takes only the scene index from its variation.
            var variation = (AutopsyVariation)randomVariation;

            configMinigame.sceneIndex = variation.sceneIndex;

            return configMinigame;
        }

    
    /// <summary>
    /// Skips deprecated packages. A non-null forcedPackages, even an empty one, switches to
    /// case-insensitive name matching and skips isPackageValid, so originator and tags go
    /// unchecked. An empty list yields no packages, and the case comes back null.
    /// </summary>
    List<RCGPackageConfig> GetValidPackages(IDRCGData caseData, RCGPackageConfig[] packageFilesObjs, List<string> forcedPackages)
    {
      var validPackages = new List<RCGPackageConfig>();

      foreach (RCGPackageConfig config in packageFilesObjs)
      {
        if (config.deprecated)
          continue;

        if (forcedPackages != null)
        {
          if (forcedPackages.Any( forcedPackage => forcedPackage.ToLower() == config.name.ToLower()))
            validPackages.Add(config);
        }
        else if (isPackageValid(caseData, config))
        {
          validPackages.Add(config);
        }
      }

      return validPackages;
    }

    /// <summary>
    /// Returns the first package tagged "HO" in list order, or null.
    /// </summary>
    RCGPackageConfig GetFirstHO(List<RCGPackageConfig> possiblePackages)
    {
      for (int i = 0; i < possiblePackages.Count; i++)
      {
        if (possiblePackages[i].packageTags.Count > 0 && possiblePackages[i].packageTags.Contains("HO"))
        {
          return possiblePackages[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Picks at random among packages whose body count equals targetSize; with none, indexing the
    /// empty list throws ArgumentOutOfRangeException.
    /// </summary>
    RCGPackageConfig GetPackageOfSize(List<RCGPackageConfig> targetList, int targetSize)
    {
      List<RCGPackageConfig> sizeCompatibleLists = new List<RCGPackageConfig>();

      foreach (var package in targetList)
      {
        if (package.body.Count == targetSize)
          sizeCompatibleLists.Add(package);
      }

      return sizeCompatibleLists[Random.Range(0, sizeCompatibleLists.Count)];
    }

    /// <summary>
    /// The package must share the case's originator, and each tag must appear among the location,
    /// cause-of-death or weapon tags, with "HO" exempt. A package with no tags passes on originator
    /// alone, and tags {"Knife","HO"} pass when the weapon's tags contain "Knife".
    /// </summary>
    private bool isPackageValid(IDRCGData caseData, RCGPackageConfig package)
    {
      if (package.originator != caseData.Originator)
        return false;

      // A package is valid if all of its tags are referenced in the generated case's location, gpc or weapon
      foreach (string tag in package.packageTags)
      {
        if (caseData.Location.Tag.Contains(tag))
          continue;

        if (caseData.CauseOfDeath.Tag.Contains(tag))
          continue;

        if (caseData.Weapon.Tag.Contains(tag))
          continue;

        if (tag.Equals("HO"))
          continue;

        return false;
      }



      return true;
    }

    //this function makes sure that there is no repeats of exact themes and assures that by case variations fit the exact pattern. 
    private Dictionary<Variation, RCGThemeConfig> GetPossibleValidVariations(Theme targetTheme, List<RCGThemeConfig> allThemes, List<MinigameSceneModel.IDRCGMinigameConfig> alreadyGeneratedMinigamesConfig)
    {
      var possibleValidVariations = new Dictionary<Variation, RCGThemeConfig>();

      for (int i = 0; i < allThemes.Count; i++)
      {
        var theme = allThemes[i];
        for (int j = 0; j < theme.variations.Length; j++)
        {
          var variation = theme.variations[j];

          bool isVariationValid = true;

          //check that is not in the already past valid mg's
          for (int k = 0; k < alreadyGeneratedMinigamesConfig.Count; k++)
          {
            var mg = alreadyGeneratedMinigamesConfig[k];
            // Compares against the variation each existing config resolves to, so a variation used
            // earlier in the case is excluded.
            if (mg.getVariation() == variation)
            {
              isVariationValid = false;
              break;
            }
          }


          if (targetTheme.gameType != theme.gameType)
            isVariationValid = false;


          //check includes
          for (int k = 0; k < targetTheme.includes.Count; k++)
          {
            var tag = targetTheme.includes[k];

            if (!variation.tags.Contains(tag))
            {
              isVariationValid = false;
            }
          }

          //checking excludes
          for (int k = 0; k < targetTheme.excludes.Count; k++)
          {
            var tag = targetTheme.excludes[k];

            if (variation.tags.Contains(tag))
            {
              isVariationValid = false;
            }
          }


          //check oneof
          if (targetTheme.oneOf.Count >0)
          {
            int oneOf = 0;
            for (int k = 0; k < targetTheme.oneOf.Count; k++)
            {
              var tag = targetTheme.oneOf[k];

              if (variation.tags.Contains(tag))
              {
                oneOf++;
              }
            }

            if (oneOf <= 0)
            {
              isVariationValid = false;
              continue;
            }
          }



          if (isVariationValid)
          {
            possibleValidVariations.Add(variation, theme);
          }



        }
      }



      return possibleValidVariations;
    }

    

  }
}
