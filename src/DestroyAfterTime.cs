using UnityEngine;

/// <summary>
/// Destroys its object _lifeTime seconds after it starts, or at once through ForceDestroy.
/// </summary>
public class DestroyAfterTime : MonoBehaviour
{
    [SerializeField]
    private float _lifeTime = 2f;

    private void Start()
    {
        Destroy(gameObject, _lifeTime);
    }

    public void ForceDestroy()
    {
        Destroy(gameObject);
    }
}
