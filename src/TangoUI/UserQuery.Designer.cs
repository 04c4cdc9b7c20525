namespace TangoUI
{
    partial class UserQuery
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserQuery));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblQuery = new System.Windows.Forms.Label();
            this.lblCurrentChoice = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            // 
            // lblQuery
            // 
            resources.ApplyResources(this.lblQuery, "lblQuery");
            this.lblQuery.ForeColor = System.Drawing.Color.White;
            this.lblQuery.Name = "lblQuery";
            // 
            // lblCurrentChoice
            // 
            this.lblCurrentChoice.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(138)))), ((int)(((byte)(204)))));
            resources.ApplyResources(this.lblCurrentChoice, "lblCurrentChoice");
            this.lblCurrentChoice.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(198)))), ((int)(((byte)(214)))), ((int)(((byte)(240)))));
            this.lblCurrentChoice.Name = "lblCurrentChoice";
            // 
            // UserQuery
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.Black;
            this.ControlBox = false;
            this.Controls.Add(this.lblCurrentChoice);
            this.Controls.Add(this.lblQuery);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserQuery";
            this.TopMost = true;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.UserQuery_Paint);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.UserQuery_KeyPress);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblQuery;
        private System.Windows.Forms.Label lblCurrentChoice;
    }
}
