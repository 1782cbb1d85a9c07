/*
 * Extracts the downloaded archive into the application folder on a thread-pool thread and updates
 * the window's progress bar once per entry. Unzip wraps the synchronous worker in Task.Run and
 * returns its Result. The worker reads the zip path and target folder from MainWindow's static
 * fields. Folder entries are created as directories, and a file entry is written only when its
 * resolved path stays inside the target folder. A recursive directory copy helper is also defined.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SwitchInstaller
{
    class Unziper
    {
        internal async Task<Result> Unzip(MainWindow f)
        {
            Result res = new Result();

            try
            {
                // The work runs off the UI thread, so the progress bar is touched only through its
                // dispatcher.
                await Task.Run(() => res = UnzipAcync(f));
            }
            catch (Exception ex)
            {
                res.Error = true;
                res.ErrorMessage = ex.Message;
            }

            return res;
        }

        private Result UnzipAcync(MainWindow f)
        {
            Result res = new Result();
            long entriesDone = 0;

            int percentageInt = 0;          

            try
            {
                string file = "";
                string dir = "";
                ProgressBar Bar = null;

                file = MainWindow.zipFileDestination;
                dir = MainWindow.appDir;
                Bar = f.dlProgressBar;


                // Normalising the path and adding a trailing separator makes the prefix check
                // below exact: C:\App\ does not prefix a sibling such as C:\AppX.
                dir = Path.GetFullPath(dir);


                if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    dir += Path.DirectorySeparatorChar;



                string destinationPath = null;

                try
                {
                    using (ZipArchive zip = ZipFile.OpenRead(file))
                    {
                        foreach (var entry in zip.Entries)
                        {
                            entriesDone = entriesDone + 1;


                            // The percentage counts entries, not bytes: entry 3 of 8 gives 3*100/8
                            // = 37.
                            percentageInt = (int)(entriesDone * 100 / zip.Entries.Count);
                            Console.WriteLine(entry.ToString() + " " + percentageInt.ToString());
                            // Invoke blocks until the UI thread has set the value, which keeps bar
                            // updates in entry order.
                            Bar.Dispatcher.Invoke(() =>
                            {
                                Bar.Value = percentageInt;
                            });

                            destinationPath = Path.GetFullPath(Path.Combine(dir, entry.FullName));
                            // An empty Name means the entry path ends in a separator, i.e. a
                            // folder entry.
                            if (entry.Name.Length == 0)
                            {
                                Directory.CreateDirectory(destinationPath);
                            }
                            else
                            {
                                // Entries that resolve outside dir, for example through ../
                                // segments, are passed over without error.
                                if (destinationPath.StartsWith(dir, StringComparison.Ordinal))
                                {
                                    // Parent folders are created first because an archive need not
                                    // list them; existing files are overwritten.
                                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                                    entry.ExtractToFile(destinationPath, true);
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    res.Error = true;
                    res.ErrorMessage = ex.Message;
                }

                res.Succes = true;
            }
            catch (Exception ex)
            {
                res.Error = true;
                res.ErrorMessage = ex.Message;
            }

            return res;
        }



        static private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, MainWindow f)
        {
            // Copies every file in the source folder into the destination, overwriting existing
            // files, and recurses into subfolders when copySubDirs is set.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subfolders are listed before the destination is created, so a new destination nested
            // inside the source is not copied into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }


            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs, f);
                }
            }
        }
    }
}
