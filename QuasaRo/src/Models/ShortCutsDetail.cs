/*
 * Holds the strings describing one program shortcut: its long name, folders, value, location and
 * arguments. ManageShortCuts.GetShortCutDetail builds it for GlobalProperties.ShortCutDetail.
 */
namespace QuasaRo.Models
{
    public class ShortCutsDetail
    {
        private string longName;
        private string baseFldr;
        private string dir;
        private string val;
        private string baseLoc;
        private string locDir;
        private string arguments;

        public string LongName { get => longName; set => longName = value; }
        public string BaseFldr { get => baseFldr; set => baseFldr = value; }
        public string Dir { get => dir; set => dir = value; }
        public string Val { get => val; set => val = value; }
        public string BaseLoc { get => baseLoc; set => baseLoc = value; }
        public string LocDir { get => locDir; set => locDir = value; }
        public string Arguments { get => arguments; set => arguments = value; }
    }
}
