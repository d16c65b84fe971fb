/*
 * Each method hands one fixed social-page address to Application.OpenURL, which opens it outside
 * the game; none keeps state, takes input or checks whether the page opened.
 */
using UnityEngine;

/// <summary>
/// Opens the studio's social pages.
/// </summary>
public static class URLUtil
{
    public static void OpenTwitter()
    {
        Application.OpenURL("https://twitter.com/STUDIO_ID");
    }

    public static void OpenFacebook()
    {
        Application.OpenURL("https://www.facebook.com/STUDIO_ID");
    }

    public static void OpenInstagram()
    {
        Application.OpenURL("https://www.instagram.com/STUDIO_ID");
    }

    public static void OpenYoutube()
    {
        Application.OpenURL("https://www.youtube.com/channel/STUDIO_ID");
    }
}
