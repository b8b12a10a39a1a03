/*
 * Shows a window reporting which code access permissions the running assembly holds. The
 * constructor builds the controls, then probes five permissions through testPerm, which demands
 * each one and turns the outcome into a bool that sets one check box. Three probes cover access
 * the window labels as required, and two cover access it labels as unwanted, so the boxes show the
 * granted set without changing it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelviTor
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox cbReadFile;
		private System.Windows.Forms.CheckBox cbUseDNS;
		private System.Windows.Forms.CheckBox cbReadEnvironment;
		private System.Windows.Forms.CheckBox cbSkipVerification;
		private System.Windows.Forms.CheckBox cbUnmanaged;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// check what we've got
			cbReadFile.Checked = testPerm(new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read, System.IO.Path.GetFullPath(@"c:\acme\expenses")));
			cbUseDNS.Checked = testPerm(new System.Net.DnsPermission(System.Security.Permissions.PermissionState.Unrestricted));
			cbReadEnvironment.Checked = testPerm(new System.Security.Permissions.EnvironmentPermission(System.Security.Permissions.EnvironmentPermissionAccess.Read, "EXPENSE"));
			cbSkipVerification.Checked = testPerm(new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.SkipVerification));
			cbUnmanaged.Checked = testPerm(new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode));
		}


		// try to demand a permission; return whether we're allowed to have it or not
		private bool testPerm(System.Security.IPermission perm)
		{
			bool ret = false;
			try
			{
				// Demand walks the call stack and throws if any caller lacks the permission. The
				// empty catch swallows that, and any other exception, so every failure reads as
				// false.
				perm.Demand();
				ret = true;
			} 
			catch
			{
			}
			return ret;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a disposing call releases the designer container; a finalizer call skips it.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cbReadFile = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbUseDNS = new System.Windows.Forms.CheckBox();
			this.cbReadEnvironment = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbSkipVerification = new System.Windows.Forms.CheckBox();
			this.cbUnmanaged = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cbReadFile
			// 
			this.cbReadFile.Location = new System.Drawing.Point(32, 40);
			this.cbReadFile.Name = "cbReadFile";
			this.cbReadFile.Size = new System.Drawing.Size(288, 24);
			this.cbReadFile.TabIndex = 0;
			this.cbReadFile.Text = "Allowed to read files from c:\\acme\\expenses";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(32, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(288, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Permissions this app aboslutely must have:";
			// 
			// cbUseDNS
			// 
			this.cbUseDNS.Location = new System.Drawing.Point(32, 64);
			this.cbUseDNS.Name = "cbUseDNS";
			this.cbUseDNS.Size = new System.Drawing.Size(288, 24);
			this.cbUseDNS.TabIndex = 0;
			this.cbUseDNS.Text = "Allowed to use DNS";
			// 
			// cbReadEnvironment
			// 
			this.cbReadEnvironment.Location = new System.Drawing.Point(32, 88);
			this.cbReadEnvironment.Name = "cbReadEnvironment";
			this.cbReadEnvironment.Size = new System.Drawing.Size(288, 24);
			this.cbReadEnvironment.TabIndex = 0;
			this.cbReadEnvironment.Text = "Allowed to read the EXPENSE environment variable";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(32, 120);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(384, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Some permissions this app doesn\'t need and absolutely should NOT have:";
			// 
			// cbSkipVerification
			// 
			this.cbSkipVerification.Location = new System.Drawing.Point(32, 136);
			this.cbSkipVerification.Name = "cbSkipVerification";
			this.cbSkipVerification.Size = new System.Drawing.Size(288, 24);
			this.cbSkipVerification.TabIndex = 0;
			this.cbSkipVerification.Text = "Allowed to skip verification";
			// 
			// cbUnmanaged
			// 
			this.cbUnmanaged.Location = new System.Drawing.Point(32, 160);
			this.cbUnmanaged.Name = "cbUnmanaged";
			this.cbUnmanaged.Size = new System.Drawing.Size(288, 24);
			this.cbUnmanaged.TabIndex = 0;
			this.cbUnmanaged.Text = "Allowed to call directly to unmanaged code";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(40, 200);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(368, 72);
			this.label3.TabIndex = 3;
			this.label3.Text = "Your goal in this lab is to deploy this assembly as a link from a web page on the" +
				" local Intranet, and make sure it has all the permissions it needs, and no extra" +
				" permissions. A couple extra (unneeded) permissions are being checked just to m" +
				"ake sure you can\'t cheat and simply grant the assembly full trust :-)";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(432, 269);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cbSkipVerification,
																		  this.cbUnmanaged,
																		  this.label3,
																		  this.label2,
																		  this.label1,
																		  this.cbReadFile,
																		  this.cbUseDNS,
																		  this.cbReadEnvironment});
			this.Name = "Form1";
			this.Text = "WelviTor App";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop on this thread until the window closes.
			Application.Run(new Form1());
		}
	}
}
