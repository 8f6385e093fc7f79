/*
 * Starts the narrative named by _midNarrativeID when DisplayNarrative is called. The config is
 * cloned and run additively with no timer, so steps advance only on clicks.
 */
using UnityEngine;

namespace NarrativesSystem
{
    public class NarrativeTrigger : MonoBehaviour
    {
        [SerializeField] private string _midNarrativeID;

        public void DisplayNarrative()
        {
            NarrativeConfig config = Singleton<NarrativesManager>.Instance.GetNarrativeConfig(_midNarrativeID, this).Clone();
            Singleton<NarrativesManager>.Instance.StartNarrative(config, -1, true);
        }
    }
}
