/*
 * Keeps the saved record of case progress: completed node IDs with the current and previous
 * completed flag, the last saved step per node, completed case IDs, and the last completed
 * minigame. Writers call PartialSave so changes persist. Readers such as the nodes handler query
 * completion and step indexes by full node ID. RemmapingPartner copies existing entries to new IDs
 * built from regex captures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SaveSystem;
using UnityEngine;

public class CaseBoardProgressionManager : Singleton<CaseBoardProgressionManager>
{
    /// <summary>
    /// A new state counts as completed and not previously completed, so IsNodeJustCompleted is true
    /// after the first CompleteNode and false after any repeat.
    /// </summary>
    [Serializable]
    private class NodeState
    {
        public bool wasCompleted;
        public bool isCompleted = true;
    }

    [SaveData]
    [HideInInspector]
    public string lastCompletedMinigame;
    public int CasesCompletedCount => _completedCasesList.Count;
    [SaveData]
    private List<String> _completedCasesList = new List<string>();
    [SaveData]
    private Dictionary<String, NodeState> _completedNodesTable = new Dictionary<string, NodeState>();
    [SaveData]
    private Dictionary<string, int> _completedNodesSteps = new Dictionary<string, int>();

    public void CompleteNode(string nodeID, bool isMinigame = false)
    {
        NodeState node;
        if (_completedNodesTable.TryGetValue(nodeID, out node))
        {
            node.wasCompleted = node.isCompleted;
            node.isCompleted = true;
        }
        else
        {
            _completedNodesTable.Add(nodeID, new NodeState());
        }

        if (isMinigame)
        {
            lastCompletedMinigame = nodeID;
        }

        SaveSystem.SaveDataManager.Instance.PartialSave(this);
    }

    /// <summary>
    /// Stores the given step as is, so a lower step overwrites a higher one.
    /// </summary>
    public void CompleteNodeStep(string nodeID, int step)
    {
        if (!_completedNodesSteps.ContainsKey(nodeID))
        {
            _completedNodesSteps.Add(nodeID, step);
        }
        else
        {
            _completedNodesSteps[nodeID] = step;
        }

        SaveSystem.SaveDataManager.Instance.PartialSave(this, "_completedNodesSteps");
    }

    //Call IsNodeCompleted in CaseNode with fullNodeId
    public bool IsNodeCompleted(string id)
    {
        return _completedNodesTable.ContainsKey(id) && _completedNodesTable[id].isCompleted;
    }

    public bool IsNodeJustCompleted(string id)
    {
        return _completedNodesTable.ContainsKey(id) && !_completedNodesTable[id].wasCompleted && _completedNodesTable[id].isCompleted;
    }

    /// <summary>
    /// -1 means no step is saved, so callers can add one to get a count.
    /// </summary>
    public int GetLastCompletedNodeStepIndex(string id)
    {
        if (_completedNodesSteps.ContainsKey(id))
        {
            return _completedNodesSteps[id];
        }

        return -1;
    }

    public int RemmapingPartner(Regex matchRegex, string[] finalPattern, int[] patternUsage)
    {
        // Iterates a copy so entries can be written into the live table during the loop. New keys
        // share the old key's NodeState object, so later changes to one show under both.
        Dictionary<string, NodeState> completeTable = new Dictionary<string, NodeState>(_completedNodesTable);
        int maxPartnerCompleted = 0;
        
        foreach (var keypair in completeTable)
        {
            Match mathValue = matchRegex.Match(keypair.Key);

            if (mathValue.Success)
            {
                Group group = mathValue.Groups[1];
                CaptureCollection captures = group.Captures;

                for(int i = 0; i < captures.Count; ++i)
                {
                    Capture capture = captures[i];
                    string partnerValue = capture.Value;
                    // Each capture of group 1 must be numeric, or Convert.ToInt32 throws.
                    int intValue = Convert.ToInt32(capture.Value);
                    if (keypair.Value.isCompleted)
                    {
                        maxPartnerCompleted = Mathf.Max(intValue, maxPartnerCompleted);
                    }

                    // A value of 1 is written under every pattern whose usage is at least 1, while
                    // any other value stops at the first pattern that fits. Example: patterns
                    // A(index) and B(index) with usage 2 and 5: capture 1 writes A1 and B1, and
                    // capture 3 writes only B3.
                    for (int j = 0; j < finalPattern.Length; j++)
                    {
                        if (intValue <= patternUsage[j])
                        {
                            string formatString = finalPattern[j].Replace("(index)", partnerValue);
                            _completedNodesTable[formatString] = keypair.Value;

                            if (_completedNodesSteps.ContainsKey(keypair.Key))
                            {
                                _completedNodesSteps[formatString] = _completedNodesSteps[keypair.Key];
                            }

                            if (intValue != 1)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        SaveSystem.SaveDataManager.Instance.PartialSave(this, "_completedNodesTable");
        SaveSystem.SaveDataManager.Instance.PartialSave(this, "_completedNodesSteps");

        // Highest captured value among completed entries, or 0 if none match.
        return maxPartnerCompleted;
    }

    public void CompleteCase(string caseID)
    {
        // Duplicates are kept, so CasesCompletedCount counts every call.
        _completedCasesList.Add(caseID);
    }

    public bool isCaseCompleted(string caseID)
    {
        // Substring match: any completed ID that contains caseID counts.
        return _completedCasesList.Any(x => x.Contains(caseID));
    }

    public int AmountOfCompletedNodesOnCase(string caseID)
    {
        // Counts entries by prefix, whatever their isCompleted flag.
        return _completedNodesTable.Where(x => x.Key.StartsWith(caseID)).Count();
    }

    public void ResetProgressForAllCases()
    {
        _completedCasesList.Clear();
        _completedNodesTable.Clear();
        _completedNodesSteps.Clear();
        // Clears only in memory; no PartialSave is called here.
        lastCompletedMinigame = string.Empty;
    }

    public void ResetNodeProgressForCase(string caseID)
    {
        // Removes completion entries whose ID contains caseID. Saved steps and the completed case
        // list are left as they are.
        var possibleCaseNodes = _completedNodesTable.Where(x => x.Key.Contains(caseID)).ToList();
        foreach (var node in possibleCaseNodes)
        {
            _completedNodesTable.Remove(node.Key);
        }
    }
}
