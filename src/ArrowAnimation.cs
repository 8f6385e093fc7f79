/*
 * Tweens this UI element toward the end transform's position over 1.5 seconds with ease-in-out,
 * restarting forever.
 */
using UnityEngine;
using DG.Tweening;

public class ArrowAnimation : MonoBehaviour
{
    // Public variables
    public RectTransform endTransform;

    void Start()
    {
        RectTransform transform = GetComponent<RectTransform>();

        transform.DOMove(endTransform.position, 1.5f).SetLoops(-1).SetEase(Ease.InOutQuad);
    }
}
