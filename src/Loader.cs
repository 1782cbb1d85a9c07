/*
 * Downloads the archive from MainWindow's static URL to its static zip path, creating the target
 * folder first, and reports progress through PropertyChanged on ProgressPercentage. Load starts a
 * WebClient download and then polls a static completion flag that the completed handler sets. The
 * handler also records any error in a static Result, which Load returns. Because the flag and the
 * Result are static, every Loader instance shares them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;

using System.Net;
namespace SwitchInstaller
{
    class Loader : INotifyPropertyChanged
    {
        static bool downloadComplete = false;
        static Result res = new Result();

        public int progressPercentage = 0;
        /// <summary>
        /// The setter always raises PropertyChanged with this name, and MainWindow matches that
        /// name to update its progress bar.
        /// </summary>
        public int ProgressPercentage
        {
            get { return this.progressPercentage; }
            set
            {
                progressPercentage = value;
                OnPropertyChanged("ProgressPercentage");
            }
        }
        internal async Task<Result> Load()
        {
            // Cleared before each download so that the wait loop below blocks until this
            // download's completed event fires.
            downloadComplete = false;
            try
            {
                String file = "";
                String dir = "";
                string url = "";

                file = MainWindow.zipFileDestination;
                dir = MainWindow.appDir;

                url = MainWindow.appDownloadUrl;


                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                WebClient client = new WebClient();
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                client.DownloadFileCompleted += Client_DownloadFileCompleted;
                client.DownloadFileAsync(new Uri(url), file);

                // Polls every 50 ms; awaiting keeps the UI thread responsive while the completed
                // handler sets the flag.
                while (!downloadComplete)
                    await Task.Delay(50);
                client.Dispose();

                // Error is set by the completed handler when the download failed.
                if (!res.Error)
                    res.Succes = true;
            }
            catch (Exception ex)
            {
                res.Error = true;
                res.ErrorMessage = ex.Message;
            }

            return res;
        }

        private static void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                res.Error = true;

                // Only the inner exception's message is used. With no inner exception a fixed
                // message is stored, and a null inner message leaves ErrorMessage as it was.
                if (e.Error.InnerException != null)
                {
                    if (e.Error.InnerException.Message != null)
                        res.ErrorMessage = e.Error.InnerException.Message;
                }
                else
                    res.ErrorMessage = "Ошибка загрузки";

            }

            downloadComplete = true;
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Skips repeated values, so several progress events at 42% raise one notification.
            if (ProgressPercentage != e.ProgressPercentage)
                ProgressPercentage = e.ProgressPercentage;
        }

        #region=== OnPropertyChanged === 
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
    }
}
