/*
 * Runs a photo step. World positions from photoObjects, and from the previous part when enabled,
 * become target points. A press close enough to a remaining target renders the main camera into a
 * texture, crops a photo around the finger and shows it as a numbered polaroid. Hit targets are
 * removed from the parallel screen and world lists. Once none remain, the polaroids are cleared
 * after a paused two-second wait and the part ends, while helper positions are recomputed from the
 * remaining world targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutopsyPhoto : AutopsyActionBase, IAutopsyInfo
{
    [Header("Photo Objects Positions")]
    public GameObject[] photoObjects;

    [Header("Polaroid Config")]
    [SerializeField]
    private Vector2 _canvasResolution = new Vector2(1560, 720f);
    public PolaroidFeedback _polaroidFeedback;
    public RectTransform _polaroidParent;
    public Canvas _polaroidCanvas;
    public float _maxPhotoRotation = 20f;
    /// <summary>
    /// Fraction of the photo size that gives the half-width and half-height of each target's hit
    /// box.
    /// </summary>
    public float _photoCorrectRatio = 0.25f;
    
    private List<PolaroidFeedback> _allPolaroids = new List<PolaroidFeedback>();
    private Vector2 _photoDimensions;
    private Vector2 _photoCorrectDimensions;
    /// <summary>
    /// Kept in step with _photo3dPositions: the same index in both lists, and removed together.
    /// </summary>
    private List<Vector2> _photoPositions = new List<Vector2>();
    private int _renderTextureHeight;
    private int _renderTextureWidth;
    private GameObject _photoParent;
    private Camera _mainCamera;
    private RenderTexture _rtexture;
    /// <summary>
    /// Total number of targets at the end of Init, used for the polaroid count label.
    /// </summary>
    private int _maxPhotoAmount;
    private SfxHelper.SfxType _sfxType;

    private List<Vector3> _photo3dPositions = new List<Vector3>();

    public override void AwakeActions()
    {
        base.AwakeActions();
        _photoDimensions = new Vector2(_polaroidFeedback.TargetImageDimensions.width, _polaroidFeedback.TargetImageDimensions.height);
        _renderTextureHeight = (int)_canvasResolution.y;
        _toolsToUse = new List<AutopsyTools>() { AutopsyTools.Camera };
    }

    public override void Init(AutopsyController controller)
    {
        // The camera and render texture width are set before base.Init, which may run
        // StartRoutineFromPreviousPart and needs both. The width keeps the screen aspect at the
        // fixed height; for example, 720 high on a 1920x1080 screen gives 1280.
        _mainCamera = controller.mainCamera;
        _renderTextureWidth = (_renderTextureHeight * UnityEngine.Screen.width) / UnityEngine.Screen.height;
        base.Init(controller);
        RectTransform rect = Singleton<WoundsHelperLogic>.Instance.GetComponent<RectTransform>();
        _canvasResolution = rect.sizeDelta;
        _type = AutopsyActionType.Photo;
        _controller.setCorrectTool(AutopsyTools.Camera);
        // For example, a 400x300 photo with ratio 0.25 gives a hit box of plus or minus 100 by 75
        // around each target.
        _photoCorrectDimensions = _photoDimensions * _photoCorrectRatio;
        _rtexture = new RenderTexture(_renderTextureWidth, _renderTextureHeight, 24, RenderTextureFormat.ARGB32);
        for (int i = 0; i < photoObjects.Length; i++)
        {
            Vector2 positionOnScreen = _mainCamera.WorldToScreenPoint(photoObjects[i].transform.position);
            // Screen pixels are scaled by the render texture size over the rect size.
            positionOnScreen.x = (positionOnScreen.x * _renderTextureWidth) / _canvasResolution.x;
            positionOnScreen.y = (positionOnScreen.y * _renderTextureHeight) / _canvasResolution.y;
            _photoPositions.Add(positionOnScreen);
            _photo3dPositions.Add(photoObjects[i].transform.position);
        }
        _maxPhotoAmount = _photoPositions.Count;
        _sfxType = SfxHelper.SfxType.Camera;
    }
    public override void StartRoutineFromPreviousPart()
    {
        RectTransform rect = Singleton<WoundsHelperLogic>.Instance.GetComponent<RectTransform>();
        _canvasResolution = rect.sizeDelta;
        // Previous-part positions are added as targets, and the first photoObjects are also moved
        // onto them.
        for(int i = 0; i < _controller.PartPhotoPositions.Count; i++)
        {
            Vector2 positionOnScreen = _mainCamera.WorldToScreenPoint(_controller.PartPhotoPositions[i]);
            if(i < photoObjects.Length)
            {
                photoObjects[i].transform.position = _controller.PartPhotoPositions[i];
                photoObjects[i].name = "position" + i;
            }
            positionOnScreen.x = (positionOnScreen.x * _renderTextureWidth) / _canvasResolution.x;
            positionOnScreen.y = (positionOnScreen.y * _renderTextureHeight) / _canvasResolution.y;
            _photoPositions.Add(positionOnScreen);
            _photo3dPositions.Add(_controller.PartPhotoPositions[i]);
        }
    }

    public override void onPress(Vector2 fingerPos)
    {
        base.onPress(fingerPos);
        // The first target whose box contains the finger is taken, so at most one target is taken
        // per press.
        for (int i = 0; i < _photoPositions.Count; i++)
        {
            Vector2 dist = fingerPos - _photoPositions[i];
            if (Mathf.Abs(dist.x) <= _photoCorrectDimensions.x && Mathf.Abs(dist.y) <= _photoCorrectDimensions.y)
            {
                // Called before removal, so the photo number counts the current target.
                showPolaroid(fingerPos);
                Singleton<HUDManager>.Instance.OnRightAction(fingerPos, 0f, false);
                _photoPositions.RemoveAt(i);
                _photo3dPositions.RemoveAt(i);
                _controller.ToggleHelpers(false);
                if (_photoPositions.Count == 0)
                {
                    StartCoroutine(WaitAndEnd());
                }
                return;
            }
        }
        // A press that matches no target is reported as wrong.
        Singleton<HUDManager>.Instance.OnWrongAction(fingerPos);
    }

    private void showPolaroid(Vector2 fingerPos)
    {
        SfxHelper.PlaySfx(_sfxType, 1f);
        // The main camera renders once into the render texture, which is read back; the camera is
        // then returned to rendering on screen.
        _mainCamera.targetTexture = _rtexture;
        RenderTexture.active = _mainCamera.targetTexture;
        _mainCamera.Render();
        Texture2D texture = new Texture2D(_mainCamera.targetTexture.width, _mainCamera.targetTexture.height);
        texture.ReadPixels(new Rect(0f, 0f, _mainCamera.targetTexture.width, _mainCamera.targetTexture.height), 0, 0);
        texture.Apply();
        Texture2D photo = PhotoMinigameLogic.TakePicture(texture, fingerPos, _photoDimensions, 1f);
        // For example, 3 targets with 2 still listed gives 3 - 2 + 1 = 2, labelled 2/3.
        int photoNumber = _maxPhotoAmount - _photoPositions.Count + 1;
        PolaroidFeedback pFeedback = PhotoMinigameLogic.GenerateWorldPolaroidInstance(fingerPos, photoNumber + "/" + _maxPhotoAmount, true, photo, _polaroidCanvas, _polaroidParent, _polaroidFeedback, _maxPhotoRotation, _mainCamera);
        _allPolaroids.Add(pFeedback);
        _mainCamera.targetTexture = null;
    }

    private IEnumerator WaitAndEnd()
    {
        // The game stays paused while the polaroids are shown for two seconds; then they are
        // destroyed and the part ends.
        Singleton<MGController>.Instance.RequestPauseGame();
        yield return new WaitForSeconds(2f);
        for(int i = 0; i < _allPolaroids.Count; i++)
        {
            Destroy(_allPolaroids[i].gameObject);
        }
        Singleton<MGController>.Instance.RequestResumeGame();
        _controller.EndAutopsyPart();
    }

    public List<Vector2> GetHelperPixels()
    {
        List<Vector2> positions = new List<Vector2>();
        RectTransform rect = Singleton<WoundsHelperLogic>.Instance.GetComponent<RectTransform>();
        for (int i = 0; i < _photo3dPositions.Count; i++)
        {
            Vector3 worldPos = _photo3dPositions[i];
            Vector2 startHelperPos = _controller.mainCamera.WorldToViewportPoint(worldPos);
            startHelperPos = new Vector2(startHelperPos.x * rect.sizeDelta.x, startHelperPos.y * rect.sizeDelta.y);
            // The origin is at the rect centre, so viewport (0.5, 0.5) maps to (0, 0).
            startHelperPos -= (rect.sizeDelta * .5f);
            positions.Add(startHelperPos);
        }
        return positions;
    }

    public bool ShowFtueHand()
    {
        // Shows the hand only while FTUE progress is at or before the autopsy tally step and the
        // current index is at most 1.
        return Singleton<FTUEManager>.Instance.FtueStep <= Constants.FTUE_AutopsyTally && Singleton<MGController>.Instance.CurrentIndex <= 1;
    }
}
