using System.Collections.Generic;

namespace BrinoLia.UI.Tools
{
    public static class DataEnumerator
    {
        /// <summary>
        /// Returns "baseName N" with the lowest N from 1 that names does not hold yet.
        /// </summary>
        public static string SetNewName(string baseName, List<string> names)
        {
            int i = 1;
            while (names.Contains($"{baseName} {i}"))
            {
                i++;
            }
            return $"{baseName} {i}";
        }
    }
}
