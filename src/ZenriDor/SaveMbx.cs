/*
 * Builds a small fixed, centered window without a control box; its only content is a label that
 * fills it with a wait message.
 */
using System.Windows.Forms;

namespace ZenriDor
{
    //
    //Modeless window shown while the support file is saved
    //
    public class SaveMbx : Form
    {
        private System.Windows.Forms.Label save_lbl;

        public SaveMbx()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.save_lbl = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // save_lbl
            // 
            this.save_lbl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.save_lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.save_lbl.Name = "save_lbl";
            this.save_lbl.TabIndex = 0;
            this.save_lbl.Text = "Saving the support file, please wait...";
            this.save_lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SaveMbx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(340, 80);
            this.ControlBox = false;
            this.Controls.Add(this.save_lbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SaveMbx";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "sysalio.logging";
            this.ResumeLayout(false);
        }
    }
}
