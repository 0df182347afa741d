/*
 * Joins two video files into one Windows Media file by driving a Windows Media Encoder object from
 * a hidden, disabled form. Main can replace the default source and destination paths from the
 * command line, then runs the form. The form's Load handler calls EncodeFromConsole, which
 * subscribes to encoder state changes and calls sEncodeFile to build two source groups and start
 * encoding. Control then waits in a message loop until the state handler sees the stopped state,
 * removes the first source group and sets the flag that lets the application exit.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace JoinTwoFile
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// If this profile cannot be loaded, sEncodeFile returns false and the program exits
		/// without encoding.
		/// </summary>
		public static string profileName = @"C:\Program Files\Windows Media Components\Encoder\Profiles\scmeda.prx";
		/// <summary>
		/// These defaults are resolved against the working directory when the type initializes;
		/// Main overwrites them only with non-empty arguments.
		/// </summary>
		public static string movie_source1 = Environment.CurrentDirectory + @"\source1.avi";
		public static string movie_source2 = Environment.CurrentDirectory + @"\source2.avi";
		public static string movie_dest = Environment.CurrentDirectory + @"\joinedFile.wmv";
        
		/// <summary>
		/// Only Encoder_OnStateChange sets this, on the stopped state; EncodeFromConsole spins
		/// until it becomes true.
		/// </summary>
		bool glbboolStartNext = false;
		WMEncoderLib.WMEncoder glbEncoder = new WMEncoderLib.WMEncoderClass();
		/// <summary>
		/// Kept as a field so the stop handler can remove a group from the same collection that
		/// sEncodeFile filled.
		/// </summary>
		WMEncoderLib.IWMEncSourceGroupCollection SrcGrpColl = null;

		private System.ComponentModel.Container components = null;

		public Form1()
		{
			InitializeComponent();
		}

		void EncodeFromConsole()
		{
			// The handler is the only code that sets glbboolStartNext, so without this
			// subscription the wait loop below would never end.
			glbEncoder.OnStateChange += Encoder_OnStateChange;
			// On failure nothing waits; on success DoEvents keeps processing window messages until
			// the stop flag is set.
			if(sEncodeFile(movie_source1, movie_source2, movie_dest))
				while(!glbboolStartNext)
					Application.DoEvents();
			Application.Exit();
		}

		// The two files are encoded one after the other into the destination,
		// using the profile loaded from file.
		bool sEncodeFile(string source1, string source2, string destination)
		{
			int vbr1, vbr2, contentType;
			WMEncoderLib.WMEncProfile2 prof2 = new WMEncoderLib.WMEncProfile2Class();
			// Any failure in any step of this method prints the message and returns false.
			try	
			{
				// Load and set profile for new encoding session.
				prof2.LoadFromFile(profileName);
				contentType = prof2.ContentType;
				vbr1 = (int)prof2.get_VBRMode(
					WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_AUDIO, 0);
				vbr2 = (int)prof2.get_VBRMode(
					WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO, 0);
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return false;
			}

			// Add the source groups.
			WMEncoderLib.IWMEncSourceGroup2 srcGrp1 = null;
			WMEncoderLib.IWMEncSourceGroup2 srcGrp2 = null;
			try	
			{
				SrcGrpColl = glbEncoder.SourceGroupCollection;
				// The name "SG2" must match the rollover target given to SetAutoRollover below.
				srcGrp1 = (WMEncoderLib.IWMEncSourceGroup2)SrcGrpColl.Add("SG1");
				srcGrp2 = (WMEncoderLib.IWMEncSourceGroup2)SrcGrpColl.Add("SG2");
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return false;
			}

			// Add audio and video sources, and specify the video clip to 
			// encode.
			WMEncoderLib.IWMEncAudioSource audSrc1 = null;
			WMEncoderLib.IWMEncVideoSource2 vidSrc1 = null;
			WMEncoderLib.IWMEncAudioSource audSrc2 = null;
			WMEncoderLib.IWMEncVideoSource2 vidSrc2 = null;

			string destinationExt = sReturnExtension(destination);
			try	
			{
				// The source1 movie
				audSrc1 = (WMEncoderLib.IWMEncAudioSource)
					srcGrp1.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_AUDIO);
				// Audio and video of each group are read from the same file.
				audSrc1.SetInput(source1, "", "");
				vidSrc1 = (WMEncoderLib.IWMEncVideoSource2)
					srcGrp1.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO);
				vidSrc1.SetInput(source1, "", "");
			
				// The source2 movie
				audSrc2 = (WMEncoderLib.IWMEncAudioSource)
					srcGrp2.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_AUDIO);
				audSrc2.SetInput(source2, "", "");
				vidSrc2 = (WMEncoderLib.IWMEncVideoSource2)
					srcGrp2.AddSource(WMEncoderLib.WMENC_SOURCE_TYPE.WMENC_VIDEO);
				vidSrc2.SetInput(source2, "", "");
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return false;
			}
			
			// Use the profile.
			// Add Setautorollover to set another source
			try	
			{
				// Both groups share one profile object, so both parts are encoded with the same
				// settings.
				srcGrp1.Profile = prof2;
				srcGrp2.Profile = prof2;
				// With -1 as the time, SG1 rolls over to SG2 when its sources end, which is what
				// places the second file after the first.
				srcGrp1.SetAutoRollover(-1, "SG2");
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return false;
			}

			// These options are set only on the first group's sources.
			vidSrc1.Optimization = 
				WMEncoderLib.WMENC_VIDEO_OPTIMIZATION.WMENC_VIDEO_DEINTERLACE;
			audSrc1.PreProcessPass = 0;
			vidSrc1.PreProcessPass = 0;

			// Specify the destination file.
			WMEncoderLib.IWMEncFile2 pushFile;
			pushFile = (WMEncoderLib.IWMEncFile2)glbEncoder.File;
			try	
			{
				pushFile.LocalFileName = destination;
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return false;
			}

			// Prepare and start encoding.
			try
			{
				// Preparation must come before Start.
				glbEncoder.PrepareToEncode(true);
			}
			catch(Exception e)
			{
				Console. Error.WriteLine(e.Message);
				return false;
			} 
				
			try	
			{
				glbEncoder.Start();
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return false;
			}
			// True means encoding has only started; completion is signalled later through the
			// state event.
			return true;
		}	//eof function

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Enabled = false;
			this.Name = "Form1";
			this.Opacity = 0;
			this.Text = "Form1";
			this.Load += new System.EventHandler(this.Form1_Load);

		}
		#endregion

		[STAThread]
		static void Main(string[] args) 
		{
			// Arguments are positional, so setting the destination requires all three; an empty
			// argument keeps the default.
			if(args.Length > 0 && !"".Equals(args[0]))
				movie_source1 = args[0];

			if(args.Length > 1 && !"".Equals(args[1]))
				movie_source2 = args[1];

			if(args.Length > 2 && !"".Equals(args[2]))
				movie_dest = args[2];
			
			Application.Run(new Form1());
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			// The form is also disabled and fully transparent; Load does not return until
			// EncodeFromConsole finishes.
			this.Visible = false;
			
			EncodeFromConsole();
		
			this.Visible = false;
		}

		string sReturnExtension(string strValue)
		{
			string strRet;
			try	
			{
				// For example, "joinedFile.WMV" gives "wmv"; a string shorter than three
				// characters throws, and "" is returned.
				strRet = strValue.Substring(strValue.Length-3).ToLower();
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.Message);
				strRet = "";
			}
			return strRet;
		}
		private void Encoder_OnStateChange(WMEncoderLib.WMENC_ENCODER_STATE enumState)
		{
			// Any state not listed below leaves this empty, so a blank line is printed.
			string stateString = "";
			// Check the state of the encoder.
			if (enumState == WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_STARTING)
				stateString = "Encoder Starting";
			else if (enumState == WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING)
				stateString = "Encoder Running Pass 1 of 1";
			else if (enumState == WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_END_PREPROCESS)
				stateString = "Encoder End Preprocess";
			else if (enumState == WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSING)
				stateString = "Encoder Pausing";
			else if (enumState == WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_PAUSED)
				stateString = "Encoder Paused";
			else if (enumState == WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPING)
				stateString = "Encoder Stopping";
			else if (enumState == WMEncoderLib.WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED)
			{
				stateString = "Encoder Stopped";
				// The group is removed before the flag releases the wait loop.
				sRemoveSrcGrpColl();
				glbboolStartNext = true;
			}
			Console.WriteLine(stateString);
		}
		void sRemoveSrcGrpColl()
		{
			try
			{
				// Only the group at index 0 is removed; errors are printed and otherwise ignored.
				SrcGrpColl.Remove(0);
			}
			catch(Exception e)
			{
                Console.Error.WriteLine(e.Message);
			}
		}
	}	//eoc
}	//eon
