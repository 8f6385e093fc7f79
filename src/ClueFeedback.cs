/*
 * Shows a numbered clue marker on the game canvas and picks which score anchor goes with it. Init
 * caches the camera, RectTransform and CanvasGroup, hides the marker by zeroing its alpha and
 * labels it. Display and GetProperScorePivot both use that cached state, so Init must run first.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ClueFeedback : MonoBehaviour
{
    [Header("Clue Display")]
    [SerializeField]
    private Text _marketText;
    [NonSerialized]
    public string clueID;

    [Header("Scoring")]
    [SerializeField]
    private RectTransform _rightScorePivot;
    [SerializeField]
    private RectTransform _leftScorePivot;
    [SerializeField]
    private float _scorePivotThreshold = 300f;

    public GameObject _ftueHelper;
    [NonSerialized]
    public float _alphaInDuration = 1f;

    private CanvasGroup _canvasGroup;
    private Camera _gameCamera;
    private RectTransform _rectTransform;

    public void Init(Camera gameCamera, int currentMarker)
    {
        _gameCamera = gameCamera;
        _rectTransform = GetComponent<RectTransform>();
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0f;

        // The marker index is zero-based and the label is one-based, so marker 0 is shown as "1".
        clueID = (currentMarker + 1).ToString();
        _marketText.text = clueID;
    }

    public void Display()
    {
        // Killing any running tween on the group first means a repeated Display restarts one fade
        // from the current alpha instead of stacking fades.
        _canvasGroup.DOKill();
        _canvasGroup.DOFade(1f, _alphaInDuration);
    }

    public RectTransform GetProperScorePivot()
    {
        var clueCanvasPos = RectTransformUtility.WorldToScreenPoint(_gameCamera, _rectTransform.position);
        // With the default threshold of 300, a screen x of 450 gives 150, which is above 0, so the
        // left pivot is used; an x of 200, or exactly 300, gives the right pivot.
        return (clueCanvasPos.x - _scorePivotThreshold) > 0 ? _leftScorePivot : _rightScorePivot;
    }

}
