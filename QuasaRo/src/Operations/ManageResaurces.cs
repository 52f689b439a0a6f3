/*
 * Collects the shared resource files listed in the XML and then downloads, deletes or checks them
 * on disk. GetAllCommonReaurcesDetail gives every resource the same base folder and value from the
 * Common element's first Key child, so each local file is
 * BaseFldr\Val\ResaurceBaseFldr\ResaurceName. The delete, download and check methods all work on
 * whatever list is held in GlobalProperties.CommonResaurceDetail, not on a list passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRo.Models;
using System.Xml.Linq;
using QuasaRo.Global;
using System.IO.Compression;
using System.Windows.Forms;
using Application = System.Windows.Application;
using System.Windows;

namespace QuasaRo.Operations
{
    public class ManageResaurces
    {
        public static List<CommonResaurcesDetail> GetAllCommonReaurcesDetail()
        {
            List<CommonResaurcesDetail> lstCommonResaurcesDetail = new List<CommonResaurcesDetail>();
            // An exception is logged and not rethrown, so callers get the entries gathered so far,
            // possibly none.
            try
            {
                var xml = XmlOperations.GetAllElementByName("Common").FirstOrDefault();

                var key = XmlOperations.GetChildElementsByName(xml, "Key").FirstOrDefault();
                var fldr = MachineOperations.GetDecodedBase(XmlOperations.GetAnAttrValue(key, "base"));
                var fldrVal = XmlOperations.GetAnAttrValue(key, "value");

                // File elements come from GetAllElementByName("file") independently of the Common
                // element read above.
                foreach (XElement resEle in XmlOperations.GetAllElementByName("file"))
                {
                    lstCommonResaurcesDetail.Add(new CommonResaurcesDetail()
                    {
                        ResaurcePath = GlobalProperties.BaseUrl,
                        BaseFldr = fldr,
                        Val = fldrVal,
                        ResaurceName = XmlOperations.GetAnAttrValue(resEle, "name"),
                        ResaurceBaseFldr = XmlOperations.GetAnAttrValue(resEle, "base")
                    });
                }
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("lstCommonResaurcesDetail:" + ex.Message, "");
            }

            return lstCommonResaurcesDetail;
        }

        public static void DeleteAllCommonResaurces()
        {
            foreach (var res in GlobalProperties.CommonResaurceDetail)
            {
                FileOperations.DeleteFile(res.BaseFldr + "\\" + res.Val + "\\" + res.ResaurceBaseFldr + "\\" + res.ResaurceName);
                // After its file is deleted, the resource's folder is passed to
                // DeleteFoldersWithParent.
                DirectoryOperations.DeleteFoldersWithParent(res.BaseFldr + "\\" + res.Val + "\\" + res.ResaurceBaseFldr);
            }
        }

        public static void GetAllResaurces()
        {
            WebOperations webOperations = new WebOperations();
            var commonResaurceDetail = GlobalProperties.CommonResaurceDetail;
            try
            {
                foreach (var resaurce in commonResaurceDetail)
                {
                    // The two calls differ only in the last flag, which is true when the base
                    // application version is newer than the installed one, e.g. installed 1.0 and
                    // registry 1.1 give true.
                    if (GlobalProperties.AlreadyInstalledVer < new Version(GlobalProperties.BaseRegistryDetail.DispVersion))
                    {
                        webOperations.DownloadFile(resaurce.ResaurcePath + "\\" + resaurce.ResaurceBaseFldr,
                                               resaurce.BaseFldr + "\\" + resaurce.Val + "\\" + resaurce.ResaurceBaseFldr, resaurce.ResaurceName, false, true);
                    }
                    else
                    {
                        webOperations.DownloadFile(resaurce.ResaurcePath + "\\" + resaurce.ResaurceBaseFldr,
                                               resaurce.BaseFldr + "\\" + resaurce.Val + "\\" + resaurce.ResaurceBaseFldr, resaurce.ResaurceName, false, false);
                    }

                }
            }
            catch (Exception ex)
            {
                LogUpdater.UpdateLogFile("GetAllResaurces:" + ex.Message, "");
                throw ex;
            }
        }

        public static void CheckAllResaurces()
        {
            var commonResaurceDetail = GlobalProperties.CommonResaurceDetail;
            // Nothing is checked while the check host answers; only when it is unreachable are
            // local files verified or the application closed.
            if (!WebOperations.IsHostnameAlive(StringOperations.GetDictionaryValues("CheckSite")))
            {
                if (GlobalProperties.IsInstalledExeRunning)
                {
                    foreach (var resaurce in commonResaurceDetail)
                    {
                        if (!FileOperations.IsFileAvailable(resaurce.BaseFldr + "\\" + resaurce.Val + "\\" + resaurce.ResaurceBaseFldr + "\\" + resaurce.ResaurceName))
                        {
                            // The first missing file shows one message and requests shutdown; the
                            // break stops after that single dialog.
                            DRARITECMessageBox draritecMessageBox = new DRARITECMessageBox("", StringOperations.GetDictionaryValues("SomeInstalledFileRemoved"), MessageBoxButton.OK, "", "");
                            draritecMessageBox.ShowDialog();
                            Application.Current.Shutdown();
                            break;
                        }
                    }
                }
                else
                {
                    // With the host unreachable and no installed exe running, a connection error
                    // is shown and shutdown is requested.
                    DRARITECMessageBox draritecMessageBox = new DRARITECMessageBox("", StringOperations.GetDictionaryValues("ErrorConecting"), MessageBoxButton.OK, "", "");
                    draritecMessageBox.ShowDialog();
                    Application.Current.Shutdown();
                }
            }
        }

    }
}
