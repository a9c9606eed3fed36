/*
 * Stores one image-tool choice as an integer under an "image tools" registry key below the sticky
 * root. When nothing is stored, it returns the default given to the constructor.
 */
using OCL_Persist;
using static OCL_Trapeze.TrapezePlugin;
using System.IO;

namespace RapidRedact
{
    public class StickyImageTool : StickyValue
    {
        private static string imageToolRegKeyPath = Path.Combine(stickyRootRegKeyPath, @"image tools");
        private ImageTool defaultValue;

        public StickyImageTool(string id, ImageTool defaultValue)
            : base(id)
        {
            this.defaultValue = defaultValue;
        }

        public ImageTool Value
        {
            get
            {
                // The enum is cast to int for storage and back again on read.
                return (ImageTool)RegistryHelper.GetInt(registryName, imageToolRegKeyPath, (int)defaultValue);
            }
            set
            {
                RegistryHelper.SetInt((int)value, registryName, imageToolRegKeyPath);
            }
        }
    }
}
