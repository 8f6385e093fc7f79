using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ProfileEntry is the class to represent a journal entry like
/// image, blood type, finger print, etc.
/// </summary>
[Serializable]
public class ProfileEntry
{
    public string LocKey;
    public string UnlockingNodeID;
    public EEntryType Type;
    public Sprite Icon;
}

/// <summary>
/// ProfileInfo is the class that represent one profile for a character
/// implicated in a case, like suspect, victim
/// </summary>
[Serializable]
public class ProfileInfo
{
    public Sprite Picture;
    public string Name;
    public string Age;
    [Tooltip("LocKey for the gender")]
    public string Gender;    
    public bool IsGuilty;
    public List<ProfileEntry> Entries = new List<ProfileEntry>();
}
