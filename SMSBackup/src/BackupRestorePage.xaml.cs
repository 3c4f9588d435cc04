/*
 * Lets the user export the loaded messages to a text or XML file, copy the two volume files named
 * by G.StoreVol and G.PimIndexVol out as backups, copy those backups back, or move to the SkyDrive
 * page. Every worker action follows the same path. A click handler asks for confirmation, shows
 * the loading panel, lazily builds its BackgroundWorker and starts it, and the worker's completion
 * handler hides the panel and reports success or the error message. The five workers are page
 * fields created on first use and reused afterwards. The two backup workers share Backup_Finish
 * and the two restore workers share Restore_Finish.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using SMSBackup.Core;

namespace SMSBackup
{
    public partial class BackupRestorePage : PhoneApplicationPage, Controls.IDialogable
    {
        /// <summary>
        /// Each worker stays null until its Init method runs on the first matching click, then is
        /// kept and reused for later clicks on this page instance.
        /// </summary>
        BackgroundWorker worker_export;
        BackgroundWorker worker_Backup_StoreVol;
        BackgroundWorker worker_Backup_PimIndexVol;
        BackgroundWorker worker_Restore_StoreVol;
        BackgroundWorker worker_Restore_PimIndexVol;

        public BackupRestorePage()
        {

            InitializeComponent();
            PageTransitionService.AddSlideTransition(this);

            // Button captions join the localized verb with the volume name, so one resource string
            // serves both volumes.
            this.BTBackupStoreVol.Content = AppResources.Text_Backup + " " + G.StoreVol;
            this.BTBackupPimIndexVol.Content = AppResources.Text_Backup + " " + G.PimIndexVol;
            this.BTRestoreStoreVol.Content = AppResources.Text_Restore + " " + G.StoreVol;
            this.BTRestorePimIndexVol.Content = AppResources.Text_Restore + " " + G.PimIndexVol;

            this.BTExport.Click += (o, e) =>
                {
                    if (MessageBox.Show(AppResources.Confirm_Export, AppResources.Confirm_Export_Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        // The loading panel is shown before the busy check, so if the worker is
                        // already running the panel stays up until that earlier run completes and
                        // hides it.
                        this.ShowLoading();

                        this.InitExportWorker();
                        if (!worker_export.IsBusy)
                        {
                            // The picker's index is cast straight to SMSExportType, so the
                            // picker's item order must match the enum's order; the value reaches
                            // DoWork as e.Argument.
                            worker_export.RunWorkerAsync((SMSExportType)this.LPExportType.SelectedIndex);
                        }
                        else
                        {
                            MessageBox.Show(AppResources.Info_ExportBusy);
                        }
                    }
                };

            this.BTBackupStoreVol.Click += (o, e) =>
                {
                    if (MessageBox.Show(string.Format(AppResources.Confirm_Backup, G.StoreVol), AppResources.Confirm_Backup_Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        this.ShowLoading();

                        this.InitBackupStoreVolWorker();
                        if (!this.worker_Backup_StoreVol.IsBusy)
                        {
                            this.worker_Backup_StoreVol.RunWorkerAsync();
                        }
                        else
                        {
                            MessageBox.Show(AppResources.Info_BackupBusy);
                        }
                    }
                };

            this.BTBackupPimIndexVol.Click += (o, e) =>
                {
                    if (MessageBox.Show(string.Format(AppResources.Confirm_Backup, G.PimIndexVol), AppResources.Confirm_Backup_Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        this.ShowLoading();

                        this.InitBackupPimIndexVolWorker();
                        if (!this.worker_Backup_PimIndexVol.IsBusy)
                        {
                            this.worker_Backup_PimIndexVol.RunWorkerAsync();
                        }
                        else
                        {
                            MessageBox.Show(AppResources.Info_BackupBusy);
                        }
                    }
                };

            this.BTRestoreStoreVol.Click += (o, e) =>
                {
                    // The existence check runs before any confirmation, so a missing backup file
                    // only produces an error message and no worker is created or started.
                    if (!IOUtils.FileExist(G.StoreVol_Relative))
                    {
                        MessageBox.Show(string.Format(AppResources.Error_NoRestoreFile, G.StoreVol));
                    }
                    else
                    {
                        if (MessageBox.Show(string.Format(AppResources.Confirm_Restore, G.StoreVol), AppResources.Confirm_Restore_Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            this.ShowLoading();

                            this.InitRestoreStoreVolWorker();
                            if (!this.worker_Restore_StoreVol.IsBusy)
                            {
                                this.worker_Restore_StoreVol.RunWorkerAsync();
                            }
                            else
                            {
                                MessageBox.Show(AppResources.Info_RestoreProgress);
                            }
                        }
                    }
                };

            this.BTRestorePimIndexVol.Click += (o, e) =>
                {
                    if (!IOUtils.FileExist(G.PimIndexVol_Relative))
                    {
                        MessageBox.Show(string.Format(AppResources.Error_NoRestoreFile, G.PimIndexVol));
                    }
                    else
                    {
                        if (MessageBox.Show(string.Format(AppResources.Confirm_Restore, G.PimIndexVol), AppResources.Confirm_Restore_Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            this.ShowLoading();

                            this.InitRestorePimIndexVolWorker();
                            if (!this.worker_Restore_PimIndexVol.IsBusy)
                            {
                                this.worker_Restore_PimIndexVol.RunWorkerAsync();
                            }
                            else
                            {
                                MessageBox.Show(AppResources.Info_RestoreProgress);
                            }
                        }
                    }
                };

            this.BTSkyDrive.Click += (o, e) =>
                {
                    NavigationService.Navigate(new Uri("/SkyDrivePage.xaml", UriKind.Relative));
                };
        }

        #region Export SMS

        /// <summary>
        /// Builds the export worker only once; later calls return at the null check, which also
        /// keeps the DoWork and completion handlers from being attached a second time.
        /// </summary>
        private void InitExportWorker()
        {
            if (worker_export != null)
            {
                return;
            }

            this.worker_export = new BackgroundWorker();
            this.worker_export.DoWork += (o, e) =>
                {
                    SMSExportType ct = (SMSExportType)e.Argument;

                    IEnumerable<SMS> msgs;

                    // The export toggle on the settings page decides which of the two
                    // MainViewModel collections gets written.
                    if (SMSSetting.Instance.ApplyFilterWhenExport)
                    {
                        msgs = MainViewModel.Instance.Messages;
                    }
                    else
                    {
                        msgs = MainViewModel.Instance.OriginMessages;
                    }

                    // Any export type other than TXT is written as XML.
                    if (ct == SMSExportType.TXT)
                    {
                        SMSWriter.WriteSMSListToTxt(msgs, "sms_export.txt");
                    }
                    else
                    {
                        SMSWriter.WriteSMSListToXml(msgs, "sms_export.xml");
                    }

                    // The export type is passed on as the result so the completion handler can
                    // name the file that was written.
                    e.Result = ct;
                };
            this.worker_export.RunWorkerCompleted += (o, e) =>
                {
                    // The panel is hidden first so it disappears on both the error and the success
                    // path. An exception thrown inside DoWork arrives here as e.Error instead of
                    // escaping the worker.
                    HideLoading();

                    if (e.Error != null)
                    {
                        MessageBox.Show(AppResources.Error_Export + ", " + e.Error.Message);
                        return;
                    }

                    // e.Result is read only after the error check, because reading it when Error
                    // is set throws.
                    SMSExportType ct = (SMSExportType)e.Result;

                    MessageBox.Show(string.Format(AppResources.Info_ExportSuccess, ct == SMSExportType.TXT ? "sms_export.txt" : "sms_export.xml", G.AppID));
                };
        }

        #endregion

        #region Backup StoreVol & PimIndexVol

        /// <summary>
        /// Lazily creates the worker that copies the store volume. Its DoWork copies the file, then
        /// calls Utils.CheckFileOperation on the relative path and throws when that returns false,
        /// so the failure reaches Backup_Finish as e.Error.
        /// </summary>
        private void InitBackupStoreVolWorker()
        {
            if (worker_Backup_StoreVol != null)
            {
                return;
            }

            this.worker_Backup_StoreVol = new BackgroundWorker();
            this.worker_Backup_StoreVol.DoWork += (o, e) =>
                {
                    Utils.CopyStoreVol();

                    if (!Utils.CheckFileOperation(G.StoreVol_Relative))
                    {
                        throw new Exception("Can't copy store.vol");
                    }

                    // The relative path becomes the result that Backup_Finish formats into the
                    // success message.
                    e.Result = G.StoreVol_Relative;
                };
            this.worker_Backup_StoreVol.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Backup_Finish);
        }

        /// <summary>
        /// Same pattern as InitBackupStoreVolWorker, applied to the PimIndex volume and its
        /// relative path.
        /// </summary>
        private void InitBackupPimIndexVolWorker()
        {
            if (worker_Backup_PimIndexVol != null)
            {
                return;
            }

            this.worker_Backup_PimIndexVol = new BackgroundWorker();
            this.worker_Backup_PimIndexVol.DoWork += (o, e) =>
                {
                    Utils.CopyPimIndexVol();

                    if (!Utils.CheckFileOperation(G.PimIndexVol_Relative))
                    {
                        throw new Exception("Can't copy PimIndex.vol");
                    }

                    e.Result = G.PimIndexVol_Relative;
                };
            this.worker_Backup_PimIndexVol.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Backup_Finish);
        }

        /// <summary>
        /// Completion handler shared by both backup workers. On error it appends the exception
        /// message to Error_Backup. On success e.Result is the relative path set by whichever
        /// worker finished.
        /// </summary>
        void Backup_Finish(object sender, RunWorkerCompletedEventArgs e)
        {
            HideLoading();

            if (e.Error != null)
            {
                MessageBox.Show(AppResources.Error_Backup + ", " + e.Error.Message);
                return;
            }

            MessageBox.Show(string.Format(AppResources.Info_BackupSuccess, e.Result));
        }

        #endregion

        #region Restore StoreVol & PimIndexVol

        /// <summary>
        /// Lazily creates the worker that copies the store volume backup back. DoWork sets no
        /// result, so Restore_Finish can only report success or the error.
        /// </summary>
        private void InitRestoreStoreVolWorker()
        {
            if (worker_Restore_StoreVol != null)
            {
                return;
            }

            this.worker_Restore_StoreVol = new BackgroundWorker();
            this.worker_Restore_StoreVol.DoWork += (o, e) =>
                {
                    Utils.CopyStoreVolInverse();

                    // DoWork blocks for five seconds after the copy, so completion and the hiding
                    // of the loading panel come at least that long after the copy returns.
                    System.Threading.Thread.Sleep(5000);
                };
            this.worker_Restore_StoreVol.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Restore_Finish);
        }

        /// <summary>
        /// Mirror of InitRestoreStoreVolWorker for the PimIndex volume, including the five-second
        /// wait.
        /// </summary>
        private void InitRestorePimIndexVolWorker()
        {
            if (worker_Restore_PimIndexVol != null)
            {
                return;
            }

            this.worker_Restore_PimIndexVol = new BackgroundWorker();
            this.worker_Restore_PimIndexVol.DoWork += (o, e) =>
                {
                    Utils.CopyPimIndexVolInverse();

                    System.Threading.Thread.Sleep(5000);
                };
            this.worker_Restore_PimIndexVol.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Restore_Finish);
        }

        /// <summary>
        /// Shared by both restore workers. It cannot tell which volume was restored, so the success
        /// message is the same for either.
        /// </summary>
        void Restore_Finish(object sender, RunWorkerCompletedEventArgs e)
        {
            HideLoading();

            if (e.Error != null)
            {
                MessageBox.Show(AppResources.Error_Restore + ", " + e.Error.Message);
                return;
            }

            MessageBox.Show(AppResources.Info_RestoreSuccess);
        }

        #endregion

        /// <summary>
        /// The loading panel is switched between Visible and Collapsed with no count of running
        /// workers, so one completion hides it even if another worker is still running.
        /// </summary>
        private void ShowLoading()
        {
            this.PanelLoading.Visibility = System.Windows.Visibility.Visible;
        }

        private void HideLoading()
        {
            this.PanelLoading.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Exposes LayoutRoot as the page's root panel.
        /// </summary>
        public Panel RootPanel
        {
            get 
            {
                return this.LayoutRoot;
            }
        }
    }
}
