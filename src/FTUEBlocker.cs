/*
 * Gates and decorates a UI element by the current FTUE step held in FTUEManager. CanClick checks
 * whether the step allows interaction: from minStep onward every step passes except those in
 * stepsToBlock, and below it only the steps listed in stepsToUnblock pass. On Start, and on each
 * step-change event when updateWithFtueStep is set, the highlight object is shown when the step is
 * in the inclusive range or the highlight list. The hide object is shown only while CanClick
 * returns true.
 */
using NarrativesSystem;
using UnityEngine;

public class FTUEBlocker : MonoBehaviour
{
    [Header("Blocker Steps")]
    [Tooltip("Any of these steps must be the current one in order to start this Helper")]
    public int[] stepsToUnblock;
    [Tooltip("Min FTUE Step needed to start this Helper")]
    public int minStep = -1;
    [SerializeField]
    [Tooltip("Used when you need to block an specific step")]
    public int[] stepsToBlock;
    [Header("Show button blocked narrative when pressed")]
    public bool showNarrative = true;

    [Header("Highlight Steps")]
    [Tooltip("The current FTUE step must be inside this range or one of list below to activate the highlight")]
    public Vector2 rangeToHightlight;
    [Tooltip("The current FTUE step must one of this list or inside of the above range to activate the highlight")]
    public int[] stepsToHighlight;
    public bool updateWithFtueStep;

    [Header("Highlight Object")]
    public GameObject highlightObject;

    [Header("Hide Object When Blocked")]
    public GameObject hideObject;

    bool isApplicationQuitting;

    void Awake()
    {
		// Stays hidden until Start checks the current step.
		if (highlightObject != null)
			highlightObject.SetActive(false);
    }

	void OnEnable()
	{
		if (updateWithFtueStep)
			Singleton<FTUEManager>.Instance.onChangeFtueStepEvent += OnChangeFtueStep;
	}

	void OnDisable()
	{
		// The quit flag keeps this from reaching the manager singleton during shutdown.
		if (updateWithFtueStep && !isApplicationQuitting)
			Singleton<FTUEManager>.Instance.onChangeFtueStepEvent -= OnChangeFtueStep;
	}

	private void OnApplicationQuit()
	{
		isApplicationQuitting = true;
	}

	// Use this for initialization
	void Start ()
    {
		CheckHighlight();
		CheckHideObjects();
    }

    /// <summary>
    /// With minStep 5 and stepsToBlock {7}, step 6 returns true and step 7 returns false. Step 3
    /// falls through to the stepsToUnblock list, and a negative minStep always goes straight to
    /// that list.
    /// </summary>
    public bool CanClick()
    {
        int step = FTUEManager.Instance.FtueStep;
        
        if (minStep >= 0)
        {
            if (step >= minStep)
            {
                int blockedCount = stepsToBlock != null ? stepsToBlock.Length : 0;

                for (int blockedIndex = 0; blockedIndex < blockedCount; ++blockedIndex)
                {
                    if (stepsToBlock[blockedIndex] == step)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        for (int i = 0; i < stepsToUnblock.Length; ++i)
        {
            if (stepsToUnblock[i] == step)
            {
				return true;
			}
		}

		return false;
    }

	public void OnChangeFtueStep()
	{
		CheckHighlight();
		CheckHideObjects();
	}

	public void CheckHighlight()
	{
		if (highlightObject != null)
		{
			bool enable = false;

			int step = FTUEManager.Instance.FtueStep;

			// Both bounds are truncated to int and are inclusive, so a range of (2.9, 4) covers
			// steps 2 to 4. The list is checked only when the step is outside that range.
			if ((int)rangeToHightlight.x <= step && (int)rangeToHightlight.y >= step)
			{
				enable = true;
			}
			else
			{
				for (int i = 0; i < stepsToHighlight.Length; ++i)
				{
					if (stepsToHighlight[i] == step)
					{
						enable = true;
						break;
					}
				}
			}

			highlightObject.SetActive(enable);
		}
	}

	public void CheckHideObjects()
	{
		if (hideObject != null)
		{
			// Visibility follows CanClick, so the object disappears on steps that block the click.
			hideObject.SetActive(CanClick());
		}
	}

}
