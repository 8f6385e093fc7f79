/*
 * Holds the data for one scan target. Its type and clue position are serialized, while its found
 * state, on-screen RectTransform and clue ID exist only at runtime. Init creates a RectTransform
 * under the given parent at CluePosition, and CheckIfValidPhotoLocation then tests that position
 * against a photo rectangle. The element also keeps the clue and polaroid feedback attached to it,
 * and RemoveClueFeedback destroys the clue feedback's GameObject.
 */
using UnityEngine;

[System.Serializable]
public class ScanElement
{
    [System.NonSerialized]
    public MGScan.ScanElementState State = MGScan.ScanElementState.NotFound;
    public MGScan.ScanElementType Type = MGScan.ScanElementType.FalseLead;
    public Vector2 CluePosition;
    [System.NonSerialized]
    public RectTransform TransformObject;
    
    private ClueFeedback _foundClueFeedback;
    private PolaroidFeedback _takenPolaroidFeedback;

    [System.NonSerialized]
    public string ClueID;

    public void SetPolaroidFeedback(PolaroidFeedback feedback)
    {
        _takenPolaroidFeedback = feedback;
    }

    public PolaroidFeedback GetPolaroidFeedback()
    {
        return _takenPolaroidFeedback;
    }

    public void SetClueFeedback( ClueFeedback feedback )
    {
        ClueID = feedback.clueID;
        _foundClueFeedback = feedback;
    }

    public ClueFeedback GetClueFeedback()
    {
        return _foundClueFeedback;
    }

    public void RemoveClueFeedback()
    {
        if (_foundClueFeedback == null)
            return;

        MonoBehaviour.Destroy(_foundClueFeedback.gameObject);
        _foundClueFeedback = null;
    }

    public void Init( RectTransform parent )
    {
        GameObject cluePositionObj = new GameObject( "Clue: " + CluePosition, typeof( RectTransform ));
        // Init resets the found state, so calling it again starts the element as NotFound.
        State = MGScan.ScanElementState.NotFound;
        TransformObject = cluePositionObj.GetComponent<RectTransform>();
        // With anchors and pivot at the parent's bottom-left, anchoredPosition equals CluePosition
        // measured from that corner.
        TransformObject.anchorMax = Vector2.zero;
        TransformObject.anchorMin = Vector2.zero;
        TransformObject.pivot = new Vector2( 0, 0 );
        TransformObject.parent = parent;

        TransformObject.anchoredPosition = CluePosition;
        TransformObject.localScale = Vector3.one;
        // Zeroing local z keeps the marker in the parent's plane.
        TransformObject.localPosition = new Vector3( TransformObject.localPosition.x, TransformObject.localPosition.y, 0 );
    }

    public bool CheckIfValidPhotoLocation( Camera gameCamera, Rect photoRect )
    {
        bool retVal = false;
        // A NotFound element can never count as photographed.
        if ( State == MGScan.ScanElementState.NotFound )
            return retVal;

        // photoRect must be in the same bottom-left-based parent space as anchoredPosition for
        // this test to mean anything.
        retVal = photoRect.Contains( TransformObject.anchoredPosition );
        return retVal;
    }
}
