using System;
using System.IO;
using System.Security;
using System.Xml;
using EARfit5.Database;
namespace EARfit5.DatabaseConversionUtils
{
    /// <summary>
    /// This class defines a file that needs to be saved.
    /// </summary>
    public class OutputStorage
    {
        /// <summary>
        /// Attribute names read from each OutputType element.
        /// </summary>
        private static readonly string OutputPathAttributeName = "OutputPath";
        private static readonly string TableAttributeName = "Table";
        private static readonly string PasswordAttributeName = "Password";
        private static readonly string OutputVanillaAttributeName = "OutputVanilla";

        /// <summary>
        /// Gets the export type of this file.
        /// </summary>
        public FileExportType ExportType;

        /// <summary>
        /// Gets the path where the output should go, this can be different from the source path.
        /// </summary>
        public string OutputPath;

        /// <summary>
        /// Gets the password to use when saving the file.
        /// </summary>
        public SecureString Password;

        /// <summary>
        /// Gets the name of the table.  This is used when outputing database such as SQL.
        /// </summary>
        public string Table;
        
        /// <summary>
        /// Some databases put extra information in certain columns.  An output file can be created based off
        /// the what was in the database or not.  By setting this to false you can create an output file 
        /// without the extra information.  The default is true which will create an output file exactly what
        /// was loaded from the database.
        /// </summary>
        public bool OutputVanilla;

        /// <summary>
        /// Given a node that defines an output type this will parse it and create a OutputStorage to hold that
        /// information.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static OutputStorage Parse(XmlElement element, SecureString parentPassword)
        {
            OutputStorage store = new OutputStorage();
            store.Table = element.GetAttribute(TableAttributeName);

            // Check to see if we have a table name, if we should can set the export type to SQL.  Otherwise
            // we should try and parse the file to get the type.
            string path = element.GetAttribute(OutputPathAttributeName);
            store.OutputPath = path;
            // A non-empty Table attribute makes the export SQL whatever the path's extension is.
            // Otherwise the extension without its dot names a FileExportType member, matched
            // without case. Enum.Parse also accepts numbers, so ".2" means value 2.
            FileExportType type = FileExportType.SQL;
            if (string.IsNullOrEmpty(store.Table) == true)
            {
                string tempPath = Path.GetExtension(path).Replace(".", string.Empty);
                try
                {
                    type = (FileExportType)Enum.Parse(typeof(FileExportType), tempPath, true);
                }
                catch
                {
                    // Print out the valid types that we can use.
                    Console.WriteLine("Invalid export type: '{0}', try one of: [{1}]", tempPath, string.Join(",", Enum.GetNames(typeof(FileExportType))));
                    // An unknown extension ends the process with exit code 2.
                    Environment.Exit(2);
                }
            }
            store.ExportType = type;


            // Grab the new password.
            string newPassword = element.GetAttribute(PasswordAttributeName);

            // Get the secure string based on our file password.
            SecureString newSecureString = parentPassword;

            // Check to see if the content has this value.
            if(!string.IsNullOrEmpty(newPassword))
            {
                // If we have new values set them.
                newSecureString = new SecureString();
                Array.ForEach<char>(newPassword.ToCharArray(), newSecureString.AppendChar);
            }
            // With no password of its own the output shares the parent SecureString instance. Its
            // own password is used as written, without the DecryptPassword step the file-level one
            // goes through.
            store.Password = newSecureString;


            // See if we need to export vanilla.
            store.OutputVanilla = false;
            // OutputVanilla starts false. Convert.ToBoolean accepts only "true" or "false" in any
            // case, and anything else leaves it false.
            string vanillaValue = element.GetAttribute(OutputVanillaAttributeName);
            if (!string.IsNullOrEmpty(vanillaValue))
            {
                try
                {
                    store.OutputVanilla = Convert.ToBoolean(vanillaValue);
                }
                catch
                {
                    store.OutputVanilla = false;
                }
            }

            return store;
        }

        /// <summary>
        /// Gives a string version of this object, this is used mostly for debugging/help files.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(this.Table))
            {
                return this.OutputPath;
            }
            else
            {
                // For example "out.sql to  Results", with two spaces before the table name.
                return this.OutputPath + " to  " + this.Table;
            }
        }
    }
}
