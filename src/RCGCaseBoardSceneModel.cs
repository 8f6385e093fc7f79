/*
 * Scene model carrying the identifier data that the board controller rebuilds from.
 */
using AssetBundles;
using CasesSystem;
using RandomCaseGeneration;
using SceneManagement;
using UnityEngine;
using UnityEngine.UI;

public class RCGCaseBoardSceneModel : SceneModel
{
    public IDRCGData idData;
}
