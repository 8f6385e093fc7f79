/*
 * Drives the gacha button. It shows how many gachas are available and plays a 'Move' animation
 * while a new gacha is flagged. On click it opens the gacha screen unless an FTUE blocker forbids
 * it. The counter follows the wallet through OnGachaWalletModified, which is subscribed in Start
 * and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

// Workaround for the troubles of including namespaces and static references
using SceneManagement;

/// <summary>
/// UIElement controller for the Gacha button in HQ
/// </summary>
public class NavigationGachaButtonController : MonoBehaviour
{
    [SerializeField]
    private GameObject _counterParent;
    [SerializeField]
    private Text _counterText;

    private Button _actionButton;
    private Animator _animator;

    private void Awake()
    {
        _actionButton = GetComponent<Button>();
        _animator = GetComponent<Animator>();

        _actionButton.onClick.AddListener(OpenGachaScreen);
    }

    void Start()
    {
        if (PlayerProfile.Instance != null)
        {
            // 'Move' animates while the new-gacha flag is still set.
            _animator.SetBool("Move", PlayerProfile.Instance.Wallet.NewGachaAvailable);

            PlayerProfile.Instance.OnGachaWalletModified += RefreshState;
        }

        RefreshState();
    }

    void OnDisable()
    {
        if (PlayerProfile.Instance != null)
        {
            PlayerProfile.Instance.OnGachaWalletModified -= RefreshState;
        }
    }

    public void RefreshState()
    {
        if (PlayerProfile.Instance != null)
        {
            int gachasAvailable = PlayerProfile.Instance.Wallet.GachasAvailableAmount();
            _counterParent.SetActive(gachasAvailable > 0);
            // Hidden at zero; above 99 it reads 99+, e.g. 150 shows 99+ and 99 shows 99.
            _counterText.text = (gachasAvailable > 99) ? "99+" : gachasAvailable.ToString();
        }
    }

    public void OpenGachaScreen()
    {
        FTUEBlocker blocker = GetComponent<FTUEBlocker>();
        // A blocked click shows the FTUE narrative and opens nothing.
        if (blocker != null && blocker.CanClick() == false)
        {
            FTUEManager.Instance.ShowBlockNarrative();
            return;
        }

        // Reset counter
        PlayerProfile.Instance.Wallet.NewGachaAvailable = false;
        // Clearing the flag before opening stops the 'Move' animation.
        _animator.SetBool("Move", PlayerProfile.Instance.Wallet.NewGachaAvailable);

        // Abrir la escena
        GachaWindowSceneModel model = new GachaWindowSceneModel();
        model.sceneIndex = SceneManagement.SceneIndexEnum.GachaScreen;
        SceneTransitionManager.Instance.AddScene(SceneIndexEnum.GachaScreen, model, onTopOfCurrent: true);
    }
}
