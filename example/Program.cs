// The start: a console program that does the host's part and no more. It creates the plug-in's
// services with a DatastoreSpec, as a host does, calls them and prints what comes back.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using exnMdbHost;
using ILStandardLIB;
using ILVSLib.Datastores;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // Set before any service is created, so a service that reads ilStandardLIB.AppDataFolder
        // sees this folder.
        ilStandardLIB.AppDataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appdata");
        exnMdbProjectsHostServices projects = new exnMdbProjectsHostServices(new DatastoreSpec());
        // With no verb, the default case prints the usage and the program exits with 1.
        switch (args.Length > 0 ? args[0] : "")
        {
            case "new":
                // Needs FILE, CODE and TITLE. A missing one throws instead of printing the usage.
                // The bool result is printed before ProjGID.
                Console.WriteLine(projects.SetupNewProject(Guid.NewGuid(), args[1], args[2], args[3], null) + " " + projects.ProjGID);
                break;
            case "open":
                // Without a file name, a Guid.Empty result means no file was chosen.
                Guid projGID = projects.SelectProject(Guid.NewGuid(), args.Length > 1 ? args[1] : null);
                Console.WriteLine(projGID == Guid.Empty ? "No file chosen" : projGID.ToString());
                break;
            case "wbs":
                // Each project verb selects the file first, so the call after it reads that file.
                projects.SelectProject(Guid.NewGuid(), args[1]);
                Print(projects.LoadWBSMeasurementsTree(Guid.NewGuid(), args.Length > 2 ? args[2] : null));
                break;
            case "drawing":
                projects.SelectProject(Guid.NewGuid(), args[1]);
                Console.WriteLine(projects.DrawingExistsInProject(args[2], args[3]));
                break;
            case "fields":
                projects.SelectProject(Guid.NewGuid(), args[1]);
                Print(projects.LoadDrawing(new Guid(args[2]), args[3]));
                break;
            case "save-params":
                projects.SaveTemplateParams(new MemoryStream(File.ReadAllBytes(args[1])));
                break;
            case "load-params":
                MemoryStream ms = projects.LoadTemplateParams();
                Console.WriteLine(ms == null ? "No template settings saved" : Encoding.UTF8.GetString(ms.ToArray()));
                break;
            case "library":
                DatastoreSpec libSpec = new DatastoreSpec();
                exnMdbLibHostServices library = new exnMdbLibHostServices(libSpec);
                library.InitLibrary();
                // Read only after InitLibrary, once the service has had the spec.
                Console.WriteLine(libSpec.Filename);
                Print(library.Datastore.CreateAndLoadDatatable("alcLIBUnitAliases", "Select * From alcLIBUnitAliases"));
                break;
            default:
                Console.Error.WriteLine("verbs: new FILE CODE TITLE | open [FILE] | wbs FILE [MSRMNTGID] | drawing FILE DRNGGID TITLE | fields FILE DRNGGID FIELDS | save-params XMLFILE | load-params | library");
                return 1;
        }
        return 0;
    }

    /// <summary>
    /// A header line of column names, then one tab-separated line per row. DBNull prints as
    /// nothing.
    /// </summary>
    static void Print(DataTable table)
    {
        Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
        foreach (DataRow row in table.Rows)
            Console.WriteLine(string.Join("\t", row.ItemArray));
    }
}
