/*
 * Rarities take 0 to 3 by position, so reordering members renumbers them.
 */
namespace StaffSystem
{
    public enum EStaffRarity 
    {
        Common,     // 0
        Rare,       // 1
        Epic,       // 2
        Legendary,  // 3
    }
}
