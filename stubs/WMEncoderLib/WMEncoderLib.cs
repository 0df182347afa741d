// Stand-in for the Windows Media Encoder automation library, which exists only on Windows.
// It "encodes" by copying: each source group's clip is written to the output file as it is.
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;

namespace WMEncoderLib
{
	public enum WMENC_SOURCE_TYPE { WMENC_AUDIO, WMENC_VIDEO }
	public enum WMENC_VIDEO_OPTIMIZATION { WMENC_VIDEO_STANDARD, WMENC_VIDEO_DEINTERLACE }
	public enum WMENC_ENCODER_STATE { WMENC_ENCODER_STARTING, WMENC_ENCODER_RUNNING, WMENC_ENCODER_END_PREPROCESS,
		WMENC_ENCODER_PAUSING, WMENC_ENCODER_PAUSED, WMENC_ENCODER_STOPPING, WMENC_ENCODER_STOPPED }
	public delegate void StateChangeHandler(WMENC_ENCODER_STATE state);

	// A profile file: <profile contentType="..."> with one <stream type="WMENC_AUDIO|WMENC_VIDEO" vbrMode="..."/> per stream.
	public class WMEncProfile2
	{
		XmlElement profile;
		public void LoadFromFile(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(fileName);
			profile = doc.DocumentElement;
		}
		public int ContentType { get { return int.Parse(profile.GetAttribute("contentType")); } }
		public int get_VBRMode(WMENC_SOURCE_TYPE type, int index)
		{
			XmlNodeList streams = profile.SelectNodes("/profile/stream[@type='" + type + "']");
			if (index >= streams.Count)
				throw new ArgumentException("The profile has no " + type + " stream " + index);
			return int.Parse(((XmlElement)streams[index]).GetAttribute("vbrMode"));
		}
	}
	public class WMEncProfile2Class : WMEncProfile2 {}

	public interface IWMEncAudioSource
	{
		void SetInput(string input, string type, string scheme);
		int PreProcessPass { get; set; }
	}
	public interface IWMEncVideoSource2 : IWMEncAudioSource
	{
		WMENC_VIDEO_OPTIMIZATION Optimization { get; set; }
	}
	public class WMEncSource : IWMEncVideoSource2
	{
		public string Input;
		/// <summary>
		/// The type and scheme arguments are ignored in this stub, unlike the real source, which
		/// uses them to choose how the input is opened.
		/// </summary>
		public void SetInput(string input, string type, string scheme) { Input = input; }
		/// <summary>
		/// These two properties are stored and never read in this stub, so preprocessing passes and
		/// deinterlacing have no effect on the output.
		/// </summary>
		public int PreProcessPass { get; set; }
		public WMENC_VIDEO_OPTIMIZATION Optimization { get; set; }
	}

	public interface IWMEncSourceGroup2
	{
		object AddSource(WMENC_SOURCE_TYPE type);
		WMEncProfile2 Profile { get; set; }
		void SetAutoRollover(int time, string groupName);
	}
	public class WMEncSourceGroup : IWMEncSourceGroup2
	{
		public string Name, Rollover;
		public ArrayList Sources = new ArrayList();
		WMEncSourceGroupCollection collection;
		public WMEncSourceGroup(string name, WMEncSourceGroupCollection owner) { Name = name; collection = owner; }
		public object AddSource(WMENC_SOURCE_TYPE type)
		{
			WMEncSource source = new WMEncSource();
			Sources.Add(source);
			return source;
		}
		public WMEncProfile2 Profile { get; set; }
		public void SetAutoRollover(int time, string groupName)
		{
			collection.Item(groupName);
			Rollover = groupName;
		}
	}

	public interface IWMEncSourceGroupCollection
	{
		object Add(string name);
		void Remove(object index);
	}
	public class WMEncSourceGroupCollection : IWMEncSourceGroupCollection
	{
		public ArrayList Groups = new ArrayList();
		public object Add(string name)
		{
			WMEncSourceGroup group = new WMEncSourceGroup(name, this);
			Groups.Add(group);
			return group;
		}
		public void Remove(object index) { Groups.RemoveAt((int)index); }
		public WMEncSourceGroup Item(string name)
		{
			foreach (WMEncSourceGroup group in Groups)
				if (group.Name == name)
					return group;
			throw new ArgumentException("No source group named " + name);
		}
	}

	public interface IWMEncFile2
	{
		string LocalFileName { get; set; }
	}
	public class WMEncFile : IWMEncFile2
	{
		public string LocalFileName { get; set; }
	}

	public class WMEncoder
	{
		public event StateChangeHandler OnStateChange;
		WMEncSourceGroupCollection groups = new WMEncSourceGroupCollection();
		IWMEncFile2 file = new WMEncFile();
		FileStream output;
		public IWMEncSourceGroupCollection SourceGroupCollection { get { return groups; } }
		public IWMEncFile2 File { get { return file; } }

		public void PrepareToEncode(bool prepare)
		{
			if (file.LocalFileName == null || file.LocalFileName == "")
				throw new InvalidOperationException("No output file name is set");
			foreach (WMEncSourceGroup group in groups.Groups)
			{
				if (group.Profile == null)
					throw new InvalidOperationException("Source group " + group.Name + " has no profile");
				foreach (WMEncSource source in group.Sources)
					if (!System.IO.File.Exists(source.Input))
						throw new FileNotFoundException("Source file not found: " + source.Input);
			}
		}

		// Returns once encoding has begun; the clips are written on a worker thread.
		public void Start()
		{
			output = System.IO.File.Create(file.LocalFileName);
			Raise(WMENC_ENCODER_STATE.WMENC_ENCODER_STARTING);
			Raise(WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING);
			new Thread(new ThreadStart(Encode)).Start();
		}

		void Encode()
		{
			// Only the first source of each group is copied, and the preprocessing and pausing
			// states are never raised here.
			WMEncSourceGroup group = (WMEncSourceGroup)groups.Groups[0];
			while (group != null)
			{
				byte[] clip = System.IO.File.ReadAllBytes(((WMEncSource)group.Sources[0]).Input);
				output.Write(clip, 0, clip.Length);
				group = group.Rollover == null ? null : groups.Item(group.Rollover);
			}
			output.Close();
			Raise(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPING);
			Raise(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED);
		}

		void Raise(WMENC_ENCODER_STATE state)
		{
			if (OnStateChange != null)
				OnStateChange(state);
		}
	}
	public class WMEncoderClass : WMEncoder {}
}
