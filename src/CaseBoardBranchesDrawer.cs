/*
 * Hands each branch of case nodes to the child line drawer at the same index and forwards
 * refreshes to every drawer. Init must run before Refresh, which uses the bindings made in Init
 * rather than its branches argument.
 */
using System.Collections.Generic;
using UnityEngine;

public class CaseBoardBranchesDrawer : MonoBehaviour
{
    private CaseBoardLineDrawer[] _branchLineDrawer;

    public void Init(List<List<CaseNode>> branches)
    {
        _branchLineDrawer = GetComponentsInChildren<CaseBoardLineDrawer>();

        // On a count mismatch no drawer is initialized, so later refreshes find no bindings.
        if (_branchLineDrawer.Length != branches.Count)
        {
            return;
        }

        for (int i = 0; i < _branchLineDrawer.Length; i++)
        {
            CaseBoardLineDrawer branch = _branchLineDrawer[i];
            List<CaseNode> branchNodes = branches[i];
            branch.Init(branchNodes);
        }
    }

    public void Refresh(List<List<CaseNode>> branches)
    {
        foreach (CaseBoardLineDrawer branch in _branchLineDrawer)
        {
            branch.Refresh();
        }
    }
}
