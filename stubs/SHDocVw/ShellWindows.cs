// Stand-in for SHDocVw, the interop of the Windows shell's windows (Microsoft Internet Controls),
// which no package registry serves. It holds only the members that the installer calls. It knows
// no shell, so ShellWindows lists no window.
using System.Collections;

namespace SHDocVw
{
    /// <summary>
    /// The open windows of the shell: none here.
    /// </summary>
    public class ShellWindows : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            yield break;
        }
    }

    /// <summary>
    /// One shell window: the program that hosts it and the location it shows.
    /// </summary>
    public class InternetExplorer
    {
        public string FullName { get; set; }
        public string LocationURL { get; set; }

        public void Quit()
        {
        }
    }
}
