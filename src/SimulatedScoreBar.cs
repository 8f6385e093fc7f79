/*
 * Shows the final time, score and hints left; each value goes both to a label and to its matching
 * ghost label, so the two always show the same text.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimulatedScoreBar : MonoBehaviour
{
    [SerializeField]
    private Text _timeText;
    [SerializeField]
    private Text _finalScoreText;
    [SerializeField]
    private Text _hintsText;

    //GHOST
    [SerializeField]
    private Text _timeTextGhost;
    [SerializeField]
    private Text _finalScoreTextGhost;
    [SerializeField]
    private Text _hintsTextGhost;

    public void Init(string finalTime, string finalScore, string hintsLeft)
    {
        _timeTextGhost.text = _timeText.text = finalTime;
        _finalScoreTextGhost.text = _finalScoreText.text = finalScore;
        _hintsTextGhost.text = _hintsText.text = hintsLeft;
    }
}
