/*
 * Scrolls a UI Image's texture by setting its material offset each frame to elapsed time times
 * per-axis speeds. Awake gives the image its own material copy, so other images sharing the
 * original stay still; if the named texture is absent, Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;


public class TextureUVShifting : MonoBehaviour
{
    #region Field

    [SerializeField]
    private Image _targetImage;

    private bool _isInitialzed;

    [SerializeField]
    private string _targetTextureName = "_MainTex";
    
    [SerializeField]
    private float _shiftingSpeedX = 0.1f;

    [SerializeField]
    private float _shiftingSpeedY = 0.1f;

    private Material _material;

    #endregion
    
    private void Awake()
    {
        if (_targetImage != null && _targetImage.material.GetTexture(_targetTextureName) != null)
        {
            _isInitialzed = true;
            _material = new Material(_targetImage.material);
            _targetImage.material = _material;
        }
    }
    
    private void Update()
    {
        if (_isInitialzed)
        {
            // Offset grows with Time.time, e.g. speed 0.1 after 25 seconds gives 2.5.
            var x = Time.time * _shiftingSpeedX;
            var y = Time.time * _shiftingSpeedY;
            _material.SetTextureOffset(_targetTextureName, new Vector2(x, y));
        }
    }
}
