namespace PopUpSystem
{
    /// <summary>
    /// Popup buttons, in the order of the controller's button and label arrays.
    /// </summary>
    public enum PopUpButtonsEnum
    {
        Accept = 0,
        Decline,
        Pass
    }
}
