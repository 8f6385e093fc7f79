/*
 * Paints black brush stamps into a white mask texture that is bound to a material's _maskTexture
 * property. Init must run before any painting: it copies the brush pixels and sizes the mask from
 * the material's _mainTexture, divided by maskDownScale. For example, 1024x512 with scale 2 gives
 * 512x256. Subclasses pass normalized texture coordinates to paintInPos.
 */
using UnityEngine;

public class AutopsyPaintBase : AutopsyActionBase
{
    [Header("Paint Properties")]
    public MeshRenderer meshRenderer;
    public int materialToUse;
    public int          maskDownScale = 2;
    public Texture2D    brushTexture;

    Vector2    _lastTexturePos;
    int        _framesFromLastPaint, _framesToNotPaint;
    protected Texture2D  _maskTexture;

    Color[] _brushPixels, _maskPixels;
    int     _brushWidth, _maskWidth;
    float[] _maskAlphas;

    public override void Init(AutopsyController controller)
    {
        base.Init(controller);

        _brushPixels   = brushTexture.GetPixels();
        _brushWidth    = brushTexture.width;

        Texture2D originalMask = meshRenderer.materials[materialToUse].GetTexture("_mainTexture") as Texture2D;

        // Integer division: an odd source size loses its remainder pixel.
        _maskTexture = new Texture2D(originalMask.width / maskDownScale, originalMask.height / maskDownScale);
        for (int y = 0; y < _maskTexture.height; y++)
        {
            for (int x = 0; x < _maskTexture.width; x++)
            {
                _maskTexture.SetPixel(x, y, Color.white);
            }
        }

        // Read after filling, so the pixel buffer starts all white; the alpha buffer starts at
        // zero.
        _maskPixels = _maskTexture.GetPixels();
        _maskWidth = _maskTexture.width;
        _maskAlphas = new float[_maskPixels.Length];

        _maskTexture.Apply();

        meshRenderer.materials[materialToUse].SetTexture("_maskTexture", _maskTexture);
    }

    protected void paintInPos(Vector2 texturePos)
    {
        tryPaintColorWithBrush(texturePos, Color.black, _maskPixels, _brushPixels, _brushWidth, _maskWidth, _maskAlphas);
    }

    protected void tryPaintColorWithBrush(Vector2 texturePos, Color colorToPaint, Color[] texPixels, Color[] brushPixels, int brushWidth, int texWidth, float[] _maskAlphas)
    {
        // Converts 0–1 coordinates to mask pixels; (0.5, 0.25) on a 512x256 mask becomes (256,
        // 64).
        texturePos.x *= _maskTexture.width;
        texturePos.y *= _maskTexture.height;

        // A position equal to the last stamp is skipped; otherwise a stamp happens once the frame
        // counter has reached _framesToNotPaint.
        if (_lastTexturePos != texturePos)
        {
            if (_framesFromLastPaint >= _framesToNotPaint)
            {
                PaintColorWithBrush(texturePos, colorToPaint, texPixels, brushPixels, brushWidth, texWidth, _maskAlphas);
            }
            else
            {
                _framesFromLastPaint++;
            }
        }
    }

    /// <summary>
    /// Records the position, stamps the brush through TextureDraw, uploads the mask with Apply and
    /// binds it again, then resets the skip counter.
    /// </summary>
    protected virtual void PaintColorWithBrush(Vector2 texturePosScreen, Color colorToPaint, Color[] texPixels, Color[] brushPixels, int brushWidth, int texWidth, float[] _maskAlphas)
    {
        _lastTexturePos = texturePosScreen;
        TextureDraw.drawColorInPosWithBrushColors(_maskTexture, (int)texturePosScreen.x, (int)texturePosScreen.y, texPixels, brushPixels, colorToPaint, brushWidth, texWidth, _maskAlphas);

        _maskTexture.Apply();
        meshRenderer.materials[materialToUse].SetTexture("_maskTexture", _maskTexture);

        _framesFromLastPaint = 0;
    }
}
