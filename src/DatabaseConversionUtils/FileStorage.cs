using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using EARfit5.Database;

namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// This class defines a file that needs to be opened.
    /// </summary>
    public class FileStorage
    {
        /// <summary>
        /// Gives the name of the element that defines a FileStorage.
        /// </summary>
        private static readonly string FileElementName = "File";

        /// <summary>
        /// Gives the name of the attribute that contains the file name of a FileStorage.
        /// </summary>
        private static readonly string FileNameAttributeName = "FileName";

        /// <summary>
        /// Gives the name of the attribute that can hold the password to open a FileStorage in.
        /// </summary>
        private static readonly string PasswordAttributeName = "Password";


        /// <summary>
        /// Gives the name of the attribute that contains the Federation information for a FileStorage.
        /// </summary>
        private static readonly string IsFederatedAttributeName = "IsFederated";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the product image folder.
        /// </summary>
        private static readonly string ProductImageFolderAttributeName = "ProductImageFolder";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the product image 256 folder.
        /// </summary>
        private static readonly string ProductImage256FolderAttributeName = "ProductImage256Folder";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the product family image folder.
        /// </summary>
        private static readonly string ProductFamilyImageFolderAttributeName = "ProductFamilyImageFolder";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the test plugs image folder.
        /// </summary>
        private static readonly string TestPlugsImageFolderAttributeName = "TestPlugsImageFolder";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the product image map folder.
        /// </summary>
        private static readonly string ProductImageMapFileAttributeName = "ProductImageMapFile";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the product image 256 map folder.
        /// </summary>
        private static readonly string ProductImage256MapFileAttributeName = "ProductImage256MapFile";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the product family image map folder.
        /// </summary>
        private static readonly string ProductFamilyImageMapFileAttributeName = "ProductFamilyImageMapFile";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the test plugs image map folder.
        /// </summary>
        private static readonly string TestPlugsImageMapFileAttributeName = "TestPlugsImageMapFile";

        /// <summary>
        /// Gives the name of the attribute that contains the path to the test plugs image map folder.
        /// </summary>
        private static readonly string TestPlugsUpdateImageMapFileAttributeName = "TestPlugsUpdateImageMapFile";

        /// <summary>
        /// Gives the name of the element that can define the process of an output.
        /// </summary>
        private static readonly string OutputTypeElementName = "OutputType";

        /// <summary>
        /// Gets the name of the file to open.
        /// </summary>
        public string FileName;

        /// <summary>
        /// Gets the password to use when loading a file.  Note this needs to be cleared out when finished
        /// so there is no security leak.
        /// </summary>
        public SecureString Password;

        /// <summary>
        /// Gets the list of outputs that we should create for this file.  Each of these can have its own
        /// password and path to use when creating the new file.
        /// </summary>
        public List<OutputStorage> Outputs = new List<OutputStorage>();

        /// <summary>
        /// Gets the name of the table for this file.  This is used when one of the outputs is a SQL file.
        /// </summary>
        /// <value>The table.</value>
        public String Table;

        /// <summary>
        /// Tells parsers whether or not this file is federated.
        /// </summary>
        /// <value>The is federated flag.</value>
        public bool IsFederated;

        /// <summary>
        /// Gives a path to the product image folder.
        /// </summary>
        public string ProductImageFolder;

        /// <summary>
        /// Gives a path to the product image 256 folder.
        /// </summary>
        public string ProductImage256Folder;

        /// <summary>
        /// Gives a path to the product family image folder.
        /// </summary>
        public string ProductFamilyImageFolder;

        /// <summary>
        /// Gives a path to the test plug image folder.
        /// </summary>
        public string TestPlugsImageFolder;

        /// <summary>
        /// Gives a path to the product image old map folder.
        /// </summary>
        public string ProductImageMapFile;

        /// <summary>
        /// Gives a path to the product image 256 old map folder.
        /// </summary>
        public string ProductImage256MapFile;

        /// <summary>
        /// Gives a path to the product family image old map folder.
        /// </summary>
        public string ProductFamilyImageMapFile;

        /// <summary>
        /// Gives a path to the test plug image old map folder.
        /// </summary>
        public string TestPlugsImageMapFile;

        /// <summary>
        /// Gives a path to the test plug image update old map folder.  Used only for testplug
        /// update.
        /// </summary>
        public string TestPlugsUpdateImageMapFile;

        /// <summary>
        /// Given a file that describes where to open files and where/how to save them it will parse that file and build
        /// a list of the objects.
        /// </summary>
        /// <param name="settingsFile"></param>
        /// <returns></returns>
        public static List<FileStorage> ParseFiles(string responseFileName)
        {
            List<FileStorage> list = new List<FileStorage>();
            try
            {
                // Open the XML and do basic validation that this is a database conversion util settings file.
                XmlDocument doc = new XmlDocument();
                // With no resolver, DTDs and external entities are not fetched while the response
                // file loads.
                doc.XmlResolver = null;

                doc.Load(responseFileName);

                // Only direct "File" children of the root element are read. Each becomes one
                // FileStorage, in document order.
                foreach (XmlElement node in doc.DocumentElement.SelectNodes(FileElementName))
                {
                    FileStorage file = Parse(node);
                    list.Add(file);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to open response file: '" + responseFileName + "' because: " + e.Message);
                // Any failure while reading the response file ends the process with exit code -1,
                // so the return below is reached only on success. An invalid output type ends the
                // process with code 2 from OutputStorage.Parse.
                Environment.Exit(-1);
            }

            return list;
        }

        /// <summary>
        /// Parses the specified element into a file storage.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static FileStorage Parse(XmlElement element)
        {
            // Create the file and add it to the list.
            FileStorage file = new FileStorage();
            // GetAttribute returns an empty string for a missing attribute. FileName and all the
            // image paths below are therefore "" rather than null when not given.
            file.FileName = element.GetAttribute(FileNameAttributeName);

            // Check to see if this file is federated.
            bool isFederated;
            // Only "true" or "false", in any case, parse. A missing attribute or something like
            // "yes" counts as not federated.
            if (!bool.TryParse(element.GetAttribute(IsFederatedAttributeName), out isFederated))
            {
                isFederated = false;
            }
            file.IsFederated = isFederated;

            // Check to see if we have a password.
            string password = element.GetAttribute(PasswordAttributeName);
            // Password stays null unless the attribute has text. Non-empty text goes through
            // EncryptDecryptMgr.DecryptPassword before it is kept.
            file.Password = null;

            if (!string.IsNullOrEmpty(password))
            {
                file.Password = EncryptDecryptMgr.DecryptPassword(password);
            }

            // Get the import info.
           file.ProductImageFolder = element.GetAttribute(ProductImageFolderAttributeName);
            file.ProductImage256Folder = element.GetAttribute(ProductImage256FolderAttributeName);
            file.ProductFamilyImageFolder = element.GetAttribute(ProductFamilyImageFolderAttributeName);
            file.TestPlugsImageFolder = element.GetAttribute(TestPlugsImageFolderAttributeName);

            file.ProductImageMapFile = element.GetAttribute(ProductImageMapFileAttributeName);
            file.ProductImage256MapFile = element.GetAttribute(ProductImage256MapFileAttributeName);
            file.ProductFamilyImageMapFile = element.GetAttribute(ProductFamilyImageMapFileAttributeName);
            file.TestPlugsImageMapFile = element.GetAttribute(TestPlugsImageMapFileAttributeName);
            file.TestPlugsUpdateImageMapFile = element.GetAttribute(TestPlugsUpdateImageMapFileAttributeName);

            // Outputs are parsed after Password is set because an output without its own password
            // takes this one.
            foreach (XmlElement outputElement in element.SelectNodes(OutputTypeElementName))
            {
                // An output with no password of its own holds this same SecureString instance.
                // Clearing or disposing one therefore affects the other.
                OutputStorage storage = OutputStorage.Parse(outputElement, file.Password);
                file.Outputs.Add(storage);
            }

            return file;
        }

        /// <summary>
        /// Creates a string version of this object, this is mostly to provide a simple output for help.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder outputs = new StringBuilder();

            foreach (OutputStorage storage in this.Outputs)
            {
                // Outputs are joined with ", " and no separator comes before the first.
                if (outputs.Length > 0)
                {
                    outputs.Append(", ");
                }

                outputs.Append(storage.ToString());
            }

            // Gives, for example, Name: "a.mdb"  Output Path: " b.sdf, c.xml" with the leading
            // space inside the second pair of quotes.
            return string.Format("Name: \"{0}\"  Output Path: \" {1}\" ", this.FileName, outputs.ToString());
        }
    }
}
