namespace QuasaRo.Models
{
    /// <summary>
    /// The folder a product is installed in, BaseFolder\Val, and the sibling folder NewVal that
    /// holds its files while it is updated, repaired or removed.
    /// </summary>
    public class DetetableDirDetail
    {
        private string baseFolder;
        private string val;
        private string newVal;

        public string BaseFolder { get => baseFolder; set => baseFolder = value; }
        public string Val { get => val; set => val = value; }
        public string NewVal { get => newVal; set => newVal = value; }
    }
}
