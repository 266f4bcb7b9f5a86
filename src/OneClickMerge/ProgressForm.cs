using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace IxviVex.OneClickMerge
{
    /// <summary>
    /// Runs the merge worker with the record sets, shows each progress label and then the worker's
    /// summary or error. Cancel asks the worker to stop; once it has finished the button closes the form.
    /// </summary>
    public class ProgressForm : Form
    {
        private BackgroundWorker worker;
        private List<MergingRecords> mergingRecords;

        private Label lblProgress;
        private Button btnCancel;

        public ProgressForm(BackgroundWorker backgroundWorker, List<MergingRecords> records)
        {
            InitializeComponent();

            worker = backgroundWorker;
            mergingRecords = records;

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.ProgressChanged += Worker_ProgressChanged;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            // Started once the form is shown, so progress is reported on the form's thread.
            Shown += (s, e) => worker.RunWorkerAsync(mergingRecords);
        }

        private void InitializeComponent()
        {
            lblProgress = new Label() { Left = 12, Top = 12, Width = 460, Height = 60, Text = "Starting merge..." };
            btnCancel = new Button() { Left = 397, Top = 80, Width = 75, Text = "Cancel" };
            btnCancel.Click += BtnCancel_Click;

            Text = "One Click Merge";
            ClientSize = new System.Drawing.Size(484, 115);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            Controls.Add(lblProgress);
            Controls.Add(btnCancel);
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lblProgress.Text = e.UserState as string;
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lblProgress.Text = e.Error != null ? "The merge failed: " + e.Error.Message : e.Result as string;
            btnCancel.Text = "Close";
            btnCancel.Enabled = true;
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (worker.IsBusy)
            {
                worker.CancelAsync();
                btnCancel.Enabled = false;
            }
            else
                Close();
        }
    }
}
