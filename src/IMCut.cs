/*
 * Opens a cut along a line marked in the mesh's vertex colors as the player drags across it. At
 * start the material texture is cloned so wound paint stays on this renderer, the yellow and red
 * vertices fix the cut's start and end, and green and blue vertices become the two walls, each
 * tagged with its distance along the line and sorted by it. checkHit passes hits to cutPress,
 * which starts the cut at whichever end is touched and only ever lengthens it. While enabled,
 * updateCut runs in the base update and pushes each wall's cut-over vertices sideways, in opposite
 * directions, by an eased sine profile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class IMCut : InteractiveMeshBase {
  /// <summary>
  /// One wall vertex: its mesh index, its distance along the wound line from the start point, the
  /// sideways offset last applied to it, and its rest position.
  /// </summary>
  private class WoundVertex
  {
    public int vertexNumber;
    public float distanceStart;
    public float currentDelta;
    public Vector3 initialPosition;
  }
  private class WoundVertexOrderingClass : IComparer<WoundVertex>
  {
    /// <summary>
    /// Orders wall vertices by distance from the start, truncated to thousandths, so distances
    /// closer than that can compare equal: 0.0012 and 0.0019 both become 1 and the result is 0.
    /// </summary>
    public int Compare(WoundVertex x, WoundVertex y)
    {
      int deltaDistanceI = (int) (x.distanceStart * 1000);
      int deltaDistanceJ = (int) (y.distanceStart * 1000);

      return deltaDistanceI - deltaDistanceJ;
    }
  }

  /// <summary>
  /// How close, in local units, the cut must get to the far end for the block to count as finished.
  /// </summary>
  [SerializeField] private float finishOperationTolerance = 0.001f;
  /// <summary>
  /// Divisor in the easing step of updateCutWallPoints: higher values make the walls open more
  /// slowly.
  /// </summary>
  [SerializeField] private float _internalSkinElasticity = 10;
  /// <summary>
  /// Divisor of the opening width in getcenterDelta; with 4, the widest point equals half the
  /// current cut length.
  /// </summary>
  [SerializeField] private float _internalCutFactor = 4;

  // CutBox Variables
  [SerializeField] private Renderer _meshRenderer;
  [SerializeField] private int materialNumber;
  
  [SerializeField] private Texture2D cutWoundTexture;
  [SerializeField] private Texture2D cutBrushTexture;
  
  /// <summary>
  /// Radius in local x/y within which a press must land near an end to begin the cut, and near the
  /// current tip to extend it.
  /// </summary>
  [SerializeField] float distanceToCut = 0.1f;
  
  private int _framesFromLastPaint;
  private int _framesToNotPaint;
  private Vector2 _lastTexturePos = new Vector2();
  private Texture2D _cloneMeshTexture;
  private Texture2D _meshTexture;

  private Vector3 _woundStartPos;
  private Vector3 _woundEndPos;
  private Vector2 _woundCameraStartPos;
  private Vector2 _woundCameraEndPos;
  
  private Vector2 _woundCameraDirection;
  private Vector3 _woundDirection;
  private Quaternion _wound2dDirTransform;
  protected float _woundTotalLength;
  protected Vector3 _upDir = Vector3.back;
  private Vector3 _woundHorizontaldirection;

  private Vector3 _woundCurrentCutPosition;
  protected float _woundCurrentLength;

  protected bool _woundStartOpen = false;

  /// <summary>
  /// 0 means no cut has started yet; cutPress sets the sign once, on the first press near an end.
  /// </summary>
  private int _cutDirection; // -1 si se cuenta desde el final -----> 1 si se cuenta desde el principio

  private Vector3 _cutStartPos;

  protected override void internalStart ()
  {
    base.internalStart ();
    {
      // Assigning a clone of the material's texture means painting changes only this renderer's
      // copy, not the shared texture asset.
      _meshTexture = _meshRenderer.materials[materialNumber].mainTexture as Texture2D;
      _cloneMeshTexture = Object.Instantiate(_meshTexture); 
      _meshRenderer.materials[materialNumber].mainTexture = _cloneMeshTexture;
      _cloneMeshTexture.Apply();
      // The cached pixel arrays of the clone, brush and wound textures are passed to TextureDraw
      // on every paint instead of being read back from the textures.
      _cloneMeshPixels = _cloneMeshTexture.GetPixels();
      
      //Cutting texture
      _cutBrushPixels = (cutBrushTexture != null) ? cutBrushTexture.GetPixels() : null;
      _cutWoundPixels = (cutWoundTexture != null) ? cutWoundTexture.GetPixels() : null;
      
      _cutBrushWidth = (cutBrushTexture != null) ? cutBrushTexture.width : 0;
      _cloneMeshWidth = (_cloneMeshTexture != null) ? _cloneMeshTexture.width : 0;
    }

    
    //Indicamos los puntos de la Wound
    {
      int[] triangles = _myMesh.triangles;
      int submeshNumTriangles = triangles.Length / 3;
      getSubmeshTriangleInfo(materialNumber, triangles, submeshNumTriangles);
      
      
      Color[] vertexColors = _myMesh.colors;
      Color woundCursor = new Color(1,1,0);
      
      // If several vertices carry a marker color, the last one in index order wins.
      for (int i = 0; i < _myMesh.vertexCount; i++)
      {
        if (vertexColors[i] == woundCursor )
        {
          _woundStartPos = _meshVertices[i];
        }
        else if (vertexColors[i] == Color.red)
        {
          _woundEndPos = _meshVertices[i];
        }
      }

      // Direction and length must be set before the wall loop, because closestPointOnLine reads
      // these cached fields rather than its arguments.
      _woundDirection = _woundEndPos - _woundStartPos;
      _woundTotalLength = _woundDirection.magnitude;
      _woundDirection.Normalize();

      for (int i = 0; i < _myMesh.vertexCount; i++)
      {
        if (vertexColors[i] == Color.green)
        {
          Vector3 closestPoint = closestPointOnLine(_woundStartPos, _woundEndPos, _meshVertices[i]);
          Vector3 deltaPoints = closestPoint - _woundStartPos;
          WoundVertex woundPoint = new WoundVertex();
          woundPoint.vertexNumber = i;
          woundPoint.distanceStart = deltaPoints.magnitude;
          woundPoint.currentDelta = 0;
          woundPoint.initialPosition = _meshVertices[i];
          _pointsRightWall.Add(woundPoint);
        }
        else if (vertexColors[i] == Color.blue)
        {
          Vector3 closestPoint = closestPointOnLine(_woundStartPos, _woundEndPos, _meshVertices[i]);
          Vector3 deltaPoints = closestPoint - _woundStartPos;
          WoundVertex woundPoint = new WoundVertex();
          woundPoint.vertexNumber = i;
          woundPoint.distanceStart = deltaPoints.magnitude;
          woundPoint.currentDelta = 0;
          woundPoint.initialPosition = _meshVertices[i];
          _pointsLeftWall.Add(woundPoint);
        }
      }
      // Sorting keeps each wall in order of distance from the start point.
      _pointsRightWall.Sort(_woundComparer);
      _pointsLeftWall.Sort(_woundComparer);
      // Sideways axis the walls are pushed along: the cross product of _upDir and the wound
      // direction, so it is perpendicular to both.
      _woundHorizontaldirection = Vector3.Cross(_upDir, _woundDirection);
      _woundHorizontaldirection.Normalize();
      
      _woundCurrentCutPosition = _woundStartPos;
    }
  }

  private IComparer<WoundVertex> _woundComparer = new WoundVertexOrderingClass();

  private List<WoundVertex> _pointsRightWall = new List<WoundVertex>();
  private List<WoundVertex> _pointsLeftWall = new List<WoundVertex>();
  
  private Color[] _cloneMeshPixels;
  private Color[] _cutBrushPixels;
  private Color[] _cutWoundPixels;
  private Color[] _stitchWoundPixels;
  private Color[] _cloneHealPixels;

  private int _cutBrushWidth;
  private int _cloneMeshWidth;
  private int _stitchWoundWidth;

  protected override void internalEnable ()
  {
    base.internalEnable();
    internalUpdate += updateCut;
  }
  protected override void internalDisable()
  {
    base.internalDisable();
    internalUpdate -= updateCut;
  }
  
  public override void checkHit (MeshFilter filter, RaycastHit hit)
  {
    if(myMeshFilter == filter)
    {
      Vector3 relativePoint = filter.transform.InverseTransformPoint(hit.point);
      pressInMesh (relativePoint, hit);
    }
  }

  private void updateCut (float dt)
  {
    updateCutWallPoints(dt, _pointsRightWall, 1);
    updateCutWallPoints(dt, _pointsLeftWall, -1);

    // _woundStartOpen forces the walls to snap for only one update; it is cleared after both walls
    // are processed.
    _woundStartOpen = false;

  }

  private void updateCutWallPoints(float deltaTime, List<WoundVertex> _pointsWall, float deltaMultiplier)
  {
    for (int i = 0; i < _pointsWall.Count; i++)
    {
      WoundVertex _point = _pointsWall[i];
      // When the cut began at the end, distances are measured back from the end so the profile
      // follows the cut's own origin.
      float pointDistanceStart = (_cutDirection < 0) ? _woundTotalLength - _point.distanceStart :
        _point.distanceStart;
            
      // Vertices beyond the part cut so far are not moved.
      if (pointDistanceStart > _woundCurrentLength)
      {
        continue;
      }
      float newDelta = getcenterDelta(pointDistanceStart);
      float prevDelta = _point.currentDelta;
      if (newDelta != prevDelta)
      {
        // Eases toward the target: at 60 fps dt is 1/60, so with elasticity 10 each frame closes a
        // tenth of the gap.
        float calcDelta = prevDelta + (newDelta - prevDelta) / _internalSkinElasticity * 60 * deltaTime;
        // Closing deltas, near-equal ones and updates with _woundStartOpen jump straight to the
        // target instead of easing.
        if (Mathf.Abs(calcDelta - newDelta) <= Mathf.Epsilon || newDelta < prevDelta || _woundStartOpen)
        {
          prevDelta = newDelta;
        }
        else
        {
          prevDelta = calcDelta;
        }
      }
      _point.currentDelta = prevDelta;
      // The right wall uses +1 and the left -1, so the two walls move apart along the sideways
      // axis.
      _meshVertices[_point.vertexNumber] += deltaMultiplier * prevDelta * _woundHorizontaldirection;
    }
  }

  /// <summary>
  /// Opening width at a point on the cut: (1 + sin((2p - 0.5)π)) * length / _internalCutFactor,
  /// with p = posLength / length. At p = 0 and p = 1 the sine is -1 and the width is 0; at p = 0.5
  /// it is 1, so with length 0.2 and factor 4 the middle opens 0.1. Returns 0 before any length
  /// exists, so no division by zero.
  /// </summary>
  public float getcenterDelta(float posLength)
  {
    if (_woundCurrentLength <= 0)
    {
      return 0;
    }
    float proportion = posLength/ _woundCurrentLength;
    proportion = proportion*2.0F - 0.5f;
    float currentDelta = (1+Mathf.Sin(proportion * 3.1415927f))*( _woundCurrentLength /_internalCutFactor);
    return currentDelta;
  }
  
  
  /// <summary>
  /// Only hits on triangles whose index is a key in triangleSubmesh reach the cut logic.
  /// </summary>
  public void pressInMesh(Vector3 relativePoint, RaycastHit hit)
  {
    if (triangleSubmesh.ContainsKey(hit.triangleIndex))
    {
      cutPress(relativePoint, hit);
    }
  }

  private void cutPress(Vector3 relativePoint, RaycastHit hit)
  {
    // Positions are compared in the mesh's local x/y plane only; z is ignored.
    Vector2 pressPosition = new Vector2(relativePoint.x, relativePoint.y);
    // While no cut has begun, a press must land within distanceToCut of an end; presses anywhere
    // else are ignored. The start is tested first, so a press near both ends starts a forward cut.
    if (_cutDirection == 0)
    {
      Vector2 startPosition = new Vector2(_woundStartPos.x, _woundStartPos.y);
      Vector2 endPosition = new Vector2(_woundEndPos.x, _woundEndPos.y);
      // Cut starts when you touch the start position
      if ((pressPosition - startPosition).magnitude < distanceToCut)
      {
        _cutDirection = 1;
        _woundCurrentCutPosition = _woundStartPos;
        _cutStartPos = _woundStartPos;
      }
      else if ((pressPosition - endPosition).magnitude < distanceToCut)
      {
        _cutDirection = -1;
        _woundCurrentCutPosition = _woundEndPos;
        _cutStartPos = _woundEndPos;
      }
      else
      {
        return;
      }
    }

    Vector2 woundCurrentPosition = new Vector2(_woundCurrentCutPosition.x, _woundCurrentCutPosition.y);
    
    Vector2 deltaPress = pressPosition - woundCurrentPosition;
    
    float deltaPressMagnitude = deltaPress.magnitude;

    // The press must stay within distanceToCut of the cut's tip, so the finger has to follow the
    // line rather than jump ahead.
    if (deltaPressMagnitude < distanceToCut)
    {
      Vector3 pressPositionInWoundLine = closestPointOnLine (_woundStartPos, _woundEndPos,
                               relativePoint);

      // Distance along the line from the end the cut began at; only a value larger than the
      // current length extends the cut, so moving backwards does nothing.
      float distStart = (pressPositionInWoundLine - _cutStartPos).magnitude;
      //Hemos movido el dedo en el buen sentido
      if (distStart > _woundCurrentLength)
      {
        _woundCurrentLength = distStart;
        _woundCurrentCutPosition = pressPositionInWoundLine;
        
        // Reaching the far end within tolerance completes the block, and that last step paints
        // nothing.
        if (System.Math.Abs(distStart - _woundTotalLength) < finishOperationTolerance )
        {
          Singleton<MGController>.Instance.MinigameBlockCompleted();
        }
        else
        {
          Vector2 texturePos = hit.textureCoord;
          if (cutWoundTexture != null)
          {
            // Wound paint is applied at the hit's UV only when a wound texture is assigned.
            paintTextureWithBrushColors(_cloneMeshTexture, texturePos,
              _cloneMeshPixels, _cutBrushPixels, _cutWoundPixels, _cutBrushWidth, _cloneMeshWidth);
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Dado una textura y una posición mira si hay que hacer el paint y en tal caso lo hace.
  /// </summary>
  /// <param name="texturePos">Posicion en la textura donde se quiere pintar</param>
  protected void paintTextureWithBrushColors(Texture2D baseTexture, Vector2 texturePos, Color[] texPixels, Color[] brushPixels, Color[] drawTexturePixels, int brushWidth, int texWidth)
  {
    // Converts UV in 0–1 to pixel coordinates; for example, u 0.25 on a 512-wide texture gives x
    // 128.
    texturePos.x *= baseTexture.width;
    texturePos.y *= baseTexture.height;

    // Repeat calls at the same pixel are ignored. Otherwise the call paints once
    // _framesFromLastPaint has reached _framesToNotPaint, and each skipped call raises that
    // counter.
    if (_lastTexturePos != texturePos)
    {
      if (_framesFromLastPaint >= _framesToNotPaint)
      {
        _lastTexturePos = texturePos;
        TextureDraw.drawTextureInPosWithBrushColors(baseTexture, (int) texturePos.x,
          (int) texturePos.y, texPixels, brushPixels, drawTexturePixels, brushWidth, texWidth);
        // Apply uploads the changed pixels so the renderer shows them.
        baseTexture.Apply();
        _framesFromLastPaint = 0;
      }
      else
      {
        _framesFromLastPaint++;
      }
    }
  }

  /// <summary>
  /// Projects vPoint onto the wound line, clamped to its ends. It uses the cached _woundDirection
  /// and _woundTotalLength, so vA and vB must be the wound's start and end, and vB is returned only
  /// as the clamp. With length 2, a projection of 3 returns vB and one of -0.5 returns vA.
  /// </summary>
  protected Vector3  closestPointOnLine(Vector3 vA, Vector3 vB, Vector3 vPoint)
  {
    Vector3 vVector1 = vPoint - vA;
    Vector3 vVector2 = _woundDirection;
    float lineLength = _woundTotalLength;


    float t = Vector3.Dot(vVector2, vVector1); 
		
    if (t <= 0)
      return vA;
		
    if (t >= lineLength)
      return vB;

    Vector3 vVector3 = vVector2 * t;

    Vector3 vClosestPoint = vA + vVector3;

    return vClosestPoint;
  }
}
