/*
 * Drives how one sector of the map looks. Init, called by the district with its numbers, finds the
 * sector's prop groups and staff slot by two-digit child names, takes the district's locked and
 * available materials, and initialises each SubSectorMeshController beneath it. UpdateState then
 * maps the presenter's state onto one of three looks; each look activates one prop group, hides
 * the others and sets the material on the area and slot renderers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class SectorMeshController : MonoBehaviour
{
    public string FullID
    {
        get
        {
            // For example, district 1 and sector 0 give "D1S0".
            return "D" + _districtID + "S" + _sectorID;
        }
    }

    public List<SubSectorMeshController> SubSectors
    {
        get
        {
            // Returns the stored list itself, not a copy, unlike the district's sector getter.
            return _subSectors;
        }
    }

    int _districtID = -1;
    int _sectorID = -1;

    MeshRenderer _areaRenderer;
    MeshRenderer _staffSlotRenderer;
    MeshRenderer _highlightRenderer;

    Material _sectorLockedMaterial;
    Material _sectorAvailableMaterial;

    List<SubSectorMeshController> _subSectors = new List<SubSectorMeshController>();
    List<GameObject> _lockedElements = new List<GameObject>();
    List<GameObject> _crimeAvailableElements = new List<GameObject>();
    List<GameObject> _sectorCompletedElements = new List<GameObject>();
    float _animationLenght = 5.0f;

    public void Init(DistrictMeshController coreDistrict, int districtID, int sectorID)
    {
        _districtID = districtID;
        _sectorID = sectorID;

        _sectorLockedMaterial = coreDistrict.SectorLockedMaterial;
        _sectorAvailableMaterial = coreDistrict.SectorAvailableMaterial;

        // Child names use the sector number counted from one and padded to two digits: sectorID 0
        // gives "01", so the children are "baseprops_01", "crimeprops_01", "cleanprops_01" and
        // "01_slot".
        string mainStr = (sectorID + 1).ToString("00");

        _highlightRenderer = GetComponent<MeshRenderer>();

        {
            Transform lockedProps = transform.Find("baseprops_" + mainStr);
            // A missing prop group is skipped, which leaves that look with no props to show.
            if (lockedProps != null)
            {
                _lockedElements.Add(lockedProps.gameObject);
            }

            Transform crimedProps = transform.Find("crimeprops_" + mainStr);
            if (crimedProps != null)
            {
                _crimeAvailableElements.Add(crimedProps.gameObject);
            }

            Transform cleanProps = transform.Find("cleanprops_" + mainStr);
            if (cleanProps != null)
            {
                _sectorCompletedElements.Add(cleanProps.gameObject);
            }
        }

        // This is the same MeshRenderer as _highlightRenderer; it is the sector's area mesh and is
        // forced visible.
        _areaRenderer = transform.GetComponent<MeshRenderer>();
        _areaRenderer.enabled = true;

        // The slot child is required; without it this line throws NullReferenceException.
        _staffSlotRenderer = transform.Find(mainStr + "_slot").GetComponent<MeshRenderer>();

        // Subsectors are numbered by their order in the hierarchy, inactive ones included.
        _subSectors = GetComponentsInChildren<SubSectorMeshController>(true).ToList();

        for (int j = 0; j < _subSectors.Count; j++)
        {
            SubSectorMeshController subSector = _subSectors[j];

            subSector.Init(_districtID, _sectorID, j);
        }
    }

    public void ManageSectorHighlight(bool state)
    {
    }

    public void UpdateState(SectorPresenter sectorData, bool animated, string materialToApply = null)
    {
        switch (sectorData.State)
        {
            case SectorPresenter.SectorState.Locked:
                ChangeMeshElementsToLocked();
                break;
            case SectorPresenter.SectorState.Available:
                ChangeMeshElementsToAvailable();
                break;
            case SectorPresenter.SectorState.Completed:
                // A completed sector keeps the available look until an upgrade has been selected.
                if (sectorData.HasUpgradeBeenSelected())
                {
                    ChangeMeshElementsToCompleted(materialToApply);
                }
                else
                {
                    ChangeMeshElementsToAvailable();
                }
                break;
        }
    }

    void ChangeMeshElementsToLocked()
    {
        foreach (GameObject element in _lockedElements)
        {
            element.SetActive(true);
        }

        foreach (GameObject element in _crimeAvailableElements)
        {
            element.SetActive(false);
        }

        foreach (GameObject element in _sectorCompletedElements)
        {
            element.SetActive(false);
        }

        // Locked look: base props only, with the district's locked material on both renderers.
        _areaRenderer.material = _sectorLockedMaterial;
        _staffSlotRenderer.material = _sectorLockedMaterial;
    }

    void ChangeMeshElementsToAvailable()
    {
        foreach (GameObject element in _lockedElements)
        {
            element.SetActive(false);
        }

        foreach (GameObject element in _crimeAvailableElements)
        {
            element.SetActive(true);
        }

        foreach (GameObject element in _sectorCompletedElements)
        {
            element.SetActive(false);
        }

        _areaRenderer.material = _sectorAvailableMaterial;
        _staffSlotRenderer.material = _sectorAvailableMaterial;
    }

    void ChangeMeshElementsToCompleted(string materialPathName)
    {
        foreach (GameObject element in _lockedElements)
        {
            element.SetActive(false);
        }

        foreach (GameObject element in _crimeAvailableElements)
        {
            element.SetActive(false);
        }

        foreach (GameObject element in _sectorCompletedElements)
        {
            element.SetActive(true);
        }

        // An empty path falls back to the available material; otherwise the material is loaded
        // from Resources by that path.
        Material newMaterial = (string.IsNullOrEmpty(materialPathName) == false) ? Resources.Load<Material>(materialPathName) : _sectorAvailableMaterial;
        _areaRenderer.material = newMaterial;
        _staffSlotRenderer.material = newMaterial;
    }

}
