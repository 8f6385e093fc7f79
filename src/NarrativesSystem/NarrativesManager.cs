/*
 * Loads narrative JSON files from Resources, caches the parsed configs and runs one narrative at a
 * time. StartNarrative builds a scene model and loads the background scene. The model's
 * OnInitialize, fired by the scene controller after loading, waits until any previous narrative is
 * cleared, stores the new one and shows its first step. PlayNextStep is called by button clicks or
 * the timer coroutine, and past the last step FinishNarrative plays the end animation, runs
 * OnComplete, closes the scene and clears the state. The scene controller is fetched lazily as the
 * last controller on screen.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using SceneManagement;
using Newtonsoft.Json;

namespace NarrativesSystem
{
    public class NarrativesManager : Singleton<NarrativesManager>
    {
        public CharactersDatabase MainDatabase;

        /// <summary>
        /// Parsed configs by name, filled lazily by GetNarrativeConfig.
        /// </summary>
        Dictionary<string, NarrativeConfig> NarrativesList;
        /// <summary>
        /// Raw JSON assets by file name, filled once by LoadNarrativeNames.
        /// </summary>
        Dictionary<string, TextAsset> NarrativesTextAsset = new Dictionary<string, TextAsset>();

        private NarrativeConfig _currentNarrative;
        private SceneModel _currentNarrativeModel;
        private int _currentIndex;
        private NarrativeSceneController _narrativeController;
        private bool _narrativeNamesLoaded;
        /// <summary>
        /// Seconds between automatic steps. Zero or less disables auto-advance.
        /// </summary>
        private float _currentTimer = -1;

        [SerializeField, Tooltip("Length of the text slide animation, if 0 or less then skip animation")]
        private float _textAnimLength;
        [SerializeField, Tooltip("The time before the animation for the text gets played")]
        private float _waitTimeTextAnim = 1f;

        public float TextAnimLenght
        {
            get { return _textAnimLength; }
        }

        public float WaitTimeTextAnim
        {
            get { return _waitTimeTextAnim; }
        }

        public bool IsShowingNarrative()
        {
            return _currentNarrative != null;
        }
        
        public string CurrentNarrativeID { get; private set; }

        private void Start()
        {
            NarrativesList = new Dictionary<string, NarrativeConfig>();
        }

        public void LoadNarrativeNames()
        {
            UnityEngine.Object[] narratives = Resources.LoadAll("NarrativeFiles");

            foreach (TextAsset narrative in narratives)
            {
                try
                {
                    // Add throws on a duplicate name, and the exception is swallowed, so the first
                    // asset with a given name wins.
                    NarrativesTextAsset.Add(narrative.name, narrative);
                }
                catch (Exception)
                {
                }
            }

            _narrativeNamesLoaded = true;
        }

        public void StartNarrative(NarrativeConfig config, float timer = -1, bool additive = true,
            Action onInitialize = null, bool waitForNewNarrativeBeforeClosing = false)
        {
            SceneModel prevModel = null;
            if (waitForNewNarrativeBeforeClosing)
            {
                // When waiting, the old scene is closed only once the new one has initialized.
                prevModel = _currentNarrativeModel;
            }

            var model = new NarrativeSceneModel(config);
            model.sceneIndex = config.BackgroundScene;
            model.OnInitialize = onInitialize;

            if (_currentNarrative != null)
            {
                // Stopping by name works because both coroutines are always started by name.
                StopCoroutine("ScheduleSteps");
                StopCoroutine("FinishSequence");

                if (!waitForNewNarrativeBeforeClosing)
                {
                    Singleton<SceneTransitionManager>.Instance.CloseAdditiveSceneBySceneModel(_currentNarrativeModel);
                }
            }

            // A config without steps opens no scene and only runs its completion coroutine.
            if (config.Steps == null)
            {
                if (config.OnComplete != null)
                    StartCoroutine(config.OnComplete());
                return;
            }

            // This handler is appended after the caller's onInitialize, so the caller's callback
            // runs first.
            model.OnInitialize += () =>
            {
                if (waitForNewNarrativeBeforeClosing)
                {
                    Singleton<SceneTransitionManager>.Instance.CloseAdditiveSceneBySceneModel(prevModel);
                }

                StartCoroutine(WaitForPreviousNarrativeToClose(config, timer, model));
            };

            if (additive)
            {
                Singleton<SceneTransitionManager>.Instance.AddScene(config.BackgroundScene, model, false, false, true);
            }
            else
            {
                Singleton<SceneTransitionManager>.Instance.LoadScene(config.BackgroundScene, model);
            }
        }

        private IEnumerator WaitForPreviousNarrativeToClose(NarrativeConfig config, float timer, NarrativeSceneModel model)
        {
            // Holds until FinishSequence, or the old controller's OnDispose through
            // ClearCurrentNarrative, clears the current narrative.
            while (_currentNarrative != null)
            {
                yield return null;
            }

            _currentNarrative = config;
            _currentNarrativeModel = model;
            _currentIndex = 0;
            _currentTimer = timer;
            // Reset so the first ShowStep fetches the controller of the newly loaded scene.
            _narrativeController = null;

            PlayNextStep();
        }

        IEnumerator ScheduleSteps()
        {
            yield return new WaitForSeconds(_currentTimer);

            Singleton<NarrativesManager>.Instance.PlayNextStep();
        }

        public void PlayNextStep()
        {
            // With three steps, calls at index 0, 1 and 2 show them (isLast is true at 2). The
            // fourth call finishes the narrative.
            if (_currentIndex >= _currentNarrative.Steps.Count)
            {
                FinishNarrative();
                return;
            }

            // Restarting on every step makes the timer count from the latest step, even when the
            // player advanced it by hand.
            if (_currentTimer > 0)
            {
                StopCoroutine("ScheduleSteps");
                StartCoroutine("ScheduleSteps");
            }

            NarrativeStep step = _currentNarrative.Steps[_currentIndex];
            ShowStep(step, (_currentIndex == _currentNarrative.Steps.Count - 1));
            _currentIndex++;
        }

        public bool IsLastStep(NarrativeStep step)
        {
            // Compares references, so a step counts as last only if it is the same object as the
            // final entry.
            return step == _currentNarrative.Steps[_currentNarrative.Steps.Count - 1];
        }

        public void FinishNarrative()
        {
            StopCoroutine("ScheduleSteps");
            StartCoroutine("FinishSequence");
        }

        public void ClearCurrentNarrative()
        {
            _currentNarrative = null;
            _currentNarrativeModel = null;
        }

        IEnumerator FinishSequence()
        {
            if (_narrativeController == null)
            {
                _narrativeController =
                    Singleton<SceneTransitionManager>.Instance.GetLastSceneControllerOnScreen() as
                        NarrativeSceneController;
            }

            // The end animation plays before OnComplete, and the scene is closed only after both
            // finish.
            yield return _narrativeController.PlayEndAnimation();

            if (_currentNarrative.OnComplete != null)
            {
                yield return _currentNarrative.OnComplete();
            }
            else
            {
                yield return null;
            }

            Singleton<SceneTransitionManager>.Instance.CloseAdditiveSceneBySceneModel(_currentNarrativeModel);
            _currentNarrative = null;
            _currentNarrativeModel = null;
        }

        void ShowStep(NarrativeStep step, bool isLast)
        {
            if (_narrativeController == null)
            {
                _narrativeController =
                    Singleton<SceneTransitionManager>.Instance.GetLastSceneControllerOnScreen() as
                        NarrativeSceneController;
            }
            _narrativeController.ShowStep(step, isLast);
        }

        public NarrativeConfig GetNarrativeConfig(string narrativeName, UnityEngine.Object classObject = null)
        {
            if (!_narrativeNamesLoaded)
            {
                this.LoadNarrativeNames();
            }

            if (!NarrativesTextAsset.ContainsKey(narrativeName))
            {
                // An unknown name is logged to Crashlytics and answered with a new empty config
                // that is not cached.
                string crashlyticsMessage = string.Empty;
                if (classObject != null)
                    crashlyticsMessage = "Narrative not found: " + narrativeName + " in call from class " + classObject.GetType();
                else
                    crashlyticsMessage = "Narrative not found: " + narrativeName;

                Crashlytics.Log(crashlyticsMessage);

                NarrativeConfig emptyConfig = new NarrativeConfig();
                return emptyConfig;
            }

            if (!NarrativesList.ContainsKey(narrativeName))
            {
                try
                {
                    NarrativesList.Add(narrativeName, JsonConvert.DeserializeObject<NarrativeConfig>(NarrativesTextAsset[narrativeName].text));
                }
                catch (Exception)
                {
                }
            }

            // Recorded before returning, so crash reports show the last narrative requested.
            Crashlytics.SetKeyValue("last_Narrative_Requested", narrativeName);

            // Set on every successful lookup, not only when a narrative starts. SkipAllNarrative
            // reports this value.
            CurrentNarrativeID = narrativeName;
            return NarrativesList[narrativeName];
        }
    }
}
