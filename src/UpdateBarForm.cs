/*
 * Shows upload progress in a modal dialog that is driven through the progressBarUpdate property.
 * Values under 100 show a percentage, while 100 or more fill the bar and show a completion
 * message. The OK button closes the dialog only in that completed state. The label is moved
 * between two Left positions so each text sits in place.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ClassicChargeControllerProgrammer
{
    public class updateBarForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private ProgressBar updateProgress;
        private Label progressLabel;
        private PageSetupDialog pageSetupDialog1;
        private Button button1;

        public updateBarForm()
        {
            InitializeComponent();
            // Start at the position used for the percentage text.
            progressLabel.Left = 180;
            updateProgress.Value = 0;
        }

        public int progressBarUpdate
        {
            get
            {
                return updateProgress.Value;
            }
            set
            {
                // For example, 55 sets the bar to 55 and shows 55%; 100 or 103 both fill the bar
                // to 100 and switch to the completed text.
                if (value < 100)
                {
                    if (progressLabel.Left != 180)
                        progressLabel.Left = 180;
                    updateProgress.Value = value;
                    progressLabel.Text = value + "%";
                }
                else
                {
                    updateProgress.Value = 100;
                    progressLabel.Left = 112;
                    progressLabel.Text = "Update Completed!";
                }
            }
        }

        private void OK_button_Click(object sender, EventArgs e)
        {
            // Clicks before completion are ignored, so the dialog cannot be dismissed with OK
            // mid-update.
            if (updateProgress.Value == 100)
            {
                this.DialogResult = DialogResult.OK;
                this.Visible = false;
                // Reset for the next showing; Close on a modal dialog hides it, so the same
                // instance can be shown again.
                progressLabel.Left = 180;
                Close();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(updateBarForm));
            this.updateProgress = new System.Windows.Forms.ProgressBar();
            this.progressLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.pageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
            this.SuspendLayout();
            // 
            // updateProgress
            // 
            this.updateProgress.ForeColor = System.Drawing.Color.Navy;
            this.updateProgress.Location = new System.Drawing.Point(12, 44);
            this.updateProgress.Name = "updateProgress";
            this.updateProgress.Size = new System.Drawing.Size(366, 42);
            this.updateProgress.Step = 5;
            this.updateProgress.TabIndex = 0;
            // 
            // progressLabel
            // 
            this.progressLabel.AutoSize = true;
            this.progressLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progressLabel.Location = new System.Drawing.Point(185, 20);
            this.progressLabel.Name = "progressLabel";
            this.progressLabel.Size = new System.Drawing.Size(0, 20);
            this.progressLabel.TabIndex = 1;
            this.progressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(141, 101);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(111, 32);
            this.button1.TabIndex = 2;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.OK_button_Click);
            // 
            // updateBarForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(390, 145);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.progressLabel);
            this.Controls.Add(this.updateProgress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "updateBarForm";
            this.Text = "Updating";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
