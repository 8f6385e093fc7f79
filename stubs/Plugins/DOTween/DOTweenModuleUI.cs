// Replacement for DOTween (DG.Tweening): the UI shortcut tweens (RectTransform, Graphic, Image, Text, CanvasGroup).
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        #region RectTransform

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, () => target.anchoredPosition, v => target.anchoredPosition = Lerp.Snap(v, snapping),
                endValue, duration, Lerp.V2, Lerp.V2Distance);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, () => target.anchoredPosition.x, v =>
            {
                Vector2 anchored = target.anchoredPosition;
                anchored.x = Lerp.Snap(v, snapping);
                target.anchoredPosition = anchored;
            }, endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, () => target.anchoredPosition3D, v => target.anchoredPosition3D = Lerp.Snap(v, snapping),
                endValue, duration, Lerp.V3, Lerp.V3Distance);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.Shortcut(target, () => target.sizeDelta, v => target.sizeDelta = Lerp.Snap(v, snapping),
                endValue, duration, Lerp.V2, Lerp.V2Distance);
        }

        #endregion

        #region Graphic, Image, CanvasGroup

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Shortcut(target, () => target.color, v => target.color = v,
                endValue, duration, Lerp.Col, Lerp.ColDistance);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Shortcut(target, () => target.color.a, v =>
            {
                Color c = target.color;
                c.a = v;
                target.color = c;
            }, endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1f) endValue = 1f;
            else if (endValue < 0f) endValue = 0f;
            return DOTween.Shortcut(target, () => target.fillAmount, v => target.fillAmount = v,
                endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Shortcut(target, () => target.alpha, v => target.alpha = v,
                endValue, duration, Lerp.Float, Lerp.FloatDistance);
        }

        #endregion

        #region Text

        /// <summary>
        /// Writes <paramref name="endValue"/> over the current text a character at a time. Speed-based,
        /// the duration is characters a second. Rich-text tags count as no characters.
        /// </summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true)
        {
            // No scramble mode here, unlike DOTween's DOText, which also takes a ScrambleMode and
            // scramble characters.
            string end = endValue ?? string.Empty;
            return DOTween.Shortcut(target, () => target.text ?? string.Empty, v => target.text = v, end, duration,
                (start, finish, p) => TypeOver(start, finish, p, richTextEnabled),
                (start, finish) => VisibleLength(finish, richTextEnabled));
        }

        static string TypeOver(string start, string end, float progress, bool richText)
        {
            if (progress >= 1f)
            {
                return end;
            }

            int visible = (int)System.Math.Round(VisibleLength(end, richText) * Mathf.Clamp01(progress));
            StringBuilder written = new StringBuilder();
            int shown = 0;
            int i = 0;
            while (i < end.Length && shown < visible)
            {
                int tagEnd = richText && end[i] == '<' ? end.IndexOf('>', i) : -1;
                if (tagEnd > i)
                {
                    written.Append(end, i, tagEnd - i + 1);
                    i = tagEnd + 1;
                    continue;
                }
                written.Append(end[i]);
                shown++;
                i++;
            }

            if (start.Length > written.Length)
            {
                written.Append(start, written.Length, start.Length - written.Length);
            }
            return written.ToString();
        }

        static int VisibleLength(string text, bool richText)
        {
            if (!richText)
            {
                return text.Length;
            }

            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int tagEnd = text[i] == '<' ? text.IndexOf('>', i) : -1;
                if (tagEnd > i)
                {
                    i = tagEnd;
                    continue;
                }
                count++;
            }
            return count;
        }

        #endregion
    }
}
