/// <summary>
/// What one gacha item grants.
/// </summary>
public enum GachaItemType
{
    eCard = 0,
    eSoftCurrency,
    eHardCurrency,
    eOther
}
