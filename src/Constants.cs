/*
 * Holds shared static values: a chain of tutorial step numbers, each made by adding an offset to
 * an earlier step, and localization keys for common labels and error messages. GachaWindowHandler
 * passes the error and retry keys to Applanga.GetString and uses each key as its own fallback
 * text.
 */
using SceneManagement;
using UnityEngine;

public class Constants
{
    /// <summary>
    /// Has no initializer, so it keeps the int default of 0.
    /// </summary>
    public static readonly int FTUE_HiddenObjectTally;
    /// <summary>
    /// Anchor of the step chain. Static initializers run in textual order, so each field below must
    /// come after the field it adds to, or it would read 0. With 4 here, AutopsyTally is 6,
    /// BulletMatch is 7 and EndPlayerIdentification is 9.
    /// </summary>
    public static readonly int FTUE_ScanStep = 4;
    public static readonly int FTUE_AutopsyTally = FTUE_ScanStep + 2;
    public static readonly int FTUE_BulletMatch = FTUE_ScanStep + 3;
    public static readonly int FTUE_EndPlayerIdentification = FTUE_ScanStep + 5;
    
    /// <summary>
    /// Several steps share a value: PrologueCaseConclusionStep is 9, and CompletedHQTutorial,
    /// GrantedGacha and SectorProtectionAssign are all 11. Changing the anchor or an offset moves
    /// every step derived from it.
    /// </summary>
    public static readonly int FTUE_PrologueCaseConclusionStep = FTUE_EndPlayerIdentification + 0;
    public static readonly int FTUE_CompletedHQTutorial = FTUE_EndPlayerIdentification + 2;
    public static readonly int FTUE_GrantedGacha = FTUE_EndPlayerIdentification + 2;
    public static readonly int FTUE_SectorProtectionAssign = FTUE_EndPlayerIdentification + 2;
    public static readonly int FTUE_OpenTaskOnDistrict = FTUE_SectorProtectionAssign + 1;
    public static readonly int FTUE_CompletedTaskOnDistrict = FTUE_SectorProtectionAssign + 2;
    /// <summary>
    /// The chain continues: MissionsWindow is 14, OpenConsultantStep 16,
    /// Consultant1stMinigameCompleted 18, CardLevelUpStep 19, ConsultantConclusionStep 24,
    /// MapAssignmentEndStep and CompleteSectorUpgrade both 25, FirstEntryToPartner 26 and
    /// EndForcedStep 27.
    /// </summary>
    public static readonly int FTUE_MissionsWindow = FTUE_SectorProtectionAssign + 3;
    public static readonly int FTUE_OpenConsultantStep = FTUE_MissionsWindow + 2;
    public static readonly int FTUE_Consultant1stMinigameCompleted = FTUE_OpenConsultantStep + 2;
    public static readonly int FTUE_CardLevelUpStep = FTUE_Consultant1stMinigameCompleted + 1;
    public static readonly int FTUE_ConsultantConclusionStep = FTUE_Consultant1stMinigameCompleted + 6;
    public static readonly int FTUE_MapAssignmentEndStep = FTUE_ConsultantConclusionStep + 1;
    public static readonly int FTUE_CompleteSectorUpgrade = FTUE_ConsultantConclusionStep + 1;
    public static readonly int FTUE_FirstEntryToPartner = FTUE_CompleteSectorUpgrade + 1;
    public static readonly int FTUE_EndForcedStep = FTUE_FirstEntryToPartner + 1;

    /// <summary>
    /// The values are lookup keys, not display text.
    /// </summary>
    public static readonly string KEY_C_Quit                                = "Common.Quit";
    public static readonly string KEY_C_Retry                               = "Common.Retry";
    public static readonly string KEY_C_Locked                              = "Common.Locked";
    public static readonly string KEY_C_Ok                                  = "Common.Ok";
    public static readonly string KEY_C_ForceUpdate                         = "Common.ForceUpdate";
    public static readonly string KEY_C_Close                               = "Common.Close";
    
    public static readonly string KEY_E_NoInternetAccess = "Error.NoInternetAccess";
    public static readonly string KEY_E_AssetRequests = "Error.AssetBundleRequest";

    public static readonly string KEY_E_Store_InsuficientFunds              = "Error.Store.InsufficientFunds";
    public static readonly string KEY_E_Store_ItemPurchaseFail              = "Error.Store.ItemPurchaseFail";
    public static readonly string KEY_E_Store_InitializationFailurePrefix   = "Error.Store.InitializationFailure";
    public static readonly string KEY_E_Store_PurchaseFailurePrefix         = "Error.Store.PurchaseFailure";
    public static readonly string KEY_E_Store_ReceiptValidationTimeOut      = "Error.Store.ReceiptValidationTimeOut";
    /// <summary>
    /// These three ad keys start with "Store.Ads" rather than the "Error." prefix used by the other
    /// error keys.
    /// </summary>
    public static readonly string KEY_E_Store_AdLoadingFailed               = "Store.Ads.ErrorLoading";
    public static readonly string KEY_E_Store_AdRewardFailed                = "Store.Ads.ErrorReward";
    public static readonly string KEY_E_Store_AdVideoIncomplete             = "Store.Ads.ErrorVideoIncomplete";

    public static readonly string KEY_E_System_ServerUnreachable            = "Error.System.ServerUnreachable";
    public static readonly string KEY_E_NonMinimalVersion                   = "Error.NonMinimalVersion";

    public static readonly string KEY_E_GachaOpening                        = "Error.GachaOpening";

    public static readonly string KEY_E_Connection_GachaGrant               = "Error.Connection.GachaGrant";

    public static readonly string KEY_E_DailyReward = "Error.DailyReward";
}
