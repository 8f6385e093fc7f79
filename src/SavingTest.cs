/*
 * Singleton component with one SaveData field for each kind of value the save system is exercised
 * with: primitives, a nested class and struct, lists of each, and dictionaries. Start and Update
 * are empty, so values come only from the inspector or from loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class SavingTest : Singleton<SavingTest>
{
    [SaveSystem.SaveData] [SerializeField] int integer;
    [SaveSystem.SaveData] [SerializeField] float floating;
    [SaveSystem.SaveData] [SerializeField] string word;

    [SaveSystem.SaveData] [SerializeField] TestClass classTest;
    [SaveSystem.SaveData] [SerializeField] Structure structTest;
    [SaveSystem.SaveData] [SerializeField] List<int> intList;
    [SaveSystem.SaveData] [SerializeField] List<TestClass> classList;
    [SaveSystem.SaveData] [SerializeField] List<Structure> structList;

    /// <summary>
    /// Unity does not serialize Dictionary fields, so these three get no inspector value and stay
    /// null until a load assigns them.
    /// </summary>
    [SaveSystem.SaveData] [SerializeField] Dictionary<int, int> intDict;
    [SaveSystem.SaveData] [SerializeField] Dictionary<string, TestClass> classDict;
    [SaveSystem.SaveData] [SerializeField] Dictionary<int, Structure> structDict;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    [System.Serializable]
    class TestClass
    {
        [SerializeField] public int integer;
        [SerializeField] public float floting;
        [SerializeField] public string word;
        [SerializeField] public Structure insideStruct;
    }

    [System.Serializable]
    struct Structure
    {
        [SerializeField] public int integer;
        [SerializeField] public float floting;
        [SerializeField] public string word;
    }
}
