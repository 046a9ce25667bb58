using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class RegistryUtilities
    {
        /// <summary>
        /// Copies every value and subkey of source into destination, writing over same-named
        /// values. The source's subkeys are opened for writing only when openSourceWritable is set.
        /// </summary>
        public static void RecurseCopyKey(RegistryKey source, RegistryKey destination, bool openSourceWritable)
        {
            foreach (string valueName in source.GetValueNames())
            {
                destination.SetValue(valueName, source.GetValue(valueName), source.GetValueKind(valueName));
            }

            foreach (string subKeyName in source.GetSubKeyNames())
            {
                using (RegistryKey sourceSubKey = source.OpenSubKey(subKeyName, openSourceWritable))
                using (RegistryKey destinationSubKey = destination.CreateSubKey(subKeyName))
                {
                    RecurseCopyKey(sourceSubKey, destinationSubKey, openSourceWritable);
                }
            }
        }

        /// <summary>Copies parent\oldName into parent\newName (over what is there) and deletes oldName.</summary>
        public static void RenameSubKey(RegistryKey parent, string oldName, string newName)
        {
            using (RegistryKey source = parent.OpenSubKey(oldName))
            using (RegistryKey destination = parent.CreateSubKey(newName))
            {
                RecurseCopyKey(source, destination, false);
            }
            parent.DeleteSubKeyTree(oldName);
        }
    }
}
