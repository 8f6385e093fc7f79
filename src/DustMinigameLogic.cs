/*
 * Runs a scratch-to-reveal minigame: dragging a finger paints black into a CPU-side mask texture
 * that the image material receives alongside the original and revealed textures, and also whitens
 * a square of a color-coded mask in which each non-white color marks one clue region. At
 * construction the mask is filled white and the color mask is scanned once into per-color targets
 * with bounding boxes and starting pixel counts. The owner forwards input through OnPress,
 * OnPressing and OnRelease and must call UpdateLogic every frame, because painting only arms a
 * short timer and the completion recount runs when it expires. A target is found once enough of
 * its pixels are whitened, which updates the HUD, the good clue or false lead counters and the
 * reveal callback, while a lens follows the finger showing progress of the region beneath it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DustMinigameLogic
{
    /// <summary>
    /// Screen position from the previous press or pressing call; the finger speed is measured from
    /// it, and HUD feedback for found targets appears there.
    /// </summary>
    private Vector2 _lastFingerPos = Vector2.zero;

    private Image    _coreImage;
    /// <summary>
    /// Per-instance copy made in the constructor, so setting mask textures does not touch the
    /// material other images share.
    /// </summary>
    private Material _imageMaterial;
    private Canvas   _coreCanvas;

    private CanvasGroup _dustLens;
    private Image       _dustProgress;

    private ParticleSystem _particleSystem;

    private const int _maskDownScale            = 2; // need to downscale the mask for performance, can go as far as /4 before introducing artifacts
    /// <summary>
    /// Side length, in color-mask pixels, of the white square stamped into the color mask at each
    /// new paint position.
    /// </summary>
    private       int _colorMaskAreaSizeWidth   = 16;
    /// <summary>
    /// Fraction of a target's starting pixels that must be whitened for it to count as found; the
    /// progress fill reaches 1 at this value.
    /// </summary>
    private       float _targetPaintThreshold   = 0.8f;

    /// <summary>
    /// Scale factors on the brush texture width; min size, max size and max speed are replaced from
    /// the global config in the constructor, while the min speed stays 1.
    /// </summary>
    private float _minBrushSize        = 0.1f; 
    private float _maxBrushSize        = 1f;   
    private double _maxBrushSpeed       = 50;  
    private float _minBrushSpeed       = 1f;   

    /// <summary>
    /// Screen-pixel distance between two successive pressing calls, not divided by time, so it
    /// depends on the input rate.
    /// </summary>
    private float _fingerSpeed;

    private Sequence _dustFadeSequence;
    private TargetInfo _latestTargetInfo;

    /// <summary>
    /// Counts pressing calls skipped since the last mask paint; with _framesToNotPaint at 0 every
    /// call with a new position paints, and a value N skips N calls between paints.
    /// </summary>
    private int _framesFromLastPaint = 0;

    private int _framesToNotPaint = 0;

    public class TargetInfo
    {
        public Color color;

        /// <summary>
        /// Inclusive bounding box of the target color in color-mask pixel coordinates.
        /// </summary>
        public int xMin; 
        public int xMax;
        public int yMin;
        public int yMax;

        /// <summary>
        /// startColorPixels is the matching pixel count at load and is at least 1, since the pixel
        /// that created the target lies inside its box; currentColorPixels is the latest recount.
        /// </summary>
        public int currentColorPixels;
        public int startColorPixels;
        /// <summary>
        /// Area of the bounding box, counting pixels of any color.
        /// </summary>
        public int totalPixels;

        public float currentcompletition;
        /// <summary>
        /// Reset and set on each recount; stays true once reached because finished targets are no
        /// longer recounted.
        /// </summary>
        public bool  found;
        public bool  isFalseLead;
    }
   
    /// <summary>
    /// Last mask position painted at; an unchanged position skips all painting work, including the
    /// color mask erase.
    /// </summary>
    private Vector2 _lastTexturePos;

    private Texture2D _brushTexture;
    private Texture2D _maskTexture;
    private Texture2D _colorMaskTexture;

    private Dictionary<Color, TargetInfo> _colorTargets    = new Dictionary<Color, TargetInfo>();
    private List<Color>                   _falseLeadColors = new List<Color>();
    
    /// <summary>
    /// Seconds between a paint and the recount of target completion.
    /// </summary>
    private float _checkTargetsStartTime         = 0.1f;  
    private float _currentCheckTargetsTimer      = 0;

    private int totalTargets;

    /// <summary>
    /// Cached arrays edited on the CPU; the color mask array is passed to the area draw with a null
    /// texture, and the recount reads this array while GetTargetOnArea reads the texture.
    /// </summary>
    private Color[] _maskPixels;
    private int     _maskWidth;
    private float[] _maskAlphas;
    private Color[] _brushPixels;
    private int     _brushWidth;
    private Color[] _colorMaskPixels;
    private int     _colorMaskWidth;

    /// <summary>
    /// Receives each found target and its zero-based position in the order of reveals.
    /// </summary>
    private Action<TargetInfo, int> _onClueRevealed;

    /// <summary>
    /// Canvas width divided by the given image resolution width; used to fit finger positions onto
    /// the mask horizontally.
    /// </summary>
    private float _imageRatioInScreen = 1; 

    public DustMinigameLogic(Canvas coreCanvas, CanvasGroup dustLens, Image dustProgress, Image coreImage, Texture2D originalImage, Texture2D revealedImage,
                             Texture2D brushTexture, Texture2D colorMaskTexture, ParticleSystem trailPS, List<Color> badClues, Action<TargetInfo, int> onClueRevealed, Vector2 imageResolution)
    {
        _coreCanvas      = coreCanvas;
        _coreImage       = coreImage;
        _falseLeadColors = badClues;
        _dustLens        = dustLens;
        _dustProgress    = dustProgress;
        _particleSystem  = trailPS;
        _onClueRevealed  = onClueRevealed;

        _minBrushSize = (float)Singleton<GlobalConfigManager>.Instance.Minigame.RevealMinAOE;
        _maxBrushSize = (float)Singleton<GlobalConfigManager>.Instance.Minigame.RevealMaxAOE;
        _maxBrushSpeed = Singleton<GlobalConfigManager>.Instance.Minigame.RevealMaxBrushSpeed;

        _brushTexture     = brushTexture;
        _colorMaskTexture = colorMaskTexture;

        // Instantiating before any SetTexture keeps mask changes local to this image.
        _coreImage.material = UnityEngine.Object.Instantiate(_coreImage.material);
        _imageMaterial    = _coreImage.material;

        // With _maskDownScale 2 a 1024x768 image gets a 512x384 mask, filled white, the color the
        // brush never paints.
        _maskTexture = new Texture2D(originalImage.width / _maskDownScale, originalImage.height / _maskDownScale);

        for (int y = 0; y < _maskTexture.height; ++y)
        {
            for (int x = 0; x < _maskTexture.width; ++x)
            {
                _maskTexture.SetPixel(x, y, Color.white);
            }
        }
        _maskTexture.Apply();

        _imageMaterial.SetTexture("_maskTexture", _maskTexture);

        // Arrays are read once so each paint edits memory instead of reading the texture back.
        _maskPixels = _maskTexture.GetPixels();
        _maskWidth  = _maskTexture.width;
        _maskAlphas = new float[_maskPixels.Length];

        if (_maskTexture.width == _colorMaskTexture.width && _maskTexture.height != _colorMaskTexture.height)
        {
        }

        _colorMaskPixels   = _colorMaskTexture.GetPixels();
        _brushPixels       = _brushTexture.GetPixels();

        _currentCheckTargetsTimer = 0;

        _colorMaskWidth = _colorMaskTexture.width;
        _brushWidth     = _brushTexture.width;

        _coreImage.material.SetTexture("_mainTexture", originalImage);
        _coreImage.material.SetTexture("_secondaryTexture", revealedImage);
        _coreImage.material.SetTexture("_maskTexture", _maskTexture);

        // Relies on _colorMaskPixels and _colorMaskWidth being set above.
        CalculateTargetAreas();
        
        var canvasRectTransform    = _coreCanvas.gameObject.GetComponent<RectTransform>();
        var width = canvasRectTransform.rect.width;
        // For example a canvas 1080 wide over a resolution 1350 wide gives 0.8.
        _imageRatioInScreen = width / imageResolution.x; 
    }

    public Vector2 ColorMaskDimensions => new Vector2(_colorMaskTexture.width, _colorMaskTexture.height);

    public Dictionary<Color, TargetInfo> ColorTargets => _colorTargets;

    public int CurrentGoodClues = 0;
    public int CurrentFalseLeads = 0;
    
    public int MaxGoodClues = 0;
    public int MaxFalseLeads = 0;
    
    public void UpdateLogic()
    {
        // The recount runs once when the timer armed by painting drops to or below zero, so
        // continuous painting triggers at most one recount per delay.
        if (_currentCheckTargetsTimer > 0)
        {
            _currentCheckTargetsTimer -= Time.deltaTime;
            if (_currentCheckTargetsTimer <= 0)
            {
                CheckColorMaskCompletition();
            }
        }
    }
    
    /// <summary>
    /// Resets the reference point so the first pressing call measures speed from where the finger
    /// went down, not from the previous drag.
    /// </summary>
    public void OnPress(Vector2 fingerPos)
    {
        this._lastFingerPos = fingerPos;
    }
    
    public void OnRelease()
    {
        _particleSystem.Stop();
        SfxHelper.StopSfx(SfxHelper.SfxType.Cleaner);
    }
    
    public void OnPressing(Vector2 fingerPos)
    {
        _fingerSpeed = (fingerPos - this._lastFingerPos).magnitude;
        this._lastFingerPos = fingerPos;

        // Faster strokes get smaller brushes: with speeds 1 to 50, a move of 25.5 pixels gives
        // 25.5 / 49 ≈ 0.52 and a size about 48% of the way from min to max; Lerp clamps, so speeds
        // of 49 or more give the min size.
        var clampDerivative = Mathf.Clamp(_fingerSpeed, _minBrushSpeed, (float)_maxBrushSpeed) / ((float)_maxBrushSpeed - _minBrushSpeed);
        var finalBrushSize  = Mathf.Lerp(_minBrushSize, _maxBrushSize, 1 - clampDerivative);

        // Normalised over the whole screen, y counted from the bottom as Unity screen coordinates
        // are.
        Vector2 fingerPosNorm = new Vector2(fingerPos.x/Screen.width, fingerPos.y/Screen.height);

        // Centres the image horizontally in the mask: mask width 512 at ratio 0.8 gives width
        // 409.6 and padding 102.4, so a finger at screen middle maps to 204.8 + 51.2 = 256.
        float imageWidth = this._maskTexture.width * _imageRatioInScreen;
        float padding = _maskTexture.width - imageWidth;
        
        Vector2 posInTexture = new Vector2(fingerPosNorm.x * imageWidth + padding * 0.5f, fingerPosNorm.y * this._maskTexture.height);

        paintColorWithBrush(posInTexture, _imageMaterial, Color.black, _maskPixels, _brushPixels, _brushWidth, finalBrushSize, _maskWidth, _maskAlphas);

        // Samples the color mask with the screen-normalised position directly, without the
        // horizontal padding used for the paint position.
        TargetInfo target = GetTargetOnArea(fingerPosNorm);
        UpdateProgressLens(fingerPos, target);

        SfxHelper.PlaySfx(SfxHelper.SfxType.Cleaner);
        
        _particleSystem.Play();
    }
    
    protected void paintColorWithBrush(Vector2 texturePos, Material maskMaterial, Color colorToPaint, Color[] texPixels, Color[] brushPixels, int brushWidth,
                                       float brushScale, int texWidth, float[] _maskAlphas)
    {
        // there is performance threshold where touch event speed is too fast for cpu to
        // catch up. This results in behaviour like bush suddenly disappearing without being 'touched'
        // so this will slow down a paint function to prevent this.
        if (_lastTexturePos != texturePos)
        {  
            if (_framesFromLastPaint >= _framesToNotPaint)
            {
                _lastTexturePos = texturePos;
    
                // The brush is resized with nearest filtering on every paint; the size passed on
                // is floor(brush width × scale), e.g. 64 × 0.5 gives 32.
                var brushColors = TextureDraw.ResizeTexture(brushPixels, _brushTexture.width, _brushTexture.height, TextureDraw.ImageFilterMode.Nearest, brushScale);
                TextureDraw.drawColorInPosWithBrushColors(this._maskTexture, (int)texturePos.x, (int)texturePos.y, texPixels
                                                              , brushColors, colorToPaint, Mathf.FloorToInt(this._brushTexture.width * brushScale), texWidth, _maskAlphas);
                
                // Apply uploads the pending pixel changes of the mask so the material shows the
                // new stroke.
                this._maskTexture.Apply();
                maskMaterial.SetTexture("_maskTexture", this._maskTexture);
                _framesFromLastPaint = 0;
            }
            else
            {
                ++_framesFromLastPaint;
            }
            // Runs even when the mask paint was skipped; white is the color CalculateTargetAreas
            // ignores, so erased pixels stop counting toward any target.
            TextureDraw.drawColorAreaInPosColors(null, (int)texturePos.x, (int)texturePos.y, this._colorMaskAreaSizeWidth, this._colorMaskPixels, Color.white, _colorMaskWidth);
            
            
            // Arms the timer only when it is not already running, so a stream of paints does not
            // postpone the recount.
            if (_currentCheckTargetsTimer <= 0)
            {
                _currentCheckTargetsTimer = _checkTargetsStartTime;
            }
        }
    }

    private void UpdateProgressLens(Vector2 fingerPos, TargetInfo areaUnderFinger)
    {
        Vector2 pos;
        // Converts the screen point into canvas-local space, then to world space, so the lens
        // follows the finger on any canvas render mode.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(this._coreCanvas.transform as RectTransform, fingerPos, _coreCanvas.worldCamera, out pos);
        this._dustLens.transform.position = this._coreCanvas.transform.TransformPoint(pos);

        if (areaUnderFinger != null)
        {
            // Shows progress against the threshold, e.g. completion 0.4 with threshold 0.8 fills
            // half.
            this._dustProgress.fillAmount = Mathf.Min(areaUnderFinger.currentcompletition / _targetPaintThreshold, 1);
            this._dustLens.alpha          = 1;
            
            // Restarting on every call keeps the lens shown while the finger moves; it fades over
            // half a second once a second passes without calls.
            ExecuteProgressFade();
        }
        else
        {
            // Over no target the alpha is left as it is, so a lens already fading is held at its
            // current alpha until the restarted wait ends.
            ExecuteProgressFade();
        }
    }
    
    private void ExecuteProgressFade()
    {
        if (_dustFadeSequence != null)
        {
            _dustFadeSequence.Kill();
        }
        _dustFadeSequence = DOTween.Sequence();
        _dustFadeSequence
           .AppendInterval(1)
           .Append(_dustLens.DOFade(0, .5f));
    }

    private TargetInfo GetTargetOnArea(Vector2 normCoor)
    {
        Color color = _colorMaskTexture.GetPixel((int)(_colorMaskTexture.width * normCoor.x), (int)(_colorMaskTexture.height * normCoor.y));
        // Returns the target whose color equals the sampled pixel, or null over white or any color
        // with no target.
        return _colorTargets.Select(colorTarget => colorTarget.Value).FirstOrDefault(targetInfo => targetInfo.color == color);
    }

    private void CalculateTargetAreas()
    {
        totalTargets = 0;
        // Index is row-major: with width 100, i = 250 gives row 2, column 50.
        for (int i = 0; i < _colorMaskPixels.Length; ++i)
        {
            var color = _colorMaskPixels[i];

            // White marks background and erased pixels, so it never becomes a target.
            if (color == Color.white)
            {
                continue;
            }

            var yOffset = i / _colorMaskWidth;
            var xOffset = i % _colorMaskWidth;
            
            if (_colorTargets.ContainsKey(color))
            {
                var targetInfo = _colorTargets[color];
                // else-if is enough because one position cannot be both below the minimum and
                // above the maximum.
                if (xOffset < targetInfo.xMin)
                {
                    targetInfo.xMin = xOffset;
                }
                else if (xOffset > targetInfo.xMax)
                {
                    targetInfo.xMax = xOffset;
                }

                if (yOffset < targetInfo.yMin)
                {
                    targetInfo.yMin = yOffset;
                }
                else if (yOffset > targetInfo.yMax)
                {
                    targetInfo.yMax = yOffset;
                }
            }
            else
            {
                ++totalTargets;
                var targetInfo = new TargetInfo();
                targetInfo.color    = color;
                targetInfo.xMin     = xOffset;
                targetInfo.xMax     = xOffset;
                targetInfo.yMin     = yOffset;
                targetInfo.yMax     = yOffset;
                
                _colorTargets.Add(color, targetInfo);
            }
        }

        // Second pass counts, inside each box, the matching pixels and the whole box area.
        foreach (var colorTarget in _colorTargets)
        {
            var targetInfo = colorTarget.Value;
            
            var colorPixels = 0;
            var totalPixels = 0;
            for (int y = targetInfo.yMin; y <= targetInfo.yMax; ++y)
            {
                for (int x = targetInfo.xMin; x <= targetInfo.xMax; ++x)
                {
                    if (_colorMaskPixels[y * _colorMaskWidth + x] == targetInfo.color)
                    {
                        ++colorPixels;
                    }
                    ++totalPixels;
                }
            }

            targetInfo.currentColorPixels = colorPixels;
            targetInfo.startColorPixels   = colorPixels;
            targetInfo.totalPixels        = totalPixels;
            targetInfo.currentcompletition = 0;
            // Membership in the given list decides the kind; the Max counters are only added to,
            // so this relies on running once.
            targetInfo.isFalseLead         = _falseLeadColors.Contains(targetInfo.color);
            
            if (targetInfo.isFalseLead)
            {
                MaxFalseLeads++;
            }
            else
            {
                MaxGoodClues++;
            }
        }
    }

    public void CheckColorMaskCompletition()
    {
        foreach (var colorTarget in _colorTargets)
        {
            var targetInfo = colorTarget.Value;
            // Targets already found are skipped, so each is reported once and keeps its found
            // flag.
            if (targetInfo.currentcompletition >= _targetPaintThreshold)
            {
                continue;
            }

            var colorPixels = 0;
            for (int y = targetInfo.yMin; y <= targetInfo.yMax; ++y)
            {
                for (int x = targetInfo.xMin; x <= targetInfo.xMax; ++x)
                {
                    if (_colorMaskPixels[y * _colorMaskWidth + x] == targetInfo.color)
                    {
                        ++colorPixels;
                    }
                }
            }
            targetInfo.found = false;
            targetInfo.currentColorPixels  = colorPixels;
            // For example 200 starting pixels with 30 left gives 1 - 0.15 = 0.85, which passes the
            // 0.8 threshold.
            targetInfo.currentcompletition = 1 - ((float)targetInfo.currentColorPixels / (float)targetInfo.startColorPixels);

            if (targetInfo.currentcompletition >= _targetPaintThreshold)
            {
                --totalTargets;
                targetInfo.found = true;

                if (!targetInfo.isFalseLead)
                {
                    // Feedback appears at the last finger position, which may lie away from the
                    // target since the recount runs after a delay.
                    Singleton<HUDManager>.Instance.OnRightAction(_lastFingerPos, 0);
                    CurrentGoodClues++;
                }
                else
                {
                    Singleton<HUDManager>.Instance.OnWrongAction(_lastFingerPos);
                    CurrentFalseLeads++;
                }
                
                if (_onClueRevealed != null)
                {
                    // The found count already includes this target, so the first reveal passes 0.
                    _onClueRevealed(colorTarget.Value, _colorTargets.Count(x => x.Value.found) - 1);
                }
            }
        }
    }

    private bool AreColorsEqual(Color c1, Color c2)
    {
        var areEqual = c1 == c2;
        return areEqual;
    }
}
