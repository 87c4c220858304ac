/*
 * Lets the user view and edit the four home URLs held in Master.mainUrl. On load the four text
 * boxes are filled from the array in order. Save copies them back in the same order and writes the
 * ini file, and the form closes only when that write succeeds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.bratanix
{
	/// <summary>
	/// Summary description for Form2.
	/// </summary>
	public class Form2 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxURL2;
		private System.Windows.Forms.TextBox textBoxURL3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBoxURL4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox textBoxURL1;
		public Form2()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxURL1 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.button2 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxURL2 = new System.Windows.Forms.TextBox();
            this.textBoxURL3 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxURL4 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(41, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.Text = "URLs:";
            // 
            // textBoxURL1
            // 
            this.textBoxURL1.Location = new System.Drawing.Point(41, 46);
            this.textBoxURL1.Name = "textBoxURL1";
            this.textBoxURL1.Size = new System.Drawing.Size(168, 23);
            this.textBoxURL1.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(41, 178);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(72, 20);
            this.button1.TabIndex = 1;
            this.button1.Text = "Save";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(121, 178);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(72, 20);
            this.button2.TabIndex = 0;
            this.button2.Text = "Default";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(17, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(18, 20);
            this.label2.Text = "1";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(17, 78);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(18, 20);
            this.label3.Text = "2";
            // 
            // textBoxURL2
            // 
            this.textBoxURL2.Location = new System.Drawing.Point(41, 75);
            this.textBoxURL2.Name = "textBoxURL2";
            this.textBoxURL2.Size = new System.Drawing.Size(168, 23);
            this.textBoxURL2.TabIndex = 7;
            // 
            // textBoxURL3
            // 
            this.textBoxURL3.Location = new System.Drawing.Point(41, 104);
            this.textBoxURL3.Name = "textBoxURL3";
            this.textBoxURL3.Size = new System.Drawing.Size(168, 23);
            this.textBoxURL3.TabIndex = 9;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(17, 107);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(18, 20);
            this.label4.Text = "3";
            // 
            // textBoxURL4
            // 
            this.textBoxURL4.Location = new System.Drawing.Point(41, 133);
            this.textBoxURL4.Name = "textBoxURL4";
            this.textBoxURL4.Size = new System.Drawing.Size(168, 23);
            this.textBoxURL4.TabIndex = 12;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(17, 136);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(18, 20);
            this.label5.Text = "4";
            // 
            // Form2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.textBoxURL4);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBoxURL3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBoxURL2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBoxURL1);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "Form2";
            this.Text = "Pocket.ERP setup";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.Form2_Load);
            this.ResumeLayout(false);

		}
		#endregion

        private void Form2_Load(object sender, EventArgs e)
        {
            textBoxURL1.Text = Master.mainUrl[0];
            textBoxURL2.Text = Master.mainUrl[1];
            textBoxURL3.Text = Master.mainUrl[2];
            textBoxURL4.Text = Master.mainUrl[3];
        }

        /// <summary>
        /// A failed save leaves the form open, because save_inifile has already shown the error.
        /// The edited URLs stay in Master.mainUrl in memory.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Master.mainUrl[0] = textBoxURL1.Text;
            Master.mainUrl[1] = textBoxURL2.Text;
            Master.mainUrl[2] = textBoxURL3.Text;
            Master.mainUrl[3] = textBoxURL4.Text;
            if (Master.save_inifile()) this.Close();
        }

        /// <summary>
        /// Only the first box is reset. Nothing is stored until Save is pressed, and the other
        /// three boxes keep their text.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            textBoxURL1.Text = "http://www.bratanix.com/pda";
        }
	}
}
