/*
 * A shelf section that takes child elements and can be locked behind a level, showing that level
 * on its lock overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShelfContainerController : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    GameObject _lockedObject;

    [SerializeField]
    Text _lockedNumberText;

    [SerializeField]
    Transform _scrolledContainer;

    int _levelRequired;
    System.DateTime _lastTimeClick;
    GameObject _sceneObject;

    float _timeDelta = 0.2f;

    public void AddElement(GameObject go)
    {
        go.transform.SetParent(_scrolledContainer, false);
    }

    public void Block(int requiredLevel, GameObject sceneObject)
    {
        _sceneObject = sceneObject;
        _levelRequired = requiredLevel;
        _lockedNumberText.text = requiredLevel.ToString();
        _lockedObject.SetActive(true);
    }

    /// <summary>
    /// _levelRequired stays 0 until Block runs, so clicks on an unlocked shelf do nothing;
    /// otherwise SendMessage calls OpenPopUp with the level on the scene object's components.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (_levelRequired != 0)
            _sceneObject.SendMessage("OpenPopUp", _levelRequired);
    }

}
