/*
 * Checks how GlobalProperties.ListOfGroups is derived from ListOfProducts under each
 * InstallationType. Groups come out in the order their names first appear, and Groups flattens
 * each one to name:type:text so a single string comparison covers every group.
 */
using QuasaRo.Enums;
using QuasaRo.Global;
using QuasaRo.Models;
using System.Linq;
using Xunit;

namespace QuasaRo.Tests
{
    public class TileGroupTests
    {
        /// <summary>
        /// The image name is built from the group name, so only the group and the two flags vary
        /// between products.
        /// </summary>
        private static ProductDetail Product(string group, bool installed, bool older)
        {
            return new ProductDetail() { GrpName = group, GrpImg = group + ".png", IsAlreadyInstalles = installed, IsOlderVer = older };
        }

        private static string Groups()
        {
            return string.Join(",", GlobalProperties.ListOfGroups.Select(g => g.GrpName + ":" + g.GrpTypeEnum + ":" + g.GrpText));
        }

        [Fact]
        public void GroupsAreMadeForTheInstallationTypeOfTheMoment()
        {
            // New has only uninstalled products, Older one installed older product, Mixed one
            // installed and one not, Current one installed up-to-date product.
            GlobalProperties.ListOfProducts = new[]
            {
                Product("New", false, false), Product("New", false, false),
                Product("Older", true, true),
                Product("Mixed", true, false), Product("Mixed", false, false),
                Product("Current", true, false)
            };

            GlobalProperties.InstallationType = InstallationTypeEnum.Install;
            // Under Install only all-new and all-older groups get an action; Mixed and Current get
            // None with empty text.
            Assert.Equal("New:Install:InstallAllStr,Older:Update:UpdateAllStr,Mixed:None:,Current:None:", Groups());

            GlobalProperties.InstallationType = InstallationTypeEnum.Repair;
            // Under Repair every group with an installed product gets Repair, while New gets None.
            Assert.Equal("New:None:,Older:Repair:Repair,Mixed:Repair:Repair,Current:Repair:Repair", Groups());

            GlobalProperties.InstallationType = InstallationTypeEnum.UnInstall;
            // Under UnInstall the New group, which has nothing installed, is left out entirely.
            Assert.Equal("Older:Uninstall:UninstallAllStr,Mixed:Uninstall:UninstallAllStr,Current:Uninstall:UninstallAllStr", Groups());

            GlobalProperties.InstallationType = InstallationTypeEnum.Modify;
            // Modify yields no groups at all.
            Assert.Empty(GlobalProperties.ListOfGroups);
        }
    }
}
