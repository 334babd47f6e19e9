// Stand-in for the host framework's helper libraries (namespaces ILVSLib and ILStandardLIB): the
// helpers that the plug-in calls, and ApplicationGlobal in place of the host application object.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using ILVSLib.Datastores;

namespace ILVSLib
{
    public static class ilLIB
    {
        // The host application
        public static ApplicationGlobal ApplicationGlobalObject = new ApplicationGlobal();

        public static string LanguageTwoLetters
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
        }

        public static void StreamToFile(MemoryStream ms, string fileName)
        {
            File.WriteAllBytes(fileName, ms.ToArray());
        }

        public static MemoryStream StreamFromFile(string fileName)
        {
            return new MemoryStream(File.ReadAllBytes(fileName));
        }

        // "Should not happen"
        public static void ThrowExceptionSNH(string message)
        {
            throw new InvalidOperationException(message);
        }

        // No dialog here: the error goes to standard error.
        public static void HandleExceptions(Exception e, bool showMessage, bool logError)
        {
            Console.Error.WriteLine(e);
        }

        public static void SetColumnsToEditable(DataTable table, string columns)
        {
            foreach (string column in columns.Split(';'))
                table.Columns[column].ReadOnly = false;
        }

        // The value of name in text such as "a=1;b=2", or "" when it is not there
        public static string ReadToken(string name, string text, string separator)
        {
            foreach (string token in text.Split(new[] { separator }, StringSplitOptions.None))
            {
                string[] pair = token.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                    return pair[1].Trim();
            }
            return "";
        }
    }

    /// <summary>
    /// Stands in for the host application object.
    /// </summary>
    public class ApplicationGlobal
    {
        // Drawings without a type get type 0.
        public void SetDrawingsTypes(DatastoreSpec dsSpec)
        {
            using (Datastore datastore = Datastores.Datastores.CreateDatastore(OleDbDatastore.PrepareConnectionString(dsSpec.Filename, dsSpec.ProjectsDBPassword), ConnectionType.OleDb))
                datastore.ExecScript("Update alcPMDrawings Set DRNGType = 0 Where DRNGType Is Null");
        }
    }
}

namespace ILStandardLIB
{
    public static class ilStandardLIB
    {
        static string m_AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HostServices");

        // Created when missing
        public static string AppDataFolder
        {
            get { Directory.CreateDirectory(m_AppDataFolder); return m_AppDataFolder; }
            set { m_AppDataFolder = value; }
        }

        public static ResourceMessages RsrcMngr = new ResourceMessages();
    }

    public class ResourceMessages
    {
        // The host's message texts are not here: a key answers for itself.
        public string rsrcGetMessage(string key)
        {
            return key;
        }
    }
}
