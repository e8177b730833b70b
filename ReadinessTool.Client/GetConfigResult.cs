/*
 * Holds a success flag and a path string as a serializable result object, with a one-line text
 * form.
 */
using System;

namespace ReadinessTool.Client
{
    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class GetConfigResult
    {
        bool isSuccess;
        string path;
        public bool IsSuccess { get => isSuccess; set => isSuccess = value; }
        public string Path { get => path; set => path = value; }

        public override string ToString()
        {
            // A null Path formats as empty, giving "Path=,IsSuccess=False".
            return string.Format("Path={0},IsSuccess={1}",Path,IsSuccess);
        }
    }
}
