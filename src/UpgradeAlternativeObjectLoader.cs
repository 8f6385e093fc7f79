/*
 * Loads upgrade prefabs from Resources using a base path plus a partial path, and instantiates
 * them as a HUD highlight or as a chosen alternative. A chosen alternative replaces the existing
 * child of this object whose name has the same suffix after the last underscore. The highlight
 * flag set before a load marks the next finished load as the highlight, and any earlier highlight
 * instance is then destroyed.
 */
using System.Collections;
using UnityEngine;

public class UpgradeAlternativeObjectLoader : MonoBehaviour
{
    private const string elementIndexIdentifier = "_";

    [AssetPath(true, false)]
    public string pathToUpgradeFiles;

    private bool _isloadingUpgradeHighlight = false;
    public GameObject _upgradeHighlightObj;

    /*
     * Highlight used in HUD
     */
    public void EnableUpgradeHighlight(string partialPathToHighlight, Transform attachToTransform)
    {
        // A null or empty path is ignored and leaves the current highlight as it is.
        if (string.IsNullOrEmpty(partialPathToHighlight))
        {
            return;
        }

        _isloadingUpgradeHighlight = true;
        StartCoroutine(LoadObject(partialPathToHighlight, false, attachToTransform));
    }

    public void DisableUpgradeHighlight()
    {
        if (_upgradeHighlightObj != null)
        {
            // Only hides the highlight; it is destroyed when a new highlight finishes loading.
            _upgradeHighlightObj.SetActive(false);
        }
    }

    /*
     * Selection to be retrieved by the MatcAlt and replace alternatives in it
     */
    public void ApplyUpgradeSelection(string pathToSelection)
    {
        StartCoroutine(LoadObject(pathToSelection, true, null));
    }

    private IEnumerator LoadObject(string partialPathToSelection, bool replaceAlternatives, Transform attachToTransform)
    {
        // The path is plain concatenation, so the base path must carry any separator needed.
        var fullPath = pathToUpgradeFiles + partialPathToSelection;
        var loadedObject = Resources.LoadAsync<GameObject>(fullPath);
        // Polls once per frame until the async load finishes.
        while (!loadedObject.isDone)
        {
            yield return null;
        }

        // A missing asset clears the highlight flag, and nothing is instantiated.
        if (loadedObject.asset == null)
        {
            _isloadingUpgradeHighlight = false;
            yield break;
        }

        var objectInstance = Instantiate(loadedObject.asset) as GameObject;

        if (attachToTransform != null)
        {
            // Passing false keeps the prefab's local position, rotation and scale instead of its
            // world pose.
            objectInstance.transform.SetParent(attachToTransform, false);
        }
        else
        {
            objectInstance.transform.SetParent(transform, false);
        }

        if (replaceAlternatives)
        {
            DestroyCurrentUpgradeObject(objectInstance);
        }

        // While the flag is set, the new instance becomes the highlight and the previous highlight
        // object is destroyed.
        if (_isloadingUpgradeHighlight)
        {
            if (_upgradeHighlightObj != null)
            {
                Destroy(_upgradeHighlightObj);
            }
            _upgradeHighlightObj = objectInstance;
            _isloadingUpgradeHighlight = false;
        }
    }

    private void DestroyCurrentUpgradeObject(GameObject newSelection)
    {
        // The identifier is the text after the last underscore. Unity names instances with a
        // "(Clone)" suffix, so an instance of "Roof_2" yields "2(Clone)". With no underscore,
        // LastIndexOf gives -1 and the whole name is used.
        string newSelectionIdentifier = newSelection.name.Substring(newSelection.name.LastIndexOf(elementIndexIdentifier) + 1);

        Transform alternativeToDestroy = null;
        // Only the first matching child is removed, and the new instance itself is skipped.
        foreach (Transform tr in transform)
        {
            // Only alternatives are considered
            if (tr.gameObject == newSelection)
            {
                continue;
            }

            string trName = tr.name;
            string trSelectionIdentifier = trName.Substring(trName.LastIndexOf(elementIndexIdentifier) + 1);
            if( trSelectionIdentifier == newSelectionIdentifier )
            {
                alternativeToDestroy = tr;
                break;
            }
        }

        if( alternativeToDestroy != null )
        {
            // Unparenting first removes the child from this transform at once, because Destroy
            // takes effect only at the end of the frame.
            alternativeToDestroy.SetParent(null);
            Destroy(alternativeToDestroy.gameObject);
        }

    }
}
