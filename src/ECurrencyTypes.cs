/// <summary>
/// The player's currencies. Values run from 0 without gaps, because PlayerProfile sizes and
/// indexes its currency array by them.
/// </summary>
public enum ECurrencyTypes
{
    eSoftCurrency = 0,
    eHardCurrency = 1
}
