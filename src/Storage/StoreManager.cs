using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;

using PCLStorage;
using Xamarin.Forms;
using System.IO;


using PELRAZO.Utils;
using PELRAZO.Storage.Abstracts;
using PELRAZO.Storage.Interfaces;

namespace PELRAZO.Storage
{
    internal static class StoreManager
    {
        private static Dictionary<string, IFolder> folderlist = new Dictionary<string, IFolder>();
        private static Dictionary<string, IFile> filelist = new Dictionary<string, IFile>();
        private static bool encryptionOn = false;
        private static string AppBasePath = "DispoCalcMobileApp";

        /// <summary>
        /// Returns every loaded type assignable to the given type whose attribute string does not
        /// contain "Abstract", so the abstract base itself is skipped and only concrete storage
        /// classes are returned.
        /// </summary>
        private static List<Type> GetAllStorageClassesForInterface(Type type)
        {
            var q = from p in AppDomain.CurrentDomain.GetAssemblies().SelectMany(s => s.GetTypes())
                    where type.IsAssignableFrom(p) && !p.Attributes.ToString().Contains("Abstract")
                    select p;
            return q.ToList();
        }

        /// <summary>
        /// Method, to initialize all needed data-storage folders.
        /// Call it once at each app startup.
        /// </summary>
        /// <returns>true, if initialization was successfull, otherwise false</returns>
        public static async Task<bool> InitializeFolders()
        {
            // Each concrete subclass is instantiated once only to read its folder names, so each
            // one needs a public parameterless constructor.
            var masterdataStorageClasses = GetAllStorageClassesForInterface(typeof(AMasterData));
            var recordingdataStorageClasses = GetAllStorageClassesForInterface(typeof(ARecordingData));

            // Any failure, including a duplicate key in folderlist or filelist, ends the whole
            // setup and yields false; folders made before the failure stay on disk.
            try
            {
                IFolder root = await CreateBaseDirStructure();

                foreach (var c in masterdataStorageClasses)
                {
                    //Temp-Instantiate all Storage-Classes
                    IStorageAbstracts sc = (IStorageAbstracts)Activator.CreateInstance(c);
                    await CreateFolders(sc, root);
                }
                foreach (var c in recordingdataStorageClasses)
                {
                    //Temp-Instantiate all Storage-Classes
                    IStorageAbstracts sc = (IStorageAbstracts)Activator.CreateInstance(c);
                    await CreateFolders(sc, root);
                }
                return true;
            }
            catch (Exception )
            {
                return false;
            }

        }

        /// <summary>
        /// Opens or creates the app folder under the platform's local storage, so it is safe to
        /// call on every start.
        /// </summary>
        private static async Task<IFolder> CreateBaseDirStructure()
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;

            return await rootFolder.CreateFolderAsync(AppBasePath, CreationCollisionOption.OpenIfExists);
        }

        /// <summary>
        /// Method, to initialize all folders for one/each storage class
        /// </summary>
        /// <param name="abs">one class, that represents one storable object</param>
        /// <param name="root">base path for the class</param>
        /// <returns></returns>
        private static async Task<bool> CreateFolders(IStorageAbstracts abs, IFolder root)
        {
            //Create Base-Directory. Contains e.g. all TransferData-Files (xml)
            IFolder datafilefolder = await root.CreateFolderAsync(abs.GetBaseDir(), CreationCollisionOption.OpenIfExists);

            // The type folders and files are added with Add, so a second call in the same process
            // throws on a duplicate key; the startup call should only run once.
            if (datafilefolder != null)
            {
                // Every master data class maps to the same "MasterData" key (and every recording
                // data class to "RecordingData"), so the base directory is set, not added.
                folderlist[abs.GetBaseDir()] = datafilefolder;

                //Is it, e.g. the MasterData-Folder? then create one XML-File for all MasterData
                if (abs.GetBaseFile() != "")
                {
                    IFile datafile = await datafilefolder.CreateFileAsync(abs.GetBaseFile(), CreationCollisionOption.OpenIfExists);
                    filelist[abs.GetBaseDir()] = datafile;
                }
                //No, its RecordingData - this could be several files, so create subfolders for all needed RecordingData-Types
                else
                {
                    // The object-type name serves as both the subfolder name and the key prefix,
                    // for example "Report_Sent" for a type named Report.
                    string dirname = ((IStorableObject)abs).GetObjectType().Name;

                    IFolder curdatafilefolder = await datafilefolder.CreateFolderAsync(dirname, CreationCollisionOption.OpenIfExists);

                    //Folder for Sent-Files
                    IFolder sentdatafilefolder = await curdatafilefolder.CreateFolderAsync(abs.GetSentDir(), CreationCollisionOption.OpenIfExists);

                    //Folder for Error-Files
                    IFolder errdatafilefolder = await curdatafilefolder.CreateFolderAsync(abs.GetErrorDir(), CreationCollisionOption.OpenIfExists);

                    //Folder for Pending-Files (should send later)
                    IFolder penddatafilefolder = await curdatafilefolder.CreateFolderAsync(abs.GetPendingDir(), CreationCollisionOption.OpenIfExists);

                    //add now all folders to the directory list
                    folderlist.Add(dirname, curdatafilefolder);
                    // The key suffix is the folder's actual name, which GetRequestList rebuilds
                    // from the enum name, so the enum names must match the folder names.
                    folderlist.Add(dirname + "_" + sentdatafilefolder.Name, sentdatafilefolder);
                    folderlist.Add(dirname + "_" + errdatafilefolder.Name, errdatafilefolder);
                    folderlist.Add(dirname + "_" + penddatafilefolder.Name, penddatafilefolder);

                    //Add all files from folders (if any) to the file-list
                    foreach (IFile f in await sentdatafilefolder.GetFilesAsync())
                    {
                        filelist.Add(f.Name, f);
                    }
                    foreach (IFile f in await errdatafilefolder.GetFilesAsync())
                    {
                        filelist.Add(f.Name, f);
                    }
                    foreach (IFile f in await penddatafilefolder.GetFilesAsync())
                    {
                        filelist.Add(f.Name, f);
                    }

                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// An object that has no indexed file gets a new file in its pending folder; otherwise its
        /// current file is overwritten wherever it now lives.
        /// </summary>
        public static async Task<bool> StoreObject(IStorableObject obj)
        {
            IFile file = null;
            filelist.TryGetValue(obj.GetFileName(), out file);
            if (file == null)
            {
                IFolder datafilefolder = null;
                folderlist.TryGetValue(obj.GetPendingFileListKey(), out datafilefolder);

                // The GUID prefix keeps file names unique, since filelist is keyed by file name
                // alone.
                var uuid = System.Guid.NewGuid();
                //Filename don't need to be uiniquely, but prefixing with guid helps..
                obj.SetFileName(uuid + obj.GetName() + ".txt");

                file = await datafilefolder.CreateFileAsync(uuid + obj.GetName()
                    + ".txt", CreationCollisionOption.OpenIfExists);
                filelist.Add(uuid + obj.GetName() + ".txt", file);
            }

            // The result of the write is returned, so a failed write gives false.
            return await StoreObject(obj.ObjectToXMLString(), file);
        }

        /// <summary>
        /// The index entry is removed before the delete, and delete errors are swallowed, so a file
        /// that cannot be deleted stays on disk but drops out of the index.
        /// </summary>
        public static async Task<bool> DeleteObject(IStorableObject obj)
        {
            IFile file = null;
            filelist.TryGetValue(obj.GetFileName(), out file);
            if (file != null)
            {
                filelist.Remove(obj.GetFileName());
                try
                {
                    await file.DeleteAsync();
                }
                catch
                {
               
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false on any write error instead of throwing; callers use that result to decide
        /// whether to drop the source file.
        /// </summary>
        private static async Task<bool> StoreObject(string xmlstring,IFile file)
        {
            try
            {
                if (encryptionOn)
                {
                    await file.WriteAllTextAsync(Encrypt(xmlstring));
                }
                else
                {
                    await file.WriteAllTextAsync(xmlstring);
                }
            }
            catch (Exception )
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Load an single IStorableObject from its storage (xml)-file
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>the class filled with the data from the xml-file, or null, if reading was not successful</returns>
        public static async Task<IStorableObject> ReadObject(IStorableObject obj)
        {
            try
            {
                IFile file = null;
                Console.WriteLine("FileList: " + filelist.Count);
                filelist.TryGetValue(obj.GetFileName(), out file);
                if (file != null)
                {
                    string xml = "";
                    if (encryptionOn)
                    {
                        xml = Decrypt(await file.ReadAllTextAsync());
                    }
                    else
                    {
                        xml = await file.ReadAllTextAsync();
                    }
                    // An empty file gives null, the same as a missing file or a read error.
                    if (!string.IsNullOrEmpty(xml))
                    {
                        return xml.XMLStringToStorableObject(obj.GetType());
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Method to load all IStorableObject's from a specific folder (e.g. requests/sent)
        /// </summary>
        /// <param name="type">the kind of folder to read from</param>
        /// <returns></returns>
        public static Task<List<IStorableObject>> ReadObjectList(DataManager.RecordingFileTypes type, IStorableObject model)
        {
            // Runs the listing on a worker thread so the UI thread is not blocked.
            return Task.Run(() => GetRequestList(type,model));
        }
        /// <summary>
        /// Reads every file in one state folder of the model's type; files are read without
        /// decryption.
        /// </summary>
        private static async Task<List<IStorableObject>> GetRequestList(DataManager.RecordingFileTypes type, IStorableObject model)
        {
            IFolder requests = null;
            folderlist.TryGetValue(model.GetType().Name + "_" + type.ToString(), out requests);

            List<IStorableObject> requestlist = new List<IStorableObject>();
            if (requests != null)
            {
                foreach (IFile f in await requests.GetFilesAsync())
                {
                    string content = await f.ReadAllTextAsync();

                    IStorableObject obj = content.XMLStringToStorableObject(model.GetType());
                    requestlist.Add(obj);
                }
            }
            return requestlist;
        }

        public static async Task<bool> MoveRequestsTo(List<string> requestnames, DataManager.RecordingFileTypes type, IStorableObject model)
        {
            try
            {
                // The target folder is looked up by the model's type name and the enum name, as
                // GetRequestList does, and request names that are not indexed give a null file.
                IFolder targetfolder = null;
                folderlist.TryGetValue(model.GetType().Name + "_" + type.ToString(), out targetfolder);
                foreach (string request in requestnames)
                {
                    IFile file = null;
                    filelist.TryGetValue(request, out file);
                    await file.MoveAsync(Path.Combine(targetfolder.Path, file.Name), NameCollisionOption.ReplaceExisting);
                }
                return true;
            }
            catch (FileOperationException )
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the object into the folder of the given type (e.g. Sent or Error) and then
        /// deletes the original; the index is updated only when the write succeeds. An object
        /// whose file already lies in that folder is written in place and stays there.
        /// </summary>
        public static async Task<bool> MoveRequestTo(IStorableObject obj, DataManager.RecordingFileTypes type)
        {
            try
            {
                IFolder targetfolder = null;
                folderlist.TryGetValue(obj.GetType().Name + "_" + type.ToString(), out targetfolder);
                IFile file = null;
                filelist.TryGetValue(obj.GetFileName(),out file);

                // OpenIfExists makes the write overwrite an existing copy that has the same name,
                // which is the file itself when it already lies in the target folder.
                IFile targetfile = await targetfolder.CreateFileAsync(file.Name, CreationCollisionOption.OpenIfExists);
                bool written = await StoreObject(obj.ObjectToXMLString(), targetfile);
                if (written && targetfile.Path != file.Path)
                {
                    filelist.Remove(file.Name);
                    filelist.Add(targetfile.Name, targetfile);
                    await file.DeleteAsync();
                }


                return written;
            }
            catch (FileOperationException )
            {
                return false;
            }
        }

        private static string Encrypt(string xmlstring)
        {
            return Crypto.Encrypt(xmlstring, "Test");
        }
        private static string Decrypt(string encryptedstr)
        {
            return Crypto.Decrypt(encryptedstr, "Test");
        }

    }
}
