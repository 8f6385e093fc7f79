// Stand-in for the Unity engine: UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text); they hold values, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Material _material;

        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;

        /// <summary>The material set, else this graphic's own default UI material (made on first use).</summary>
        public virtual Material material
        {
            get { if (_material == null) _material = new Material(Shader.Find("UI/Default")); return _material; }
            set { _material = value; }
        }

        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float _fillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }

        public override Texture mainTexture { get { return sprite != null ? sprite.texture : null; } }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            if (sprite == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture { get { return texture; } }

        public override void SetNativeSize()
        {
            if (texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // The size is not rounded here, while Unity rounds each side to whole pixels. For
            // example, a width of 100 with a uvRect width of 0.333 gives 33.3 here and 33 in
            // Unity.
            rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        string _text = string.Empty;

        public virtual string text { get { return _text; } set { _text = value ?? string.Empty; } }
    }
}
