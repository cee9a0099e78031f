// Stand-in for the CAD host: user variables (Autodesk.AutoCAD.Runtime.Variable storage types) and
// the host's registry (Autodesk.AutoCAD.Runtime.Registry), its keys held in memory for the session.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Runtime
{
    public class Variable
    {
        public enum StorageType
        {
            User = 1,
            Registry = 2,
            PerProfile = 3,
            Drawing = 4,
            PerDatabase = 5
        }
    }

    public enum LispDataType
    {
        Double = 5001,
        Int16 = 5003,
        Text = 5005
    }

    /// <summary>A registry key: its subkeys, in memory (values set are not kept: nothing reads them).</summary>
    public class RegistryKey
    {
        private readonly Dictionary<string, RegistryKey> _subKeys = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase);

        public string[] GetSubKeyNames() { return _subKeys.Keys.ToArray(); }

        public RegistryKey CreateSubKey(string subkey)
        {
            if (!_subKeys.TryGetValue(subkey, out RegistryKey key)) _subKeys[subkey] = key = new RegistryKey();
            return key;
        }

        /// <summary>The key at a backslash separated path, made on the way (the host's product keys always exist).</summary>
        public RegistryKey OpenSubKey(string name, bool writable)
        {
            RegistryKey key = this;
            foreach (string part in (name ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)) key = key.CreateSubKey(part);
            return key;
        }

        public void SetValue(string name, object value) { }
        public void SetValue(string name, object value, Microsoft.Win32.RegistryValueKind valueKind) { }
    }

    public static class Registry
    {
        public static RegistryKey CurrentUser { get; } = new RegistryKey();
    }
}
