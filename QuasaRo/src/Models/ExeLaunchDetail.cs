namespace QuasaRo.Models
{
    /// <summary>
    /// A program to start: BaseFolder\ExePath.
    /// </summary>
    public class ExeLaunchDetail
    {
        private string baseFolder;
        private string exePath;

        public string BaseFolder { get => baseFolder; set => baseFolder = value; }
        public string ExePath { get => exePath; set => exePath = value; }
    }
}
