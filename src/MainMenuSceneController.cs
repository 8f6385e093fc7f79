/*
 * Main menu scene controller; its initialization only stores the scene model, once, and marks
 * itself initialized.
 */
using System.Collections;
using SceneManagement;

public class MainMenuSceneController : SceneController
{
    public override IEnumerator InitSequence (SceneModel model)
    {
        if ( _isInitialized == false )
        {
            _sceneModel = model;

            _isInitialized = true;
        }
        
        yield break;
    }
}
