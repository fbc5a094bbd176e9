/*
 * Copies and renames registry keys with all their values and nested subkeys. RenameSubKey copies
 * the whole tree under the new name, then deletes the original.
 */
using System.Linq;
using Microsoft.Win32;

namespace Box.Client
{
    class RegistryUtilities
    {
        public static bool RenameSubKey(RegistryKey parentKey,
                                         string subKeyName, string newSubKeyName)
        {
            // The names must differ, since the source tree is deleted after the copy; failures
            // surface as exceptions, not as false.
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
            return true;
        }

        public static bool CopyKey(RegistryKey parentKey,
            string keyNameToCopy, string newKeyName)
        {

            //Create new key
            using RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);

            //Open the sourceKey we are copying from
            using RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);

            // The source must exist: OpenSubKey returns null otherwise and this throws, after the
            // new key was created.
            RecurseCopyKey(sourceKey, destinationKey);

            return true;
        }

        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            //copy all the values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                // Passing the kind keeps each value's registry type, e.g. a DWORD stays a DWORD.
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Each subKey 
            //Create a new subKey on destinationKey
            //Call myself
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                using RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
                using RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
                // Depth first: a subkey's whole tree is copied before its next sibling.
                RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }
    }
}
