/*
 * Runs the installer when the window loads: download, then unzip, then a desktop shortcut,
 * stopping after any step whose Result has Error set. Each step sets a status text. The download
 * and unzip steps show their own error message and close the window. Loader and Unziper read the
 * static paths and URL here directly. Progress reaches dlProgressBar from Loader's PropertyChanged
 * events and from Unziper through the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace SwitchInstaller
{   
    public partial class MainWindow : Window
    {
        public static string WindowName { get; set; } = "Poster Pro Installer";

        public static string zipFileDestination = @"C:\Program Files (x86)\Garvevel\PosterPro\PosterPro22.zip";
        public static string appDir = @"C:\Program Files (x86)\Garvevel\PosterPro";
        public static string appDownloadUrl = @"https://downloads.example/dl/PosterPro22.zip";
        public static string shortcutAppName = @"\Poster Pro.lnk";    
        public static string shortcutAppDescription = "Poster Pro";  
        public static string exeAppName = "PosterPro22.exe";

        Result download;

        Loader loader;

        Result unzip;
        Unziper unziper;


        Result labelToDesktop;

        public MainWindow()
        {
            InitializeComponent();

            // Lets XAML bindings resolve against this window's own members.
            this.DataContext = this;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both handlers show the exception details and exit, and they are registered before
            // any step runs.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomain_CurrentDomain_UnhandledException);
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);


            download =  await Download();

            // Download has already shown the message and closed the window, so the remaining steps
            // are simply skipped.
            if (download.Error)
                return;


            unzip = await Unzip();

            if (unzip.Error)
                return;


            await LabelToDesktop();
        }

        private async Task<Result> LabelToDesktop()
        {            
            statusLabel.Content = "Содаём ярлык...";
            Result res = new Result();

            try
            {
                // Creates the shell COM object from its CLSID to obtain a shortcut builder.
                var shell = (IWshRuntimeLibrary.WshShell )Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));

                // shortcutAppName starts with a backslash, so plain concatenation yields a full
                // path on the desktop.
                string shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + shortcutAppName;

                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutPath);
                shortcut.Description = shortcutAppDescription;

                string exePAth = System.IO.Path.Combine(appDir, exeAppName);

                // Target and working directory both point into appDir, where Unziper extracted the
                // files.
                shortcut.TargetPath = exePAth ;
                shortcut.WorkingDirectory = appDir;
                shortcut.Save();                               
                res.Succes = true;

                statusLabel.Content = "ОК";
                // The window closes on both success and failure, which ends the install.
                this.Close();
            }
            catch (Exception ex)
            {
                res.Error = true;
                res.ErrorMessage = ex.Message;

                MessageBox.Show(res.ErrorMessage);
                this.Close();
            }

            return res;
        }
        private async Task<Result> Unzip()
        {


            statusLabel.Content = "Идёт распаковка...";

            unziper = new Unziper();
            // Unziper reads dlProgressBar from this window and updates it during extraction.
            Result res = await unziper.Unzip(this);

            if (res.Error)
            {
                MessageBox.Show(res.ErrorMessage);
                this.Close();
            }

            return res;
        }


        public static void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ShowMessage((Exception)e.ExceptionObject);
            // Exit goes through the Windows Forms Application rather than the WPF one.
            System.Windows.Forms.Application.Exit();
        }
        public static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            ShowMessage(e.Exception);
            System.Windows.Forms.Application.Exit();
        }
        public static void ShowMessage(Exception ex)
        {
            // The report combines the current time, the full exception text, its stack trace and
            // the failing method.
            string message = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\n\r\n\r" + ex.ToString();
            message = message + "\n\r\n\rСтек вызовов:\n\r " + ex.StackTrace + "\n\r\n\rМетод:\n\r\n\r" + ex.TargetSite;


            try
            {
                MessageBox.Show("Критическая ошибка. \n\n" + message, "Критическая ошибка");
            }
            catch (Exception ex2)
            {
                // If the first message box throws, a shorter box showing the second exception is
                // tried instead.
                MessageBox.Show("Критическая ошибка.\n\n" + ex2.ToString(), "\nКритическая ошибка");
            }
        }


        private async Task<Result> Download()
        {
            statusLabel.Content = "Идёт загрузка...";
            loader = new Loader();            
            // Subscribed before Load is awaited so that every progress change reaches the bar.
            loader.PropertyChanged += Loader_PropertyChanged;
            Result res = await loader.Load();
            if (res.Error)
            {
                MessageBox.Show(res.ErrorMessage);
                this.Close();
            }

            return res;
        }

        private void Loader_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ProgressPercentage")
            {
                // Reads the value from the loader, because the event args carry only the property
                // name.
                dlProgressBar.Value = loader.ProgressPercentage;                            
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
