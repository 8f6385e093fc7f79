/*
 * Shows and animates the lines and pins of one case-board branch. Init binds each serialized line
 * or pin element to the case node it leads to, walking the elements in hierarchy order and
 * treating Node entries as separators. Refresh then shows the elements of unlocked, enabled nodes
 * and hides the rest. It also queues elements of newly highlighted nodes that have no unlocked
 * child for a one-time grow animation, which AnimateLines plays once any scene load finishes. Init
 * must run before Refresh, and the caches it fills are only ever added to.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CaseBoardLineDrawer : MonoBehaviour
{
    public enum LineElementType
    {
        Line,
        Node,
        Pin
    }

    [System.Serializable]
    public struct LineElement
    {
        public GameObject LineObject; // Could be a pin(red or green), a node, or a line
        public LineElementType Type;
    }

    /// <summary>
    /// Must list the elements in hierarchy order, with a Node entry after each node's lines and
    /// pins, because Init depends on that order.
    /// </summary>
    [SerializeField]
    private LineElement[] _lineElements;

    // Cached
    private Dictionary<LineElement, CaseNode> _lineElementBindingDict = new Dictionary<LineElement, CaseNode>();
    /// <summary>
    /// Holds Line elements only, and AnimateLines looks up their Image here.
    /// </summary>
    private Dictionary<LineElement, Image> _lineImageComponents = new Dictionary<LineElement, Image>();
    /// <summary>
    /// Keyed by Image, this holds the width each line had at Init, which the animation grows lines
    /// back to.
    /// </summary>
    private Dictionary<Image, float> _initialLineSizes = new Dictionary<Image, float>();
    /// <summary>
    /// Elements already queued for animation, so each element is animated at most once per drawer.
    /// </summary>
    private List<LineElement> _previouslyAnimatedElements = new List<LineElement>();
    private const float _linesAnimationDuration = 2f;

    // First node should be the root of the branch
    public void Init(List<CaseNode> lineNodes)
    {
        // Index of the next element to consume. It carries over between nodes, so each element is
        // bound at most once.
        int nodeIndex = 0;
        // We deactivate the lines, we will only activate them later
        // if we find active nodes
        foreach (LineElement lineElement in _lineElements)
        {
            if (lineElement.Type != LineElementType.Node)
            {
                lineElement.LineObject.SetActive(false);
            }
        }

        // First one is root, we skip it
        for (int i = 1; i < lineNodes.Count; i++) 
        {
            CaseNode currentNode = lineNodes[i];
            // Same order as we find them in the hierarchy
            for (int j = nodeIndex; j < _lineElements.Length; j++) 
            {
                LineElement currentElement = _lineElements[j];
                // Example: elements [Line, Pin, Node, Line, Node] with nodes [root, A, B] bind
                // Line and Pin to A and consume the first Node, then bind the second Line to B.
                // Elements left after the last node stay unbound and hidden.
                if (currentElement.Type != LineElementType.Node)
                {
                    // Cache component references
                    _lineElementBindingDict.Add(currentElement, currentNode);

                    // We should animate the lines only
                    if (currentElement.Type == LineElementType.Line)
                    {
                        Image lineImageComponent = currentElement.LineObject.GetComponent<Image>();
                        _lineImageComponents.Add(currentElement, lineImageComponent);
                        _initialLineSizes.Add(lineImageComponent, lineImageComponent.rectTransform.sizeDelta.x);
                    }

                    nodeIndex++;
                }
                else
                {
                    nodeIndex++;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs over bound elements only, so Node elements are never touched here.
    /// </summary>
    public void Refresh()
    {
        List<LineElement> elementsToAnimate = new List<LineElement>();
        foreach (KeyValuePair<LineElement, CaseNode> binding in _lineElementBindingDict)
        {
            // If we should display the node or not..
            if (!binding.Value.IsLocked && !binding.Value.isDisabled)
            {
                // We display the lines for the unlocked nodes
                binding.Key.LineObject.SetActive(true);

                // An element is queued when its node is highlighted and has no unlocked child, as
                // reported by HasActiveChild on the nodes handler singleton. It is then
                // remembered, so later refreshes do not replay it.
                if (!_previouslyAnimatedElements.Contains(binding.Key) && 
                    binding.Value.isHighlighted &&
                    !Singleton<CaseBoardNodesHandler>.Instance.HasActiveChild(binding.Value))
                {
                    elementsToAnimate.Add(binding.Key);
                    _previouslyAnimatedElements.Add(binding.Key);
                }
            }
            else
            {
                binding.Key.LineObject.SetActive(false);
            }
        }

        // A coroutine starts on every refresh; with an empty list it does nothing after the wait.
        StartCoroutine(AnimateLines(elementsToAnimate));
    }

    private IEnumerator AnimateLines(List<LineElement> elementsToAnimate)
    {
        // Waits one frame at a time while the scene transition manager is loading.
        while (Singleton<SceneManagement.SceneTransitionManager>.Instance.IsLoading)
        {
            yield return null;
        }

        int animatedCounter = 0;
        foreach (LineElement element in elementsToAnimate)
        {
            if (element.Type == LineElementType.Line)
            {
                Image imageComp = _lineImageComponents[element];
                float prevSizeX = _initialLineSizes[imageComp];
                // Width is set to zero first, so the tween grows the line from nothing back to its
                // Init width.
                imageComp.rectTransform.sizeDelta = new Vector2(0, imageComp.rectTransform.sizeDelta.y);
                
                // The total time is split by the number of queued elements, pins included, while
                // only lines advance the stagger. Example: three lines and one pin give 0.5 s
                // each, starting at 0, 0.5 and 1.0 s.
                float durationMod = _linesAnimationDuration / elementsToAnimate.Count;
                imageComp.rectTransform.DOSizeDelta(new Vector2(prevSizeX, imageComp.rectTransform.sizeDelta.y), durationMod, false)
                    .SetDelay(animatedCounter * durationMod);
                
                animatedCounter++;
            }
        }
    }
}
