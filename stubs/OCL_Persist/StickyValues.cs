// Stand-in for the outside persistence library OCL_Persist: StickyValue, StickyBool, StickyString, StickyPath,
// named settings remembered between runs as values of HKEY_CURRENT_USER\<StickyValue.RegistryKeyPath>.
using System;
using System.IO;

namespace OCL_Persist
{
    /// <summary>
    /// Base of the remembered settings: each one is the registry value named by its id under
    /// <see cref="RegistryKeyPath"/>, which programs set at start-up.
    /// </summary>
    public abstract class StickyValue
    {
        /// <summary>The key holding the sticky values; derived classes build their own keys under it.</summary>
        protected static string stickyRootRegKeyPath = @"Software\OCL_Persist\Sticky Values";

        /// <summary>The registry value name of this setting.</summary>
        protected readonly string registryName;

        protected StickyValue(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("A sticky value needs a name.", nameof(id));
            }
            registryName = id;
        }

        public static string RegistryKeyPath
        {
            get { return stickyRootRegKeyPath; }
            set { stickyRootRegKeyPath = value; }
        }
    }

    public class StickyBool : StickyValue
    {
        private readonly bool defaultValue;

        public StickyBool(string id, bool defaultValue)
            : base(id)
        {
            this.defaultValue = defaultValue;
        }

        public bool Value
        {
            get { return RegistryHelper.GetInt(registryName, stickyRootRegKeyPath, defaultValue ? 1 : 0) != 0; }
            set { RegistryHelper.SetInt(value ? 1 : 0, registryName, stickyRootRegKeyPath); }
        }
    }

    public class StickyString : StickyValue
    {
        private readonly string defaultValue;

        public StickyString(string id, string defaultValue)
            : base(id)
        {
            this.defaultValue = defaultValue;
        }

        public virtual string Value
        {
            get { return RegistryHelper.GetString(registryName, stickyRootRegKeyPath, DefaultValue); }
            set { RegistryHelper.SetString(value, registryName, stickyRootRegKeyPath); }
        }

        protected virtual string DefaultValue => defaultValue;

        /// <summary>Forgets the remembered value, so the default applies again.</summary>
        public void Clear()
        {
            RegistryHelper.DeleteValue(registryName, stickyRootRegKeyPath);
        }
    }

    /// <summary>
    /// A remembered folder. It may be set from a folder or from a file path (the file's folder is kept);
    /// a remembered folder that no longer exists gives the default: a special folder or another StickyPath's value.
    /// </summary>
    public class StickyPath : StickyString
    {
        private readonly Environment.SpecialFolder defaultFolder;
        private readonly StickyPath defaultPath;

        public StickyPath(string id, Environment.SpecialFolder defaultFolder)
            : base(id, null)
        {
            this.defaultFolder = defaultFolder;
        }

        public StickyPath(string id, StickyPath defaultPath)
            : base(id, null)
        {
            this.defaultPath = defaultPath;
        }

        public override string Value
        {
            get
            {
                string folder = base.Value;
                return !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? folder : DefaultValue;
            }
            set
            {
                base.Value = string.IsNullOrEmpty(value) || Directory.Exists(value) ? value : Path.GetDirectoryName(value);
            }
        }

        protected override string DefaultValue =>
            defaultPath != null ? defaultPath.Value : Environment.GetFolderPath(defaultFolder);
    }
}
