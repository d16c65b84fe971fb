using UnityEngine;

/// <summary>
/// Opens the game's screens by instantiating their prefabs under the UI canvas. The main menu
/// instance is kept so the store and a new run can take it away.
/// </summary>
public class uiManager : MonoBehaviour
{
    public static uiManager Instance { get; set; }

    public GameObject UICanvas;
    public GameObject UICanvasLoading;

    public GameObject MainMenuPrefab;
    public GameObject ContinuePrefab;
    public GameObject GameOverPrefab;
    public GameObject OptionsPrefab;

    private GameObject _menu;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// reset is true when coming back from a finished run or from options, and puts the world
    /// back to its idle state first; the intro and the store pass false. The menu runs its own
    /// intro in its Start.
    /// </summary>
    public void LaunchMainMenu(bool reset)
    {
        if (reset)
        {
            GameManager.Instance.Initiate();
        }

        // Only one menu is ever kept.
        DestroyMenu();
        _menu = OpenScreen(MainMenuPrefab);
    }

    public void DestroyMenu()
    {
        if (_menu != null)
        {
            Destroy(_menu);
        }
        _menu = null;
    }

    public void StartGame()
    {
        DestroyMenu();
        GameManager.Instance.StartGame();
    }

    public void ShowContinue(int cost, bool withAds)
    {
        GameObject screen = OpenScreen(ContinuePrefab);
        screen.GetComponent<ContinueUIManager>().Show(cost, withAds);
    }

    public void Continue()
    {
        GameManager.Instance.Continue();
    }

    public void GameOver(bool withAnimation)
    {
        GameObject screen = OpenScreen(GameOverPrefab);
        screen.GetComponent<GameOverUIManager>().GameOver(withAnimation);
    }

    /// <summary>
    /// fromMenu tells the options screen where to return when it closes: the main menu or the
    /// game over screen.
    /// </summary>
    public void ShowOptions(bool fromMenu)
    {
        GameObject screen = OpenScreen(OptionsPrefab);
        screen.GetComponent<OptionsManager>().fromMenu = fromMenu;
    }

    public void SetBest()
    {
        GameManager.Instance.SetBest();
    }

    private GameObject OpenScreen(GameObject prefab)
    {
        GameObject screen = Instantiate(prefab);
        screen.transform.SetParent(UICanvas.transform, false);
        return screen;
    }
}
