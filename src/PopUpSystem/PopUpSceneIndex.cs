namespace PopUpSystem
{
    /// <summary>
    /// Popup scenes; PopUpManager loads the scene named after the value. Max means none is set.
    /// </summary>
    public enum PopUpSceneIndex
    {
        BaseSmallPopUp = 0,
        Max
    }
}
