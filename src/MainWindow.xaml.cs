/*
 * Drives a game launcher window that checks a web server for game and launcher versions, installs
 * the game from a zip archive, patches one pak file when versions differ, starts the game and
 * uninstalls it. CheckForUpdates is the hub. It runs after the window renders, after a full
 * install, after an uninstall and when Play is pressed in the failed state, and it picks the next
 * state from whether the local version file exists and matches the server. The Status property is
 * the shared state: its setter relabels the Play button, and PlayButton_Click reads it to choose
 * install, launch or retry. Downloads are asynchronous WebClient calls whose completion callbacks
 * update the version file and the UI, while progressChanged keeps speed-sampling fields between
 * calls.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;



namespace GameLauncher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Taken from the current working directory at startup, so every game path below depends on
        /// where the launcher was started from.
        /// </summary>
        private string rootPath;
        // GameFiles
        private string versionFile;
        private string gameZip;
        private string gameExe;
        private string updateFile;
        private string gameSize;
        private string lastUpdateDate;
        private string gameVersion;
        private string pakfile;
        private string OVersion;
        private string GameContent;
        private string VersionL;
        // Game Download
        long TotalBytes;
        /// <summary>
        /// Time and byte count of the previous progress sample; progressChanged measures speed as
        /// the difference from these, and a lastBytes of zero means no sample has been taken yet.
        /// </summary>
        DateTime lastUpdate;
        long lastBytes;

        LauncherStatus _status;
        internal LauncherStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;

                switch (_status)
                {
                    case LauncherStatus.ready:
                        this.PlayButton.Content = "Jouer";
                        // Only the ready state sets the main window hit-testable; the other states
                        // leave that flag as it is.
                        System.Windows.Application.Current.MainWindow.IsHitTestVisible = true;
                        break;
                    case LauncherStatus.failed:
                        this.PlayButton.Content = "Erreur, veuillez rééssayer";
                        break;
                    case LauncherStatus.downloadingGame:
                        this.PlayButton.Content = "Téléchargement du jeu...";
                        break;
                    case LauncherStatus.downloadingUpdate:
                        this.PlayButton.Content = "Mise à jour en cours...";
                        break;
                    case LauncherStatus.finishing:
                        this.PlayButton.Content = "Finalisation...";
                        break;
                    // The check state keeps whatever label the button already shows.
                    case LauncherStatus.check:
                        break;
                    case LauncherStatus.GameDoesntDownload:
                        this.PlayButton.Content = "Télécharger le jeu";
                        break;

                }
            }
        }

        public MainWindow()
        {
            InitializeComponent();

            rootPath = Directory.GetCurrentDirectory();

            // CheckForUpdates treats the existence of this file as the sign that the game is
            // installed.
            versionFile = System.IO.Path.Combine(rootPath, "Version.txt");
            gameZip = System.IO.Path.Combine(rootPath, "WindowsNoEditor.zip");
            gameExe = System.IO.Path.Combine(rootPath, "WindowsNoEditor", "Test.exe");
            // Update downloads replace only this pak file inside the extracted game folder, not
            // the whole install.
            pakfile = System.IO.Path.Combine(rootPath, "WindowsNoEditor", "Test", "Content", "Paks", "pakchunk0-WindowsNoEditor.pak");

            GameContent = System.IO.Path.Combine(rootPath, "WindowsNoEditor");

            Uninstall.Content = "Désinstaller";
            VersionL = System.IO.Path.Combine(rootPath, "VersionL.txt");
        }

        private void CheckForUpdates()
        {
            // Blocks the calling thread for one second; the string downloads that follow are
            // synchronous as well.
            Thread.Sleep(1000);

            WebClient webClient = new WebClient();
            // Notes, date and size are kept as raw strings for the notes window; any network
            // failure here ends the check before any version is compared.
            try
            {
                // download update notes
                updateFile = webClient.DownloadString("http://game-updates.example/UpdateNotes.txt");
                // download last update date
                lastUpdateDate = webClient.DownloadString("http://game-updates.example/LastUpdateDate.txt");
                // download actual game size
                gameSize = webClient.DownloadString("http://game-updates.example/GameSize.txt");
            }
            catch (WebException ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show(String.Format("Error checking for game updates: {0}", ex));
                return;
            }

            // Compares the launcher's own version file with the server's; any failure, such as a
            // missing local file or an unparsable string, is swallowed so the game check still
            // runs.
            try
            {
                Version localL = new Version(File.ReadAllText(VersionL));
                Version onlineL = new Version(webClient.DownloadString("http://game-updates.example/Launcher/Version.txt"));

                // IsDifferentThan only tests inequality, so a server version lower than the local
                // one also flags a launcher update.
                if (onlineL.IsDifferentThan(localL))
                {
                    this.UpdateLDisponible.Visibility = Visibility.Visible;
                    this.SettingsPopUp.CheckUpdatesLauncher.Content = "Mise à jour disponible";
                }
            }
            catch
            {
                ;
            }

            // Without a version file the game counts as not installed, and the Play button offers
            // a download instead of launching.
            if (File.Exists(versionFile))
            {
                try
                {
                    Version localVersion = new Version(File.ReadAllText(versionFile));
                    VersionText.Text = localVersion.ToString();

                    // update check - download server version file
                    Version onlineVersion = new Version(webClient.DownloadString("http://game-updates.example/Version.txt"));
                    
                    // For example, local 1.0.0 and server 1.0.1 start a pak download, while equal
                    // versions mark the game ready.
                    if (onlineVersion.IsDifferentThan(localVersion))
                    {
                        // update
                        DownloadUpdate();
                    }
                    else
                    {
                       
                        gameVersion = onlineVersion.ToString();
                        // Writes back the normalized text of the same version.
                        File.WriteAllText(versionFile, onlineVersion.ToString());
                        Status = LauncherStatus.ready;

                        this.Uninstall.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    Status = LauncherStatus.failed;
                    MessageBox.Show(String.Format("Error checking for game updates: {0}", ex));
                }
            }
            else
            {
                Status = LauncherStatus.GameDoesntDownload;
            }
        }

        private void DownloadUpdate()
        {
            // The label changes before the async call so the button shows progress immediately;
            // the existing pak file is overwritten at its path.
            Status = LauncherStatus.downloadingUpdate;

            WebClient webClient = new WebClient();

            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadUpdateCompletedCallback);
            webClient.DownloadFileAsync(new System.Uri("http://game-updates.example/pakchunk0-WindowsNoEditor.pak"), pakfile);
            // Progress events feed progressChanged, which updates the speed, bar and percentage on
            // the window.
            webClient.DownloadProgressChanged += (sender, e) => progressChanged(e.BytesReceived, e);
        }

        private void DownloadUpdateCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled pak download leaves the version file untouched, so the next
            // check tries the update again.
            if (e.Error != null || e.Cancelled)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show(String.Format("Error downloading game update: {0}", e.Error));
                return;
            }

            WebClient webClient = new WebClient();
            // The server version is fetched again here rather than reused from CheckForUpdates,
            // and its raw text becomes the new local version.
            OVersion = webClient.DownloadString("http://game-updates.example/Version.txt");
            File.WriteAllText(versionFile, OVersion);
            VersionText.Text = OVersion;
            gameVersion = OVersion;

            this.Uninstall.Visibility = Visibility.Visible;
            
            Status = LauncherStatus.ready;
            this.DownloadSpeed.Visibility = Visibility.Hidden;
            this.PBTelechargement.Visibility = Visibility.Hidden;
            this.PourcentageTelechargement.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reads the server version first and passes it as the download's user state; an exception
        /// from that read fails the install before the download starts.
        /// </summary>
        private void InstallGameFiles(bool _isUpdate, Version _onlineVersion)
        {
            try
            {
                Status = LauncherStatus.downloadingGame;

                WebClient webClient = new WebClient();

                _onlineVersion = new Version(webClient.DownloadString("http://game-updates.example/Version.txt"));
                
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadGameCompletedCallback);
                // Downloads into the zip path beside the game folder, and
                // DownloadGameCompletedCallback then extracts it.
                webClient.DownloadFileAsync(new System.Uri("http://game-updates.example/WindowsNoEditor.zip"), gameZip, _onlineVersion);
                webClient.DownloadProgressChanged += (sender, e) => progressChanged(e.BytesReceived, e);
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show(String.Format("Error installing game files: {0}", ex));
            }
        }

        /// <summary>
        /// Speed is the bytes received since the previous sample divided by the whole milliseconds
        /// elapsed; for example, 2,000,000 new bytes over 500 ms gives 4000, which is shown as 4
        /// Kio/ms.
        /// </summary>
        private void progressChanged(long bytes, DownloadProgressChangedEventArgs e)
        {
            // With no baseline yet, this event only records the time and byte count and shows
            // nothing.
            if (lastBytes == 0)
            {
                lastUpdate = DateTime.Now;
                lastBytes = bytes;
                TotalBytes = 0;
                return;
            }

            long bytesPerMs = 0;
            DateTime nowDateTime = DateTime.Now;
            TimeSpan ts = nowDateTime - lastUpdate;
            long receivedBytes = bytes - lastBytes;

            TotalBytes += bytes;

            try
            {
                // If under one millisecond has passed, the cast gives zero and the division
                // throws; the catch leaves the speed at 0.
                bytesPerMs = receivedBytes / (long)ts.TotalMilliseconds;
            }
            catch
            {
                //ignored. 0 value.
            }

            // Above 1,000,000 the value is shown in Mio/ms and above 1000 in Kio/ms, both
            // truncated by integer division.
            if (bytesPerMs > 1000)
            {
                if (bytesPerMs > 1000000) {
                    this.DownloadSpeed.Content = bytesPerMs / 1000000 + " Mio/ms";
                }
                else
                {
                    this.DownloadSpeed.Content = bytesPerMs / 1000 + " Kio/ms";
                }

            }
            else
            {
                this.DownloadSpeed.Content = bytesPerMs + " o/ms";
            }

            this.DownloadSpeed.Visibility = Visibility.Visible;

            lastBytes = bytes;
            lastUpdate = nowDateTime;

            this.PBTelechargement.Visibility = Visibility.Visible;
            this.PourcentageTelechargement.Visibility = Visibility.Visible;

            // The percentage reported by WebClient drives both the bar and the text label.
            this.PBTelechargement.Value = e.ProgressPercentage;

            this.PourcentageTelechargement.Content = e.ProgressPercentage.ToString() + " %";
        }

        /// <summary>
        /// The progress widgets are hidden before unpacking, and the zip is deleted only after a
        /// successful extraction.
        /// </summary>
        private void DownloadGameCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            this.DownloadSpeed.Visibility = Visibility.Hidden;
            this.PBTelechargement.Visibility = Visibility.Hidden;
            this.PourcentageTelechargement.Visibility = Visibility.Hidden;

            try
            {
                // Overwrite is on, so files from an earlier install are replaced in place.
                ZipFile.ExtractToDirectory(gameZip, rootPath, true);
                File.Delete(gameZip);
                // Stamps the fresh install as 1.0.0 so the check below compares it with the
                // server; if the server reports another version, such as 1.2.0, the pak update
                // downloads right after the install.
                File.WriteAllText(versionFile, "1.0.0");
                Status = LauncherStatus.finishing;
            }
            catch (Exception ex)
            {
                Status = LauncherStatus.failed;
                MessageBox.Show(String.Format("Error finishing download: {0}", ex));
            }

            this.Uninstall.Content = "Désinstaller";
            // Runs whether or not extraction succeeded, and replaces the finishing or failed
            // status with one derived from the version file.
            CheckForUpdates();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The first update check waits until the window has rendered.
            CheckForUpdates();
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // InstallGameFiles sets the status to downloadingGame synchronously, so the launch
            // branch below is skipped on the same click.
            if (Status == LauncherStatus.GameDoesntDownload)
            {
                InstallGameFiles(false, Version.zero);
            }
            if (File.Exists(gameExe) && Status == LauncherStatus.ready)
            {
                // The game runs with its own folder as working directory, and the launcher closes
                // once the process has started.
                Process.Start(new ProcessStartInfo(gameExe) { WorkingDirectory = System.IO.Path.Combine(rootPath, "WindowsNoEditor") });
                Close();
            }
            else if (Status == LauncherStatus.failed)
            {
                // In the failed state a click repeats the whole update check.
                CheckForUpdates();
            }
        }

        private void UpdateNotes_Click(object sender, RoutedEventArgs e)
        {
            // Shows the values cached by the last CheckForUpdates; they are null if that check
            // failed, and the version is set only when a check or update reached the ready state.
            UpdateNotes obj = new UpdateNotes();
            obj.UpdateNotesText.Text = updateFile;
            obj.LastUpdateDate.Text = lastUpdateDate;
            obj.BuildSize.Text = gameSize;
            obj.CurrentVersion.Text = gameVersion;
            obj.Show();
        }

        /// <summary>
        /// Setting popup
        /// </summary>

        private void Ellipse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SettingsPopUp.Visibility = Visibility.Visible;
        }

        private void Uninstall_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult uninstallQuery = MessageBox.Show("Vous vous apprétez à désinstaller le jeu, Confirmer la désinstallation ?", "Demande de suppression du jeu 'runAway'", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);

            // Answering No leaves the install untouched.
            if (uninstallQuery == MessageBoxResult.No)
            {
                return;
            }
            else
            {
                this.Uninstall.Content = "Désinstallation...";

                // The Play button ignores clicks while files are being removed.
                this.PlayButton.IsHitTestVisible = false;

                try
                {
                    if (Directory.Exists(GameContent))
                    {
                        try
                        {
                            // An IOException, such as a file still in use, is reported but does
                            // not stop the rest of the uninstall.
                            Directory.Delete(GameContent, true);
                        }
                        catch (IOException iox)
                        {
                            MessageBox.Show(iox.Message);
                        }
                    }

                    if (File.Exists(versionFile))
                    {
                        // With the version file gone, the following CheckForUpdates treats the
                        // game as not installed and offers a download.
                        File.Delete(versionFile);
                    }

                    this.PlayButton.IsHitTestVisible = true;
                    this.Uninstall.Visibility = Visibility.Hidden;
                    CheckForUpdates();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                
            }
        }
        


    }
}
