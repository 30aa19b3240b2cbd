// Stand-in for Rhino (a CAD host program that can't be had here): plug-in loading and the
// plug-in's persistent settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success, ErrorShowDialog }

    public abstract class PlugIn
    {
        private PersistentSettings _settings;

        /// <summary>Saved per plug-in in a file under the user's local application data.</summary>
        public PersistentSettings Settings => _settings ??= new PersistentSettings(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RhinoStandIn", GetType().FullName + ".settings"));

        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// <summary>Host side: what Rhino does when it loads the plug-in.</summary>
        public LoadReturnCode Load(out string errorMessage)
        {
            errorMessage = "";
            return OnLoad(ref errorMessage);
        }
    }
}

namespace Rhino
{
    /// <summary>Key/value settings kept as "key=value" lines in one file.</summary>
    public sealed class PersistentSettings
    {
        private readonly string _file;
        private readonly Dictionary<string, string> _values = new();

        internal PersistentSettings(string file)
        {
            _file = file;
            if (!File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                int split = line.IndexOf('=');
                if (split > 0) _values[line.Substring(0, split)] = line.Substring(split + 1);
            }
        }

        public string GetString(string key, string defaultValue) =>
            _values.TryGetValue(key, out var value) ? value : defaultValue;

        public void SetString(string key, string value)
        {
            _values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            File.WriteAllLines(_file, _values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }
}
