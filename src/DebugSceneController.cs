/*
 * Declares the inspector-wired controls of a debug scene. These include input fields for currency,
 * staff, reputation, safety, camera and theme values, along with screen roots, grids and caseboard
 * dropdowns. The shown code only declares these fields and does not read or write any of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DebugSceneController : SceneManagement.SceneController
{
    /// RCG (Random Crime Generator)

    [SerializeField] private Text _info;

    /// Hard Currency
    [SerializeField] private InputField _currencyValue;

    /// Staff
    [SerializeField] private InputField _trainingCardsValue;

    /// Reputation points
    [SerializeField] private InputField _reputationPointsValue;

    /// Safety points
    [SerializeField] private InputField _safetyPointsValue;

    /// Savefile
    [SerializeField] private Text _savefilePathText;
    [SerializeField] private InputField _savefileNameValue;

    /// <summary>
    /// Each debug screen has its own root object, so a panel can be switched as a whole.
    /// </summary>
    [SerializeField] private GameObject _regularScreen;
    [SerializeField] private GameObject _rcgScreen;
    [SerializeField] private GameObject _saveFileScreen;
    [SerializeField] private GameObject _headquartersScreen;

    /// Camera Drag handling
    [SerializeField] private InputField _cameraDrag;
    [SerializeField] private InputField _cameraSmoothTime;
    [SerializeField] private InputField _movementSmooth;
    [SerializeField] private InputField _inertialMultiplier;

    /// RCG
    [SerializeField] private Dropdown _themeSelection;
    [SerializeField] private InputField _themeId;
    [SerializeField] private InputField _minigameIndex;

    /// MicroIAP Drag handling
    [SerializeField] private InputField[] _packageIds;
    [SerializeField] private Text _infoLabel;

    /// <summary>
    /// _currentGrid indexes into grids and starts at the first entry.
    /// </summary>
    [SerializeField] private GameObject[] grids;
    private int _currentGrid = 0;

    [Header("Go To Caseboard")]
    [SerializeField] private GameObject _goToCaseboardScreen;

    [SerializeField] private Dropdown _caseboardTypeSelection;
    [SerializeField] private Dropdown _caseboardSelection;
    [SerializeField] private Text _caseboardCaseInfo;
    
    [Header("Headquarters Debug menu")]
    [SerializeField] private InputField _increaseCasesAmount;
    [SerializeField] private Text _amountCasesCompleted;

    [Header("RCG Test")]
    [SerializeField] private List<string> _themeNames = new List<string>();

    private Color _defaultDebugBtnColor = new Color(255, 255, 255, 68);
    /// <summary>
    /// Because it is static, one value is shared by every instance and survives scene reloads
    /// within a run.
    /// </summary>
    private static bool _debugBtnEnabled = true;
}
