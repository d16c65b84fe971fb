// Stand-in for small outside plugins: Google Play Games, InControl, VoxelBusters sharing, Thinksquirrel camera shake, Unity Social play sessions, the SelriniaReporter crash client.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GooglePlayGames
{
    public static class PlayGamesPlatform
    {
        public static bool Activated;

        static PlayGamesPlatform()
        {
            Engine.Resetting += () => Activated = false;
        }

        /// <summary>
        /// Only sets a flag; Google Play Games' Activate also makes its platform the one behind
        /// Unity's Social API and returns that platform.
        /// </summary>
        public static void Activate()
        {
            Activated = true;
            Engine.Print("PlayGames: activated");
        }
    }
}

namespace InControl
{
    public class TwoAxisInputControl
    {
        public float X { get; private set; }
        public float Y { get; private set; }

        public void Set(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public class InputDevice
    {
        public readonly TwoAxisInputControl Direction = new TwoAxisInputControl();
    }

    public static class InputManager
    {
        // The host sets the direction, e.g. InputManager.ActiveDevice.Direction.Set(0, 1).
        public static InputDevice ActiveDevice { get; private set; } = new InputDevice();

        static InputManager()
        {
            Engine.Resetting += () => ActiveDevice = new InputDevice();
        }
    }
}

namespace VoxelBusters.NativePlugins
{
    public enum eShareResult
    {
        CLOSED
    }

    public delegate void SharingCompletion(eShareResult result);

    public class ShareSheet
    {
        public string Text;
        public string ImagePath;

        public void AttachImageAtPath(string path)
        {
            ImagePath = path;
        }
    }

    public class Sharing
    {
        public ShareSheet LastShown;

        /// <summary>
        /// The completion runs at once inside ShowView with CLOSED and nothing is displayed; the
        /// plugin shows a native share sheet and reports when the player dismisses it.
        /// </summary>
        public void ShowView(ShareSheet sheet, SharingCompletion onCompletion)
        {
            LastShown = sheet;
            Engine.Print("Share: " + sheet.Text + " [" + sheet.ImagePath + "]");
            if (onCompletion != null)
            {
                onCompletion(eShareResult.CLOSED);
            }
        }
    }

    public static class NPBinding
    {
        public static Sharing Sharing { get; private set; } = new Sharing();

        static NPBinding()
        {
            Engine.Resetting += () => Sharing = new Sharing();
        }
    }
}

namespace Thinksquirrel.Utilities
{
    public class CameraShake : MonoBehaviour
    {
        public static int Shakes;

        static CameraShake()
        {
            Engine.Resetting += () => Shakes = 0;
        }

        /// <summary>
        /// Only counts and prints; the library's ShakeAll moves the cameras of every CameraShake in
        /// the scene.
        /// </summary>
        public static void ShakeAll()
        {
            Shakes++;
            Engine.Print("CameraShake: shake");
        }
    }
}

namespace UnitySocial
{
    public static class PlaySession
    {
        public static bool isActive { get; private set; }
        public static readonly List<Dictionary<string, double>> Events = new List<Dictionary<string, double>>();

        static PlaySession()
        {
            Engine.Resetting += () =>
            {
                isActive = false;
                Events.Clear();
            };
        }

        public static void Begin()
        {
            isActive = true;
            Engine.Print("PlaySession: begin");
        }

        public static void Cancel()
        {
            isActive = false;
            Engine.Print("PlaySession: cancel");
        }

        public static void End()
        {
            isActive = false;
            Engine.Print("PlaySession: end");
        }

        public static void SendEvent(Dictionary<string, double> parameters)
        {
            Events.Add(new Dictionary<string, double>(parameters));
            Engine.Print("PlaySession: event {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
        }
    }
}

namespace SelriniaReporter
{
    public class SentReport
    {
        public string AppId;
        public string ApplicationVersion;
        public string Message;
        public string StackTrace;
    }

    public class SelriniaReportClient
    {
        public static readonly List<SentReport> Reports = new List<SentReport>();

        readonly string _appId;

        static SelriniaReportClient()
        {
            Engine.Resetting += () => Reports.Clear();
        }

        public SelriniaReportClient(string appId)
        {
            _appId = appId;
        }

        public string ApplicationVersion { get; set; }

        public void Send(string message, string stackTrace)
        {
            Reports.Add(new SentReport { AppId = _appId, ApplicationVersion = ApplicationVersion, Message = message, StackTrace = stackTrace });
            Engine.Print("Report: " + message);
        }
    }
}
