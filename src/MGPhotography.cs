/*
 * Runs a photography minigame. While a finger is held down, a focus lens follows it, and the
 * focused image blends between an unfocused and a focused sprite, driven by looping tweens. On
 * release the lens hides, and a rectangle the size of the mask, centred on the inner ring, is
 * tested against the screen position of each photo marker. When every marker falls inside it, the
 * matching pixels are copied out of the focused image's texture into a new texture, and the
 * minigame controller is told the block is complete. Start must run before any input, since it
 * sets the material instance and the scale values the handlers use.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using InputSystem;

public class MGPhotography : InputListener {
    [Header("Camera & UI")]
    [SerializeField]
    private Camera myCamera;
    [SerializeField]
    private Canvas myCanvas;

    private CanvasScaler myCanvasScaler;
    public RectTransform FocusLens;
    public Image FocusedImage;

    [Header("Focus System")]
    public float FocusSpeed = 1.0f;
    [SerializeField]
    private Ease FocusEase = Ease.Linear;
    [SerializeField]
    private Sprite FocusedSprite;
    [SerializeField]
    private Sprite UnFocusedSprite;
    [Range(0.0f, 1.0f)]
    public float MinBlend;
    /// <summary>
    /// Both values ping-pong between 0 and 1 forever through the tweens started in Start; the
    /// slower one only drives the ring rotation.
    /// </summary>
    private float currentFocusNorm;
    private float currentSlowerFocusNorm;
    /// <summary>
    /// Captured in Start and restored on every pressing frame, so the image stays where it was
    /// while the lens moves.
    /// </summary>
    private Vector3 focusedImageInitialPos;

    [SerializeField]
    private Texture resultTexture;
    
    /// <summary>
    /// Per-axis ratio of the real screen size to the canvas scaler's reference resolution; it turns
    /// mask sizes into screen pixels and screen positions back into reference units.
    /// </summary>
    private Vector2 scaleFactor;
    private Vector2 scaledMaskDimensions;

    /// <summary>
    /// Every marker must lie inside the photo rectangle for a shot to count; onRelease takes no
    /// photo when this is null or empty.
    /// </summary>
    public RectTransform[] photoMarkers;

    [Header("Photography")]
    public Vector2 MaskSize = new Vector2(500, 500);

    [Header("Cosmetic")]
    [SerializeField]
    private RectTransform internalRing;
    [SerializeField]
    private float maxInternalRingRotation = 45.0f;

    private void Start()
    {
        myCanvasScaler = myCanvas.GetComponent<CanvasScaler>();

        //Create material instance
        FocusedImage.material = Instantiate(FocusedImage.material);
        // The material was instanced just above, so these textures and the per-frame blend value
        // only change this image's copy; _MainTexture holds the unfocused sprite and _MainTexture2
        // the focused one.
        FocusedImage.material.SetTexture("_MainTexture", UnFocusedSprite.texture);
        FocusedImage.material.SetTexture("_MainTexture2", FocusedSprite.texture);

        focusedImageInitialPos = FocusedImage.transform.position;

        FocusLens.gameObject.SetActive(false);

        currentFocusNorm = 0;
        currentSlowerFocusNorm = 0;

        // With -1 loops and Yoyo, the value runs 0→1→0 without end; each leg takes FocusSpeed
        // seconds, and the second tween's legs take twice that.
        DOTween.To(() => currentFocusNorm, x => currentFocusNorm = x, 1.0f, FocusSpeed).SetLoops(-1, LoopType.Yoyo).SetEase(FocusEase);
        DOTween.To(() => currentSlowerFocusNorm, x => currentSlowerFocusNorm = x, 1.0f, FocusSpeed * 2.0f).SetLoops(-1, LoopType.Yoyo).SetEase(FocusEase);

        scaleFactor = new Vector2(Screen.width / myCanvasScaler.referenceResolution.x, Screen.height / myCanvasScaler.referenceResolution.y);
        // The mask shrinks on small screens but never grows, because the ratio is clamped to
        // [0,1]. With a 1920x1080 reference on a 960x540 screen the ratio is 0.5, so a 500x500
        // mask becomes 250x250; on a 3840-wide screen it stays 500.
        scaledMaskDimensions = new Vector2(Mathf.FloorToInt(MaskSize.x * Mathf.Clamp(Screen.width / myCanvasScaler.referenceResolution.x, 0.0f, 1.0f)),
                                           Mathf.FloorToInt(MaskSize.y * Mathf.Clamp(Screen.height / myCanvasScaler.referenceResolution.y, 0.0f, 1.0f)));
    }

    private void requestPhoto(Vector2 canvasDimensions, Vector2 targetPos, Vector2 textureDimensions)
    {
        Vector2 scaledDimensions = new Vector2(textureDimensions.x * scaleFactor.x, textureDimensions.y * scaleFactor.y);
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(myCamera, targetPos);
        // The rectangle is centred on the ring's screen position, and its size is the mask
        // converted to screen pixels.
        Rect invalidRect = new Rect(screenPos - (scaledDimensions * 0.5f), scaledDimensions);

        if (checkIfValidPhotoLocation(invalidRect)) {
            //Capture
            Texture2D focusedTexture = (FocusedImage.mainTexture as Texture2D);
            // Photo size is the mask size in texture pixels, rounded down.
            Texture2D photo = new Texture2D(Mathf.FloorToInt(textureDimensions.x), Mathf.FloorToInt(textureDimensions.y), TextureFormat.ARGB32, false);

            // Dividing by scaleFactor maps the screen position back to reference units, and
            // subtracting half the mask gives the lower-left corner to read from. Example:
            // screenPos (480,270) at scale 0.5 becomes (960,540), and subtracting 250 gives
            // (710,290).
            Vector2 capturePosition = new Vector2((screenPos.x / scaleFactor.x) - (textureDimensions.x * 0.5f), (screenPos.y / scaleFactor.y) - (textureDimensions.y * 0.5f));
            Color[] cPixel = focusedTexture.GetPixels(Mathf.FloorToInt(capturePosition.x), Mathf.FloorToInt(capturePosition.y),
                                                      Mathf.FloorToInt(textureDimensions.x), Mathf.FloorToInt(textureDimensions.y));

            photo.SetPixels(0, 0, Mathf.FloorToInt(textureDimensions.x), Mathf.FloorToInt(textureDimensions.y), cPixel);
            // Apply uploads the written pixels so the photo texture can be drawn.
            photo.Apply();

            resultTexture = photo;

            //MG Result
            MGController.Instance.MinigameBlockCompleted();
        }
    }

    private bool checkIfValidPhotoLocation(Rect photoRect)
    {
        bool validLocation = true;
        for (int i = 0; i < photoMarkers.Length; i++) {
            // The check stops at the first marker outside the rectangle; an empty array leaves the
            // result true.
            Vector3 screenPos = RectTransformUtility.WorldToScreenPoint(myCamera, photoMarkers[i].position);

            if (!photoRect.Contains(screenPos)) {
                validLocation = false;
                break;
            }

        }

        return validLocation;
    }

    protected override void onPress(Vector2 fingerPos) { }

    protected override void onPressing(Vector2 fingerPos) {
        // Clamping keeps the lens, and so the mask, on screen; for example, with a 250-pixel
        // scaled mask on a 960-wide screen, x stays within [0,710].
        fingerPos = new Vector2(Mathf.Clamp(fingerPos.x, 0.0f, Screen.width - scaledMaskDimensions.x),
                                Mathf.Clamp(fingerPos.y, 0.0f, Screen.height - scaledMaskDimensions.y));

        FocusLens.gameObject.SetActive(true);

        Vector2 localPoint;
        // The finger's screen point is turned into the canvas's local space and then into world
        // space, so the lens lands under the finger whatever the canvas scale.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, fingerPos, myCanvas.worldCamera, out localPoint);
        FocusLens.position = myCanvas.transform.TransformPoint(localPoint);
        FocusedImage.transform.position = focusedImageInitialPos;

        // At norm 0 the blend is 1, and at norm 1 it is MinBlend, so the image drifts in and out
        // of focus while held.
        FocusedImage.material.SetFloat("_BlendAmount", Mathf.Lerp(MinBlend, 1.0f, (1.0f - currentFocusNorm)));

        // The ring swings from +maxInternalRingRotation at norm 0 to -maxInternalRingRotation at
        // norm 1, at half the focus tempo.
        internalRing.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(-maxInternalRingRotation, maxInternalRingRotation, (1.0f - currentSlowerFocusNorm)));
    }

    protected override void onRelease()
    {
        FocusLens.gameObject.SetActive(false);

        if (photoMarkers == null || photoMarkers.Length <= 0)
            return;

        // The internal ring's position, not the finger, sets where the photo is centred.
        requestPhoto(myCanvas.pixelRect.size, internalRing.position, MaskSize);
    }
}
