/*
 * Walks a device's FTP tree (root job folders, then group folders, then curve files) and validates
 * each group and curve name. Each valid curve is downloaded to a temp file, parsed, and copied or
 * moved into a local folder chosen from device and global settings. FolderCode decodes group
 * folder names and CurveInfo decodes file names into a letter prefix and progressive number, which
 * together form the curve id used in local file names. Each parsed file also stores its device
 * name in the shared PersistentStateManager, which ResolveDeviceFolder reads back when a later
 * file lacks a name. SyncClock is separate: it creates a timestamped folder on the device root
 * unless such a folder already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AutoCopyCommon;
using CallaNo;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PressDataModel;

namespace AutoCopyService
{
    public class LanvotroFtpService
    {
        private readonly ILogger logger;
        /// <summary>
        /// DownloadFileInTemp writes the device name and save date into this store;
        /// ResolveDeviceFolder reads the stored name back as a fallback.
        /// </summary>
        private readonly PersistentStateManager persistentState;

        public LanvotroFtpService(ILogger logger, PersistentStateManager persistentState)
        {
            this.logger = logger;
            this.persistentState = persistentState;
        }

        /// <summary>
        /// Each call opens its own PressRightFTP for the device. Cancellation is checked before
        /// every folder and file, so a cancel takes effect between files and surfaces as
        /// OperationCanceledException.
        /// </summary>
        public List<FileTransferResult> CopyFilesFromDevice(
            DeviceSettings device,
            AutoCopySettings settings,
            CancellationToken cancellationToken)
        {
            var result = new List<FileTransferResult>();

            cancellationToken.ThrowIfCancellationRequested();

            PressRightFTP ftp = new PressRightFTP(device.Ip.ToString(), logger);
            var rootItemFolders = ftp.GetList("/");

            foreach (var jobFolder in rootItemFolders)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (!jobFolder.IsFolder)
                    continue;

                // Slashes are trimmed from the listed name before the path is rebuilt, so the
                // listing path is always /job/ whether or not the name carries slashes.
                var jobItems = ftp.GetList($"/{jobFolder.Name.Trim('/')}/");

                foreach (var groupFolder in jobItems)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (!groupFolder.IsFolder)
                        continue;

                    // Only group folders that FolderCode accepts are entered; all other folders
                    // are skipped and left untouched.
                    FolderCode folderCode = new FolderCode(jobFolder.Name, groupFolder.Name);
                    if (!folderCode.valid)
                        continue;

                    var baseFolder = PressRightFTP.CombineFtpPath(jobFolder.Name, groupFolder.Name);

                    List<FtpItem>? curveFiles = ftp.GetList($"{baseFolder}/");
                    // LastListSucceeded tells a failed listing apart from an empty one. Without
                    // this check, a failed listing would reach the Count == 0 branch and delete
                    // the folder.
                    if (!ftp.LastListSucceeded)
                        continue;

                    // A group folder that lists successfully with no entries is removed from the
                    // device.
                    if (curveFiles.Count == 0)
                    {
                        ftp.DeleteFolder(baseFolder);
                        continue;
                    }

                    foreach (var curveFile in curveFiles)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (!curveFile.IsFile)
                            continue;

                        // The group folder name is kept so the remote path can be rebuilt later
                        // for download and delete.
                        var info = new CurveInfo(curveFile, folderCode, groupFolder.Name);
                        if (!info.valid)
                            continue;

                        // Each file is handled on its own; a false return for one file (skipped
                        // or failed) does not stop the loop, and every outcome is recorded.
                        result.Add(new FileTransferResult { FileName = info.FileName, Success = CopyFile(info, device, settings, ftp) });
                    }


                }
            }

            return result;
        }


        private bool CopyFile(CurveInfo info, DeviceSettings device, AutoCopySettings settings, PressRightFTP ftp)
        {
            // FileNameValid requires both the curve file name and its group folder code to be
            // valid.
            if (!info.FileNameValid)
                return false;

            bool ok;

            // MoveFiles chooses between moving, which deletes the remote file after the local
            // move, and copying, which keeps the remote file and skips files already saved with
            // the same size.
            if (settings.MoveFiles)
                ok = MoveFileToDisk(info, device, settings, ftp);
            else
                ok = CopyFileToDisk(info, device, settings, ftp);

            if (ok)
            {
                string id = $"{device.Ip}/{info.infoFolder.jobFolder}/{info.groupFolder}/{info.FileName}";
                logger.LogDebug("File successfully processed: {fileId}", id);
            }

            return ok;
        }

        private bool MoveFileToDisk(CurveInfo info, DeviceSettings device, AutoCopySettings settings, PressRightFTP ftp)
        {
            // deviceFolderDefined is true when the device has its own folder setting. In that case
            // files go straight under root; otherwise they go under a subfolder named from the
            // file's contents.
            string root = DestinationRootPath(device, settings, out bool deviceFolderDefined);

            var fileData = DownloadFileInTemp(info, device, ftp,
                out string tempFile, out string remoteFile);
            if (fileData == null)
                return false;

            // The move path passes addIp false, so the subfolder is just the device name (e.g.
            // Press1), while the copy path uses Press1 - 10.0.0.5.
            string curveRoot = deviceFolderDefined
                ? root
                : ResolveDeviceFolder(root, fileData, device, false);

            string jobDir = SanitizePathSegment(info.infoFolder.jobFolder);

            string destFile;
            string? orderName;
            string? partNumber;
            // PartNumber and OrderName are taken from the first curve. If there is no curve or no
            // channel data, the access throws and the file is skipped, leaving the remote file on
            // the device.
            try
            {
                partNumber = SanitizePathSegment(fileData.Curves[0].MultiChannel.PartNumber);
                orderName = SanitizePathSegment(fileData.Curves[0].MultiChannel.OrderName);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Unable to read PartNumber or OrderName from file {file}. File will be skipped.", info.FullName);
                File.Delete(tempFile);
                return false;
            }

            string orderDir;
            // Without an order name the file goes directly under the job folder; with one, it goes
            // under job/order.
            if (string.IsNullOrEmpty(orderName))
                orderDir = jobDir;
            else
                orderDir = Path.Combine(jobDir, orderName);

            string partFile;
            // With no part number the name is "C" plus the id, e.g. CBC00120034.prv; otherwise the
            // part number is used, e.g. P123.prv. A name clash gets a (1), (2) suffix later.
            if (string.IsNullOrEmpty(partNumber))
                partFile = "C" + info.FullName;
            else
                partFile = partNumber;

            destFile = Path.Combine(curveRoot, orderDir, partFile + ".prv");
            // The remote file is deleted only after the local move succeeds, so a failed move
            // leaves the curve on the device for the next pass and is reported as not copied.
            if (MoveTempFileToDestination(tempFile, destFile, fileData))
            {
                ftp.DeleteFile(remoteFile);
                return true;
            }
            File.Delete(tempFile);
            return false;
        }

        private bool CopyFileToDisk(CurveInfo info, DeviceSettings device, AutoCopySettings settings, PressRightFTP ftp)
        {
            // When set, the device's own job/group/file layout would be used for both the lookup
            // and the destination instead of the order and part naming.
            bool restoreFolder = false;

            string root = DestinationRootPath(device, settings, out bool deviceFolderDefined);
            string jobDir = SanitizePathSegment(info.infoFolder.jobFolder);

            // look for existing file to skip download
            string[] paths;
            if (deviceFolderDefined == false)
            {
                paths = TrovaPercorsiConId(root, device.Ip.ToString());
            }
            else
            {
                paths = new string[] { root };
            }
            foreach (string path in paths)
            {
                string pathFile;

                if (restoreFolder)
                {
                    pathFile = Path.Combine(path, jobDir, info.groupFolder, info.FileName);

                }
                else
                {
                    // Copies are looked up by id anywhere below path/job, because the order
                    // subfolder and part prefix are unknown before download. A miss returns "",
                    // which File.Exists treats as absent.
                    pathFile = SearchFileId(Path.Combine(path, jobDir), "prv", info.FullName, true);

                }

                if (File.Exists(pathFile))
                {
                    long sizeDisk = new FileInfo(pathFile).Length;
                    // A file with the same id and the same size counts as already saved, and the
                    // download is skipped. A size mismatch falls through and downloads again, so
                    // the new copy may land beside the old one with a (1) suffix.
                    if (sizeDisk == info.Size)
                    {
                        // file already copied
                        return false;
                    }
                }
            }


            var fileData = DownloadFileInTemp(
                info,
                device,
                ftp,
                out string tempFileName,
                out string remoteFile);
            if (fileData == null)
                return false;

            // The copy path passes addIp true, so the IP is appended to the device name in the
            // folder name.
            string curveRoot = deviceFolderDefined
                ? root
                : ResolveDeviceFolder(root, fileData, device, true);

            string destFile;
            if (restoreFolder)
            {
                destFile = Path.Combine(curveRoot, jobDir, info.groupFolder, info.FileName);
            }
            else
            {
                string? orderName;
                string? partNumber;
                try
                {
                    partNumber = SanitizePathSegment(fileData.Curves[0].MultiChannel.PartNumber);
                    orderName = SanitizePathSegment(fileData.Curves[0].MultiChannel.OrderName);
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Unable to read PartNumber or OrderName from file {file}. File will be skipped.", info.FullName);
                    File.Delete(tempFileName);
                    return false;
                }
                string orderDir;
                if (string.IsNullOrEmpty(orderName))
                    orderDir = jobDir;
                else
                    orderDir = Path.Combine(jobDir, orderName);

                string partFile;
                // Copy names keep the id in brackets, e.g. P123 (BC00120034).prv, or are just
                // BC00120034.prv without a part number. These are exactly the two forms
                // SearchFileId matches.
                if (string.IsNullOrEmpty(partNumber))
                    partFile = info.FullName;
                else
                    partFile = partNumber + " (" + info.FullName + ")";

                destFile = Path.Combine(curveRoot, orderDir, partFile + ".prv");
            }

            return MoveTempFileToDestination(tempFileName, destFile, fileData);
        }

        private PressRightFile? DownloadFileInTemp(CurveInfo info, DeviceSettings device, PressRightFTP ftp,
            out string tempFileName, out string remoteFile)
        {
            // The remote path is rebuilt from job folder, group folder and file name, in the same
            // layout that was listed.
            remoteFile = PressRightFTP.CombineFtpPath(info.infoFolder.jobFolder, info.groupFolder, info.FileName);
            tempFileName = ScaricaFileInTemp(remoteFile, ftp);
            if (string.IsNullOrEmpty(tempFileName))
                return null;

            var fileData = new PressRightFile();

            try
            {
                // Parsing must succeed before anything is written locally. On failure null is
                // returned and the callers skip the file.
                fileData.CaricaSingoloFile(tempFileName);

                // Every successful parse refreshes the stored name and date for this IP, which
                // gives ResolveDeviceFolder a fallback for files with a blank device name.
                persistentState.UpdateDeviceName(device.Ip, fileData.Job.DeviceName, fileData.FileSavedDeviceDate);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to open temporary file from device {ip}/{jobFolder}/{groupFolder}/{fileName}",
                    device.Ip, info.infoFolder.jobFolder, info.groupFolder, info.FileName);
                File.Delete(tempFileName);
                return null;
            }

            return fileData;
        }

        /// <summary>
        /// Try to move temp file to destination path and update its timestamp.
        /// </summary>
        private bool MoveTempFileToDestination(string tempFile, string destFile, PressRightFile fileData)
        {
            // A free name is chosen first, so the delete-then-move in MoveTempToDestination does
            // not replace an earlier copy that existed when the name was checked.
            destFile = GetUniqueFileName(destFile);

            if (!MoveTempToDestination(tempFile, destFile))
                return false;

            try
            {
                // Setting the write time to the device's save date makes the local timestamp
                // reflect when the device saved the curve, not when it was downloaded. A failure
                // here does not undo the move.
                File.SetLastWriteTime(destFile, fileData.FileSavedDeviceDate);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Unable to update file timestamp for {file}. Backup completed anyway.", destFile);
            }

            return true;
        }

        private string ResolveDeviceFolder(string devicesPath, PressRightFile fileData, DeviceSettings device, bool addIp)
        {
            string deviceName;

            try
            {
                // If reading the name throws, an empty string is returned instead of a folder
                // path.
                deviceName = fileData.Job.DeviceName;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Unable to read DeviceName from file {file}. File will be skipped.", fileData.FileName);
                return "";
            }

            // The folder name falls back in order from the file's name, to the stored name for
            // this IP, to the IP itself. For example, a blank name with nothing stored gives a
            // folder named 10.0.0.5.
            string? persistentDeviceName = persistentState.GetDeviceName(device.Ip);
            if (string.IsNullOrWhiteSpace(deviceName))
            {
                deviceName = persistentDeviceName ?? "";
            }
            deviceName = SanitizePathSegment(deviceName);
            string folderName;
            if (string.IsNullOrEmpty(deviceName))
            {
                folderName = device.Ip.ToString();
            }
            else
            {
                folderName = addIp ? deviceName + " - " + device.Ip.ToString() : deviceName;
            }
            return Path.Combine(devicesPath,  folderName);
        }
       



        public bool SyncClock(DeviceSettings device)
        {
            PressRightFTP ftp = new PressRightFTP(device.Ip.ToString(), logger);
            var rootItemFolders = ftp.GetList("/");

            // A root folder whose name starts with SET_ORA, in any case, marks a pending request.
            // Nothing is created in that case, and false is returned.
            bool has_SET_ORA = false;
            for (int i = 0; i < rootItemFolders.Count; ++i)
            {
                FtpItem? item = rootItemFolders[i];
                if (item.IsFolder)
                {
                    if (item.Name.StartsWith("SET_ORA", StringComparison.OrdinalIgnoreCase))
                    {
                        has_SET_ORA = true;
                        break;
                    }
                }
            }

            if (has_SET_ORA)
                return false;
            else
            {
                DateTime now = DateTime.Now;
                // The folder name carries this machine's local time, formatted
                // year-month-day-hour-minute-second with dashes.
                string ftpFolder = "/SET_ORA-" + now.ToString("yyyy-MM-dd-HH-mm-ss");

                ftp.CreateFolder(ftpFolder);
                return true;
            }

        }


        /// <summary>
        /// Moves a file from <paramref name="sourceFile"/> to <paramref name="destFile"/>.
        /// Creates parent directories if missing. Overwrites destination if it exists.
        /// Returns true on success; false on any failure (source missing, permissions, I/O, etc.).
        /// </summary>
        public static bool MoveTempToDestination(string sourceFile, string destFile)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sourceFile) || string.IsNullOrWhiteSpace(destFile))
                    return false;

                if (!File.Exists(sourceFile))
                    return false;

                // A destination with no directory part, such as a bare file name, is refused.
                string? dir = Path.GetDirectoryName(destFile);
                if (string.IsNullOrEmpty(dir))
                    return false;

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // Overwrite destination if present, then perform the move.
                if (File.Exists(destFile))
                    File.Delete(destFile);

                File.Move(sourceFile, destFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string GetUniqueFileName(string fullPath)
        {
            // The search tries (1), (2) and so on until a path is free. If P123.prv and P123
            // (1).prv both exist, P123 (2).prv is returned.
            if (!File.Exists(fullPath))
            {
                return fullPath; // fullPath is fine
            }

            string? dir = Path.GetDirectoryName(fullPath);
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(fullPath);
            string extension = Path.GetExtension(fullPath);

            int index = 1;
            string newFilePath;

            do
            {
                string newFileName = $"{fileNameWithoutExt} ({index}){extension}";
                newFilePath = Path.Combine(dir!, newFileName);
                index++;
            } while (File.Exists(newFilePath));

            return newFilePath;
        }

        private string ScaricaFileInTemp(string remoteFile, PressRightFTP ftp)
        {
            string tempDir = BackendTools.GetTempDir();
            Directory.CreateDirectory(tempDir);

            string ext = Path.GetExtension(remoteFile); // extension of the remote file
            // A GUID name keeps repeated downloads from colliding in the shared temp folder, and
            // the remote extension is kept. On a failed download "" is returned, which
            // DownloadFileInTemp checks.
            string tempFileName = Path.Combine(tempDir, $"dl_{Guid.NewGuid():N}{ext}");

            if (!ftp.DownloadFile(remoteFile, tempFileName))
            {
                return "";
            }
            return tempFileName;
        }

        /// <summary>
        /// A rooted device folder is used as is. A relative device folder goes under
        /// RootDestinationFolder, or under the app data Data folder when the root is blank. With no
        /// device folder, the base folder itself is used. For example, Folder "Line2" with root
        /// D:\Curves gives D:\Curves\Line2.
        /// </summary>
        private string DestinationRootPath(DeviceSettings device, AutoCopySettings settings, out bool deviceFolderDefined)
        {
            string dest = device.Folder.Trim();

            deviceFolderDefined = !string.IsNullOrEmpty(dest);

            if (!string.IsNullOrEmpty(dest) && Path.IsPathRooted(dest))
                return Path.GetFullPath(dest);

            string root = settings.RootDestinationFolder.Trim();
            if (string.IsNullOrEmpty(root))
            {
                string dataDir = Path.Combine(BackendTools.GetAppDataDir(), "Data");
                if (string.IsNullOrEmpty(dest))
                    return dataDir;
                return Path.Combine(dataDir, dest);
            }
            if (string.IsNullOrEmpty(dest))
                return Path.GetFullPath(root);

            return Path.Combine(root, dest);
        }



        /// <summary>
        /// Searches under cartellaBase for subfolders whose name equals or ends with id, or contains "(" + id + ")",
        /// and returns an array of full paths. Does not perform any deletion.
        /// Example id: "021003518486"
        /// </summary>
        /// <param name="cartellaBase">Base folder to search</param>
        /// <param name="id">Id string to search inside folder names</param>
        /// <returns>Array of matching full paths</returns>
        private static string[] TrovaPercorsiConId(string cartellaBase, string id)
        {
            // The search is recursive, so nested folders match too. The "(id)" test uses the
            // default ordinal comparison and is case-sensitive. Any error while enumerating yields
            // an empty array, so the caller finds no existing copy and downloads.
            var matches = new List<string>();

            if (!Directory.Exists(cartellaBase))
                return matches.ToArray();

            string searchToken = "(" + id + ")";

            // Enumerate all directories recursively
            string[] allDirs;
            try
            {
                allDirs = Directory.GetDirectories(cartellaBase, "*", SearchOption.AllDirectories);
            }
            catch
            {
                return matches.ToArray();
            }

            foreach (string dir in allDirs)
            {
                string name = Path.GetFileName(dir);
                if (name.Equals(id, StringComparison.OrdinalIgnoreCase) ||
                    name.EndsWith(id, StringComparison.OrdinalIgnoreCase) ||
                    name.Contains(searchToken))
                {
                    matches.Add(dir);
                }
            }

            return matches.ToArray();
        }

        /// <summary>
        /// Cerca le cartelle direttamente sotto <paramref name="rootPath"/> il cui nome
        /// coincide esattamente con <paramref name="id"/> oppure contiene la stringa "(<paramref name="id"/>)".
        /// </summary>
        /// <param name="rootPath">Percorso che contiene le sottocartelle da esaminare.</param>
        /// <param name="id">Identificativo da cercare all’interno del nome delle cartelle.</param>
        /// <returns>Array di percorsi completi trovati.</returns>
        private static string[] TrovaCartelleConId(string rootPath, string id)
        {
            // This search looks only one level deep and does not match names that merely end with
            // id, unlike TrovaPercorsiConId.
            var matches = new List<string>();

            if (!Directory.Exists(rootPath))
                return matches.ToArray();

            string[] subDirs;
            try
            {
                subDirs = Directory.GetDirectories(rootPath);
            }
            catch
            {
                return matches.ToArray();
            }

            foreach (string dir in subDirs)
            {
                string name = Path.GetFileName(dir);

                // Coincidenza esatta (case‑insensitive)
                if (string.Equals(name, id, StringComparison.OrdinalIgnoreCase))
                {
                    matches.Add(dir);
                }
                // Contiene il token "(id)"
                else if (name.IndexOf("(" + id + ")", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    matches.Add(dir);
                }
            }

            return matches.ToArray();
        }

        /// <summary>
        /// Cerca nella cartella specificata (e, opzionalmente, nelle sue sottocartelle) tutti i file con l'estensione data.
        /// Per ciascun file trovato verifica se il nome (case‑insensitive) è Id + "." + extension oppure termina con "(" + Id + ")" + "." + extension.
        /// </summary>
        private static string SearchFileId(string folder, string extension, string id, bool subfolder)
        {
            // The first match in enumeration order is returned, so when several copies exist,
            // which one gets checked depends on the file system. Bad arguments, a missing folder
            // or an access error all give "".
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                return "";
            if (string.IsNullOrWhiteSpace(extension) || string.IsNullOrWhiteSpace(id))
                return "";

            // Rendi l’estensione canonica (aggiunge il punto se manca)
            var ext = "." + extension.TrimStart('.');

            // Forma accettata: nome che termina con «"(" + Id + ")" + estensione»
            var formParenthesised = "(" + id + ")" + ext;

            // Anche se il tuo file di solito è nella forma «Id + estensione»,
            // accettiamo pure quella casistica per massima retrocompatibilità.
            var formPlain = id + ext;

            var comparison = StringComparison.OrdinalIgnoreCase; // confronto case‑insensitive

            // Scegli l’opzione di ricerca in base al parametro "subfolder"
            SearchOption option = subfolder ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            try
            {
                // **Filtra solo per l’estensione** – niente wildcard nel mezzo
                foreach (var file in Directory.EnumerateFiles(folder, "*" + ext, option))
                {
                    var fileName = Path.GetFileName(file);

                    // Controlla i due pattern possibili (parenthesised o plain)
                    if (fileName.EndsWith(formParenthesised, comparison) ||
                        fileName.Equals(formPlain, comparison))
                    {
                        return file;     // ← **restituisce il PRIMO match**
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Cartelle senza permesso → ignoriamo silenziosamente
            }
            catch (IOException)
            {
                // Eventuali errori di I/O → ignoriamo
            }

            // Nessun file corrispondente trovato
            return "";
        }

        /// <summary>
        /// Remove characters that are invalid for file/folder names on Windows/Linux.
        /// </summary>
        private static string SanitizePathSegment(string name)
        {
            // For example, on Windows "Order 5/7?" becomes "Order 5-7_" and "Part." becomes
            // "Part". A name made only of dots or spaces ends up empty, which callers treat as
            // absent.
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;

            // Known invalid chars on the current OS + a Windows-focused set
            // (Path.GetInvalidFileNameChars() is platform-aware)
            char[] invalid = Path.GetInvalidFileNameChars();
            var invalidSet = new HashSet<char>(invalid);

            // Windows “reserved” symbols we don’t want even if they’re technically allowed
            // ':' replaced with '-', '*' → 'x' (or '_'), '?' → '_', '"' → ''', '<' → '(', '>' → ')', '|' → '-'
            var replace = new Dictionary<char, char>
            {
                ['\\'] = '-',
                ['/'] = '-',
                [':'] = '-',
                ['*'] = 'x',
                ['?'] = '_',
                ['"'] = '\'',
                ['<'] = '(',
                ['>'] = ')',
                ['|'] = '-'
            };

            var sb = new StringBuilder(name.Length);
            foreach (char ch in name.Trim())
            {
                // Characters the platform allows pass through unchanged. On Linux only '/' and NUL
                // are invalid there, so ':' and '?' stay as they are.
                if (!invalidSet.Contains(ch))
                {
                    sb.Append(ch);
                    continue;
                }
                    

                if (replace.TryGetValue(ch, out char r))
                {
                    // A replacement that is itself invalid falls back to '_'. Invalid characters
                    // with no mapping, such as control characters, also become '_'.
                    if (Path.GetInvalidFileNameChars().Contains(r))
                    {
                        sb.Append('_');
                    }
                    else
                    {
                        sb.Append(r);
                    }
                }
                else
                    sb.Append('_');
            }

            // Avoid trailing spaces/dots (cause issues on Windows)
            return sb.ToString().TrimEnd(' ', '.');
        }


        private class FolderCode
        {
            public readonly bool valid;
            public readonly int number;
            public readonly int fase;
            public readonly int ripetizione;
            public readonly string jobFolder;
            /// <summary>
            /// Accepts upper-cased names of at least three characters that start with F, optionally
            /// followed by letters, then an integer. "FBC12" gives fase 2, ripetizione 3 and number
            /// 12; "F12" gives 0, 0 and 12; "G12" or "F" stay invalid.
            /// </summary>
            public FolderCode(string jobFolder, string groupFolder)
            {
                valid = false;
                number = 0;
                fase = 0;
                ripetizione = 0;
                this.jobFolder = jobFolder;

                byte[] groupBytes = Encoding.ASCII.GetBytes(groupFolder.ToUpper());
                if (groupBytes.Length >= 3)
                {
                    int numberStart = 0;
                    if (groupBytes[0] == 'F')
                    {
                        numberStart++;
                        if (groupBytes[1] >= 'A' && groupBytes[1] <= 'Z')
                        {
                            numberStart++;
                            fase = (groupBytes[1] - 0x40); // 1..26
                        }
                        if (groupBytes[2] >= 'A' && groupBytes[2] <= 'Z')
                        {
                            numberStart++;
                            ripetizione = (groupBytes[2] - 0x40); // 1..26
                        }
                        string progressivo = groupFolder.Substring(numberStart);
                        if (int.TryParse(progressivo, out number))
                            valid = true;
                    }

                }
            }
        }

        private class CurveInfo
        {
            public readonly bool valid;
            private string name;
            private FtpItem infoFile;
            public readonly FolderCode infoFolder;
            public readonly string folderPath;
            public readonly string groupFolder;

            int serial;

            /// <summary>
            /// Accepts only names of the form C followed by digits, with a .prv extension in any
            /// case. The digits are combined with the folder number: C0034.prv in F12 gives parsed
            /// 34 and baseWeight 10^4, so serial = 34 + 10000*12 = 120034.
            /// </summary>
            public CurveInfo(FtpItem infoFile, FolderCode infoFolder, string groupFolder )
            {
                valid = false;
                serial = 0;

                this.infoFile = infoFile;
                this.infoFolder = infoFolder;
                this.groupFolder = groupFolder;
                this.folderPath = Path.Combine(infoFolder.jobFolder, groupFolder);


                name = Path.GetFileName(infoFile.Name);

                string ext = Path.GetExtension(name);
                if (!ext.Equals(".prv", StringComparison.OrdinalIgnoreCase))
                    return;

                // Must start with 'C'
                if (name.Length < 2 || name[0] != 'C')
                    return;

                string stem = Path.GetFileNameWithoutExtension(name);
                if (stem.Length < 2)
                    return;

                // All chars after 'C' must be digits
                string digits = stem.Substring(1);
                // NumberStyles.None rejects signs, spaces and separators, so "C-12" or "C 12" are
                // invalid.
                if (!int.TryParse(digits, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int parsed))
                    return;

                // Base-10 weight for that many digits
                int baseWeight = 1;
                for (int i = 0; i < digits.Length; i++) baseWeight *= 10;

                serial = parsed + baseWeight * infoFolder.number;
                valid = true;
            }

            public string FileName => name;
            public string CurvePath => folderPath;
            public string FilePath => folderPath;

            /// <summary>
            /// The fase and ripetizione letters precede the serial padded to 8 digits, so fase 2,
            /// ripetizione 3 and serial 120034 give "BC00120034". This id names local files and
            /// drives the existing-copy search.
            /// </summary>
            public string FullName
            {
                get
                {
                    string name = "";
                    if (infoFolder.fase > 0)
                        name += (char)('A' + infoFolder.fase - 1);
                    if (infoFolder.ripetizione > 0)
                        name += (char)('A' + infoFolder.ripetizione - 1);
                    return name + Progressive.ToString("D8");
                }
            }

            public DateTime FileDate => infoFile.ModifyDate;
            public long Size => infoFile.Size;
            public int Progressive => serial;

            /// <summary>
            /// Both checks are needed because a valid file name can sit in a group folder whose
            /// code failed to parse.
            /// </summary>
            public bool FileNameValid => valid && infoFolder.valid;
        }
    }
}
