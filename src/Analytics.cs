/*
 * Writes each screen and each event as one Debug.Log line starting with "Analytics:", and only one
 * instance lives across scene loads. Every LogEvent overload funnels into Log, passing null for
 * the parts it lacks, and Log appends just the parts it is given.
 */
using UnityEngine;

namespace Telolet
{
    /// <summary>
    /// Kept across scenes; logs each screen and event as one line.
    /// </summary>
    public class Analytics : MonoBehaviour
    {
        public static Analytics instance;

        void Awake()
        {
            // Any later copy destroys its whole object at once and returns before touching
            // instance, so the first one stays.
            if (instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void LogScreen(string name)
        {
            Debug.Log("Analytics: screen " + name);
        }

        public void LogEvent(string category) { Log(category, null, null, null); }
        public void LogEvent(string category, int value) { Log(category, null, null, value); }
        public void LogEvent(string category, string action) { Log(category, action, null, null); }
        public void LogEvent(string category, string action, int value) { Log(category, action, null, value); }
        public void LogEvent(string category, string action, string label) { Log(category, action, label, null); }
        public void LogEvent(string category, string action, string label, int value) { Log(category, action, label, value); }

        // For example "Analytics: event Upgrade / bus_1 / Engine / 200".
        void Log(string category, string action, string label, int? value)
        {
            // Missing parts are left out with no empty separators: LogEvent("Watch Video",
            // "failed") gives "Analytics: event Watch Video / failed".
            string line = "Analytics: event " + category;
            if (action != null)
                line += " / " + action;
            if (label != null)
                line += " / " + label;
            if (value.HasValue)
                line += " / " + value.Value;
            Debug.Log(line);
        }
    }
}
