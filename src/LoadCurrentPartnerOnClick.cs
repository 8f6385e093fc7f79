/*
 * When clicked, asks the assignment case manager for the current partner case and, if there is
 * one, loads that case's scene through the scene transition manager.
 */
using UnityEngine;
using CasesSystem;
using SceneManagement;

public class LoadCurrentPartnerOnClick : MonoBehaviour
{
    public void LoadScene()
    {
        PartnerCase partnerCase = AssignmentCaseManager.Instance.GetCurrentPartnerCase();
        if (partnerCase != null)
        {
            SceneModel model = new SceneModel();
            model.sceneIndex = partnerCase.SceneToLoad;

            SceneTransitionManager.Instance.LoadScene(partnerCase.SceneToLoad, model);
        }
    }
}
