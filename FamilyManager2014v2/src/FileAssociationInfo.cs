using Microsoft.Win32;

namespace FamilyManager2014v2
{
    /// <summary>
    /// a file type's association in the registry
    /// </summary>
    public class FileAssociationInfo
    {
        string extension;

        public FileAssociationInfo(string extension)
        {
            this.extension = extension;
        }

        // true where HKEY_CLASSES_ROOT has a key for the extension
        public bool Exists
        {
            get
            {
                // Only whether the key exists is tested. The key is opened read-only and closed
                // straight away by the using block.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
                {
                    return key != null;
                }
            }
        }
    }
}
