/*
 * Runs a two-phase wound step on a mesh. In the cut phase, scalpel presses pull nearby vertices
 * toward the matching vertices of cutMeshFilter and paint at the hit UV. In the retract phase, a
 * pinch gesture blends the vertices toward retractMeshFilter. Each phase starts by recording, for
 * each differing vertex, its start position and offset in _blendVertex. Updates then write
 * interpolated positions into _meshVertices and push them to the live mesh. Either phase may be
 * absent, finishing the last one ends the autopsy part through the controller, and sound and tool
 * choice follow the current state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AutopsyCutRetract : AutopsyPaintBase, IAutopsyInfo
{
    [Header("Meshes Properties")]
    public MeshFilter myMeshFilter;
    public MeshFilter cutMeshFilter;
    public MeshFilter retractMeshFilter;

    [Header("Narratives")]
    public string guideNarrative;

    [Header("Previous Step Objects")]
    public Material cutMaterial;

    [Header("Cut Properties")]
    public float brushSize = 0.02f;
    public float tweenSpeed = 4f;
    /// <summary>
    /// A vertex counts toward wound completion once its target blend value first reaches this
    /// fraction.
    /// </summary>
    public float vertexMoveCompletionValue = 0.7f;
    /// <summary>
    /// Fraction of blend vertices that must reach vertexMoveCompletionValue before the cut
    /// completes and every vertex is sent to its full target.
    /// </summary>
    public float woundCompletionToFinish = 0.8f;

    [Header("Retract Properties")]
    public float retractThreshold = 0.5f;
    /// <summary>
    /// Fraction of the screen height that pinch movement must add up to for a full retract; for
    /// example, 0.3 on a 1000-pixel-high screen gives 300.
    /// </summary>
    public float _retractSizeOfTheHeight = 0.3f;
    /// <summary>
    /// Seconds without a pinch before completion starts drifting.
    /// </summary>
    public float _retractBreathTime = 0.5f;
    /// <summary>
    /// Drift speed in completion per second.
    /// </summary>
    public float _retractBackSpeed = 1f;

    [Header("Helper Objects")]
    public GameObject[] helperPosition;
    /// <summary>
    /// With exactly two helpers, the straight line between them is sampled into this many points;
    /// with more helpers, each one gives a single point.
    /// </summary>
    public int pointsRectCut = 5;
    public bool showFtueHand = false;

    /// <summary>
    /// Working copy of the mesh vertices that both phases write into before updateVisualMesh pushes
    /// it to _myMesh.
    /// </summary>
    private Vector3[] _meshVertices = null;
    private Mesh _myMesh = null;
    /// <summary>
    /// Number of blend vertices whose target has crossed vertexMoveCompletionValue in the cut
    /// phase.
    /// </summary>
    private float _completedVertexNumber = 0;
    /// <summary>
    /// In the cut phase this is the fraction of counted vertices; in the retract phase it is the
    /// blend fraction from 0 to 1.
    /// </summary>
    private float _currentCompletition = 0;
	/// <summary>
	/// Max means no active phase, so the first changeToState has no sound to stop.
	/// </summary>
	private BlendMeshState _currentState = BlendMeshState.Max;

    private float _retractFullSize = 0f;

    /// <summary>
    /// Pinch movement added up during the retract phase; it is reset when retract starts.
    /// </summary>
    private float _deltaMove = 0f;
    /// <summary>
    /// Seconds since the last pinch.
    /// </summary>
    private float _deltaMoveTimer = 0f;

	/// <summary>
	/// Set once the cut reaches woundCompletionToFinish; _completeAnimFinished then makes the
	/// follow-up run once.
	/// </summary>
	private bool _completedState = false;
    private bool _completeAnimFinished = false;

    /// <summary>
    /// Sound for each phase, indexed by BlendMeshState: Cut at 0 and Retract at 1.
    /// </summary>
    private SfxHelper.SfxType[] _sfxEvents = new SfxHelper.SfxType[2];

    //This step is a blending of meshes, this list will hold information of which
    //vertexes will have to move, same as the number of the vertex, the start position
    //the final position, and how far it has processed
    private List<MoveVertex> _blendVertex = new List<MoveVertex>();

    public override void AwakeActions()
    {
		base.AwakeActions();
        // The tools offered match the phases that have a target mesh: the scalpel for cut and the
        // retractor for retract.
        _toolsToUse = new List<AutopsyTools>();
        if (cutMeshFilter != null)
        {
            _toolsToUse.Add(AutopsyTools.Scarpel);
        }
        if (retractMeshFilter != null)
        {
            _toolsToUse.Add(AutopsyTools.Retractor);
        }
    }
	public override void Init(AutopsyController controller)
    {
        base.Init(controller);
        _type = AutopsyActionType.Cut;
        // The live mesh that both phases deform.
        _myMesh = myMeshFilter.mesh;
        // Pixel distance of pinch movement needed for a full retract.
        _retractFullSize = _retractSizeOfTheHeight * Screen.height;

        // Starts with cut when a cut mesh exists; otherwise it starts with retract, which then
        // needs retractMeshFilter to be set.
        if (cutMeshFilter != null)
        {
            changeToState(BlendMeshState.Cut);
        }
        else
        {
            changeToState(BlendMeshState.Retract);
        }
        // These slots are filled after the first state change, and leaving Max reads no slot.
        _sfxEvents[0] = SfxHelper.SfxType.Scarpel;
        _sfxEvents[1] = SfxHelper.SfxType.Retractor;
    }

    public override void StartRoutineFromPreviousPart()
    {
        // Runs from base.Init before the rest of Init, and skips when there is no cut material or
        // the previous part supplied no mask.
        if (cutMaterial == null || _controller.PartMaskTexture == null)
        {
            return;
        }
        // First pass: the current material is rendered over its own main texture and read back as
        // a new RGB texture, baking its present output.
        Texture2D originalTexture = meshRenderer.materials[materialToUse].GetTexture("_mainTexture") as Texture2D;
        RenderTexture rTexture = new RenderTexture(originalTexture.width, originalTexture.height, 24, RenderTextureFormat.ARGB32);
        Graphics.SetRenderTarget(rTexture);
        GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
        Graphics.Blit(originalTexture, rTexture, meshRenderer.materials[materialToUse]);
        Texture2D newMainTexture = new Texture2D(originalTexture.width, originalTexture.height, TextureFormat.RGB24, false);
        RenderTexture.active = rTexture;
        newMainTexture.ReadPixels(new Rect(0, 0, rTexture.width, rTexture.height), 0, 0);
        newMainTexture.Apply();



        // Second pass: the cut material's texture is rendered through the previous part's mask on
        // the same render target, which is still active for the second ReadPixels.
        Texture2D secondaryTexture = cutMaterial.GetTexture("_mainTexture") as Texture2D;
        cutMaterial.SetTexture("_maskTexture", _controller.PartMaskTexture);
        Graphics.SetRenderTarget(rTexture);
        GL.Clear(true, true, new Color(0f, 0f, 0f, 0f));
        Graphics.Blit(secondaryTexture, rTexture, cutMaterial);
        Texture2D endTexture = new Texture2D(originalTexture.width, originalTexture.height, TextureFormat.RGB24, false);
        endTexture.ReadPixels(new Rect(0, 0, rTexture.width, rTexture.height), 0, 0);
        endTexture.Apply();
        // The temporary render target is released only after both read-backs.
        RenderTexture.active = null;
        rTexture.Release();
        Destroy(rTexture);
        // The material now shows the baked texture, with the masked cut texture as its secondary
        // texture.
        meshRenderer.materials[materialToUse].SetTexture("_mainTexture", newMainTexture);
        meshRenderer.materials[materialToUse].SetTexture("_secondaryTexture", endTexture);

    }

    private void changeToState(BlendMeshState state)
    {
        // Stops the sound of the phase being left, then resets the completion flags and rebuilds
        // the blend list for the new phase.
        endState(_currentState);
        _currentState = state;
        startState(_currentState);
    }

	private void endState(BlendMeshState state)
	{
		// Max has no slot in _sfxEvents, so it must not be used as an index.
		if(state != BlendMeshState.Max)
		{
			SfxHelper.StopSfx(_sfxEvents[(int)_currentState]);
		}
	}

    private void startState(BlendMeshState state)
	{
        // Reset so that each phase runs its own completion handling.
        _completedState = false;
        _completeAnimFinished = false;
		switch(state)
		{
			case BlendMeshState.Cut:
                // Cut blends from the live mesh's current shape toward the cut mesh.
                separateBlendMeshVertex(myMeshFilter.mesh, cutMeshFilter.mesh);     
				_completedVertexNumber = 0;
				_currentCompletition = 0;
                _controller.setCorrectTool(AutopsyTools.Scarpel);
                break;
			case BlendMeshState.Retract:
				// Retract starts from the cut mesh shape, or from myMesh when there is no cut mesh,
				// which replaces whatever the vertices currently hold.
				separateBlendMeshVertex(cutMeshFilter != null ? cutMeshFilter.mesh : myMeshFilter.mesh, retractMeshFilter.mesh);
				_currentCompletition = 0;
				_deltaMove = 0;
                _controller.setCorrectTool(AutopsyTools.Retractor);
                break;
		}
	}

//this function will go through every vertex of one mesh and get the vertex of the other
//it will only process the vertexes that are different in this step
//every vertex with information of the process will be put on a list
// can't blend meshes with different topology and number of vertexes
    private void separateBlendMeshVertex(Mesh startMesh, Mesh targetMesh)
    {
        // On a vertex count mismatch this returns before clearing, so the previous blend list and
        // vertex array stay as they were.
        if (startMesh.vertices.Length != targetMesh.vertices.Length)
        {
            return;
        }
        _blendVertex.Clear();
        Vector3[] startMeshVertex = startMesh.vertices;
        Vector3[] targetMeshVertex = targetMesh.vertices;
        for(int i = 0; i < startMeshVertex.Length; i++)
        {
            // Identical vertices are left out, so later loops touch only the vertices that differ.
            if(startMeshVertex[i] != targetMeshVertex[i])
            {
                MoveVertex mV = new MoveVertex();
                mV.vertexNumber = i;
                mV.startPos = startMeshVertex[i];
                // Stored as an offset, so a vertex at blend t sits at startPos + deltaPos * t; for
                // example, t = 0.5 is the midpoint.
                mV.deltaPos = (targetMeshVertex[i] - startMeshVertex[i]);
                mV.deltaValue = 0f;
                mV.currentDelta = 0f;
                _blendVertex.Add(mV);
            }
        }
        // The working array starts at the start mesh shape and is shown at once.
        _meshVertices = startMesh.vertices;
        updateVisualMesh();
    }

    public override void InternalUpdate(float dt)
    {
        // Each phase advances only while the matching tool is current; Max does nothing.
        switch (_currentState)
        {
            case BlendMeshState.Cut:
                if(_controller.CurrentTool != AutopsyTools.Scarpel)
                {
                    return;
                }
                updateCut(dt);
                break;
            case BlendMeshState.Retract:
                if (_controller.CurrentTool != AutopsyTools.Retractor)
                {
                    return;
                }
                updateRetract(dt);
                break;
        }
    }

    private void updateCut(float dt)
    {
        bool modifiedMesh = false;
        //loops through every vertex in the blend list that had information of difference on the previous process(startMesh)
        //and target mesh
        for(int i = 0; i < _blendVertex.Count; i++)
        {
            MoveVertex blendV = _blendVertex[i];
            //only if the vertex has to be moved we will process it
            if(blendV.currentDelta != blendV.deltaValue)
            {
                modifiedMesh = true;
                // Eases currentDelta toward its target by a share of the remaining gap each frame;
                // for example, a gap of 0.5 with tweenSpeed 4 and dt 0.02 adds 0.04. Gaps of 0.01
                // or less, including negative gaps after an overshoot, snap to the target.
                float delta = blendV.deltaValue - blendV.currentDelta;
                if(delta <= 0.01f)
                {
                    blendV.currentDelta = blendV.deltaValue;
                }
                else
                {
                    blendV.currentDelta += delta * tweenSpeed * dt;
                }
                _meshVertices[blendV.vertexNumber] = blendV.startPos + (blendV.deltaPos * blendV.currentDelta) ;
            }
        }
        // Completion handling waits until no vertex moved this frame, so the full-open animation
        // finishes first.
        if (modifiedMesh)
        {
            updateVisualMesh();
            return;
        }
        if (_completedState && !_completeAnimFinished)
        {
            _completeAnimFinished = true;
            if (retractMeshFilter != null)
            {
                // With a retract mesh, the narrative transition runs before the retract phase
                // starts.
                StartCoroutine(StartRetract());
            }
            else
            {
                changeToState(BlendMeshState.Max);
                _controller.ToggleHelpers(false);
                _controller.EndAutopsyPart();
            }
        }
    }

    public IEnumerator StartRetract()
    {
        // Sets the correct tool to Max during the transition. The game is paused until the
        // narrative system stops showing a narrative, and then the guide narrative plays and
        // retract begins.
        _controller.setCorrectTool(AutopsyTools.Max);
        Singleton<NarrativesSystem.NarrativesManager>.Instance.FinishNarrative();
        Singleton<MGController>.Instance.RequestPauseGame();
        while (Singleton<NarrativesSystem.NarrativesManager>.Instance.IsShowingNarrative())
        {
            yield return null;
        }
        Singleton<MGController>.Instance.RequestResumeGame();
        _controller.playNarrative(guideNarrative);
        changeToState(BlendMeshState.Retract);
        yield break;
    }

    private void updateRetract(float dt)
    {
        //if there is a pinch gesture we add it to the total move
        float zoomDelta = 0f;
        if(Singleton<InputSystem.InputManager>.Instance.CheckPinchZoom(out zoomDelta))
        {
            //we use a negative value cause zooming out is equal to dragging up
            _deltaMove += -zoomDelta;
            // A pinch restarts the idle timer.
            _deltaMoveTimer = 0f;
        }
        else
        {
            _deltaMoveTimer += dt;
        }
        if(_deltaMoveTimer >= _retractBreathTime)
        {
            //if its more than the threshold we drag the wound back to its original position
            //else we set it back to the beginning
            float dir = _currentCompletition > retractThreshold ? 1f : -1f;
            // Drift does not change _deltaMove, so the next pinch sets completion from the
            // added-up total again.
            _currentCompletition += dir * _retractBackSpeed * dt;
        }
        else
        {
            // While pinching, completion follows the total movement; for example, 150 over a full
            // size of 300 gives 0.5.
            _currentCompletition = _deltaMove / _retractFullSize;
        }
        // Clamping also makes the exact comparison with 1 below reachable.
        _currentCompletition = Mathf.Clamp01(_currentCompletition);

        // Unlike cut, every vertex jumps straight to the shared completion with no easing.
        for (int i = 0; i < _blendVertex.Count; i++)
        {
            MoveVertex blendV = _blendVertex[i];
            blendV.currentDelta = _currentCompletition;
            _meshVertices[blendV.vertexNumber] = blendV.startPos + (blendV.deltaPos * blendV.currentDelta);
        }
        updateVisualMesh();
        if(_currentCompletition == 1f)
        {
            Singleton<HUDManager>.Instance.OnRightAction(_lastFingerPos, 0f, true);
            changeToState(BlendMeshState.Max);
            _controller.ToggleHelpers(false);
            _controller.EndAutopsyPart();
        }
    }

	public override void onPress(Vector2 fingerPos)
	{
		base.onPress(fingerPos);
	}
    public override void onPressing(Vector2 fingerPos)
    {
        // Max has no sound slot. The sound is requested on every drag callback.
        if(_currentState != BlendMeshState.Max)
		{
			SfxHelper.PlaySfx(_sfxEvents[(int)_currentState], 1f);	
		}
        base.onPressing(fingerPos);
    }
    public override void onRelease()
    {
        if (_currentState != BlendMeshState.Max)
        {
            SfxHelper.StopSfx(_sfxEvents[(int)_currentState]);
        }
        base.onRelease();
    }

    public override void checkHit(Vector2 fingerPos, MeshFilter filter, RaycastHit hit)
    {
        if (myMeshFilter == filter)
        {
            // The hit point is moved into the mesh's local space, where vertex positions and
            // brushSize are measured.
            Vector3 relativePoint = filter.transform.InverseTransformPoint(hit.point);
            pressInMesh(relativePoint, hit);
        }        
    }

    private void pressInMesh(Vector3 relativePoint, RaycastHit hit)
    {
        // Presses affect only the cut phase, and only before it completes.
        if(_currentState != BlendMeshState.Cut)
        {
            return;
        }
        if (_completedState)
        {
            return;
        }
        bool processedPress = false;
        //for all the vertices in the list of vertices that needs to be blended we will check the distance
        for(int i = 0; i < _blendVertex.Count; i++)
        {
            MoveVertex blendV = _blendVertex[i];
            // Distance uses the current animated vertex position, not the start position.
            float dist = Vector3.Distance(_meshVertices[blendV.vertexNumber], relativePoint);
            if(dist <= brushSize)
            {
                // Closer vertices get a higher target; with brushSize 0.02, a distance of 0.005
                // gives 0.75. A target is only raised, never lowered.
                float distDelta = 1f - (dist / brushSize);
                if(distDelta > blendV.deltaValue)
                {
                    //used to know if the wound is beginning to get cleaned
                    if(blendV.deltaValue < vertexMoveCompletionValue && distDelta >= vertexMoveCompletionValue)
                    {
                        // Because targets only rise, each vertex is counted at most once.
                        _completedVertexNumber++;
                    }
                    blendV.deltaValue = distDelta;
                    processedPress = true;
                }
            }
        }
        if (processedPress)
        {
            Vector2 textureCoordinates = hit.textureCoord;
            paintInPos(textureCoordinates);
            // For example, 40 of 50 counted vertices gives 0.8, which meets the default finish
            // value.
            _currentCompletition = (_completedVertexNumber / (float)_blendVertex.Count);
            if(_currentCompletition >= woundCompletionToFinish)
            {
                _completedState = true;
                // On finish, every vertex is sent to its full cut position, and updateCut animates
                // the rest of the way.
                for(int i = 0; i < _blendVertex.Count;i++)
                {
                    _blendVertex[i].deltaValue = 1f;
                }
                Singleton<HUDManager>.Instance.OnRightAction(_lastFingerPos, 0f, true);
            }
            updateVisualMesh();            
        }
    }

    private void updateVisualMesh()
    {
        // Normals and bounds are recalculated after each vertex write, so lighting and culling
        // follow the deformed shape.
        _myMesh.vertices = _meshVertices;
        _myMesh.RecalculateNormals();
        _myMesh.RecalculateBounds();
    }

    public List<Vector2> GetHelperPixels()
    {
        List<Vector2> positions = new List<Vector2>();
        // Fewer than two helpers give an empty list.
        if (helperPosition.Length < 2)
        {
            return positions;
        }
        // Positions are given in this rect's coordinates with the origin at its centre: viewport
        // (0.5, 0.5) becomes (0, 0), and (1, 1) becomes half the rect size.
        RectTransform rect = Singleton<WoundsHelperLogic>.Instance.GetComponent<RectTransform>();
        // Exactly two helpers mark the ends of a straight cut, sampled into pointsRectCut evenly
        // spaced points that include both ends; for example, 5 points step a quarter of the way
        // each.
        if (helperPosition.Length == 2)
        {
            Vector3 pos = helperPosition[0].transform.position;
            Vector2 startHelperPos = _controller.mainCamera.WorldToViewportPoint(pos);
            startHelperPos = new Vector2(startHelperPos.x * rect.sizeDelta.x, startHelperPos.y * rect.sizeDelta.y);
            startHelperPos -= (rect.sizeDelta * .5f);
            Vector2 endHelperPos = _controller.mainCamera.WorldToViewportPoint(helperPosition[1].transform.position);
            endHelperPos = new Vector2(endHelperPos.x * rect.sizeDelta.x, endHelperPos.y * rect.sizeDelta.y);
            endHelperPos -= (rect.sizeDelta * .5f);
            // Values below 2 return just the two ends, which also keeps the divisor below above
            // zero.
            if (pointsRectCut < 2)
            {
                positions.Add(startHelperPos);
                positions.Add(endHelperPos);
                return positions;
            }
            Vector2 deltaCutPos = (endHelperPos - startHelperPos) / (pointsRectCut - 1);
            // A float counter lets i scale the Vector2 step directly.
            for (float i = 0; i < pointsRectCut; i++)
            {
                positions.Add(startHelperPos + (deltaCutPos * i));
            }
        }
        else
        {
            // With more than two helpers, each one gives one point, in array order.
            for (int i = 0; i < helperPosition.Length; i++)
            {
                Vector3 pos = helperPosition[i].transform.position;
                Vector2 startHelperPos = _controller.mainCamera.WorldToViewportPoint(pos);
                startHelperPos = new Vector2(startHelperPos.x * rect.sizeDelta.x, startHelperPos.y * rect.sizeDelta.y);
                startHelperPos -= (rect.sizeDelta * .5f);
                positions.Add(startHelperPos);
            }
        }
        return positions;
    }

    public bool ShowFtueHand()
    {
        // The FTUE hand is controlled only by the inspector flag.
        return showFtueHand;
    }

    /// <summary>
    /// Cut and Retract double as indexes into _sfxEvents; Max marks no active phase.
    /// </summary>
    public enum BlendMeshState
    {
        Cut,
        Retract,

        Max
    }

    /// <summary>
    /// A class, so edits made through a local reference in the loops change the entry in
    /// _blendVertex. deltaValue is the target blend fraction and currentDelta is the fraction
    /// currently shown.
    /// </summary>
    public class MoveVertex
    {
        public int vertexNumber;
        public Vector3 startPos;
        public Vector3 deltaPos;
        public float deltaValue;
        public float currentDelta;
    }
}
