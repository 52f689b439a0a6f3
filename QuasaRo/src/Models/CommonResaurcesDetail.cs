namespace QuasaRo.Models
{
    /// <summary>
    /// One shared file of the catalogue, such as a group or sample image: it is downloaded from
    /// ResaurcePath\ResaurceBaseFldr\ResaurceName to BaseFldr\Val\ResaurceBaseFldr\ResaurceName.
    /// </summary>
    public class CommonResaurcesDetail
    {
        private string resaurcePath;
        private string baseFldr;
        private string val;
        private string resaurceName;
        private string resaurceBaseFldr;

        public string ResaurcePath { get => resaurcePath; set => resaurcePath = value; }
        public string BaseFldr { get => baseFldr; set => baseFldr = value; }
        public string Val { get => val; set => val = value; }
        public string ResaurceName { get => resaurceName; set => resaurceName = value; }
        public string ResaurceBaseFldr { get => resaurceBaseFldr; set => resaurceBaseFldr = value; }
    }
}
