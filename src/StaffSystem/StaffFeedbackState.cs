/*
 * Numbers feedback states by position: None is -1, then Selected 0 through Resting 6.
 */
namespace StaffSystem
{
    public enum StaffFeedbackState
    {
        None = -1,
        Selected,
        Energy,
        EnergyConfirm,
        Level,
        Busy,
        Invalid,
        Resting
    }
}
