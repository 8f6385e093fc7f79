/*
 * Gives each staff status an explicit int, from 0 to 3.
 */
namespace StaffSystem
{
    public enum EStaffStatus
    {
        Inactive = 0,
        Busy = 1,
        Resting = 2,
        Leveling = 3,
    }
}
