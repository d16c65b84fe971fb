// The host's commands: each line typed (or given by a test) drives the engine stand-in's frames,
// input, app state and screen, or touches a button or toggle of the game's UI.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Lookups in Click use these flags, so private and static members can be reached as
        /// buttons or toggles as well as public instance ones.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Runs one command; returns false after quit. An exception inside the game is logged as the
        /// engine logs one (and kept in Engine.Errors), and the game goes on.
        /// </summary>
        public static bool Execute(string line)
        {
            // Removing empty entries makes runs of spaces act as one separator; an empty or
            // all-space line gives no words and is skipped without ending the loop.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            try
            {
                return Run(words);
            }
            catch (Exception ex)
            {
                // Click runs game methods through MethodInfo.Invoke, which wraps whatever they
                // throw in a TargetInvocationException, so the inner exception is unwrapped and
                // the game's own error is the one recorded and logged. Returning true keeps
                // reading commands.
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Engine.Errors.Add(inner);
                Debug.LogException(inner);
                return true;
            }
        }

        /// <summary>
        /// Each case's guard checks the word count and argument form, so a wrong count or a bad
        /// number falls through to the default usage line instead of throwing. Only quit returns
        /// false.
        /// </summary>
        static bool Run(string[] words)
        {
            float seconds;
            switch (words[0])
            {
                // For example, "wait 1.5" advances the engine 1.5 seconds, while "wait -1" or
                // "wait x" fails TryNumber and prints the usage line.
                case "wait" when words.Length == 2 && TryNumber(words[1], out seconds):
                    Engine.Run(seconds);
                    break;
                case "tap" when words.Length == 1:
                    Press(0);
                    break;
                case "hold" when words.Length == 2 && TryNumber(words[1], out seconds):
                    Press(seconds);
                    break;
                // The pattern binds first, so this reads (2 or 3 words) and a dot in the target;
                // requiring the dot means Click's LastIndexOf always finds one.
                case "click" when words.Length is 2 or 3 && words[1].Contains('.'):
                    Click(words[1], words.Length == 3 ? words[2] : null);
                    break;
                case "pause" when words.Length == 1:
                    Engine.Pause(true);
                    break;
                case "resume" when words.Length == 1:
                    Engine.Pause(false);
                    break;
                case "turn" when words.Length == 1:
                    // Any orientation other than Portrait becomes Portrait. The width and height
                    // swap, so 1080×1920 becomes 1920×1080, and the safe area is reset to cover
                    // the whole new screen.
                    bool portrait = Screen.orientation == ScreenOrientation.Portrait;
                    Screen.orientation = portrait ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
                    (Screen.width, Screen.height) = (Screen.height, Screen.width);
                    Screen.safeArea = new Rect(0, 0, Screen.width, Screen.height);
                    break;
                case "screen" when words.Length == 1:
                    // Texts are printed in Engine.Objects order, taken only from active objects,
                    // and skipped when disabled, empty or fully transparent.
                    foreach (Text text in Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Text>()))
                    {
                        if (text.enabled && text.text.Length > 0 && text.color.a > 0)
                        {
                            Engine.Print(text.text);
                        }
                    }
                    break;
                case "quit" when words.Length == 1:
                    // Returning false makes Execute return false, which is what ends the caller's
                    // read loop.
                    Engine.Quit();
                    return false;
                default:
                    Engine.Print("Unknown command: " + string.Join(" ", words)
                        + " (wait S, tap, hold S, click Component.Member [value], pause, resume, turn, screen, quit)");
                    break;
            }
            return true;
        }

        /// <summary>
        /// The jump key held for that many seconds (one frame when 0), then released for a frame.
        /// </summary>
        static void Press(float seconds)
        {
            // The first Step is the frame on which the key goes down. Run covers the rest of the
            // hold less that frame at 60 fps: "hold 0.5" steps once and then runs about 0.483 s.
            // The release gets its own Step so that frame also sees the key up.
            Input.SetKey(KeyCode.Space, true);
            Engine.Step();
            Engine.Run(seconds - 1 / 60f);
            Input.SetKey(KeyCode.Space, false);
            Engine.Step();
        }

        /// <summary>
        /// A touch on the active instance's button (its method, with the value as argument) or a flip
        /// (or set, with a value) of its toggle.
        /// </summary>
        static void Click(string target, string value)
        {
            // The split is at the last dot, so "Example.Foo.Bar" gives type "Example.Foo" and
            // member "Bar".
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot), member = target.Substring(dot + 1);
            // The game's assembly is searched before the engine's. A target may use the simple or
            // the full type name, and when two Component types share a simple name, the first one
            // found is used.
            Type type = new[] { typeof(GameManager).Assembly, typeof(GameObject).Assembly }
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.Name == typeName || t.FullName == typeName));
            if (type == null)
            {
                Engine.Print("No component named " + typeName);
                return;
            }
            // This takes the first active object in Engine.Objects that has the component. A
            // Behaviour must also be enabled; other components, such as a Transform, count
            // whenever their object is active.
            Component instance = Engine.Objects.Where(g => g.activeInHierarchy)
                .Select(g => g.GetComponent(type))
                .FirstOrDefault(c => c != null && (!(c is Behaviour b) || b.enabled));

            // An exact arity match is tried first: no parameters without a value, one parameter
            // with a value. Failing that, any one-parameter method of that name is used, so "click
            // X.M" with no value can still call M(x) with a default argument.
            MethodInfo method = type.GetMethods(Members)
                .Where(m => m.Name == member && m.GetParameters().Length == (value == null ? 0 : 1)).FirstOrDefault()
                ?? type.GetMethods(Members).FirstOrDefault(m => m.Name == member && m.GetParameters().Length == 1);
            // The field is used only when no method matched, and only when it is a Toggle.
            FieldInfo field = type.GetField(member, Members);
            if (method == null && (field == null || field.FieldType != typeof(Toggle)))
            {
                Engine.Print("No button or toggle " + target);
                return;
            }
            // A static method can run without an instance, but an instance method or a toggle
            // needs an active component.
            if (instance == null && (method == null || !method.IsStatic))
            {
                Engine.Print("No active " + typeName);
                return;
            }

            if (method != null)
            {
                ParameterInfo[] parameters = method.GetParameters();
                // With a value, each parameter gets it converted with the invariant culture, so
                // "2.5" becomes a float 2.5. Without one, it gets its declared default, else zero
                // or null. A failed conversion throws, and Execute logs it.
                object[] args = parameters.Select(p => value != null
                    ? Convert.ChangeType(value, p.ParameterType, CultureInfo.InvariantCulture)
                    : p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)).ToArray();
                method.Invoke(method.IsStatic ? null : instance, args);
            }
            else
            {
                // A value must parse as a bool ("true" or "false", any case). Without a value the
                // toggle's current state is flipped.
                var toggle = (Toggle)field.GetValue(instance);
                toggle.isOn = value != null ? bool.Parse(value) : !toggle.isOn;
            }
        }

        /// <summary>
        /// Numbers use the invariant culture, so "0.25" parses but "0,25" does not. Negatives and
        /// NaN fail the check, so a wait or hold never gets a negative length.
        /// </summary>
        static bool TryNumber(string text, out float number)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number >= 0;
        }
    }
}
