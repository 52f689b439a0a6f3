using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using QuasaRo.Check;


namespace QuasaRo.Containers
{
    /// <summary>
    /// This class can be used to create a launchcard for the databindings
    /// </summary>
    public class ProductLaunchInfo
    {
        public String Title { get; set; }
        public String Name { get; set; }
        public String Group { get; set; }
        public String GroupImg { get; set; }
        public String SampleImg { get; set; }
        public String Blurb { get; set; }
        public String Version { get; set; }
    }

    /// <summary>
    /// This is used to store the product and see if it needs to be installed or not
    /// </summary>
    public class ProductContainers
    {
        public String PrdName
        {
            get;
            set;
        }
        public Boolean InstallComplete
        {
            get;
            set;
        }
        public List<ZipContainer> ZipContainers
        {
            get;
            set;
        }
        public Boolean ToBeInstalled
        {
            get;
            set;
        }
        public String UninstallString
        {
            get;
            set;
        }
        public Boolean ErrorInstalled
        {
            get;
            set;
        }
        public String ExesLocation
        {
            get;
            set;
        }
        public List<String> DirLocation
        {
            get;
            set;
        }
    }


    /// <summary>
    /// This is used to store the Zips so unzipping can be completed
    /// </summary>
    public class ZipContainer
    {
        /// <summary>
        /// This is the name of the Zip file
        /// </summary>
        public String ZipName
        {
            get;
            set;
        }

        /// <summary>
        /// This is the location to where the Zip should be Unzipped to
        /// </summary>
        public String XPath
        {
            get;
            set;
        }
        /// <summary>
        /// This property holds if the unzipping has been completed for this file.
        /// </summary>
        public Boolean Completed
        {
            get;
            set;
        }
        /// <summary>
        /// This property holds if there was an error in unzipping
        /// </summary>
        public Boolean Error
        {
            get;
            set;
        }
    }

    /// <summary>
    /// This class is used to hold the uninstallation information
    /// </summary>
    public class UninstallContainer
    {
        public String DisplayName
        {
            get;
            set;
        }
        public List<String> DeleteDir
        {
            get;
            set;
        }
        public List<String> DeleteFiles
        {
            get;
            set;
        }
        public List<String> DeleteRootDir
        {
            get;
            set;
        }
        public String ExistingControlreg
        {
            get;
            set;
        }
        public Boolean DeleteDirComplete
        {
            get;
            set;
        }
        public Boolean DeleteFilesComplete
        {
            get;
            set;
        }
    }

    /// <summary>
    /// One step of an install or uninstall in the log: its status line is updatestatus[name], and
    /// Done is set when the step ends.
    /// </summary>
    public class LogContainer
    {
        public Boolean Done { get; set; }
        public String name { get; set; }
        public Dictionary<String, String> updatestatus { get; set; }
    }

    /// <summary>
    /// This class is used in for creating progress messages for installs and uninstalls
    /// </summary>
    class InstallationMessenger
    {
        internal String PName
        {
            get;
            set;
        }
        internal int InstallationStep
        {
            get;
            set;
        }
        internal bool Done
        {
            get;
            set;
        }
        internal String Message
        {
            get;
            set;
        }
    }

}
