/*
 * Fills the floating score popup with the points and the multiplier in rich text, e.g. 1500 and 3
 * give 1,500 and an x followed by a size-45 3; a score of 0 produces no digits.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreFeedbackHandler : MonoBehaviour
{
    [SerializeField]
    private Text _scoreLabel;
    [SerializeField]
    private Text _multiplierLabel;

    public void FillInfo(int earntScore, int newMultiplier)
    {
        _scoreLabel.text = earntScore.ToString("#,#");
        _multiplierLabel.text = "x<size=45>" + newMultiplier + "</size>";
    }
}
