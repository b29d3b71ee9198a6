/*
 * Installs a downloaded patch held in memory as a zip archive. It extracts the archive beside the
 * game folder, runs an optional post-install command on the game path, and rewrites the local
 * version file with the new package info. InstallTo runs these steps in order on the calling
 * thread and stops at the first failing step. Results go only through the three constructor
 * delegates: progress is 0 at start and on failure, 1 on success, and advanced by extracted bytes
 * in between. A dry run walks the same steps without writing files or starting a process.
 */
using UnityEngine;
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using Versioning;
using Debug = UnityEngine.Debug;

public class Installer {
    /// <summary>
    /// Size of the buffer used to copy each zip entry to disk.
    /// </summary>
    private const int CHUNK_SIZE = 2048;

    private OnProgressUpdate updateDelegate;
    private OnInstallFailed failedDelegate;
    private OnInstallSucceeded succeededDelegate;

    /*
		 * Called after the patch has been installed
		 */
    public class Script {
        public string script;
        public string args;

        public Script(string script, string args) {
            this.script = script;
            this.args = args;
        }
    }

    public delegate void OnProgressUpdate(float status);
    public delegate void OnInstallFailed(string message);
    public delegate void OnInstallSucceeded(string installPath);

    /**
     * Prepares and clears out the installation location
     * Downloads and unpacks the patch into the installation location
     * Runs the post install script
     * Updates the current version file with the new version
     */
    public Installer(OnProgressUpdate updateDelegate, OnInstallFailed failedDelegate, OnInstallSucceeded succeededDelegate) {
        this.updateDelegate = updateDelegate;
        this.failedDelegate = failedDelegate;
        this.succeededDelegate = succeededDelegate;
    }

    /// <summary>
    /// Returns true only when every step succeeded; each failure has already called the failed
    /// delegate before false is returned.
    /// </summary>
    public bool InstallTo(String installationPath, String currentInfoPath, ref byte[] memory, Script postInstall, PackageInfo latestPackInfo, bool dryRun = false, bool additive = false) {
        Start();

        Debug.Log("Installing patch to " + installationPath);

        if(!PrepareInstallationLocation(installationPath, additive, dryRun))
            return Fail("Installation failed! Failed to prepare installation path");

        // The archive is extracted into the parent of installationPath, so entries carry the game
        // folder name themselves; e.g. installationPath /apps/game unpacks into /apps/.
        DirectoryInfo parentDirInfo = Directory.GetParent(installationPath);
        Debug.Log("parent full path: " + parentDirInfo.FullName );

        DirectoryInfo parentParentDirInfo = Directory.GetParent(parentDirInfo.FullName);
        String installPath = parentDirInfo.FullName + "/";

        Debug.Log("Parents parent path is " + parentParentDirInfo.FullName );
        Debug.Log("Final install Path is " + installPath );

        if(!UnpackTo(installPath, ref memory, dryRun))
            return Fail("Installation failed! Failed to install update");

        // Runs after extraction so the command, such as a permissions change, sees the new files.
        if(!PostInstall(installationPath, postInstall, dryRun))
            return Fail("Installation failed! Failed to run post install script");

        // Written last, so a failure in any earlier step leaves the old version information in
        // place.
        if(!UpdateCurrentVersionInfo(currentInfoPath, latestPackInfo, dryRun))
            return Fail("Installation failed! Failed to update current version information");

        return Complete(installationPath);
    }

    /// <summary>
    /// A missing script or empty command counts as success. Every %path% in args becomes the quoted
    /// absolute game path, e.g. -R 775 %path% with /apps/game gives -R 775 "/apps/game". Only exit
    /// code 0 counts; a dry run starts nothing, logs -99 and returns true.
    /// </summary>
    private bool PostInstall(string gamePath, Script script, bool dryRun) {
        if(script == null) {
            Debug.Log("No post install script to execute");
            return true;
        }

        if(string.IsNullOrEmpty(script.script)) {
            Debug.Log("No post install command to execute");
            return true;
        }

        string absoluteGamePath = script.args.Replace("%path%", "\"" + Path.GetFullPath(gamePath) + "\"");

        string postInstallCommand = script.script + ' ' + absoluteGamePath;
        Debug.Log("Post install executing '" + postInstallCommand + "'");

        int exitCode = -99;
        StringBuilder output = new StringBuilder(string.Empty);

        if(!dryRun) {
            // Blocks the calling thread until the command exits.
            Process p = Process.Start(script.script, absoluteGamePath);
            p.WaitForExit();
            exitCode = p.ExitCode;
        }

        Debug.Log("Executed '" + postInstallCommand + "', exit code: " + exitCode + ", output: " + output);
        return dryRun || exitCode == 0;
    }

    /// <summary>
    /// Returns true whether or not additive is set, so this step never fails an install.
    /// </summary>
    private bool PrepareInstallationLocation(string path, bool additive, bool dryRun = false) {
        Debug.Log("Preparing installation path");

        if(additive)
            return true;

        return true;
    }

    /// <summary>
    /// Overwrites the file at path with the package info's JSON in UTF-8; a dry run skips the write
    /// but still succeeds.
    /// </summary>
    private bool UpdateCurrentVersionInfo(string path, PackageInfo packInfo, bool dryRun = false) {
        string fullPath = Path.GetFullPath(path);

        Debug.Log("Updating current version inforation file (" + path + ") " + fullPath);

        string contents = packInfo.ToString();

        if(!dryRun) {
            File.WriteAllText(fullPath, contents, System.Text.Encoding.UTF8);
        }

        return true;
    }

    /// <summary>
    /// totalSize is the compressed archive length while progress counts decompressed bytes, so the
    /// ratio can pass 1 early; the Clamp01 below holds it at 1, e.g. a 1,000-byte archive holding
    /// 3,000 bytes reports 1 after 1,000 bytes.
    /// </summary>
    private bool UnpackTo(string path, ref byte[] memory, bool dryRun = false) {
        ZipInputStream s = ConvertToZip(ref memory);
        long totalSize = memory.LongLength;

        return UnpackTo(path, ref s, totalSize, dryRun);
    }

    private bool UnpackTo(string path, ref ZipInputStream s, long totalSize, bool dryRun = false) {
        Debug.Log("Decompressing patch to " + path);

        // The trailing separator keeps the prefix check exact: /apps/ does not match /apps-old/x,
        // which a bare /apps would.
        string baseDir = Path.GetFullPath(path);
        if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
            baseDir += Path.DirectorySeparatorChar;
        }

        long totalRead = 0;
        ZipEntry theEntry;
        while((theEntry = s.GetNextEntry()) != null) {
            string fileName = path + theEntry.Name;
            Debug.Log("Unpacking " + fileName);

            // An entry whose resolved path lands outside baseDir, e.g. a name containing ../, ends
            // extraction with false; files already written stay on disk.
            if(!Path.GetFullPath(fileName).StartsWith(baseDir, StringComparison.Ordinal)) {
                Debug.Log("Entry " + theEntry.Name + " is outside of " + baseDir);
                return false;
            }

			
            // In a dry run every entry is still path-checked, but nothing is written and progress
            // is not advanced.
            if(!dryRun) {
                string directoryName = Path.GetDirectoryName(fileName);
                if(directoryName.Length > 0) {
					Directory.CreateDirectory(directoryName);
                }

                string entryFile = Path.GetFileName(fileName);
                // Entries whose name ends in a separator are directories; they only get the
                // directory created above.
                if(entryFile != String.Empty) {
                    using(FileStream streamWriter = File.Create(fileName)) {

                        int size = CHUNK_SIZE;
                        byte[] localBuffer = new byte[CHUNK_SIZE];
                        while(true) {
                            // Read returns 0 at the end of the current entry, which closes this
                            // file and moves on to the next entry.
                            size = s.Read(localBuffer, 0, localBuffer.Length);
                            if(size > 0) {
                                streamWriter.Write(localBuffer, 0, size);
                                totalRead += size;
                                updateDelegate(Mathf.Clamp01((float)totalRead / totalSize));
                            } else {
                                break;
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    private static ZipInputStream ConvertToZip(ref byte[] memory) {
        return new ZipInputStream(new System.IO.MemoryStream(memory));
    }

    /// <summary>
    /// Progress is reset to 0 before the failed delegate runs, so its handler sees the cleared
    /// value.
    /// </summary>
    private bool Fail(string message) {
        Debug.Log(message);
        updateDelegate(0f);
        failedDelegate(message);
        return false;
    }

    private void Start() {
        updateDelegate(0);
    }

    /// <summary>
    /// Progress reaches 1 before the success delegate runs.
    /// </summary>
    private bool Complete(string installPath) {
        updateDelegate(1);
        succeededDelegate(installPath);
        return true;
    }


}
