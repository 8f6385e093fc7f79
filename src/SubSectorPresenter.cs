/*
 * Presents one slot in a sector that holds at most one game case. Init wires up the IDs, the
 * parent presenters, the case labels and the mesh. Both AssignCase overloads record the case and
 * its state, then show the label either at once or, when preCreateCase is set, after the mesh
 * animation length in a coroutine; that coroutine also turns PreAssigned into Assigned and
 * refreshes the mesh. Whether the slot can take a new case is decided by the assigned cases held
 * in AssignmentCaseManager, keyed by FullID, not by _state.
 */
using CasesSystem;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;


public class SubSectorPresenter : MonoBehaviour
{
    public enum SubSectorState
    {
        UnAssigned = 0,
        Assigned = 1,
        /// <summary>
        /// PreAssigned marks a case whose visuals are still waiting for the mesh animation to
        /// finish.
        /// </summary>
        PreAssigned = 2,
    }

    #region vars
    private int _districtID;
    private int _sectorID;
    private int _subsectorID;
    private DistrictPresenter _parentDistrictPresenter;
    private SectorPresenter _parentSectorPresenter;
    private GameCase _currentCase;
    [SerializeField] private SubSectorState _state = SubSectorState.UnAssigned;
    private AssigmentCaseLabel _assigmentLabel;
    private PartnerCaseLabel _partnerLabel;
    private ConsultantCaseLabel _consultantLabel;
    #endregion
    #region properties
    /// <summary>
    /// For example, "D1S2Ss0"; this is the key checked in
    /// AssignmentCaseManager.AllCurrentAssignedCases.
    /// </summary>
    public string FullID { get { return "D" + _districtID + "S" + _sectorID + "Ss" + _subsectorID; } }
    public SectorPresenter ParentSectorPresenter
    { get
        {
            return _parentSectorPresenter;
        }
    }
    public SubSectorMeshController meshPresenter { get; private set; }
    public GameCase CurrentCase
    {
        get
        {
            return _currentCase;
        }
    }
    public SubSectorState State
    {
        get
        {
            return _state;
        }
    }

    #endregion
    #region methods

    public void Init(DistrictPresenter parentDistrict, SectorPresenter parentSector, int districtID, int sectorID, int subsectorID)
    {
        _districtID = districtID;
        _sectorID = sectorID;
        _subsectorID = subsectorID;

        _parentDistrictPresenter = parentDistrict;
        _parentSectorPresenter = parentSector;

        _assigmentLabel = GetComponentInChildren<AssigmentCaseLabel>(true);
        _partnerLabel = GetComponentInChildren<PartnerCaseLabel>(true);
        _consultantLabel = GetComponentInChildren<ConsultantCaseLabel>(true);

        meshPresenter = _parentDistrictPresenter.GetSubSectorMeshPresenter(this);
        _assigmentLabel.Init(_parentDistrictPresenter);
        _partnerLabel.Init(_parentDistrictPresenter);

        _assigmentLabel.Disable();

        UpdateState(false);
    }


    public void RefreshState(bool animated)
    {
        UpdateState(animated);
    }

    private void UpdateState(bool animated)
    {
    }

    /// <summary>
    /// Handles logic for assigning AssigmentCase instance, generates state, instantiates label & updates mesh special color.
    /// </summary>
    /// <param name="newCase"></param>
    public void AssignCase(GameCase newCase, bool preCreateCase = false)
    {
        // The internal data is updated first so that the delayed coroutine sees the new case and
        // state.
        UpdateInternalData(newCase, preCreateCase);

        if (preCreateCase)
        {
            StartCoroutine(UpdateCaseVisuals(meshPresenter.AnimationLength));
        }
        else
        {
            UpdateGameLabel();
        }
    }

    private IEnumerator UpdateCaseVisuals(float time) //to sync with animation
    {
        // The wait always uses the mesh's AnimationLength.
        yield return new WaitForSeconds(meshPresenter.AnimationLength);
        UpdateGameLabel();
        if (_state == SubSectorState.PreAssigned)
        {
            _state = SubSectorState.Assigned;
        }
        // The mesh receives the slot state and whether the parent sector is currently Available.
        meshPresenter.UpdateState(_state, _parentSectorPresenter.State == SectorPresenter.SectorState.Available, true);
    }

    /// <summary>
    /// Consultant cases use the consultant label with the full consultant info instead of
    /// UpdateGameLabel.
    /// </summary>
    public void AssignCase(IConsultantInfo consultant, bool preCreateCase = false)
    {
        UpdateInternalData(consultant.GetGameCase(), preCreateCase);

        if (preCreateCase)
        {
            StartCoroutine(UpdateCaseVisuals(consultant, meshPresenter.AnimationLength));
        }
        else
        {
            _consultantLabel.Display(consultant);
        }
    }

    private IEnumerator UpdateCaseVisuals(IConsultantInfo consultant, float time) //to sync with animation
    {
        yield return new WaitForSeconds(meshPresenter.AnimationLength);
        _consultantLabel.Display(consultant);
        if (_state == SubSectorState.PreAssigned)
        {
            _state = SubSectorState.Assigned;
        }
        meshPresenter.UpdateState(_state, _parentSectorPresenter.State == SectorPresenter.SectorState.Available, true);
    }

    private void UpdateInternalData(GameCase newCase, bool preCreateCase)
    {
        _currentCase = newCase;
        // A null case gives UnAssigned and a non-null case gives Assigned, or PreAssigned when
        // preCreateCase is set.
        _state = (_currentCase != null)? SubSectorState.Assigned: SubSectorState.UnAssigned;
        if (preCreateCase && _currentCase != null)
        {
            _state = SubSectorState.PreAssigned;
        }
    }

    private void UpdateGameLabel()
    {
        //we only update logic associated with label. Visual representation is handled in meshpresenter
        if (_currentCase.CaseMapType == GameCase.CaseType.Assignment)
        {
            AssignmentCase ac = AssignmentCaseManager.Instance.PossibleAssigmentCasesDB[_currentCase.ID];
            _assigmentLabel.Display(ac);
        }
        else if (_currentCase.CaseMapType == GameCase.CaseType.Partner)
        {
            PartnerCase pc = AssignmentCaseManager.Instance.PossiblePartnerCases.FirstOrDefault(x => x.ID == _currentCase.ID);
            // The partner case's position in the possible partner list is written into CaseIndex
            // before it is displayed.
            pc.CaseIndex = AssignmentCaseManager.Instance.PossiblePartnerCases.IndexOf(pc);
            _partnerLabel.Display(pc);
        }
    }

    /// <summary>
    /// Clears the case and hides the assignment and partner labels; the mesh and
    /// AssignmentCaseManager are not updated here.
    /// </summary>
    public void RemoveCurrentCase()
    {
        _currentCase = null;
        _state = SubSectorState.UnAssigned;
        _assigmentLabel.Disable();
        _partnerLabel.Disable();
    }

    public bool IsAvailableForCases()
    {
        // Availability depends only on whether FullID is a key among the currently assigned cases,
        // not on _state.
        return !AssignmentCaseManager.Instance.AllCurrentAssignedCases.ContainsKey(FullID);
    }
    #endregion
}
