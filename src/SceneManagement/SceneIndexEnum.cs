/*
 * Maps each named entry to a fixed integer, so code can cast between this enum and int. Nearly
 * every member has an explicit value, which means reordering or inserting members does not change
 * existing numbers. The values fall into blocks by hundreds, but in several places the declaration
 * order differs from the numeric order, and many numbers inside the blocks are skipped. All
 * current values are distinct. A new member needs a number that no other member uses, because C#
 * lets two members share a value without any error.
 */
namespace SceneManagement
{
    /// <summary>
    /// An int that matches no member still casts to this type without error. It simply equals no
    /// named member, so a switch on the enum reaches only its default branch for it.
    /// </summary>
    public enum SceneIndexEnum
    {
        /// <summary>
        /// None is -1, the only negative value, so it compares less than every other member.
        /// </summary>
        None = -1,
        ObbDownloader = 100,
        ManagersContainerScene = 200,
        /// <summary>
        /// InitScene and DebugScene are the only members with no explicit value. Each takes the
        /// previous value plus one, giving 201 and 202, and a member inserted above them would
        /// renumber both.
        /// </summary>
        InitScene,
        DebugScene,
        
        /// <summary>
        /// 301 is unused: MGPopup is 300 and RedOffice jumps to 302.
        /// </summary>
        MGPopup = 300,
        RedOffice = 302,
        Alleyway = 303,
        Chemical = 304,
        Pathology = 305,

        Partner01_SA_J5S = 400,
        StaffCollectionScreen = 401,
        ProfileWindow = 402,
        ConclusionWindow = 403,
        CloseCaseWindow = 404,
        MGBriefingWindow = 405,

        /// <summary>
        /// Numbers 406 to 411 are unused. This run resumes at 412 and continues without gaps to
        /// 437.
        /// </summary>
        ConsultantCaseBriefingWindow = 412,
        GachaScreen = 413,
        PoliceStationPopUp = 414,
        StaffDetailScreen = 415,
        StoreScreen = 416,
        NarrativeFullWidthBottom = 417, 
        NarrativeBottom = 418,
        HardCurrencyConfirmPopUp = 419,
        PauseScreen = 420,
        SettingsScreen = 421,
        ExitConfirmPopUp = 422,
        TimedProcess = 423,
        SafetyRankLevelUp = 424, 
        GenericConfirmationPopUp = 425, 
        ReputationLevelUp = 426,
        ArchiveScreen = 427, 
        LeveledUpPopUp = 428, 
        LevelUpConfirmPopUp = 429, 
        GDPROldPlayersPopup = 430, 
        RateUs = 431,
        MissionsPopUp = 432,
        NoInternetErrorPopup = 433,
        DailyRewardScreen = 434,
        GetStaffScreen = 435,
        ArchiveMGBriefingWindow = 436,
        PartialConclusionWindow = 437,

        /// <summary>
        /// The 5xx run starts at 506, leaving 500 to 505 unused, and continues without gaps to 527.
        /// </summary>
        J5S_HiddenObject = 506,
        J5S_Match_Fingerprints = 507,
        J5S_Match_Pills = 508,
        J5S_Scan_bottle = 509,
        J5S_Scan_knife = 510,
        J5S_Scan_liver = 511,
        Partner02_SA_TGM = 512,
        MGPopupBottom = 513,
        Ballistic = 514,
        Mansion = 515,
        RCGGeneric = 516,
        Motel = 517,
        GoToStorePopup = 518,
        SpecialConsultantCaseBriefingWindow = 519,
        SkipAutopsy = 520,
        Autopsy = 521,
        Cabin = 522,
        Nightclub_Bathroom = 523,
        NextSectorTeaserPopUp = 524,
        NextDistrictTeaserPopUp = 525,
        SectorCompletedPopUp = 526,
        HQRoomUpgradeReady = 527, 

        CaseTallyScreen = 606,
        RCGCaseTally = 607,
        SimplifiedTallyScreen = 608,
        TaskTallyScreen = 609,
        ArchiveTallyScreen = 610,

        /// <summary>
        /// 703 and 704 are unused between Partner00_00_SA_NB at 702 and the 705 to 712 run.
        /// </summary>
        RCG_Caseboard = 701,
        Partner00_00_SA_NB = 702,

        SCC_Townsend_Caseboard_00 = 705,
        SCC_Townsend_Caseboard_01 = 706,
        SCC_Townsend_Caseboard_02 = 707,
        SCC_Informant_Caseboard_00 = 708,
        SCC_Reporter_Caseboard_00 = 709,
        SCC_Streetcop_Caseboard_00 = 710,
        SCC_Undercover_Caseboard_00 = 711,
        SCC_Vicegirl_Caseboard_00 = 712,

        D0_RiverDistrict = 800,
        TGM_HiddenObject = 801,
        J5S_Autopsy = 802,
        NB_Inspect_Briefcase = 803,
        NB_Match_Fingerprint = 804,
        NB_Scan_Gun = 805,

        Caseboard_D01_S01 = 806,
        Caseboard_D01_S02 = 807,
        Caseboard_D01_S03 = 808,
        Caseboard_D01_S04 = 809,
        Caseboard_D01_S05 = 810,
        /// <summary>
        /// The 9xx values here stop at 903. 904 is unused and NB_Autopsy resumes at 905.
        /// </summary>
        TGM_Autopsy_Body = 900,
        TGM_Autopsy_Head = 901,
        TGM_Inspect_Briefcase = 902,
        TGM_Inspect_Gun = 903,
        NB_Autopsy = 905,
        NB_HiddenObject = 906,
        MGPopupButton = 907,
        /// <summary>
        /// These 1003 to 1012 members are declared before the 908 to 910 and 1000 to 1002 members
        /// below. Numerically this region runs 906 to 910, then 1000 to 1029, which is not the
        /// declaration order.
        /// </summary>
        NarrativeBottomAssignStaff = 1003,
        NarrativeBottomHiddenObject = 1004,
        NarrativeBottomStaffCollection = 1005,
        NarrativeBottomStaffDetail = 1006,
        NarrativeBottomStore = 1007,
        NarrativeCenterDistrictView = 1008,
        NarrativeCenterGachaOpened = 1009,
        NarrativeGacha = 1010,
        PlayerIdentification = 1011,
        NarrativeBottomButton = 1012,

        /// <summary>
        /// Numerically these follow MGPopupButton at 907, even though they are declared after the
        /// 10xx members.
        /// </summary>
        Partner00_01_SA_NB = 908,
        Partner00_02_SA_NB = 909,
        FTUE_Prologue_000 = 910,

        /// <summary>
        /// RCG_Match_Laboratory at 1000 is the lowest 10xx value. FTUE_BottomMessage at 1013
        /// follows directly after NarrativeBottomButton at 1012.
        /// </summary>
        RCG_Match_Laboratory = 1000,
        RCG_Match_Office = 1001,
        RCG_Scan = 1002,
        FTUE_BottomMessage = 1013, 
        FTUE_PoliceStation = 1014,
        FTUE_TopMessage = 1015,
        FTUE_BulletMatch = 1016,
        FTUE_UVScan = 1017,
        FTUE_OpenSupplyBox = 1018,
        FTUE_HiddenObject = 1019,
        FTUE_QuickRefill = 1020,
        FTUE_UVScanNoButton = 1021,
        FTUE_3DInspectNoButton = 1022,
        FTUE_BulletMatchNoButton = 1023,
        FTUE_ArchiveNoButton = 1024,
        FTUE_HOZoom = 1025,
        FTUE_AssignmentCasePopup = 1026,
        FTUE_Missions = 1027,
        FTUE_StaffLevelUp = 1028,
        FTUE_StaffLevelUpTopMessage = 1029,

        /// <summary>
        /// From here most blocks start on a new hundred, and some hold only one or two members.
        /// </summary>
        NB_Match_Bullet_02 = 1100,
        FTUE_Headquarters = 1200,
        TGM_Match_Bullet_02 = 1300,
        TGM_Match_Fingerprints = 1301,

        CC_Townsend_00_MatchFingerprint = 1400,
        CC_Townsend_00_Reveal = 1401,
        CC_Townsend_00_ScanFloor = 1402,
        CC_Townsend_00_ScanKnife = 1403,
        CC_Townsend_01_InspectRevolver = 1404,
        CC_Townsend_01_LiverBullet = 1405,
        CC_Townsend_01_MatchFingerprint = 1406,
        CC_Townsend_02_MatchFootprints = 1407,
        CC_Townsend_02_ScanFloor = 1408,
        CC_Townsend_02_ScanShoeprint = 1409,
        CC_Informant_00_Reveal = 1410,
        CC_Informant_00_ScanHair = 1411,
        CC_Informant_00_ScanPetriDish = 1412,
        CC_Liver_Removal_00 = 1413,
        CC_3DInspect_Colt = 1414,
        CC_Bullet_Removal_Heart_01 = 1415,
        CC_HiddenObject_00 = 1416,

        /// <summary>
        /// 1417 to 1419 continue the 14xx run without a gap after CC_HiddenObject_00 at 1416.
        /// </summary>
        J5S_Archive = 1417,
        NB_Archive = 1418,
        TGM_Archive = 1419,

        RCG_Match_Footprint = 1500,

        CC_Reporter_00_MatchBullet = 1600,
        CC_Reporter_00_ScanMineral = 1601,

        RCG_Bullet_Removal_Heart_01 = 1700,
        RCG_Bullet_Removal_Heart_02 = 1701,
        RCG_Bullet_Removal_Liver_01 = 1702,
        RCG_Bullet_Removal_Lung_01 = 1703,
        RCG_Liver_Removal_01 = 1704,
        /// <summary>
        /// These two take 1705 and 1706 in the 17xx block, right after the 1700 to 1704 run.
        /// </summary>
        CC_ViceGirl_00_ScanFiber = 1705,
        CC_ViceGirl_00_ScanTShirt = 1706,

        RCGReveal = 1800,
        RCG_HiddenObject_01 = 1801,

        RCG_Inspect_Gun_0 = 1900,
        RCG_Inspect_Gun_1 = 1901,
        RCG_Inspect_Gun_2 = 1902,

        StarterPack = 2000,
        PR_Archive = 2001,

        PR_Scan_Cabin = 2100,
        PR_Match_Fingerprint = 2101,
        PR_HiddenObject = 2102,
        CC_HO_EvidenceRoom = 2103,
        CC_HO_CarTrunk = 2200,
        RCG_HiddenObject_Followers_Alley = 2300,
        RCG_HiddenObject_Drugs_Lair = 2301,
        RCG_HiddenObject_Car_Trunk = 2302,
        RCG_HiddenObject_Hitman_Room = 2303,
        RCG_HiddenObject_Ritual_Room = 2304,

        /// <summary>
        /// 2400 is the only 24xx value and no member uses 25xx, so the next block starts at 2600.
        /// </summary>
        CC_Match_Pills_01 = 2400,
        CC_Reveal_01 = 2600,
        CC_Reveal_02 = 2601,
        HO_CabinWoods = 2602,
        
        HeadquartersMain = 2700,
        RCG_HiddenObject_NightClub_Bathroom = 2800,
        CongratulationsPopUp = 2801,
        PR_3DInspect_Revolver = 2900,
        
        /// <summary>
        /// This run begins at 3101, leaving 3100 unused. Like each 32xx to 35xx run below, it has
        /// seven members.
        /// </summary>
        SCC_Informant_00_Caseboard_01 = 3101,
        SCC_Informant_00_Caseboard_02 = 3102,
        SCC_Informant_00_Caseboard_03 = 3103,
        SCC_Informant_00_Caseboard_04 = 3104,
        SCC_Informant_00_Caseboard_05 = 3105,
        SCC_Informant_00_Caseboard_06 = 3106,
        SCC_Informant_00_Caseboard_07 = 3107,
        
        SCC_Streetcop_00_Caseboard_00 = 3200,
        SCC_Streetcop_00_Caseboard_01 = 3201,
        SCC_Streetcop_00_Caseboard_02 = 3202,
        SCC_Streetcop_00_Caseboard_03 = 3203,
        SCC_Streetcop_00_Caseboard_04 = 3204,
        SCC_Streetcop_00_Caseboard_05 = 3205,
        SCC_Streetcop_00_Caseboard_06 = 3206,
        
        SCC_Townsend_01_Caseboard_00 = 3300,
        SCC_Townsend_01_Caseboard_01 = 3301,
        SCC_Townsend_01_Caseboard_02 = 3302,
        SCC_Townsend_01_Caseboard_03 = 3303,
        SCC_Townsend_01_Caseboard_04 = 3304,
        SCC_Townsend_01_Caseboard_05 = 3305,
        SCC_Townsend_01_Caseboard_06 = 3306,
        
        SCC_Undercover_00_Caseboard_00 = 3400,
        SCC_Undercover_00_Caseboard_01 = 3401,
        SCC_Undercover_00_Caseboard_02 = 3402,
        SCC_Undercover_00_Caseboard_03 = 3403,
        SCC_Undercover_00_Caseboard_04 = 3404,
        SCC_Undercover_00_Caseboard_05 = 3405,
        SCC_Undercover_00_Caseboard_06 = 3406,
        
        SCC_Vicegirl_00_Caseboard_00 = 3500,
        SCC_Vicegirl_00_Caseboard_01 = 3501,
        SCC_Vicegirl_00_Caseboard_02 = 3502,
        SCC_Vicegirl_00_Caseboard_03 = 3503,
        SCC_Vicegirl_00_Caseboard_04 = 3504,
        SCC_Vicegirl_00_Caseboard_05 = 3505,
        SCC_Vicegirl_00_Caseboard_06 = 3506,
        
        Match_Fingerprint_01 = 3600,
        Match_Fingerprint_02 = 3601,
        Match_Fingerprint_03 = 3602,
        Match_Pills_01 = 3603,
        
        Reveal_Body_Tattoo_01 = 3700,
        Reveal_Body_Tattoo_02 = 3701,

        UVScan_Blood_Bat_01 = 3800,
        UVScan_Blood_Book_01 = 3801,
        UVScan_Blood_Floor_01 = 3802,
        UVScan_Blood_Knife_01 = 3803,
        UVScan_Blood_Knife_02 = 3804,
        UVScan_Blood_Petridish_01 = 3805,
        UVScan_Blood_TestTubes_01 = 3806,
        UVScan_Fingerprint_Briefcase_01 = 3807,
        /// <summary>
        /// At 3808 this is the highest value, and None at -1 is the lowest.
        /// </summary>
        UVScan_Fingerprint_WhiskeyGlass_01 = 3808
    }
}
