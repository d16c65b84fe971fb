// Stand-in for the I2 Localization library: ScriptLocalization.Get reads English texts from the
// Resources/Terms.txt file (one Term=Text a line); an unknown term comes back as itself.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        static Dictionary<string, string> _terms;

        public static string Get(string Term)
        {
            if (_terms == null)
            {
                _terms = new Dictionary<string, string>();
                TextAsset asset = Resources.Load<TextAsset>("Terms");
                if (asset != null)
                {
                    foreach (string raw in asset.text.Split('\n'))
                    {
                        string line = raw.TrimEnd('\r');
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                        {
                            _terms[line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                        }
                    }
                }
            }
            string text;
            return _terms.TryGetValue(Term, out text) ? text : Term;
        }
    }
}
