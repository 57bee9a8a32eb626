namespace PIAudioClient
{
    partial class Main
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.volumeLabel = new System.Windows.Forms.Label();
            this.volume = new PIAudioClient.TrackBarNoDotted();
            ((System.ComponentModel.ISupportInitialize)(this.volume)).BeginInit();
            this.SuspendLayout();
            // 
            // volumeLabel
            // 
            this.volumeLabel.AutoSize = true;
            this.volumeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.volumeLabel.Location = new System.Drawing.Point(15, 140);
            this.volumeLabel.Name = "volumeLabel";
            this.volumeLabel.Size = new System.Drawing.Size(30, 13);
            this.volumeLabel.TabIndex = 2;
            this.volumeLabel.Text = "80%";
            // 
            // volume
            // 
            this.volume.LargeChange = 10;
            this.volume.Location = new System.Drawing.Point(15, 7);
            this.volume.Margin = new System.Windows.Forms.Padding(0);
            this.volume.Maximum = 100;
            this.volume.Name = "volume";
            this.volume.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.volume.Size = new System.Drawing.Size(45, 125);
            this.volume.TabIndex = 1;
            this.volume.TickFrequency = 10;
            this.volume.Scroll += new System.EventHandler(this.volume_Scroll);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(59, 164);
            this.ControlBox = false;
            this.Controls.Add(this.volumeLabel);
            this.Controls.Add(this.volume);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Main";
            this.ShowIcon = false;
            this.TopMost = true;
            this.Deactivate += new System.EventHandler(this.hide);
            ((System.ComponentModel.ISupportInitialize)(this.volume)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private TrackBarNoDotted volume;
        private System.Windows.Forms.Label volumeLabel;
    }
}
