/*
 * Describes an assembly by its version, name and GUID, read either from a given or executing
 * reflection assembly or from a caller-supplied dotted version string. Both constructors set
 * Version first and then call SeparateVersion, which splits that string on dots into the Major,
 * Minor and Revision numbers, using 0 for any missing part. Two static helpers return the
 * executing assembly's file location and its directory.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;


namespace IxviVex
{
#pragma warning disable IDE1006 // Naming Styles
    public class Assembly

#pragma warning restore IDE1006 // Naming Styles
    {

        #region Properties

        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Revision { get; private set; }

        public string Version { get; private set; }

        public string Name { get; private set; }

        public Guid Id { get; private set; }

        private System.Reflection.Assembly myAssembly;

        #endregion Properties

        #region Methods

        public static string GetExecutingFilename()
        {

            return System.Reflection.Assembly.GetExecutingAssembly().Location;
        }

        public static string GetExecutingPath() => System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Only Version and its parsed parts are set here; Name stays null and Id stays Guid.Empty.
        /// </summary>
        public Assembly(string versionStr)
        {


            Version = versionStr;
            SeparateVersion();
        }


        public Assembly(System.Reflection.Assembly assembly = null)
        {
            // A null argument, including the default, falls back to the assembly containing this
            // code.
            myAssembly = assembly ?? System.Reflection.Assembly.GetExecutingAssembly();
            Version = getFileVersion(myAssembly);
            Name = getAssemblyName(myAssembly);
            Id = getAssemblyGuid(myAssembly);
            SeparateVersion();
        }

        private void SeparateVersion()
        {
            Major = getVersion_Major(Version);
            Minor = getVersion_Minor(Version);
            Revision = getVersion_Release(Version);
        }

        private int getVersion_Major(string versionStr)
        {
            // Empty entries are dropped, so "1..2" splits into "1" and "2" and gives Major 1 and
            // Minor 2.
            string[] subValue = versionStr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (subValue != null && subValue.Length > 0)
            {
                // int.Parse throws FormatException for a non-numeric part such as "1a", so the
                // constructors throw too.
                return int.Parse(subValue[0]);
            }
            return 0;
        }

        private int getVersion_Minor(string versionStr)
        {
            string[] subValue = versionStr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (subValue != null && subValue.Length > 1)
            {
                return int.Parse(subValue[1]);
            }
            return 0;
        }


        private int getVersion_Release(string versionStr)
        {
            // Find "Build" value
            string[] subValue = versionStr.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (subValue != null && subValue.Length > 2)
            {
                return int.Parse(subValue[2]);
            }
            return 0;
        }



        private string getAssemblyName(System.Reflection.Assembly assembly)
        {
            return assembly.GetName().Name;
        }

        private Guid getAssemblyGuid(System.Reflection.Assembly assembly)
        {
            Guid guid;
            // Find "Guid" attribute value
            object[] customAttributes = assembly.GetCustomAttributes(typeof(GuidAttribute), false);
            // Only attributes declared directly on the assembly are searched, and only the first
            // is used.
            if (customAttributes.Length > 0)
                guid = new Guid(((GuidAttribute)customAttributes[0]).Value);
            else
                guid = Guid.Empty;

            return guid;
        }

        private string getFileVersion(System.Reflection.Assembly assembly)
        {
            Version version;

            if (assembly != null)
                version = assembly.GetName().Version;
            else
                return string.Empty;

            return version.ToString(4);
        }
        #endregion Methods


    }
}
