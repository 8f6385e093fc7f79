/*
 * Handles the camera half of the scan minigame. A tap is matched to the first listed element
 * within a world radius, and a found element gets a cropped snapshot of the background texture on
 * a randomly rotated polaroid, with score or error feedback sent to the HUD. The constructor works
 * out the crop size and the ratio of canvas width to reference width, and TakePicture uses both to
 * turn a screen position into texture pixels. Once the number of good photos reaches the number of
 * clues, the completion callback runs with a fixed delay.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PhotoMinigameLogic
{
    float _flashDuration = 0.5f;
    float _preScoreDelay = 0.5f;
    float _maxPhotoRotation = 20f;
    float _delayAfterMinigameFinish = 3f;

    Camera _gameCamera;
    Canvas _gameCanvas;
    PolaroidFeedback _polaroidFeedback;
    RectTransform _polaroidParent;
    System.Action<float> _onCompleteAction;
    Vector2 _originalImageDimensions;
    Vector2 _finalPhotoDimensions;
    float _imageRatioInScreen = 1f;

    int _goodPhotographedAmount = 0;
    public int GoodPhotographedAmount { get { return _goodPhotographedAmount; } }

    /// <summary>
    /// Measured in world units. Elements are checked in list order, so the first one within range
    /// wins, not the nearest.
    /// </summary>
    const float _detectionRadius = 1f;

    /// <summary>
    /// Scales the polaroid's target size by the ratio of texture size to reference size. For
    /// example, a 3120x1440 texture against a 1560x720 reference gives a ratio of 2, so a 200x150
    /// target becomes a 400x300 crop. A canvas 1560 wide against that reference gives an image
    /// ratio of 1.
    /// </summary>
    public PhotoMinigameLogic(Camera camera, Canvas gameCanvas, PolaroidFeedback polaroidPrefab, RectTransform polaroidParent, Texture2D sourceImage, Vector2 imageDimensions, System.Action<float> onComplete)
    {
        _gameCamera = camera;
        _gameCanvas = gameCanvas;
        _polaroidFeedback = polaroidPrefab;
        _polaroidParent = polaroidParent;
        _onCompleteAction = onComplete;

        _originalImageDimensions = imageDimensions;

        Vector2 polaroidDimensions = new Vector2(_polaroidFeedback.TargetImageDimensions.width, _polaroidFeedback.TargetImageDimensions.height);
        Vector2 ratio = new Vector2(sourceImage.width / _originalImageDimensions.x, sourceImage.height / _originalImageDimensions.y);
        _finalPhotoDimensions = new Vector2(polaroidDimensions.x * ratio.x, polaroidDimensions.y * ratio.y);


        RectTransform polaRT = _gameCanvas.gameObject.GetComponent<RectTransform>();
        float width = polaRT.rect.width;
        _imageRatioInScreen = width / imageDimensions.x;
    }

    public void ExecutePhotography(Texture2D sourceImage, Vector2 screenPos, ref List<ScanElement> elementsToPhoto)
    {
        // Taps over UI objects are ignored completely, including the completion check.
        if(Singleton<InputSystem.InputManager>.Instance.IsPointerOverGameObject())
        {
            return;
        }

        ScanElement element = GetElementToPhoto(screenPos, elementsToPhoto);
        if (element != null)
        {
            // A found clue is photographed and scored after _preScoreDelay. A found false lead is
            // photographed, but its polaroid leaves at once and the tap counts as wrong. An
            // element that is not found, or already photographed, does nothing.
            if (element.Type == MGScan.ScanElementType.Clue && element.State == MGScan.ScanElementState.Found)
            {
                InstantiatePhoto(sourceImage, screenPos, ref element);
                _goodPhotographedAmount++;
                var realWorldPos = RectTransformUtility.WorldToScreenPoint(_gameCamera, element.GetPolaroidFeedback().GetProperScorePivot().position);
                Singleton<HUDManager>.Instance.OnRightAction(realWorldPos, _preScoreDelay);
            }
            else if(element.State == MGScan.ScanElementState.Found)
            {
                InstantiatePhoto(sourceImage, screenPos, ref element);
                element.GetPolaroidFeedback().ExecuteExitAnimation();
                Singleton<HUDManager>.Instance.OnWrongAction(screenPos);
            }
        }
        else
            Singleton<HUDManager>.Instance.OnWrongAction(screenPos);

        // Runs after every tap that is not over UI, so the callback can fire more than once.
        // MGScan's FinishMinigame acts only on the first call.
        if (_goodPhotographedAmount >= elementsToPhoto.Count(x => x.Type == MGScan.ScanElementType.Clue))
            _onCompleteAction?.Invoke(_delayAfterMinigameFinish);
    }

    void InstantiatePhoto(Texture2D sourceImage, Vector2 screenPos, ref ScanElement elementToPhoto)
    {
        // The element's clue feedback is removed before its polaroid replaces it, and setting the
        // state to Photographed below stops a second photo of this element.
        elementToPhoto.RemoveClueFeedback();

        Texture2D image = TakePicture(sourceImage, screenPos, _finalPhotoDimensions, _imageRatioInScreen);
        PolaroidFeedback polaroid = GenerateWorldPolaroidInstance(screenPos, elementToPhoto.ClueID, elementToPhoto.Type == MGScan.ScanElementType.Clue, image, _gameCanvas, _polaroidParent, _polaroidFeedback, _maxPhotoRotation, _gameCamera);

        elementToPhoto.SetPolaroidFeedback(polaroid);

        Singleton<ScreenFadeController>.Instance.ExecuteFlash(_flashDuration);
        elementToPhoto.State = MGScan.ScanElementState.Photographed;

        SfxHelper.PlaySfx(SfxHelper.SfxType.Camera, 1f);
    }

    public static Texture2D TakePicture(Texture2D sourceImage, Vector2 screenPos, Vector2 photoDimensions, float imageRatioInScreen = 1f)
    {
        // The horizontal position maps to the part of the texture visible on screen, centred in
        // the texture. For example, with a width of 2000 and a ratio of 0.8, 1600 pixels are
        // visible, so a tap at mid-screen reads 800 + 200 = 1000. The vertical position maps to
        // the full texture height.
        Vector2 normalizedDraw = new Vector2(screenPos.x / Screen.width, screenPos.y / Screen.height);
        float imageWidthInScreen = sourceImage.width * imageRatioInScreen;
        float difference = sourceImage.width - imageWidthInScreen;

        Vector2 texCoords = new Vector2(normalizedDraw.x * imageWidthInScreen + difference * 0.5f, normalizedDraw.y * sourceImage.height);
        Rect rect = new Rect(texCoords, photoDimensions);
        Texture2D instance = new Texture2D(Mathf.FloorToInt(photoDimensions.x), Mathf.FloorToInt(photoDimensions.y), TextureFormat.ARGB32, false);

        Vector2 pixelTexCoords = new Vector2(texCoords.x - photoDimensions.x * 0.5f, texCoords.y - photoDimensions.y * 0.5f);
        // The crop is centred on the tap, then clamped so that the whole rectangle stays inside
        // the texture before GetPixels reads it.
        pixelTexCoords = new Vector2(Mathf.Clamp(pixelTexCoords.x, 0, sourceImage.width - rect.width), Mathf.Clamp(pixelTexCoords.y, 0, sourceImage.height - rect.height));

        Color[] pixels = sourceImage.GetPixels(Mathf.FloorToInt(pixelTexCoords.x), Mathf.FloorToInt(pixelTexCoords.y), Mathf.FloorToInt(rect.width), Mathf.FloorToInt(rect.height));

        // Written with the same floored size used for the read, so the pixel count matches.
        instance.SetPixels(0, 0, Mathf.FloorToInt(photoDimensions.x), Mathf.FloorToInt(photoDimensions.y), pixels);
        instance.Apply();

        return instance;
    }

    public static PolaroidFeedback GenerateWorldPolaroidInstance(Vector2 screenPos, string pictureID, bool isClue, Texture2D targetImage, Canvas polaroidCanvas, RectTransform polaroidParent, PolaroidFeedback polaroidFeedback, float rotation, Camera gameCamera)
    {
        Vector2 normalizedCanvasPos;
        // The screen point is converted to canvas-local space and then to world space, so the
        // polaroid appears where the player tapped.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(polaroidCanvas.transform as RectTransform, screenPos, polaroidCanvas.worldCamera, out normalizedCanvasPos);
        Vector3 worldPos = polaroidCanvas.transform.TransformPoint(normalizedCanvasPos);

        RectTransform poolableInstance = GameObject.Instantiate(polaroidFeedback).GetComponent<RectTransform>();
        PolaroidFeedback poolableComponent = poolableInstance.GetComponent<PolaroidFeedback>();
        poolableInstance.SetParent(polaroidParent);
        poolableInstance.position = worldPos;
        poolableInstance.localScale = Vector3.one;
        // Each polaroid gets a random tilt within plus or minus the given rotation (20 degrees
        // from the instance path).
        poolableInstance.Rotate(new Vector3(0, 0, Random.Range(-rotation, rotation)));
        poolableComponent.Init(gameCamera, targetImage, pictureID, isClue);

        return poolableComponent;
    }

    public ScanElement GetElementToPhoto(Vector2 screenPos, List<ScanElement> elementsToPhoto)
    {
        // The world point is reduced to 2D, and the element position is converted to a Vector2 in
        // the distance check, so depth is ignored. The method returns null when no element is
        // within range.
        Vector2 worldPost = _gameCamera.ScreenToWorldPoint(screenPos);
        foreach (ScanElement element in elementsToPhoto)
        {
            if (Vector2.Distance(worldPost, element.TransformObject.position) <= _detectionRadius)
                return element;
        }
        return null;
    }

}
