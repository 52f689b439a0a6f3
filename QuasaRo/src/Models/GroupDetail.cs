/*
 * Carries one tile group's name, image, group type and text; GlobalProperties.ListOfGroups holds
 * these for the current installation type.
 */
using QuasaRo.Enums;


namespace QuasaRo.Models
{
    public class GroupDetail
    {
        private string grpName;
        private string grpImg;
        private GroupTypeEnum grpTypeEnum;
        private string grpText;
        public string GrpName { get => grpName; set => grpName = value; }
        public string GrpImg { get => grpImg; set => grpImg = value; }
        public GroupTypeEnum GrpTypeEnum { get => grpTypeEnum; set => grpTypeEnum = value; }
        public string GrpText { get => grpText; set => grpText = value; }
    }
}
