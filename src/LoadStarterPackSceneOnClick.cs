/*
 * Opens the starter pack scene only when the store purchaser is initialized. Otherwise it shows a
 * localized purchasing-unavailable error and hides any waiting screen.
 */
using ApplangaSDK.Unity;

public class LoadStarterPackSceneOnClick : SceneManagement.LoadSceneOnClick
{
    override public void LoadScene()
    {
        if (Singleton<StoreSystem.IAPManager>.Instance.Purchaser.IsInitialized())
        {
            base.LoadScene();
        }
        else
        {
            string key = "Error.Store.InitializationFailure.PurchasingUnavailable";
            string errorMessage = Applanga.GetString(key, key);
            Singleton<ScreenFadeController>.Instance.ShowErrorPopup(errorMessage);

            Singleton<ScreenFadeController>.Instance.HideWaitingScreen();
        }
    }

}
