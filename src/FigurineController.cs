using UnityEngine;

public class FigurineController : MonoBehaviour
{
    private MeshRenderer _meshRenderer;

    [SerializeField] private Material _normalMaterial;
    [SerializeField] private Material _lockedMaterial;
    [SerializeField] private int _figurineMaterialIndex = 1;

    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Changes only the slot at _figurineMaterialIndex, which must be below the renderer's material
    /// count. The materials getter returns a copy, so the array must be assigned back.
    /// </summary>
    public void ChangeMaterial(bool locked)
    {
        // Getting all the materials from the mesh renderer
        var materials = _meshRenderer.materials;

        // Changing only the one of interest, the one that represents the shirt of the figure
        materials[_figurineMaterialIndex] = locked ? _lockedMaterial : _normalMaterial;

        // All materials back to renderer
        _meshRenderer.materials = materials;
    }
}
