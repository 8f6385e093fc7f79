/*
 * Wraps one clickable hidden-object item. Initialize finds a child TouchEventForwarder, then the
 * SpriteRenderer and the last Image under it. It gives each of them its own copy of its material,
 * switched to a flash shader, and sends the forwarder's press back to the caller along with this
 * instance. Show, Disable and Hide toggle the GameObject, the forwarder and the Image's raycast
 * target, so the item can stay visible while not clickable. The flash methods drive the material's
 * _FlashSlider through DOTween: a looping hint flash held in one Sequence field, and a one-shot
 * found animation that scales up, flashes, scales back and then calls back. Initialize must run
 * before the other members, because they use the components it caches.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HOClickableSprite : MonoBehaviour
{
    /// <summary>
    /// Serialized data kept in Restrictions; nothing in this class reads step or dontShow itself.
    /// </summary>
    [Serializable]
    public class Restriction
    {
        [Tooltip("The step this Restriction would apply")]
        public int step;
        [Tooltip("Also dont show on screen this object")]
        public bool dontShow;
    }

    [Tooltip("Probability the object will show in any step")]
    public float ProbabilityOfShowing = 1;

    public string Name
    {
        get { return _nameIdentifier; }
        set { _nameIdentifier = value; }
    }

    public bool UseSilhouette
    {
        get { return _useSilhouette; }
        set { _useSilhouette = value; }
    }

    public bool IsRelevantClue;
    public int RelevantStepIndex;

    public bool RestrictHO = false;
    [Tooltip("Steps where this object wont be on the list of selectable objects")]
    public Restriction[] Restrictions = null;

    public bool IsCorpseClue = false;

    public Sprite ThumbnailSprite
    {
        // Prefers the SpriteRenderer's sprite and falls back to the UI Image when Initialize found
        // no renderer, so it only works after Initialize.
        get { return _renderer != null ? _renderer.sprite : _image.sprite; }
    }

    public Sprite CustomSpriteSilhouette
    {
        get { return _customSpriteSilhouette; }
        set { _customSpriteSilhouette = value; }
    }

    public GameObject CustomCenter
    {
        get { return _customCenter; }
        set { _customCenter = value; }
    }

    public Image SpriteImage
    {
        get { return _image; }
    }

    [SerializeField]
    private string _nameIdentifier;

    [SerializeField]
    private bool _useSilhouette;

    [SerializeField]
    private Sprite _customSpriteSilhouette = null;

    [SerializeField]
    private GameObject _customCenter = null;

    private SpriteRenderer _renderer;
    private Image _image;
    private TouchEventForwarder _clickCollider;

    /// <summary>
    /// Found-animation tuning: the scale peaks at 2.0 and returns to 1.0, each half taking 0.4 / 2
    /// = 0.2 seconds.
    /// </summary>
    private float _foundAnimationScale = 2.0f;
    private float _foundAnimationEndScale = 1.0f;
    private float _foundObjectFlashDuration = 0.2f;
    private float _scaleAnimationDuration = 0.4f;
    private float _hintObjectFlashDuration = 0.25f;

    /// <summary>
    /// The single looping hint flash, kept so that a new flash or StopFlashAnimation can kill the
    /// previous one.
    /// </summary>
    Sequence flashAnimation;

    public void Initialize(Action<HOClickableSprite> onPressEvent = null)
    {
        _clickCollider = GetComponentInChildren<TouchEventForwarder>(true);
        // The renderer and the Images are searched only under the forwarder, inactive children
        // included, not across the whole item.
        _renderer = _clickCollider.GetComponentInChildren<SpriteRenderer>(true);

        if (_renderer != null)
        {
            _renderer.material = Instantiate(_renderer.material);   //Necesario para que el flasheo no se extienda entre clones y objeto original
            _renderer.material.shader = Shader.Find("Custom Shaders/2D/ShaderFlash");
        }

        var images = _clickCollider.GetComponentsInChildren<Image>(true);

        // The last Image found under the forwarder is taken as the item's picture; Show, Disable
        // and every flash method use it.
        _image = images[images.Length-1];

        if (_image != null)
        {
            _image.material = Instantiate(_image.material);     //Necesario para que el flasheo no se extienda entre clones y objeto original

            _image.material.shader = Shader.Find("Custom Shaders/2D/ShaderFlash");
        }

        // The forwarder's callback takes no argument, so this lambda supplies the item itself;
        // with no onPressEvent, presses do nothing.
        _clickCollider.Initialize(() =>
        {
            if (onPressEvent != null)
            {
                onPressEvent(this);
            }
        });
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _clickCollider.SetActive(true);
        _image.raycastTarget = true;

        // This component is optional and is toggled together with the raycast target.
        var nonDrawingGraphic = this.GetComponent<NonDrawingGraphic>();
        if (nonDrawingGraphic != null)
            nonDrawingGraphic.enabled = true;
    }

    public void Disable()
    {
        _clickCollider.SetActive(false);
        _image.raycastTarget = false;

        var nonDrawingGraphic = this.GetComponent<NonDrawingGraphic>();
        if (nonDrawingGraphic != null) 
            nonDrawingGraphic.enabled = false;
    }

    public void Hide()
    {
        // The null check lets Hide run before Initialize, which Show and Disable cannot do.
        if (_clickCollider != null)
            _clickCollider.SetActive(false);
        gameObject.SetActive(false);
    }

    public void ExecuteFlashAnimation()
    {
        // Killing the material's tweens and the old sequence first stops two flashes from fighting
        // over _FlashSlider when this is called again.
        _image.material.DOKill();
        if (flashAnimation != null) flashAnimation.Kill(false);
        flashAnimation = DOTween.Sequence();
        flashAnimation.Append(_image.material.DOFloat(0.45f, "_FlashSlider", _hintObjectFlashDuration));
        flashAnimation.Append(_image.material.DOFloat(0, "_FlashSlider", _hintObjectFlashDuration));
        // -1 loops forever: 0.25 s up to 0.45, then 0.25 s back to 0, until StopFlashAnimation
        // runs.
        flashAnimation.SetLoops(-1);
    }

    public void StopFlashAnimation()
    {
        if (flashAnimation != null)
        {
            flashAnimation.Kill(false);
            // Eases the slider back to 0 instead of leaving it mid-flash; nothing happens if no
            // flash was ever started.
            _image.material.DOFloat(0, "_FlashSlider", _hintObjectFlashDuration);
        }
    }

    public void ExecuteFindAnimation(Action onFinish = null)
    {
        // Disabling first makes the item unclickable during and after the animation, so it cannot
        // be found twice.
        Disable();

        Sequence seq = DOTween.Sequence();

        if (_renderer != null)
        {
            seq.Append(_renderer.transform.DOScale(_foundAnimationScale, _scaleAnimationDuration / 2.0f));
            seq.Append(_renderer.material.DOFloat(0.851f, "_FlashSlider", _foundObjectFlashDuration)); //0.851 is especial becuase all object have diferente crom alpha mask. With this value you could be sure the full image is marked
            // Join runs the shrink alongside the flash: 0.2 s to grow, then a 0.2 s flash together
            // with a 0.2 s shrink to 1.0, about 0.4 s in total before onFinish.
            seq.Join(_renderer.transform.DOScale(_foundAnimationEndScale, _scaleAnimationDuration / 2.0f));
        }
        else
        {
            // Used when no SpriteRenderer exists, with the same timing applied to the UI Image.
            seq.Append(_image.transform.DOScale(_foundAnimationScale, _scaleAnimationDuration / 2.0f));
            seq.Append(_image.material.DOFloat(0.851f, "_FlashSlider", _foundObjectFlashDuration)); //0.851 is especial becuase all object have diferente crom alpha mask. With this value you could be sure the full image is marked
            seq.Join(_image.transform.DOScale(_foundAnimationEndScale, _scaleAnimationDuration / 2.0f));
        }

        seq.AppendCallback(() =>
        {
            if (onFinish != null)
            {
                onFinish();
            }
        });
    }

    public Transform GetInteractiveTransform()
    {
        // Returns the forwarder's transform, not this component's own transform.
        return _clickCollider.transform;
    }
}
