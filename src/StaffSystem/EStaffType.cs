/*
 * Numbers staff types from 0 upward by position, with None at -1 below every real type.
 */
namespace StaffSystem 
{
    public enum EStaffType 
    {
        None = -1,
        LabTech,                // 0
        Dog, // 1
        PatrolCop,              // 2	
        UndercoverAgent,        // 3 
        HomicideDetective,      // 4

    }
}
