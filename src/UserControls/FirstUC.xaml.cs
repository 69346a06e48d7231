/*
 * Runs the launcher's settings panel, which keeps the launcher program current and opens web
 * pages. The constructor records the starting directory as rootPath. If the Launcher subfolder is
 * missing or lacks any helper file, it downloads a helper archive that PrgmUpdateCompletedCallback
 * unpacks into rootPath. The check button compares a local version file with an online one and can
 * download a full archive. That download's callback writes rootPath into
 * Launcher/WorkingDirectory.txt, starts FinishUpdateLauncher.exe there and closes the main window.
 * UI feedback mostly passes through the Status setter, which also locks or unlocks hit testing on
 * the main window, and the process current directory is shared state changed along the way.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows;
using System.Windows.Controls;


namespace GameLauncher.UserControls
{
    /// <summary>
    /// Logique d'interaction pour FirstUC.xaml
    /// </summary>
    public partial class FirstUC : UserControl
    {
        /// <summary>
        /// Directory the process was in when the control was built; every other path in this class
        /// is derived from it.
        /// </summary>
        private string rootPath;
        /// <summary>
        /// Download target for the full launcher archive, which this class downloads but never
        /// extracts.
        /// </summary>
        private string LauncherZip;
        /// <summary>
        /// Fixed browser executable used by every link button; if the file is absent, Process.Start
        /// throws.
        /// </summary>
        private string browserPath = @"C:/Program Files (x86)/Microsoft/Edge/Application/msedge.exe";
        /// <summary>
        /// Path of the local version text file; its content is shown in VersionText and parsed as
        /// the local version.
        /// </summary>
        private string VersionL;
        /// <summary>
        /// Download target for the helper archive, extracted into rootPath and then deleted.
        /// </summary>
        private string UpdateLauncherZip;

        /// <summary>
        /// Backing field of Status; assigning Status instead of this field also updates the button
        /// label and the hit-test lock.
        /// </summary>
        private LauncherStatus _status;


        public FirstUC()
        {
            InitializeComponent();
            // Captured first, because the try block below moves the current directory into
            // Launcher.
            rootPath = Directory.GetCurrentDirectory();
            VersionL = Path.Combine(rootPath, "VersionL.txt");
            UpdateLauncherZip = Path.Combine(rootPath, "UpdateLauncher.zip");
            LauncherZip = Path.Combine(rootPath, "Launcher.zip");
            // SetCurrentDirectory throws when the Launcher folder does not exist, so a fresh
            // install lands in the catch and downloads the helper archive without checking files.
            try
            {
                var PathLauncher = Path.Combine(rootPath, "Launcher");
                Directory.SetCurrentDirectory(PathLauncher);
                VerifyUpdatePrgmFiles(PathLauncher);
            }
            catch (Exception e)
            {
                // Any exception thrown inside VerifyUpdatePrgmFiles also ends here and triggers
                // the same download.
                DownloadUpdateLauncher();
            }
        }

        /// <summary>
        /// Télécharger les fichiers de mise à jour du logiciel 
        /// </summary>
        private void DownloadUpdateLauncher()
        {
            // The call returns at once; PrgmUpdateCompletedCallback does the unpacking once the
            // file is complete.
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(PrgmUpdateCompletedCallback);
            webClient.DownloadFileAsync(new Uri("http://updates.gamesite.example/Launcher/Launcher.zip"), UpdateLauncherZip);
        }

        /// <summary>
        /// Vérification de la présence de tous les fichiers de la mise à jour du logiciel 
        /// </summary>
        /// <param name="PathLauncher"></param>
        private void VerifyUpdatePrgmFiles(string PathLauncher)
        {
            //Changement du répertoire courant à la racine
            Directory.SetCurrentDirectory(rootPath);

            //Vérification de tous les fichiers, si il y en a un qui manque, mise à jour du logiciel
            if (File.Exists(Path.Combine(PathLauncher, "FinishUpdateLauncher.deps.json")))
            {
                if (File.Exists(Path.Combine(PathLauncher, "FinishUpdateLauncher.dll")))
                {
                    if (File.Exists(Path.Combine(PathLauncher, "FinishUpdateLauncher.exe")))
                    {
                        if (File.Exists(Path.Combine(PathLauncher, "FinishUpdateLauncher.pdb")))
                        {
                            if (File.Exists(Path.Combine(PathLauncher, "FinishUpdateLauncher.runtimeconfig.dev.json")))
                            {
                                // The branches are exclusive, so whichever file is missing first,
                                // at most one helper download starts per call.
                                if (!File.Exists(Path.Combine(PathLauncher, "FinishUpdateLauncher.runtimeconfig.json")))
                                {
                                    DownloadUpdateLauncher();
                                }
                            }
                            else
                            {
                                DownloadUpdateLauncher();
                            }
                        }
                        else
                        {
                            DownloadUpdateLauncher();
                        }
                    }
                    else
                    {
                        DownloadUpdateLauncher();
                    }

                }
                else
                {
                    DownloadUpdateLauncher();
                }

            }
            else
            {
                DownloadUpdateLauncher();
            }

            // This check is independent of the file check above, so a first run can start both the
            // helper download and the full download, each with its own WebClient.
            if (File.Exists(VersionL))
            {
                VersionText.Content = File.ReadAllText(VersionL);
            }
            else
            {
                // Status is set before the download so the main window is locked while it runs.
                Status = LauncherStatus.downloadingUpdate;
                var webClient = new WebClient();
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadUpdateCompletedCallback);
                webClient.DownloadFileAsync(new Uri("http://updates.gamesite.example/Launcher/GameLauncher.zip"), LauncherZip);
            }
        }

        /// <summary>
        /// Click du bouton qui vérifie les mises à jours du logiciel 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckUpdatesLauncher_Click(object sender, RoutedEventArgs e)
        {
            // Without a version file there is nothing to compare, so the else branch downloads the
            // full archive unconditionally.
            if (File.Exists(VersionL))
            {
                Status = LauncherStatus.check;
                var webClient = new WebClient();
                // Only a WebException from the online request is handled below; it maps to failed,
                // which unlocks the window again.
                Version localVersion = new Version(File.ReadAllText(VersionL));
                Version onlineVersion;
                try
                {
                    // DownloadString is synchronous, so the UI thread waits for the reply.
                    onlineVersion = new Version(webClient.DownloadString("http://updates.gamesite.example/Launcher/Version.txt"));
                }
                catch (WebException)
                {
                    Status = LauncherStatus.failed;
                    return;
                }
                // When IsDifferentThan reports a change, the same WebClient downloads the full
                // archive and its callback hands over to FinishUpdateLauncher.exe.
                if (onlineVersion.IsDifferentThan(localVersion))
                {
                    Status = LauncherStatus.downloadingUpdate;
                    webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadUpdateCompletedCallback);
                    webClient.DownloadFileAsync(new Uri("http://updates.gamesite.example/Launcher/GameLauncher.zip"), LauncherZip);
                }
                else
                {
                    // Sets the label and unlocks the window directly, so Status itself stays at
                    // check.
                    CheckUpdatesLauncher.Content = "A jour !";
                    Application.Current.MainWindow.IsHitTestVisible = true;
                }
            }
            else
            {
                Status = LauncherStatus.downloadingUpdate;
                var webClient = new WebClient();
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadUpdateCompletedCallback);
                webClient.DownloadFileAsync(new Uri("http://updates.gamesite.example/Launcher/GameLauncher.zip"), LauncherZip);
            }
        }

        /// <summary>
        /// Every handled assignment rewrites the check button label; check and downloadingUpdate
        /// block clicks on the main window, while ready and failed allow them again.
        /// </summary>
        internal LauncherStatus Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;

                // finishing changes only the label and keeps the current lock; downloadingGame and
                // GameDoesntDownload match no case and change nothing visible.
                switch (_status)
                {
                    case LauncherStatus.ready:
                        CheckUpdatesLauncher.Content = "Vérifier les mises à jour du Lanceur";
                        Application.Current.MainWindow.IsHitTestVisible = true;
                        break;

                    case LauncherStatus.check:
                        CheckUpdatesLauncher.Content = "Vérification des mises à jour...";
                        Application.Current.MainWindow.IsHitTestVisible = false;
                        break;

                    case LauncherStatus.failed:

                        CheckUpdatesLauncher.Content = "Erreur, veuillez rééssayer";

                        Application.Current.MainWindow.IsHitTestVisible = true;

                        break;

                    case LauncherStatus.downloadingUpdate:

                        CheckUpdatesLauncher.Content = "Téléchargement de la mise à jour...";

                        Application.Current.MainWindow.IsHitTestVisible = false;

                        break;

                    case LauncherStatus.finishing:
                        CheckUpdatesLauncher.Content = "Finalisation...";
                        break;
                }
            }
        }

        /// <summary>
        /// Complétion des fichiers dans le dossier update au bon endroit 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadUpdateCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled download stops here with failed status, which unlocks the
            // window; no process is started.
            if (e.Error != null || e.Cancelled)
            {
                Status = LauncherStatus.failed;
                return;
            }

            // Leaves rootPath in Launcher/WorkingDirectory.txt before the handover; WriteAllText
            // needs the Launcher folder to exist already.
            File.WriteAllText(Path.Combine(rootPath, "Launcher", "WorkingDirectory.txt"), rootPath);
            var PathLauncher = Path.Combine(rootPath, "Launcher");
            Directory.SetCurrentDirectory(PathLauncher);
            // Both the current directory and WorkingDirectory point at Launcher, where the helper
            // executable is expected.
            var processInfo = new ProcessStartInfo("FinishUpdateLauncher.exe");
            processInfo.WorkingDirectory = PathLauncher;
            Process.Start(processInfo);
            // The main window closes right after the helper starts.
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Complétion des fichiers dans le dossier GameLauncher au bon endroit 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrgmUpdateCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // On error or cancellation nothing is extracted and the window is unlocked through the
            // failed status.
            if (e.Error != null || e.Cancelled)
            {
                Status = LauncherStatus.failed;
                return;
            }

            // Passing true overwrites existing files, so a partial Launcher folder is refilled
            // from the archive.
            ZipFile.ExtractToDirectory(UpdateLauncherZip, rootPath, true);
            File.Delete(UpdateLauncherZip);
            File.WriteAllText(Path.Combine(rootPath, "Launcher", "WorkingDirectory.txt"), rootPath);

            // A first install has no version file yet, so it is seeded with 1.0.0; an existing
            // file is kept and only displayed.
            if (!File.Exists(VersionL))
            {
                File.WriteAllText(VersionL, "1.0.0");
            }
            VersionText.Content = File.ReadAllText(VersionL);
        }

        /// <summary>
        /// Click du bouton fermer les paramètres 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FermerLesParametres_Click(object sender, RoutedEventArgs e)
        {
            // Hides the panel rather than removing it, so its fields and status persist until it
            // is shown again.
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Click du bouton VisiterSite
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VisiterSite_Click(object sender, RoutedEventArgs e)
        {
           // Opens the address with the browser at browserPath, not the system default browser.
           Process.Start(browserPath, "https://www.gamesite.example");
        }

        /// <summary>
        /// Click du bouton VisiterDalvoTor 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VisiterDalvoTor_Click(object sender, RoutedEventArgs e)
        {
            // Same launch as VisiterSite_Click with another address.
            Process.Start(browserPath, "https://www.studio.gamesite.example");
        }

        /// <summary>
        /// Click du bouton Contact
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Contact_Click(object sender, RoutedEventArgs e)
        {
            // Same browserPath launch, pointing at the contact page.
            Process.Start(browserPath, "https://www.gamesite.example/fr/contacts.html");
        }

        /// <summary>
        /// Click du bouton SiteUpdate 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SiteUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Same browserPath launch for the news address.
            Process.Start(browserPath, "http://news.gamesite.example/");
        }

        /// <summary>
        /// Click du bouton OfficialSite  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OfficialSite_Click(object sender, RoutedEventArgs e)
        {
            // Same browserPath launch as the other link buttons.
            Process.Start(browserPath, "http://play.gamesite.example/runaway");
        }

    }
}
