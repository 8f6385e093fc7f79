using UnityEngine;
using UnityEngine.UI;

// Workaround for the troubles of including namespaces and static references
using SceneManagement;

/// <summary>
/// UIElement controller for the Store button in HQ
/// </summary>
public class NavigationStoreButtonController : MonoBehaviour
{
    public void OpenStore()
    {
        FTUEBlocker blocker = GetComponent<FTUEBlocker>();
        if (blocker != null && blocker.CanClick() == false)
        {
            // Unlike the prize draw button, the narrative is shown only when the blocker's
            // showNarrative flag allows it.
            if (blocker.showNarrative)
            {
                FTUEManager.Instance.ShowBlockNarrative();
            }
            return;
        }

        // Abrir la escena
        StoreSceneModel model = new StoreSceneModel();
        // A null defaultTab leaves the store scene to choose its starting tab.
        model.defaultTab = null;
        model.sceneIndex = SceneManagement.SceneIndexEnum.StoreScreen;
        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.StoreScreen, model, onTopOfCurrent: true);
    }
}
