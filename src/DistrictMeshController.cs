/*
 * Numbers and initialises the sector meshes of one district: Init stores the district number,
 * gathers every SectorMeshController beneath this object and initialises each one with its
 * position as sector number, and the sectors copy their materials from this object's public
 * fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class DistrictMeshController : MonoBehaviour
{
    public string FullID
    {
        get
        {
            return "D" + _districtID;
        }
    }

    public Material SectorLockedMaterial;
    public Material SectorAvailableMaterial;
    public Material SectorCompletedMaterial;

    int _districtID = -1;
    List<SectorMeshController> _districtSectors = new List<SectorMeshController>();

    public void Init(int districtID)
    {
        _districtID = districtID;

        // True includes inactive children; the order returned fixes each sector's number.
        _districtSectors = GetComponentsInChildren<SectorMeshController>(true).ToList();

        for (int i = 0; i < _districtSectors.Count; i++)
        {
            SectorMeshController sectorMesh = _districtSectors[i];

            sectorMesh.Init(this, districtID, i);
        }
    }

    public List<SectorMeshController> GetAllSectorsMeshesInDistrict()
    {
        // Returns a fresh list, so callers can't change the stored one.
        return _districtSectors.ToList();
    }

    public List<SubSectorMeshController> GetAllSubSectorsMeshesInDistrict()
    {
        List<SubSectorMeshController> meshes = new List<SubSectorMeshController>();

        foreach (SectorMeshController sectorMesh in _districtSectors)
        {
            meshes.AddRange(sectorMesh.SubSectors);
        }

        return meshes;
    }
}
