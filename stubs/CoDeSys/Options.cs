// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Options): the host's option storage, with the
// members the plug-ins call, kept in memory.
using System;
using System.Collections.Generic;

namespace _3S.CoDeSys.Core.Options
{
    public enum OptionRoot
    {
        UserMachine,
        User,
        Machine,
    }

    /// <summary>A key of the option storage: named values and sub-keys.</summary>
    public interface IOptionKey
    {
        object this[string name] { get; set; }

        bool HasValue(string name, Type type);

        IOptionKey CreateSubKey(string name);
    }

    public interface IOptionStorage
    {
        IOptionKey GetRootKey(OptionRoot root);
    }

    public class OptionStorage : IOptionStorage
    {
        private readonly Dictionary<OptionRoot, OptionKey> roots = new Dictionary<OptionRoot, OptionKey>();

        public IOptionKey GetRootKey(OptionRoot root)
        {
            OptionKey key;
            if (!roots.TryGetValue(root, out key))
            {
                key = new OptionKey();
                roots[root] = key;
            }
            return key;
        }

        private class OptionKey : IOptionKey
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();
            private readonly Dictionary<string, OptionKey> subKeys = new Dictionary<string, OptionKey>();

            public object this[string name]
            {
                get { return values[name]; }
                set { values[name] = value; }
            }

            public bool HasValue(string name, Type type)
            {
                object value;
                return values.TryGetValue(name, out value) && type.IsInstanceOfType(value);
            }

            /// <summary>The sub-key of that name; it is made when it does not exist yet.</summary>
            public IOptionKey CreateSubKey(string name)
            {
                OptionKey key;
                if (!subKeys.TryGetValue(name, out key))
                {
                    key = new OptionKey();
                    subKeys[name] = key;
                }
                return key;
            }
        }
    }
}

namespace _3S.CoDeSys.Core.Options
{
    /// <summary>A page of the host's options dialog.</summary>
    public interface IOptionEditor
    {
        string Name { get; }

        string Description { get; }

        System.Drawing.Icon SmallIcon { get; }

        System.Drawing.Icon LargeIcon { get; }

        OptionRoot OptionRoot { get; }

        System.Windows.Forms.Control CreateControl();

        bool Save(System.Windows.Forms.Control control, ref string stMessage, ref System.Windows.Forms.Control failedControl);
    }
}
