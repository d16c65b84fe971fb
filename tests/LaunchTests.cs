/*
 * Loads the main scene and checks that the loading canvas is up at 0.05 seconds and gone by 8,
 * with the menu open and a 0 on screen.
 */
using System.Linq;
using Xunit;

public class LaunchTests : SceneTest
{
    [Fact]
    public void LoadingScreenStaysUntilThePromotionClosesThenTheMenuShows()
    {
        Example.MainScene.Load(Data);
        Do("wait 0.05");
        Assert.True(GameManager.Instance.UIManager.UICanvasLoading.activeSelf);
        Do("wait 8");
        Assert.False(GameManager.Instance.UIManager.UICanvasLoading.activeSelf);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<MenuUIManager>());
        Assert.Contains("0", Screen());
    }
}
