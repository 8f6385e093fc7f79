/*
 * Shows a timed pop-up on the top bar with progress for safety rank or reputation, or with the
 * time left to recover energy. Each button press resets the countdown, and the display coroutine
 * starts only when none is running, so repeated presses keep the pop-up open longer. The coroutine
 * plays the enter animation and rewrites the text every frame until the timer runs out. It then
 * plays the exit animation and clears the running flag.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TopbarAmountIndicator : MonoBehaviour
{
    public enum IndicatorType
    {
        SafetyRank,
        Reputation,
        Globalenergy
    }

    public Text amountIndicator;
    public Animator animator;

    // Runtime members
    bool _showingIndicator = false;
    float _showTimer = 0.0f;
    public float showTime = 2f;

    /// <summary>
    /// The int is cast to IndicatorType: 0 is safety rank, 1 is reputation and 2 is global energy.
    /// </summary>
    public void OnButtonPress(int type)
    {
        _showTimer = showTime;

        if(!_showingIndicator)
            StartCoroutine(ShowAndUpdate((IndicatorType)type));
    }

    IEnumerator ShowAndUpdate(IndicatorType type)
    {
        DistrictData dd = Singleton<PlayerProfile>.Instance.GetCurrentDistrictData();

        _showingIndicator = true;
        animator.SetTrigger("Enter");

        string format = "{0}/{1}";
        while(_showTimer > 0.0f)
        {
            string rankBaseValue = "0";
            string rankEndValue = "0";
            if (type == IndicatorType.SafetyRank)
            {
                int safetyPoints = dd.SafetyPoints;
                int currentRankId = BalanceFunctionDefinitions.SafetyRankFunctionInverse(safetyPoints);
                var currentRankThresh = BalanceFunctionDefinitions.SafetyRankFunction(currentRankId);
                var nextRankThresh = BalanceFunctionDefinitions.SafetyRankFunction(currentRankId + 1);

                // Shows points earned within the current rank over the rank's size. For example,
                // thresholds 100 and 250 with 130 points give 30/150.
                rankBaseValue = (safetyPoints - currentRankThresh).ToString();
                rankEndValue = (nextRankThresh - currentRankThresh).ToString();
            }
            else if(type == IndicatorType.Reputation)
            {
                int currentRepLevel = BalanceFunctionDefinitions.ReputationFunctionInverse(Singleton<PlayerProfile>.Instance.Reputation);
                var repThreshold = BalanceFunctionDefinitions.ReputationFunction(currentRepLevel);
                var nextRepThreshold = BalanceFunctionDefinitions.ReputationFunction(currentRepLevel + 1);

                // The {0:0} format rounds reputation to a whole number.
                rankBaseValue = string.Format("{0:0}", Singleton<PlayerProfile>.Instance.Reputation - repThreshold);
                rankEndValue = string.Format("{0:0}", nextRepThreshold - repThreshold);
            }
            else
            {
                // Energy shows only the recovery time string, and the format stays switched for
                // the rest of this display.
                format = "{0}";
                rankBaseValue = Singleton<PlayerProfile>.Instance.TimeLeftToRecoverEnergy();
            }

            amountIndicator.text = string.Format(format, rankBaseValue, rankEndValue);

            _showTimer -= Time.deltaTime;
            yield return null;
        }

        animator.SetTrigger("Exit");

        _showingIndicator = false;
    }
}
