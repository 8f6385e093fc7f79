/*
 * Shows a sector's completed and total case counts as completed/total and hides its canvas once
 * all cases are done.
 */
using UnityEngine;
using UnityEngine.UI;

public class SectorCasesUIHelper : MonoBehaviour
{
    #region Variables
    [SerializeField] private Canvas _canvas = null;
    [SerializeField] private Text _sectorCasesText = null;

    private const string _sectorCasesFormat = "{0}/{1}";
    #endregion

    #region Public Methods
    public void Init(bool isSectorAvailable, int currentCompletedCases, int totalCases)
    {
        _canvas.enabled = isSectorAvailable;
        UpdateText(currentCompletedCases, totalCases);
    }

    public void OnSectorUpdate(int currentCompletedCases, int totalCases)
    {
        // For example, 3 and 5 shows 3/5, while 5 and 5 hides the canvas. Nothing here shows it
        // again.
        if (currentCompletedCases < totalCases)
        {
            UpdateText(currentCompletedCases, totalCases);
        }
        else
        {
            _canvas.enabled = false;
        }
    }
    #endregion

    #region Private Methods
    private void UpdateText(int currentCompletedCases, int totalCases)
    {
        _sectorCasesText.text = string.Format(_sectorCasesFormat, currentCompletedCases, totalCases);
    }
    #endregion
}
