    /*
     * Shows and hides the on-screen helper for the reveal minigame's Dust tool as a singleton.
     * MGReveal shows it through ShowHelper after an idle timer and hides it through HideAllHelpers
     * on each press. Only the Dust tool has a visual helper: ShowHelper ignores Photo, and
     * switching to Photo hides the dust helper. The FTUE flag adds an extra first-time helper to
     * the same display.
     */
    using UnityEngine;

    public class RevealHelperLogic : Singleton<RevealHelperLogic>
    {
        [Header("Reveal Brush Helpers")]
        [SerializeField]
        private GameObject _revealBrushHelperParent;
        [SerializeField]
        private RectTransform[] _revealBrushHelpers;
        [SerializeField]
        private GameObject _ftueRevealBrushHelper;

        private MGReveal _revealController;
        private bool _mustShowFtueHelper;
        public bool MustShowFtueHelper
        {
            get { return _mustShowFtueHelper; }
            set { _mustShowFtueHelper = value; }
        }
        
        public void InitializeHelper(MGReveal controller)
        {
            _revealController = controller;
        }

        public void OnToolChanged(MGReveal.RevealTool toolSelected)
        {
            switch (toolSelected)
            {
                case MGReveal.RevealTool.Dust:
                    break;
                case MGReveal.RevealTool.Photo:
                    HideDustHelper();
                    break;
            }
        }
        
        public void ShowHelper(MGReveal.RevealTool toolSelected)
        {
            switch (toolSelected)
            {
                case MGReveal.RevealTool.Dust:
                    DisplayDustHelper();
                    break;
                case MGReveal.RevealTool.Photo:
                    break;
            }
        }

        private void DisplayDustHelper()
        {
            if (_mustShowFtueHelper)
            {
                _ftueRevealBrushHelper.SetActive(true);
            }
            
            // Only the first entry of _revealBrushHelpers is used, so the array needs at least one
            // element. It is reset to its anchor origin each time it is shown.
            _revealBrushHelpers[0].anchoredPosition = Vector3.zero;
            _revealBrushHelpers[0].gameObject.SetActive(true);
            _revealBrushHelperParent.SetActive(true);
        }
        
        public void HideAllHelpers()
        {
            HideDustHelper();
        }
        
        private void HideDustHelper()
        {
            // Only the parent is deactivated; the child helper and the FTUE object keep their own
            // active flags for the next display.
            _revealBrushHelperParent.SetActive(false);
        }
    }
