/*
 * Runs a two-stage tumor extraction on a deformable body mesh. At start it finds the open boundary
 * edges of the tumor mesh and of the body's submeshes 1 and 0, and turns their vertices into
 * RepelBorder records, each with an in-plane push direction. In the RepelCut state, body hits
 * within distanceToCut of a border vertex mark it. Each frame, marked vertices then ease toward
 * their offset: tumor borders along their direction by tumorRepelDistance, body-side borders
 * against it by bodyRepelDistance. Once all tumor borders have finished, the state switches to
 * Remove. There, hits on the tumor first stretch it in place; after dragBreakDistance of pointer
 * travel it detaches and follows the pointer with elastic lag.
 */
using UnityEngine;
using System.Collections.Generic;

public class IMExtract : InteractiveMeshBase {

    #region Structures

    /// <summary>
    /// One boundary vertex that can be pushed: its index in its mesh's vertex array, its rest
    /// position in mesh space, its world position at start for hit tests, a unit push direction
    /// with zero z, and how far along the push it is.
    /// </summary>
    private class RepelBorder {
        public int vertex;
        public Vector3 initialPos;
        public Vector3 realPos;
        public Vector3 repelDirection;
        /// <summary>
        /// Eased from 0 toward 1 by updateRepelBorders once repeled is set; exactly 1 means
        /// finished.
        /// </summary>
        public float currentRepelRatio;
        /// <summary>
        /// Set by checkRepelBorders and not cleared afterwards, so each vertex can finish, and be
        /// counted, only once.
        /// </summary>
        public bool repeled;
    }

    #endregion


    #region Public Variables

    [SerializeField]
    protected Camera _mainCamera;

    public MeshFilter tumorMeshFilter;
    public Renderer _meshRenderer;
    public MeshCollider baseCollider;
    public MeshCollider tumorCollider;

    public int matrixShortDivision = 2;
    public int matrixLargeDivision = 4;

    public float healFractionNeeded = 0.8f;

    /// <summary>
    /// World-space radius around a hit point within which a border vertex gets marked.
    /// </summary>
    public float distanceToCut = 0.15f;
    public float tumorRepelDistance = 0.015f;
    public float bodyRepelDistance = 0.1f;

    /// <summary>
    /// Divides the per-frame easing step, so larger values make borders open more slowly.
    /// </summary>
    public float skinElasticity = 10f;

    /// <summary>
    /// Same kind of easing divisor, used for following the drag target and for relaxing the
    /// stretch.
    /// </summary>
    public float dragElasticity = 10f;
    /// <summary>
    /// Radius, in the tumor's local xy plane around the grab point, of the vertices that stretch.
    /// </summary>
    public float dragRadious = 0.1f;
    /// <summary>
    /// Horizontal pointer travel, in world units, that tears the tumor free from the body.
    /// </summary>
    public float dragBreakDistance = 0.1f;

    public Texture2D burnBrushTexture;
    public Texture2D healBrushTexture;

    #endregion


    #region Private variables

    public enum TumorState {
        RepelCut,
        Remove,
        None,
    }
    
    /// <summary>
    /// None only before the first changeToState, which then skips endState.
    /// </summary>
    private TumorState _currentState = TumorState.None;

    private Mesh _tumorMesh;

    private List<MeshEdge> _tumorBorders = new List<MeshEdge>();
    private List<RepelBorder> _tumorRepelBorders = new List<RepelBorder>();
    /// <summary>
    /// Working vertex array of the tumor, uploaded to its mesh every frame by whichever state
    /// update runs.
    /// </summary>
    private Vector3[] _tumorMeshVertices;

    private List<MeshEdge> _underTumorBorders = new List<MeshEdge>();
    private List<RepelBorder> _underTumorRepelBorders = new List<RepelBorder>();

    private List<MeshEdge> _bodyBorders = new List<MeshEdge>();
    private List<RepelBorder> _bodyRepelBorders = new List<RepelBorder>();

    // Cut the Tumor
    private Vector3[] _cloneTumorMeshVertices;

    /// <summary>
    /// Number of tumor RepelBorders; RepelCut ends when _tumorRepelBordersReady reaches it.
    /// </summary>
    private int _tumorRepelBordersCount;
    private int _tumorRepelBordersReady;
    
    // Drag the Tumor

    private Vector3 _lastDragPoint;
    private Vector3 _startDragMeshPoint; // Both in world coordinates
    private Vector3 _currentDragMeshPoint;

    /// <summary>
    /// Target world position of the tumor: moved by horizontal pointer deltas and, on release,
    /// pulled back onto the screen.
    /// </summary>
    private Vector3 _dragDesiredPos;
    private Vector3 _startDragRelativePoint; // In relative coordinates
    
    /// <summary>
    /// Pointer offset from the grab point in tumor local space; drives updateDeformation and decays
    /// toward zero when not held.
    /// </summary>
    private Vector3 _lastDragRelativeDir;

    /// <summary>
    /// Actual tumor world position, eased toward _dragDesiredPos once detached.
    /// </summary>
    private Vector3 _dragCurrentPos;

    /// <summary>
    /// False while the tumor is held to the body and only stretches; set after enough travel and
    /// reset only when Remove starts.
    /// </summary>
    private bool _dragBreakFromBody;

    /// <summary>
    /// Set by each dragPress and cleared at the end of every updateDraging, so it means a hit
    /// arrived since the last frame.
    /// </summary>
    private bool _isPressing = false;
    private bool _isDraging = false;
    private bool _startedRepelCut = false;

    #endregion


    /// <summary>
    /// Base setup must run first, since it fills _myMesh and _meshVertices used here. Only the
    /// tumor border count is kept, because only tumor borders decide when RepelCut ends.
    /// </summary>
    protected override void internalStart() {
        base.internalStart();

        // General Info
        int[] tris = this._myMesh.triangles;
        int trianglesCount = tris.Length/3;
        // Records in triangleSubmesh which indices of the full triangle list belong to submesh 1.
        getSubmeshTriangleInfo(1, tris, trianglesCount);

        this._tumorMesh = this.tumorMeshFilter.mesh;
        this._tumorMeshVertices = this._tumorMesh.vertices;

        int[] tumorTris = this._tumorMesh.triangles;
        findBorders(tumorTris, this._tumorBorders);
        this._tumorRepelBordersCount = findRepelBorders(this._tumorBorders, this._tumorRepelBorders, this._tumorMeshVertices, this.tumorMeshFilter, false, false);

        int[] underTumorTris = this._myMesh.GetTriangles(1);
        findBorders(underTumorTris, this._underTumorBorders);
        findRepelBorders(this._underTumorBorders, this._underTumorRepelBorders, this._meshVertices, this.myMeshFilter, false, true);

        int[] bodyTris = this._myMesh.GetTriangles(0);
        findBorders(bodyTris, this._bodyBorders);
        // Body borders are filtered by vertex colour, so only green-painted boundary vertices can
        // open.
        findRepelBorders(this._bodyBorders, this._bodyRepelBorders, this._meshVertices, this.myMeshFilter, true, true);

        this._tumorRepelBordersReady = 0;

        // FSM
        changeToState(TumorState.RepelCut);
    }

    protected override void internalEnable() {
        base.internalEnable();
        // The body repel update stays attached for the whole enabled life, not per state, so
        // opened body borders stay open after RepelCut. It must rewrite them every frame, because
        // the base class restores the body vertices before each update.
        internalUpdate += this.updateRepelMesh;
    }

    protected override void internalDisable() {
        base.internalDisable();
        internalUpdate -= this.updateRepelMesh;
    }

    /// <summary>
    /// Collects each distinct border vertex and finds the other ends of its border edges. A
    /// RepelBorder is built only for vertices with at least two border neighbours; with more than
    /// two, the last one found becomes the second. The direction is the sum of the unit xy vectors
    /// toward both neighbours, which bisects the angle between the edges; on a straight run they
    /// cancel to zero. Returns the full list count, including entries already present.
    /// </summary>
    private int findRepelBorders(List<MeshEdge> borders, List<RepelBorder> repelBorders, Vector3[] meshVertices, MeshFilter meshFilter, bool useColor, bool checkCorrectDir) {
        // Used as a set, so a vertex shared by two border edges is processed once.
        Dictionary<int, bool> foundVertex = new Dictionary<int, bool>();

        for (int i = 0; i < borders.Count; i++) {
            foundVertex[borders[i].vertex1] = true;
            foundVertex[borders[i].vertex2] = true;
        }

        // With useColor set, the mesh needs one colour per vertex, since cs is indexed by vertex
        // index.
        Color[] cs = meshFilter.mesh.colors;
        foreach (KeyValuePair<int, bool> pair in foundVertex) {
            int vertexIndex = pair.Key; // Currently evaluating vertex

            // Exact comparison, so only pure green passes.
            if (useColor && cs[vertexIndex] != Color.green) { continue; }

            // Find neighbours vertex
            int neighbour1 = -1;
            int neighbour2 = -1;

            for (int i2 = 0; i2 < borders.Count; i2++) {
                MeshEdge edge = borders[i2];

                if (edge.vertex1 == vertexIndex) {
                    if (neighbour1 >= 0) {
                        neighbour2 = edge.vertex2;
                    } else {
                        neighbour1 = edge.vertex2;
                    }
                } else if (edge.vertex2 == vertexIndex) {
                    if (neighbour1 >= 0) {
                        neighbour2 = edge.vertex1;
                    } else {
                        neighbour1 = edge.vertex1;
                    }
                }
            }

            if (neighbour1 < 0 || neighbour2 < 0) {
                continue;
            }

            Vector3 v0 = meshVertices[vertexIndex];
            Vector3 v1 = meshVertices[neighbour1];
            Vector3 v2 = meshVertices[neighbour2];

            // Casting to Vector2 drops z, so directions lie in the mesh's local xy plane.
            Vector2 difference1 = (Vector2)(v1 - v0);
            Vector2 difference2 = (Vector2) (v2 - v0);

            Vector2 repelDir = difference1.normalized + difference2.normalized;

            RepelBorder repelBorder = new RepelBorder();
            repelBorder.vertex = vertexIndex;
            repelBorder.initialPos = meshVertices[vertexIndex];
            // World position is taken once here; later hit tests compare against this snapshot.
            repelBorder.realPos = meshFilter.transform.TransformPoint(meshVertices[vertexIndex]);
            repelBorder.repelDirection = repelDir;
            repelBorder.repelDirection.Normalize();

            repelBorders.Add(repelBorder);
        }

        // Turns any zero or outward direction toward the barycenter of the rest positions.
        // Example: a vertex at (1,0,0) with the barycenter at the origin and direction (1,0,0)
        // gives a dot of -1, so it becomes (-1,0,0).
        if (checkCorrectDir) {
            Vector3 baryCenter = Vector3.zero;
            for (int i = 0; i < repelBorders.Count; i++) {
                baryCenter += repelBorders[i].initialPos;
            }
            baryCenter /= repelBorders.Count;

            for (int i = 0; i < repelBorders.Count; i++) {
                RepelBorder repelBorder = repelBorders[i];
                Vector3 toBaryCenter = baryCenter - repelBorder.initialPos;
                if (repelBorder.repelDirection == Vector3.zero || Vector3.Dot(toBaryCenter, repelBorder.repelDirection) < 0) {
                    repelBorder.repelDirection = toBaryCenter;
                    repelBorder.repelDirection.Normalize();
                }
            }
        }

        return repelBorders.Count;
    }

    /// <summary>
    /// Routes a hit by state. In RepelCut, only body hits count, and they test all three border
    /// sets against the same point. In Remove, only tumor hits count, and they feed the drag. Other
    /// combinations are ignored.
    /// </summary>
    public override void checkHit(MeshFilter filter, RaycastHit hit) {
        base.checkHit(filter, hit);
        switch (this._currentState) {
            case TumorState.RepelCut:
                if (filter == this.myMeshFilter) {
                    checkRepelBorders(this._tumorRepelBorders, hit.point);
                    checkRepelBorders(this._underTumorRepelBorders, hit.point);
                    checkRepelBorders(this._bodyRepelBorders, hit.point);
                }
                break;
            case TumorState.Remove:
                if (filter == this.tumorMeshFilter) {
                    dragPress(hit.point);
                }
                break;
        }
    }

    /// <summary>
    /// Marks every unmarked border whose start-time world position is strictly within distanceToCut
    /// of the hit, and returns how many were newly marked.
    /// </summary>
    private int checkRepelBorders(List<RepelBorder> repelBorders, Vector3 hitPos) {

        int repeled = 0;

        for (int i = 0; i < repelBorders.Count; i++) {
            RepelBorder border = repelBorders[i];

            if (border.repeled) {
                continue;
            }

            if ((border.realPos - hitPos).magnitude < this.distanceToCut) {

                if (!this._startedRepelCut) {
                    this._startedRepelCut = true;
                }

                border.repeled = true;
                repeled++;
            }
        }

        return repeled;
    }

    /// <summary>
    /// Body-side sets use dir -1, pushing opposite their direction.
    /// </summary>
    private void updateRepelMesh(float dt) {
        updateRepelBorders(dt, this._underTumorRepelBorders, this._meshVertices, this.bodyRepelDistance, -1);
        updateRepelBorders(dt, this._bodyRepelBorders, this._meshVertices, this.bodyRepelDistance, -1);
    }

    /// <summary>
    /// Adds newly finished tumor borders to the running total. Switching to Remove detaches this
    /// handler, but the current call still uploads the moved vertices.
    /// </summary>
    private void updateRepelTumor(float dt) {
        int repelFinished = updateRepelBorders(dt, this._tumorRepelBorders, this._tumorMeshVertices, this.tumorRepelDistance, 1);
        this._tumorRepelBordersReady += repelFinished;
        // With zero tumor borders this holds on the first frame, so RepelCut ends at once.
        if (this._tumorRepelBordersReady >= this._tumorRepelBordersCount) {
            changeToState(TumorState.Remove);
        }

        this._tumorMesh.vertices = this._tumorMeshVertices;
        this._tumorMesh.RecalculateNormals();
        this._tumorMesh.RecalculateBounds();
    }

    /// <summary>
    /// For each marked border, closes a fixed fraction of the remaining gap, scaled to 60 fps. With
    /// skinElasticity 10 and dt 1/60 the ratio goes 0, 0.1, 0.19, 0.271. After 44 steps 1 - 0.9^44
    /// ≈ 0.0097 is within 0.01, so it snaps to 1 and counts as finished on that frame only. A step
    /// that overshoots 1 also snaps. The vertex is then set to rest + direction × ratio ×
    /// repelDistance × dir on every frame.
    /// </summary>
    private int updateRepelBorders(float dt, List<RepelBorder> repelBorders, Vector3[] meshVertices, float repelDistance, float dir) {
        int finished = 0;

        for (int i = 0; i < repelBorders.Count; i++) {
            RepelBorder repelBorder = repelBorders[i];

            if (repelBorder.repeled) {

                if (repelBorder.currentRepelRatio < 1) {
                    float newRatio = repelBorder.currentRepelRatio + (1 - repelBorder.currentRepelRatio)/this.skinElasticity*60f*dt;

                    if (1 - newRatio <= 0.01f) {
                        repelBorder.currentRepelRatio = 1;
                        ++finished;
                    } else {
                        repelBorder.currentRepelRatio = newRatio;
                    }
                }

                meshVertices[repelBorder.vertex] = repelBorder.initialPos + repelBorder.repelDirection*repelBorder.currentRepelRatio*repelDistance*dir;
            }
        }

        return finished;
    }

    /// <summary>
    /// Detaches the old state's per-frame handler before starting the new one.
    /// </summary>
    private void changeToState(TumorState state) {
        if (this._currentState != TumorState.None) {
            endState(this._currentState);
        }

        this._currentState = state;
        startState(this._currentState);
    }

    private void endState(TumorState state) {
        switch (state) {
            case TumorState.RepelCut:
                internalUpdate -= this.updateRepelTumor;
                break;
            case TumorState.Remove:
                internalUpdate -= this.updateDraging;
                break;
        }
    }

    /// <summary>
    /// RepelCut lets only the body collider receive hits. Remove swaps to the tumor collider,
    /// clears the drag flags and puts both drag positions at the tumor's position. It also
    /// snapshots the tumor vertices, already moved by the repel stage, as the rest shape that
    /// updateDeformation stretches from.
    /// </summary>
    private void startState(TumorState state) {

        SetVfxForCurrentState();
        
        switch (state) {
            case TumorState.RepelCut:
                baseCollider.enabled = true;
                tumorCollider.enabled = false;
                internalUpdate += this.updateRepelTumor;
                break;
            case TumorState.Remove: 
                baseCollider.enabled = false;
                tumorCollider.enabled = true;

                this._isPressing = false;
                this._isDraging = false;
                this._dragBreakFromBody = false;

                _dragDesiredPos = tumorMeshFilter.transform.position;
                _dragCurrentPos = _dragDesiredPos;

                this._cloneTumorMeshVertices = this._tumorMesh.vertices;

                internalUpdate += this.updateDraging;

                updateDragHelperPositions();
                break;
        }
    }
    
    /// <summary>
    /// The first hit of a drag records the grab point in world and local space and resets both
    /// positions to the tumor's. Each later hit adds the world movement since the previous hit with
    /// y zeroed. Example: hits at (0,1,0) then (0.05,1.2,0.02) move the target by (0.05,0,0.02).
    /// </summary>
    private void dragPress(Vector3 spacePoint) {
        this._isPressing = true;

        if (!this._isDraging) {
            this._lastDragPoint = spacePoint;
            this._startDragMeshPoint = spacePoint;
            this._currentDragMeshPoint = this._startDragMeshPoint;

            this._isDraging = true;

            this._startDragRelativePoint = this.tumorMeshFilter.transform.InverseTransformPoint(spacePoint);

            _dragDesiredPos = tumorMeshFilter.transform.position;
            _dragCurrentPos = _dragDesiredPos;
        } else {
            Vector3 movement = spacePoint - this._lastDragPoint;
            this._lastDragPoint = spacePoint;
            movement.y = 0;
            this._dragDesiredPos += movement;
            this._currentDragMeshPoint = spacePoint;
        }

        updateDragHelperPositions();
    }

    /// <summary>
    /// While attached, the tumor stays put and only stretches toward the pointer. Once detached, it
    /// eases toward the target by 60·dt/dragElasticity of the gap per frame (10% at 60 fps with the
    /// default). Within 0.001 of the target it snaps there and the stretch relaxes.
    /// </summary>
    private void updateDraging(float dt) {
        Vector3 difference = this._dragDesiredPos - this._dragCurrentPos;
        // Measured before the release clamp below. While attached the tumor does not move, so this
        // equals the horizontal pointer travel since the press began.
        float differenceMag = difference.magnitude;

        // No dragPress arrived since the last frame, so the drag counts as released.
        if (this._isDraging && !this._isPressing) {

            this._isDraging = false;

            // If out of the screen, bring it back inside
            Vector3 screenPos = this._mainCamera.WorldToScreenPoint(this._dragDesiredPos);
            // Clamps the target's screen projection to the screen rectangle while keeping its
            // depth.
            if (screenPos.x > Screen.width || screenPos.x < 0 || screenPos.y > Screen.height || screenPos.y < 0) {
                screenPos.x = Mathf.Clamp(screenPos.x, 0, Screen.width);
                screenPos.y = Mathf.Clamp(screenPos.y, 0, Screen.height);
                this._dragDesiredPos = this._mainCamera.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, screenPos.z));
            }
        }

        if (!this._dragBreakFromBody) {
            // The object is atached to the body

            // Drag
            // Drag the object to the current position
            if (this._isDraging) {
                Vector3 dragRelativePoint = this.tumorMeshFilter.transform.InverseTransformPoint(this._currentDragMeshPoint);
                this._lastDragRelativeDir = dragRelativePoint - this._startDragRelativePoint;

                // Example: with dragBreakDistance 0.1, moving the pointer 0.1 world units
                // horizontally from the drag start tears the tumor free.
                if (differenceMag >= this.dragBreakDistance) {
                    this._dragBreakFromBody = true;

                    Vector3 dragRelativePos = tumorMeshFilter.transform.position;
                    this.tumorMeshFilter.transform.position = dragRelativePos;
                }
            } else {
                // Reset
                this._lastDragRelativeDir -= this._lastDragRelativeDir / this.dragElasticity * 60 * dt;
            }
            
            updateDeformation(this._lastDragRelativeDir);

        } else if (differenceMag > 0.001f) {
            // The object is dragging
            Vector3 difference2 = this._dragDesiredPos - this._dragCurrentPos;
            // Uses a difference recomputed after the release clamp, so a target clamped this frame
            // is already followed.
            Vector3 movement = difference2 / this.dragElasticity * 60 * dt;
            this._dragCurrentPos += movement;
            this.tumorMeshFilter.transform.position = this._dragCurrentPos;

            // As the tumor catches up, the pointer's local offset from the grab point shrinks and
            // the stretch eases out.
            Vector3 dragRelativePoint = this.tumorMeshFilter.transform.InverseTransformPoint(this._currentDragMeshPoint);
            this._lastDragRelativeDir = dragRelativePoint - this._startDragRelativePoint;
            
            updateDeformation(this._lastDragRelativeDir);

            updateDragHelperPositions();

        } else {
            // The object arrived on its destination
            this._dragCurrentPos = this._dragDesiredPos;
            this.tumorMeshFilter.transform.position = this._dragCurrentPos;

            // Relaxes the stretch by the same fraction each frame, so it decays geometrically
            // toward zero.
            this._lastDragRelativeDir -= this._lastDragRelativeDir / this.dragElasticity * 60 * dt;
            
            updateDeformation(this._lastDragRelativeDir);
        }

        // Cleared every frame, so only a fresh dragPress keeps the drag alive.
        this._isPressing = false;
        this._tumorMesh.vertices = this._tumorMeshVertices;
        this._tumorMesh.RecalculateNormals();
        this._tumorMesh.RecalculateBounds();
    }

    /// <summary>
    /// Rebuilds every tumor vertex from the rest snapshot using distances in the local xy plane.
    /// Vertices farther than dragRadious from the grab point return to rest. Closer ones move along
    /// the pull by f times its length, where f = 0.5(1 + sin((0.5 + d/dragRadious)π)) falls from 1
    /// at the grab point, through 0.5 at half the radius, to 0 at the edge. z is never offset.
    /// </summary>
    private void updateDeformation(Vector3 dragRelativeDir) {
        Vector2 dragStartRel = this._startDragRelativePoint;
        Vector2 forceDir = dragRelativeDir;
        float tractionMag = forceDir.magnitude;
        // With a zero pull, tractionMag is zero, so every vertex returns to rest.
        forceDir.Normalize();

        for (int vInd = 0; vInd < this._cloneTumorMeshVertices.Length; ++vInd) {
            Vector2 currentVertexPos = this._cloneTumorMeshVertices[vInd];
            Vector2 forceVector = currentVertexPos - dragStartRel;
            float forceMag = forceVector.magnitude;

            if (forceMag > this.dragRadious) {
                this._tumorMeshVertices[vInd] = this._cloneTumorMeshVertices[vInd];
            } else {
                float rateOfInfluence = forceMag / this.dragRadious;
                float f = 0.5f * (1 + Mathf.Sin((0.5f + rateOfInfluence) * Mathf.PI));

                //Offset (Direction * magnitude)
                Vector3 vecOffset = f*tractionMag*forceDir;
                this._tumorMeshVertices[vInd] = this._cloneTumorMeshVertices[vInd] + vecOffset;
            }
        }
    }

    private void SetVfxForCurrentState()
    {
        
        
    }

    private void updateDragHelperPositions() {

    }

    private void updateTumorHelperPosition() {
    }
}
