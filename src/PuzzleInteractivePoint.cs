/*
 * A tappable point on the inspected object. Init takes the camera, caches a child collider and
 * shine particle, and makes a transparent instance of its material. While IsPointActive is set,
 * Update checks occlusion and angle to the camera, toggles the shine, and raises
 * OnInteractivityEnabledEvent with the result. The puzzle drives it through ManageInteractivity,
 * PlayPoint and MarkAsExecuted; once executed, ManageInteractivity no longer activates it.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class PuzzleInteractivePoint : MonoBehaviour
{
    public string stepName;
    
    [Header("Shader Animation parameters")]
    [SerializeField, Tooltip("When true tries to play an shader animation")]
    private Renderer _meshRenderer;

    [Header("Hint parameters")]
    [Tooltip("Target horizontal rotation for the hint")]
    public float HintHorizontalRotation;
    [Tooltip("Target vertical rotation for the hint")]
    public float HintVerticalRotation;
    
    private bool _hasBeenExecuted;
    
    /// <summary>
    /// Set by ManageInteractivity, and also enables the collider.
    /// </summary>
    public bool IsPointActive;

    public delegate void OnInteractivityEnabled(bool enableState);
    
    public event OnInteractivityEnabled OnInteractivityEnabledEvent;
    
    private Collider _objectCollider;
    private ParticleSystem _objectShine;

    private Camera _camera;

    [SerializeField]
    private float _timeToFinishAnimation;

    [Header("FTUE Helpers")]
    [Tooltip("Gameobject shown along with the shine object for FTUE interactive points")]
    [SerializeField] private GameObject _shineObjectFtueHelper;

    /// <summary>
    /// When true, the shine stays hidden even for an active point inside the angle thresholds.
    /// </summary>
    [HideInInspector]
    public bool dontShowShine;
    
    public Renderer MeshRenderer => _meshRenderer;

    /// <summary>
    /// Determines if the shine is active in world space
    /// </summary>
    public bool IsShineActive => _objectShine != null && _objectShine.gameObject.activeInHierarchy;

    public float TimeToFinishAnimation => _timeToFinishAnimation;

    [Header("Step parameters")]
    public PuzzleState StateToChange = PuzzleState.None;
    
    [Header("Mecanim Animation parameters")]
    [SerializeField, Tooltip("When true tries to play an animation using a trigger called <stepName>")]
    private bool _playAnimation = true;

    [Header("Shine Threshold")] 
    [SerializeField, Tooltip("Mark this if you want the star to appear only in one side of the object")]
    private bool _useSideThreshold = true;
    [SerializeField, Range(0,180f), Tooltip("The Shine will be displayed when the Y angle between the camera forward and the object's forward is less than this value")]
    private float _minVerticalAngleThreshold = 90f;

    [SerializeField, Range(0,180f), Tooltip("The Shine will be displayed when the X angle between the camera forward and the object's forward is less than this value")]
    private float _minHorizontalAngleThreshold = 90f;

    /// <summary>
    /// Enum that identifies different hint state values
    /// </summary>
    public enum PuzzleState
    {
        /// <summary>
        /// Values 0..3 are used directly as indices into the puzzle's inspectStates.
        /// </summary>
        None=-1,
        State0=0,
        State1=1,
        State2=2,
        State3=3
    }
    
    /// <summary>
    /// Must run before Update or ManageInteractivity, because both rely on the camera and the
    /// cached components.
    /// </summary>
    public void Init(Camera camera)
    {
        _camera = camera;
        _objectCollider = GetComponentInChildren<Collider>(true);
        _objectShine = GetComponentInChildren<ParticleSystem>(true);   

        if (_shineObjectFtueHelper != null)
        {
            _shineObjectFtueHelper.SetActive(false);
        }
        
        if (_meshRenderer != null)
        {
            // A per-point instance, so fading it leaves other users of the material unchanged. The
            // tint starts with alpha 0.
            _meshRenderer.material = Instantiate(_meshRenderer.material);
            _meshRenderer.material.SetColor("_TintColor", new Color(1f,1f,1f,0f));
        }
    }
    
    protected void Update()
    {
        if (!IsPointActive)
        {
            return;
        }

        UpdateInteractivity();
    }
    
    /// <summary>
    /// A negative dot product means the two vectors point into opposite half-spaces, such as the
    /// camera forward facing the point's forward.
    /// </summary>
    public bool GetLookingObjectRightSide(Vector3 from, Vector3 to)
    {
        return Vector3.Dot(from, to) < 0;
    }

    /// <summary>
    /// Fetches if the point is in the display angle threshold, updating its shine particle visibility
    /// </summary>
    protected void UpdateInteractivity()
    {
        // The event is raised on every call, including every frame from Update, not only when the
        // value changes.
        var enableState = IsPointActive && isInAngleThreshold() && !dontShowShine;
        
        _objectShine.gameObject.SetActive(enableState);
        if (_shineObjectFtueHelper != null)
        {
            _shineObjectFtueHelper.SetActive(enableState);
        }
        
        if(OnInteractivityEnabledEvent != null)
            OnInteractivityEnabledEvent(enableState);
    }

    /// <summary>
    /// Determines the angle threshold in order to display the shine.
    /// </summary>
    /// <returns></returns>
    bool isInAngleThreshold()
    {
        var toCamera = _camera.transform.position - transform.position;
        // Any collider between the point and the camera hides the shine.
        if (Physics.Raycast(transform.position, toCamera, toCamera.magnitude))
        {
            return false;
        }
        
        // Euler X and Y near 0 or 360 mean a small angle. For example, with a threshold of 90, X =
        // 300 passes (300 ≥ 270) but X = 200 fails.
        var eulerAngles = Quaternion.FromToRotation(transform.forward, -_camera.transform.forward).eulerAngles;
        
        var yAngle = eulerAngles.x;
        var isInVerticalThreshold = yAngle <= _minVerticalAngleThreshold || yAngle >= 360.0f - _minVerticalAngleThreshold;
        
        var xAngle = eulerAngles.y;
        var isInSideOfVision = !_useSideThreshold || GetLookingObjectRightSide(_camera.transform.forward, transform.forward);
        var isInHorizontalThreshold = isInSideOfVision && (xAngle <= _minHorizontalAngleThreshold || xAngle >= 360.0f - _minHorizontalAngleThreshold);
        
        return isInVerticalThreshold && isInHorizontalThreshold;
    }
    
    public void ManageInteractivity(bool state)
    {
        IsPointActive = state && !_hasBeenExecuted;
	
        _objectCollider.enabled = IsPointActive;
        UpdateInteractivity();
    }

    public void MarkAsExecuted()
    {
        _hasBeenExecuted = true;
    }
    
    public bool PlayPoint(Animator animator, Action onPreAnimation)
    {
        // Returns false, and plays nothing, for an executed point or one whose shine is hidden.
        if (_hasBeenExecuted || !IsShineActive)
        {
            return false;
        }
        if (_playAnimation)
        {
            if(onPreAnimation != null)
            {
                onPreAnimation();
            }
            ExecuteAnimation(animator);   
        }
        if (_meshRenderer != null)
        {
            // Both fades take half the animation time; 2 seconds gives a 1 second fade to full
            // blend and full tint.
            _meshRenderer.material.DOFloat(1,"_Blend", _timeToFinishAnimation / 2f);
            _meshRenderer.material.DOFade(1,"_TintColor", _timeToFinishAnimation / 2f);
        }
        
        return true;
    }

    public void ExecuteAnimation(Animator animator)
    {
        if (!string.IsNullOrEmpty(stepName))
        {
            // The animator needs a trigger named exactly like stepName.
            animator.SetTrigger(stepName);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        
        if (_camera == null)
        {
            return;
        }
        
        // The gizmo line is cyan when the point is inside the thresholds and yellow otherwise; it
        // is drawn only after Init has set the camera.
        Gizmos.color = isInAngleThreshold() ? Color.cyan : Color.yellow;
        Gizmos.DrawLine(transform.position, _camera.transform.position);
    }
}
