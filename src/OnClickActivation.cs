/*
 * On every click of the attached button, sets each listed object active or inactive according to
 * _activate, so one button can show or hide a group.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OnClickActivation : MonoBehaviour
{
    [SerializeField, Tooltip("List of objects")]
    private GameObject[] _objectsList;
    [SerializeField, Tooltip("What to do with the objects")]
    private bool _activate = true;

    private void Start()
    {
        // The listener is added in Start and never removed.
        GetComponent<Button>().onClick.AddListener(changeActivation);
    }

    private void changeActivation()
    {
        for (int i = 0; i < _objectsList.Length; i++)
        {
            _objectsList[i].SetActive(_activate);
        }
    }
}
