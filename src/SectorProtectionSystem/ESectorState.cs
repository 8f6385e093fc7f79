/*
 * Numbers four sector states 0 to 3 by declaration order, so eMax is 3.
 */
namespace SectorProtectionSystem
{
    public enum ESectorState
    {
        eDisabled,
        eEmpty,
        eAssigned,
        eMax,
    }
}
