/*
 * Modal dialog that downloads one URL to a file while showing progress, and reports the outcome
 * through DialogResult and Cancelled. The transfer starts in the Loaded handler, so it begins only
 * once the dialog is shown. It ends in Completed, which closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using EvriNia.Controls;

namespace EvriNia.Updater
{
    /// <summary>
    /// Interaction logic for Downloading.xaml
    /// </summary>
    public partial class Downloading : VTDialog
    {
        private WebClient _webClient;
        private readonly string _url;
        private readonly string _file;
        /// <summary>
        /// Set only when a completed download reports cancellation. Callers read it after
        /// ShowDialog returns false to tell a cancel from a failure.
        /// </summary>
        private bool _cancelled;

        public Downloading(string url, string file)
        {
            InitializeComponent();
            Loaded += Downloading_Loaded;

            _url = url;
            _file = file;
            _cancelled = false;
        }

        public string Description
        {
            get => (string)desc.Content;
            set => desc.Content = value;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // Cancelling is asynchronous: the dialog stays open until Completed runs and closes
            // it.
            _webClient.CancelAsync();
        }

        private void Downloading_Loaded(object sender, RoutedEventArgs e)
        {
            _webClient = new WebClient();
            _webClient.DownloadFileCompleted += Completed;
            _webClient.DownloadProgressChanged += ProgressChanged;
            try
            {
                // Only exceptions thrown while starting the transfer are caught here. Failures
                // during the transfer arrive later in Completed through e.Error.
                _webClient.DownloadFileAsync(new Uri(_url), _file); 
            }
            catch (WebException webEx)
            {
                alroVel.dravivioLogger.GetLogger(this).Warn("Downloading failed", webEx);
                DialogResult = false;
                Close();
            }
        }

        public bool Cancelled
        {
            get => _cancelled;
            set => _cancelled = value;
        }

        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100 and drives both the bar and the numeric label.
            progress.Value = e.ProgressPercentage;
            percent.Content = e.ProgressPercentage.ToString();
        }

        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            _webClient = null;
            if (e.Error == null)
            {
                DialogResult = true;
            }
            else
            {
                // The cancelled flag is read only on this path, that is, when the completion also
                // carries an error.
                if (e.Cancelled)
                {
                    Cancelled = true;
                }

                DialogResult = false;
            }

            Close();
        }
    }
}
