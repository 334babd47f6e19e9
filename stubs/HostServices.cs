// Stand-in for the host application's service framework (namespace HostServices): the base
// classes that a plug-in derives its library and project services from, with the small base
// logic that the plug-in calls. The host itself is not here.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ILVSLib.Datastores;

namespace HostServices
{
    public enum DBTbl { LIBUnitAliases }

    public enum DataItem { ProjDefaults, ProjWPsAndMsrmnts }

    public enum ApplicationMode { Undefined, csaAppExcel }

    public enum DrawingFieldsSpec { ExcelAddinToolbox = 1 }

    public delegate void exnDBUpdate();

    public abstract class LibraryService
    {
        protected const string LibraryDB = "LibraryDB";

        protected DatastoreSpec dsSpec;
        protected Datastore m_Datastore;

        // Metric unit, imperial unit, caption
        static readonly string[][] DefaultUnitAliases =
        {
            new[] { "m", "ft", "Length" },
            new[] { "m2", "sq ft", "Area" },
            new[] { "m3", "cu yd", "Volume" },
            new[] { "kg", "lb", "Weight" },
        };

        public LibraryService(DatastoreSpec dsSpec)
        {
            this.dsSpec = dsSpec;
        }

        public abstract Datastore Datastore { get; }
        protected abstract string DBScript { get; }
        public abstract string GuidToStr(Guid guid);
        protected abstract void CheckDB();

        // The host calls this after opening the library.
        public void InitLibrary()
        {
            CheckDB();
        }

        // Fills the default tables named; null fills them all.
        protected void LoadDefaultData(HashSet<DBTbl> tables)
        {
            if (tables == null || tables.Contains(DBTbl.LIBUnitAliases))
                foreach (string[] alias in DefaultUnitAliases)
                    Datastore.ExecScript("Insert Into alcLIBUnitAliases (UnitGID, UnitMetric, UnitImperial, UnitCaption) Values (?, ?, ?, ?)",
                                         Guid.NewGuid(), alias[0], alias[1], alias[2]);
        }
    }

    public abstract class ProjectsService
    {
        protected const string ProjectsDB = "ProjectsDB";
        protected const string alcPMDrawings = "alcPMDrawings";
        protected const string alcPMMeasurements = "alcPMMeasurements";
        protected const string alcPMMeasurementWPs = "alcPMMeasurementWPs";
        // The WP rows with their tree columns
        protected const string alcPMWP = "(alcPMWP Inner Join alcTMTrees On alcPMWP.WPGID = alcTMTrees.ObjGID)";

        // Set while an upgrade runs
        protected static bool CheckingDB;

        protected DatastoreSpec dsSpec;
        protected Datastore m_Datastore;
        protected Guid m_DBGID = Guid.NewGuid();
        // Entry i of exnDBUpdateMethods upgrades the file to DBVersions[i].
        protected string[] DBVersions;
        protected exnDBUpdate[] exnDBUpdateMethods;
        // Measurement rows of the WBS grid are placed after this position.
        protected int m_MsrmntNoBase = 1000000;
        protected int ServiceId = 1;
        protected int CurVersionId = 1;

        public ProjectsService(DatastoreSpec dsSpec)
        {
            this.dsSpec = dsSpec;
            SetDBUpdateInfo();
        }

        public string ProjGID { get; private set; }

        protected void SetProjGID(Guid projGID)
        {
            ProjGID = projGID.ToString();
        }

        #region Members a service implements
        protected abstract bool PerformCheckDBEx { get; }
        public abstract Datastore Datastore { get; }
        protected abstract ApplicationMode AppMode { get; }
        protected abstract string DBScript { get; }
        public abstract string GuidToStr(Guid guid);
        public abstract bool DrawingExistsInProject(string DRNGGID, string DRNGTitle);
        public abstract MemoryStream LoadTemplateParams();
        public abstract void SaveTemplateParams(MemoryStream ms);
        public abstract DataTable LoadWBSMeasurementsTree(Guid operationId, object prms, object txn = null);
        public abstract object GetGroupParent(DataTable dt);
        public abstract bool AllowMoveLeft(DataTable dt, object CurRowWPGID);
        public abstract Guid InitProject(Guid operationId, Guid projGID);
        public abstract Guid SelectProject(Guid operationId, string projSpec = null);
        public abstract bool SetupNewProject(Guid projGID, string fname, string code, string title, object txn);
        protected abstract void DBCreated(Datastore dstr);
        protected abstract void SetDBUpdateInfo();
        protected abstract void CheckDB();
        protected abstract void dbUpdateV2_00_01();
        protected abstract void dbUpdateV2_01_02();
        #endregion

        public virtual DataTable LoadDrawing(Guid drawingGID, string fieldsToGet)
        {
            return Datastore.CreateAndLoadDatatable("Drawing", "Select " + fieldsToGet + " From " + alcPMDrawings + " Where DRNGGID = ?", null, drawingGID);
        }

        /// <summary>
        /// Runs the steps after the file's DBVersion (no alcDBStatus: none applied; empty: the
        /// first applied) and records each. True when a step ran.
        /// </summary>
        protected bool DBUpdate()
        {
            int next = 0;
            if (Datastore.TableExists("alcDBStatus"))
            {
                string version = Datastore.CreateAndLoadDatatable("alcDBStatus", "Select DBVersion From alcDBStatus").Rows[0]["DBVersion"].ToString().Trim();
                next = (version == "") ? 1 : Array.IndexOf(DBVersions, version) + 1;
            }
            for (int i = next; i < exnDBUpdateMethods.Length; i++)
            {
                exnDBUpdateMethods[i]();
                Datastore.ExecScript("Update alcDBStatus Set DBVersion = ?", DBVersions[i]);
            }
            return next < exnDBUpdateMethods.Length;
        }

        protected void CheckDBV2()
        {
            dbUpdateV2_00_01();
            dbUpdateV2_01_02();
        }

        protected void CreatealcDBStatusEx()
        {
            if (!Datastore.TableExists("alcDBStatusEx"))
                Datastore.ExecScript(Datastore.GetScriptPart(DBScript, "CREATETABLE[alcDBStatusEx]", "GO"));
        }

        // The project's root folder, named after the project
        protected void AddFirstFolder(object txn)
        {
            Datastore.ExecScript("Insert Into alcPMFolders (FLDRGID, FLDRProjGID, FLDRName) Select ?, ProjGID, ProjTitle From alcPMProjects Where ProjGID = ?",
                                 Guid.NewGuid(), new Guid(ProjGID));
        }

        // Qnt of each row: the sum of the measurement values linked to its key
        protected void UpdateWBSMeasurementQnts(DataTable table, object txn, string keyColumn)
        {
            foreach (DataRow row in table.Rows)
            {
                object sum = Datastore.CreateAndLoadDatatable("Qnt", "Select Sum(Value) From " + alcPMMeasurementWPs + " Where WPGID = ?", txn, row[keyColumn]).Rows[0][0];
                row["Qnt"] = (sum == DBNull.Value) ? 0.0 : sum;
            }
        }

        protected void UpdateMIDescr()
        {
            Datastore.ExecScript("Update alcPMMeasurementInstances Set MIDescr = (Select MSRMNTDescr From " + alcPMMeasurements + " Where MSRMNTGID = alcPMMeasurementInstances.MIMSRMNTGID)");
        }

        // Copies the tree columns of alcPMWP into alcTMTrees.
        protected void BuildWBSTree()
        {
            Datastore.ExecScript("Insert Into alcTMTrees (ObjGID, ObjParentGID, ObjType, ObjPos) Select WPGID, ObjParentGID, ObjType, ObjPos From alcPMWP");
        }

        // Drawings go under their parent drawing, else under rootFolder; measurements under their drawing.
        protected void BuildFoldersDrawingsMsrmntsTree(Guid rootFolder)
        {
            Datastore.ExecScript("Insert Into alcTMTreesEx (ObjGID, ObjParentGID, ObjType) Select DRNGGID, IIF(DRNGDrawingGID = ?, ?, DRNGDrawingGID), 'DRNG' From " + alcPMDrawings,
                                 Guid.Empty, rootFolder);
            Datastore.ExecScript("Insert Into alcTMTreesEx (ObjGID, ObjParentGID, ObjType) Select MSRMNTGID, MSRMNTDRNGGID, 'MSRMNT' From " + alcPMMeasurements);
        }
    }
}
