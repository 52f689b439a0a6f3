namespace QuasaRo.Models
{
    /// <summary>
    /// Where a product's archive comes from (EctractVal, its address) and where it is extracted:
    /// BaseFolder\Val\FolderName.
    /// </summary>
    public class ExtractionDetail
    {
        private string baseFolder;
        private string val;
        private string folderName;
        private string ectractVal;

        public string BaseFolder { get => baseFolder; set => baseFolder = value; }
        public string Val { get => val; set => val = value; }
        public string FolderName { get => folderName; set => folderName = value; }
        public string EctractVal { get => ectractVal; set => ectractVal = value; }
    }
}
