/*
 * Base for meshes that deform every frame. Each LateUpdate it restores the body vertices from a
 * start copy and runs the internalUpdate handlers with the frame time so they can offset
 * _meshVertices. It then uploads the vertices and recomputes normals and bounds, so handlers must
 * reapply their offsets every frame. Derived classes hook in through the internalStart,
 * internalEnable and internalDisable overrides and receive hits through checkHit. An optional idle
 * mesh adds a back-and-forth blend toward its shape.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class InteractiveMeshBase : MonoBehaviour {

    #region Structures

    /// <summary>
    /// Undirected edge; findBorders stores the smaller index in vertex1, so equal edges match field
    /// by field.
    /// </summary>
    protected class MeshEdge {
        public int vertex1, vertex2;

        public MeshEdge(int v1, int v2) {
            this.vertex1 = v1;
            this.vertex2 = v2;
        }
    }

    #endregion

    #region Public variables

    [SerializeField]
    protected MeshFilter myMeshFilter;
    [SerializeField]
    protected MeshFilter meshIdle;

    #endregion


    #region Protected Variables

    public delegate void internalUpdateHandler(float dt);


    /// <summary>
    /// Called from LateUpdate between the vertex reset and the upload, in subscription order.
    /// </summary>
    public event internalUpdateHandler internalUpdate;

    protected Mesh _myMesh;

    protected Vector3[] _meshVertices;
    protected Vector3[] _startMeshVertices; // Reserve of the base mesh values

    protected Vector2 _lastFingerPos;

    /// <summary>
    /// Maps an index in the full triangle list to its submesh; filled by getSubmeshTriangleInfo.
    /// </summary>
    protected Dictionary<int, int> triangleSubmesh = new Dictionary<int, int>();

    #endregion


    #region Private Variables

    #region Configuration

    [SerializeField]
    protected float timeIdleMovement = 1f;

    #endregion

    private Vector3[] _verticesIdleDirection;

    /// <summary>
    /// Idle blend factor, bouncing between 0 and 1.
    /// </summary>
    private float _verticesIdleMovement;
    private bool _movingUp = true;

    #endregion


    #region MonoBehaviour

    // Use this for initialization
    void Start() {
        internalStart();
    }

    void OnEnable() {
        internalEnable();
    }

    void OnDisable() {
        internalDisable();
    }

    void LateUpdate() {
        resetMeshState();

        float dt = Time.deltaTime;
        if (internalUpdate != null) {
            internalUpdate(dt);
        }

        updateVisualMesh();
    }

    #endregion


    #region Virtual/Abstract functions

    /// <summary>
    /// Mesh.vertices returns a copy, so the working and start arrays are separate. The idle mesh is
    /// matched to the body by vertex index, and each idle direction is the offset from the body to
    /// the idle shape.
    /// </summary>
    protected virtual void internalStart() {
        if (this.myMeshFilter != null) {
            this._myMesh = this.myMeshFilter.mesh;
            this._meshVertices = this._myMesh.vertices;
            this._startMeshVertices = this._myMesh.vertices;

            if (this.meshIdle != null) {
                Vector3[] idleVertices = this.meshIdle.mesh.vertices;
                _verticesIdleDirection = new Vector3[this._meshVertices.Length];
                for (int i = 0; i < this._meshVertices.Length; ++i) {
                    _verticesIdleDirection[i] = idleVertices[i] - this._meshVertices[i];
                }
            }
        }
    }

    protected virtual void internalEnable() {
        if (this.meshIdle != null) {
            internalUpdate += this.updateIdle;
        }
    }

    protected virtual void internalDisable() {
        if (this.meshIdle != null) {
            internalUpdate -= this.updateIdle;
        }
    }

    public virtual void onPress(Vector2 fingerPos) {
        this._lastFingerPos = fingerPos;
    }

    public virtual void onPressing(Vector2 fingerPos) {
        this._lastFingerPos = fingerPos;
    }

    public virtual void onRelease() {

    }

    public virtual void checkHit(MeshFilter filter, RaycastHit hit) {

    }

    #endregion

    
    #region Common Functions

    /// <summary>
    /// For each triangle of the submesh, searches the full list for a triangle with the same three
    /// indices in the same order and records its index. Triangles whose indices appear in another
    /// order do not match.
    /// </summary>
    protected void getSubmeshTriangleInfo(int submesh, int[] triangles, int trianglesCount) {
        int[] tris = this._myMesh.GetTriangles(submesh);
        int submeshesCount = tris.Length/3;
        for (int sub = 0; sub < submeshesCount; ++sub) {
            for (int tri = 0; tri < trianglesCount; ++tri) {
                if (tris[3*sub] == triangles[3*tri] && tris[3*sub + 1] == triangles[3*tri + 1] && tris[3*sub + 2] == triangles[3*tri + 2]) {
                    this.triangleSubmesh.Add(tri, submesh);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Emits each edge of every triangle, ordered low to high, then keeps only edges that occur
    /// exactly once; these form the open boundary. Later duplicates are nulled as they match, so an
    /// edge shared by two or more triangles is dropped entirely. Cost grows with the square of the
    /// edge count.
    /// </summary>
    protected void findBorders(int[] triangles, List<MeshEdge> borders) {

        int trianglesCount = triangles.Length/3;
        List<MeshEdge> edges = new List<MeshEdge>();
        for (int triInd = 0; triInd < trianglesCount; ++triInd) {
            int v1 = triangles[3 * triInd];
            int v2 = triangles[3 * triInd + 1];
            int v3 = triangles[3 * triInd + 2];

            edges.Add((v1 < v2)? new MeshEdge(v1, v2) : new MeshEdge(v2, v1));
            edges.Add((v1 < v3)? new MeshEdge(v1, v3) : new MeshEdge(v3, v1));
            edges.Add((v2 < v3)? new MeshEdge(v2, v3) : new MeshEdge(v3, v2));
        }

        for (int i = 0; i < edges.Count; ++i) {
            bool edgeFound = false;
            MeshEdge edge1 = edges[i];
            if (edge1 == null) {continue;}

            for (int j = i + 1; j < edges.Count; ++j) {
                MeshEdge edge2 = edges[j];
                if (edge2 == null) {continue;}

                if (edge1.vertex1 == edge2.vertex1 && edge1.vertex2 == edge2.vertex2) {
                    edgeFound = true;
                    edges[j] = null;
                }
            }

            if (!edgeFound) {
                borders.Add(edge1);
            }
        }
    }

    private void resetMeshState() {
        if (this.myMeshFilter != null) {
            for (int i = 0; i < this._meshVertices.Length; ++i) {
                this._meshVertices[i] = this._startMeshVertices[i];
            }
        }
    }

    private void updateVisualMesh() {
        if (this.myMeshFilter != null) {
            this._myMesh.vertices = this._meshVertices;
            this._myMesh.RecalculateNormals();
            this._myMesh.RecalculateBounds();
        }
    }

    #region Idle Functions

    private void updateIdle(float dt) {
        if (this.meshIdle != null) {
            updateIdleAnim(dt);

            for (int i = 0; i < this._meshVertices.Length; ++i) {
                this._meshVertices[i] += this._verticesIdleMovement*this._verticesIdleDirection[i];
            }
        }
    }

    /// <summary>
    /// Moves the factor by dt/timeIdleMovement and reflects it at 0 and 1. Example: at 0.95 moving
    /// up with a step of 0.1 it becomes 2 - 1.05 = 0.95 and turns down. One full cycle lasts
    /// 2·timeIdleMovement seconds.
    /// </summary>
    private void updateIdleAnim(float dt) {
        if (this.meshIdle == null) {return;}
        
        float movement = dt/this.timeIdleMovement;
        this._verticesIdleMovement += this._movingUp? movement : -movement;

        if (this._verticesIdleMovement < 0) {
            this._verticesIdleMovement = -this._verticesIdleMovement;
            this._movingUp = true;
        } else if (this._verticesIdleMovement > 1) {
            this._verticesIdleMovement = 2 - this._verticesIdleMovement;
            this._movingUp = false;
        }
    }

    #endregion

    #endregion
}
