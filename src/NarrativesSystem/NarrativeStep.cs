/*
 * Serializable data for one dialogue step: speaker, emotion, localization key, clue list and
 * helper object names. GetTranslatedText resolves the key, with the key itself as fallback, and
 * fills the placeholders using the player profile and current case info, or fixed placeholder
 * words when called from the editor.
 */
using System.Collections.Generic;
using ApplangaSDK.Unity;
using UnityEngine;

namespace NarrativesSystem
{
    [System.Serializable]
    public class NarrativeStep
    {
        public ECharactersList Character;
        public EEmotionsList Emotion;

        [TextArea]
        public string DialogKey;

        public List<NarrativeClueElement> Clues;
        public List<string> DialogHelpers = new List<string>();

        public string GetTranslatedText(bool fromEditor = false)
        {
            string dialog = Applanga.GetString(DialogKey, DialogKey);

            // The editor path avoids the PlayerProfile and AssignmentCaseManager singletons
            // entirely.
            return NarrativeTextPrinter.InsertConsultantInfo(dialog, fromEditor ? "PLAYER" : Singleton<PlayerProfile>.Instance.PlayerName,
                fromEditor ? null : Singleton<AssignmentCaseManager>.Instance.CurrentConsultantInfo, fromEditor);
        }
    }
}
