/*
 * Numbers busy levels from 50: Protecting implicitly takes 51, and 52 is unused.
 */
namespace StaffSystem
{
    public enum EStaffBusyLevel
    {
        None = 50,
        Protecting,
        Task = 53,
    }
}
