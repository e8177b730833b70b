/*
 * Deletes every file in a folder that matches the last backslash-separated segment of a path,
 * which may be a wildcard pattern such as "C:\logs\*.tmp".
 */
using System;
using System.Linq;
using ReadinessTool.Interface;

namespace ReadinessTool.Client {
    public static class FileInfoHelper
    {
        public static bool Delete(string filePath)
        {
            string folderLocation = filePath.Replace(filePath.Split('\\').Last() , string.Empty);

           
            if(System.IO.Directory.Exists(folderLocation))
            {
                var files = System.IO.Directory.GetFiles(folderLocation, filePath.Split('\\').Last());
                foreach (var f in files)
                    System.IO.File.Delete(f);
                // True whenever the folder exists, even when nothing matched.
                return true;
            }
            return false;
        }
    }
   
}
