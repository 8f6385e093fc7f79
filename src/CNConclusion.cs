/*
 * A conclusion node that exposes its serialized background, clue icon and entry key to the
 * conclusion window, and opens that window with itself as origin when clicked.
 */
using SaveSystem;
using SceneManagement;
using UnityEngine;

public class CNConclusion : CaseNode
{
    [Header("Conclusion Properties")]
    [SerializeField]
    private Sprite _background;
    [SerializeField]
    private Sprite _clueIcon;
    [SerializeField]
    private string _entryKey;

    public Sprite Background { get { return _background; } }
    public Sprite ClueIcon{ get { return _clueIcon; } }
    public string EntryKey{ get { return _entryKey; } }


    protected override void ClickNode ()
    {

        CaseWindowSceneModel model = new CaseWindowSceneModel(SceneIndexEnum.ConclusionWindow);
        model.origin = this;

        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.ConclusionWindow, model, false, false, true);

    }
}
