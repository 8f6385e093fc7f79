/*
 * A conclusion node that opens the partial conclusion window, with itself as origin, instead of
 * the full conclusion window.
 */
using SceneManagement;
using UnityEngine;

public class CNPartialConclusion : CNConclusion
{
    protected override void ClickNode ()
    {
        CaseWindowSceneModel model = new CaseWindowSceneModel(SceneIndexEnum.PartialConclusionWindow);
        model.origin = this;

        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.PartialConclusionWindow, model, false, false, true);
    }
}
