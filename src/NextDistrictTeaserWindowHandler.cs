/*
 * A teaser panel that shows itself on Awake; hiding it also asks the scene transition manager to
 * close the current additive scene.
 */
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class NextDistrictTeaserWindowHandler : MonoBehaviour, IWindowHandler
{
    private GameObject _root;

    private void Awake()
    {
        _root = transform.GetChild(0).gameObject; // root is the child of panel

        ShowWindow();
    }

    public void ShowWindow(params object[] args)
    {
        _root.SetActive(true);
    }

    public void HideWindow()
    {
        _root.SetActive(false);
        SceneTransitionManager.Instance.CloseCurrentAdditiveScene();
    }
}
