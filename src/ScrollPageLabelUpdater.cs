/*
 * Turns a vertical ScrollRect into a paged carousel with a "current/total" page label. Drags and
 * the optional up/down buttons change the page index and shift a target y by ChildElementHeight.
 * Update eases the content toward that target whenever no drag is in progress. _itemsMap ties each
 * child Transform to the page index it shows, which ScrollToObject and the OnScrollUpdated
 * callback use. Start or RCGInit must run first, because they set _scrollRect, the page count and
 * the map that the other methods read.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

public class ScrollPageLabelUpdater : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    [SerializeField] private Text _label;

    /// <summary>
    /// Minimum vertical drag, in anchored-position units, that turns a drag into a page change;
    /// shorter drags snap back.
    /// </summary>
    [SerializeField] private float _moveThreshold = 200f;

    private int _totalPages;
    /// <summary>
    /// Child Transform to page index, filled by InitItemsMap or RCGInitItemsMap; it stays empty
    /// when the content has one child or none.
    /// </summary>
    private Dictionary<Transform, int> _itemsMap = new Dictionary<Transform, int>();

    private ScrollRect _scrollRect;

    private bool _draging;

    /// <summary>
    /// Target y that Update eases the content toward.
    /// </summary>
    private float _newY;
    /// <summary>
    /// Content position at drag start; page moves also shift its y so the next move steps from the
    /// new page.
    /// </summary>
    private Vector2 _startingPosition;

    private int _currentPage;

    /// <summary>
    /// Read in Start, before RCGInit can set the padding to zero, so the even-count layout can
    /// restore it.
    /// </summary>
    private int _basePadding;

    public float ChildElementHeight = 800f;

    public Button UpButton;
    public Button DownButton;

    public Action<Transform> OnScrollUpdated;

    private bool _active = true;


    public void SafeInit()
    {
        // Lazily caches the ScrollRect so callers can use the component before Start has run.
        if (_scrollRect == null)
        {
            _scrollRect = GetComponent<ScrollRect>();
        }
    }

    void Start()
    {
        _basePadding = GetComponent<ScrollRect>().content.GetComponent<VerticalLayoutGroup>().padding.top;
        // InitBaseNumbers must run before InitItemsMap because it assigns _scrollRect.
        InitBaseNumbers();

        if (UpButton != null)
        {
            UpButton.onClick.AddListener(PreviousPage);
        }
        if (DownButton != null)
        {
            DownButton.onClick.AddListener(NextPage);
        }
        InitItemsMap();
    }

    public void RefreshLayout()
    {
        // Rebuilds the ScrollRect's own RectTransform immediately instead of waiting for the next
        // layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.transform as RectTransform);
    }

    public void ToggleInput(bool active)
    {
        // _active gates the page and drag methods through Interactable, while the ScrollRect flag
        // switches off its own scrolling.
        _active = active;

        if (_scrollRect == null)
        {
            _scrollRect = GetComponent<ScrollRect>();
        }
        _scrollRect.enabled = active;
    }

    public void RCGInit()
    {
        InitBaseNumbers();

        RectTransform content = _scrollRect.content;
        VerticalLayoutGroup contentLayoutGruop = content.GetComponent<VerticalLayoutGroup>();
        contentLayoutGruop.enabled = true;
        // With an odd child count the top padding is dropped and the content is offset by half a
        // child height; with an even count the saved padding is restored and the offset reset.
        if (content.childCount % 2 != 0)
        {
            contentLayoutGruop.padding.top = 0;
            Vector2 contentAnchoredPosition = (contentLayoutGruop.transform as RectTransform).anchoredPosition;
            contentAnchoredPosition.y = ChildElementHeight / 2;
            (contentLayoutGruop.transform as RectTransform).anchoredPosition = contentAnchoredPosition;
        }
        else
        {
            contentLayoutGruop.padding.top = _basePadding;
            Vector2 contentAnchoredPosition = (contentLayoutGruop.transform as RectTransform).anchoredPosition;
            contentAnchoredPosition.y = 0;
            (contentLayoutGruop.transform as RectTransform).anchoredPosition = contentAnchoredPosition;
        }
        // Rebuild now so that content.anchoredPosition, read below as the page-0 position,
        // reflects the new padding.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentLayoutGruop.transform as RectTransform);
        // Resets to page 0 and makes the rebuilt position the base that page moves step from.
        _currentPage = 0;
        _startingPosition = content.anchoredPosition;
        _newY = _startingPosition.y;

        // Cleared first because Dictionary.Add throws on a key already present.
        _itemsMap.Clear();
        RCGInitItemsMap();
    }

    private void InitItemsMap()
    {
        RectTransform content = _scrollRect.content;

        if (content.childCount <= 1)
        {
            return;
        }

        int total = content.childCount;
        // Starts at the middle child and wraps, so with 5 children the map is child 2→0, 3→1, 4→2,
        // 0→3, 1→4; with 4 children, child 1 is page 0.
        int currentIndex = Mathf.CeilToInt(content.childCount / 2f) - 1;

        for (int i = 0; i < total; i++)
        {
            _itemsMap.Add(content.GetChild(currentIndex), i);
            currentIndex = (currentIndex + 1) % total;
        }
    }

    private void RCGInitItemsMap()
    {
        RectTransform content = _scrollRect.content;

        if (content.childCount <= 1)
        {
            return;
        }

        int total = content.childCount;
        // Here the last child is page 0: with 4 children, child 3→0, 0→1, 1→2, 2→3.
        int currentIndex = content.childCount - 1;

        for (int i = 0; i < total; i++)
        {
            _itemsMap.Add(content.GetChild(currentIndex), i);
            currentIndex = (currentIndex + 1) % total;
        }
    }

    private void InitBaseNumbers()
    {
        _totalPages = GetComponentInChildren<ScrollRect>().content.childCount;
        _scrollRect = GetComponent<ScrollRect>();

        UpdatePageNumber(0);
    }

    private void UpdatePageNumber(int currentPage)
    {
        // Pages are stored zero-based and shown one-based, e.g. page 0 of 5 reads "1/5".
        _label.text = (currentPage + 1) + "/" + _totalPages;
    }

    void Update()
    {
        if (!_draging)
        {
            var newPos = _scrollRect.content.anchoredPosition;
            // Moves a deltaTime*20 fraction of the remaining distance each frame; at 60 fps that
            // is about a third, so an 800-unit gap leaves about 533 after one frame.
            newPos.y = Mathf.Lerp(newPos.y, _newY, Time.deltaTime * 20f);
            _scrollRect.content.anchoredPosition = newPos;
        }
    }

    public void ScrollToObject(Transform t)
    {
        // Steps forward until the page mapped to t is current, stopping early if input becomes
        // non-interactable; t must be a key of _itemsMap or the lookup throws.
        while (Interactable() && _itemsMap[t] != _currentPage)
        {
            NextPage();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!Interactable())
        {
            return;
        }

        _draging = true;
        _startingPosition = _scrollRect.content.anchoredPosition;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!Interactable())
        {
            return;
        }

        _draging = false;
        // Positive when the content's y went down during the drag, which selects the previous
        // page; negative selects the next.
        float totalMovement = _startingPosition.y - _scrollRect.content.anchoredPosition.y;

        if (Mathf.Abs(totalMovement) > _moveThreshold)
        {
            if (totalMovement >= 0)
            {
                PreviousPage();
            }
            else
            {
                NextPage();
            }
        }
        else
        {
            // Below the threshold the target returns to where the drag started.
            _newY = _startingPosition.y;
        }
    }

    public void NextPage()
    {
        if (!Interactable())
        {
            return;
        }
        // Wraps from the last page to 0, while the target y still rises by one child height.
        _currentPage = (_currentPage + 1) % _totalPages;
        UpdatePageNumber(_currentPage);
        _newY = _startingPosition.y + ChildElementHeight;
        _startingPosition.y = _newY;

        // While FtueStep is at or below FTUE_BulletMatch and flag 1 or flag 3 of
        // PlayableFTUEStepsDone is unset, subscribers get the child mapped to the new page.
        if (Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_BulletMatch)
        {
            if (!Singleton<MGMatch>.Instance.PlayableFTUEStepsDone[1])
            {
                if (OnScrollUpdated != null)
                {
                    Transform feedbackItem = _itemsMap.First(x => x.Value == _currentPage).Key;
                    OnScrollUpdated(feedbackItem);
                }
            }
            else if (!Singleton<MGMatch>.Instance.PlayableFTUEStepsDone[3])
            {
                if (OnScrollUpdated != null)
                {
                    Transform feedbackItem = _itemsMap.First(x => x.Value == _currentPage).Key;
                    OnScrollUpdated(feedbackItem);
                }
            }
        }
    }

    public void PreviousPage()
    {
        if (!Interactable())
        {
            return;
        }

        // Setting the page to _totalPages first keeps the modulo from going negative: with 5
        // pages, page 0 becomes 4.
        if (_currentPage == 0)
        {
            _currentPage = _totalPages;
        }

        _currentPage = (_currentPage - 1) % _totalPages;
        UpdatePageNumber(_currentPage);
        _newY = _startingPosition.y - ChildElementHeight;
        _startingPosition.y = _newY;

        if (Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_BulletMatch)
        {
            if (!Singleton<MGMatch>.Instance.PlayableFTUEStepsDone[1])
            {
                if (OnScrollUpdated != null)
                {
                    Transform feedbackItem = _itemsMap.First(x => x.Value == _currentPage).Key;
                    OnScrollUpdated(feedbackItem);
                }
            }
            else if (!Singleton<MGMatch>.Instance.PlayableFTUEStepsDone[3])
            {
                if (OnScrollUpdated != null)
                {
                    Transform feedbackItem = _itemsMap.First(x => x.Value == _currentPage).Key;
                    OnScrollUpdated(feedbackItem);
                }
            }
        }
    }

    public bool Interactable()
    {
        // Input counts only while _active is set and MGController reports neither a finished
        // minigame nor a stopped timer.
        return _active && !Singleton<MGController>.Instance.isMinigameFinished() && !Singleton<MGController>.Instance.isTimerStopped();
    }
}
