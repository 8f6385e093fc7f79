/*
 * Animates one subsector's materials between blend values. Init gives every renderer beneath it
 * its own material copy with a random offset. UpdateState then drives each copy's "_blend" float
 * to 2 when the subsector is not available, 0 when unassigned or preassigned, and 1 when assigned,
 * tweened over five seconds or set at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class SubSectorMeshController : MonoBehaviour
{
    public string FullID
    {
        get
        {
            return "D" + _districtID + "S" + _sectorID + "Ss" + _subsectorID;
        }
    }

    public float AnimationLength
    {
        get
        {
            return _animationLenght;
        }
    }

    int _districtID = -1;
    int _sectorID = -1;
    int _subsectorID = -1;

    List<Material> _coreMaterials = new List<Material>();
    float _animationLenght = 5.0f;

    public void Init(int districtID, int sectorID, int subsectorID)
    {
        _districtID = districtID;
        _sectorID = sectorID;
        _subsectorID = subsectorID;

        // Without the includeInactive flag, renderers on inactive children are left out.
        List<MeshRenderer> renderers = GetComponentsInChildren<MeshRenderer>().ToList();

        _coreMaterials = new List<Material>();

        foreach (MeshRenderer meshRendered in renderers)
        {
            // Each renderer gets its own material copy, so blend changes stay within this
            // subsector, and a random "_initialOffset" from 0 to 10 sets the copies apart.
            Material materialInstance = Instantiate(meshRendered.material);
            meshRendered.material = materialInstance;
            materialInstance.SetFloat("_initialOffset", UnityEngine.Random.value * 10.0f);

            _coreMaterials.Add(materialInstance);
        }
    }

    public void UpdateState(SubSectorPresenter.SubSectorState subSectorState, bool isAvailable, bool animated)
    {
        // Running tweens are killed first, so a new state doesn't compete with an unfinished
        // transition.
        foreach (Material mat in _coreMaterials)
        {
            mat.DOKill();
        }

        // Unavailability overrides the state: the blend goes to 2 whatever the assignment.
        if (isAvailable == false)
        {
            foreach (Material mat in _coreMaterials)
            {
                if (animated)
                {
                    mat.DOFloat(2.0f, "_blend", _animationLenght);
                }
                else
                {
                    mat.SetFloat("_blend", 2.0f);
                }
            }
        }
        else
        {
            // Any state not listed leaves the blend unchanged.
            switch (subSectorState)
            {
                case SubSectorPresenter.SubSectorState.UnAssigned:
                case SubSectorPresenter.SubSectorState.PreAssigned:
                    foreach (Material mat in _coreMaterials)
                    {
                        if (animated)
                        {
                            mat.DOFloat(0.0f, "_blend", _animationLenght);
                        }
                        else
                        {
                            mat.SetFloat("_blend", 0.0f);
                        }
                    }
                    break;
                case SubSectorPresenter.SubSectorState.Assigned:
                    foreach (Material mat in _coreMaterials)
                    {
                        if (animated)
                        {
                            mat.DOFloat(1.0f, "_blend", _animationLenght);
                        }
                        else
                        {
                            mat.SetFloat("_blend", 1.0f);
                        }
                    }
                    break;
            }
        }
    }

}
