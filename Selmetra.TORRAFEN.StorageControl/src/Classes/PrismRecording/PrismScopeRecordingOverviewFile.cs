/*
 * Loads each channel's overview data from DataFolder into RFM_COMPRESS_ALL_TYPE. chA-srAllIn1 must
 * exist, and chB-srAllIn1 is read only when present, each parsed from offset 0 of its own byte
 * buffer. LoadOverview returns false when DataFolder is null or the channel A file is missing.
 * Otherwise it returns true, and TraceDataB is not assigned when there is no channel B file.
 */
using System.IO;
using System.Runtime.CompilerServices;

using Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording.DataTypes;
using Selmetra.TORRAFEN.SubsystemControl.Utils;
using Newtonsoft.Json.Linq;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
	public class PrismScopeRecordingOverviewFile
	{
		public const string OVRAFILE = "chA-srAllIn1";
		public const string OVRBFILE = "chB-srAllIn1";

		public string DataFolder;

		public RFM_COMPRESS_ALL_TYPE TraceDataA;
		public RFM_COMPRESS_ALL_TYPE TraceDataB;

		public bool LoadOverview()
		{
			if (this.DataFolder == null)
			{
				return false;
			}
			string ovrAFileName = this.DataFolder + PrismScopeRecordingOverviewFile.OVRAFILE;
			string ovrBFileName = this.DataFolder + PrismScopeRecordingOverviewFile.OVRBFILE;
			if (!File.Exists(ovrAFileName))
			{
				return false;
			}
			int offset = 0;
			this.TraceDataA = new RFM_COMPRESS_ALL_TYPE();
			byte[] dataChA = File.ReadAllBytes(ovrAFileName);
			this.TraceDataA.LoadFromBytes(dataChA, ref offset);

			if (!File.Exists(ovrBFileName))
			{
				return true;
			}

			offset = 0;
			this.TraceDataB = new RFM_COMPRESS_ALL_TYPE();
			byte[] dataChB = File.ReadAllBytes(ovrBFileName);
			this.TraceDataB.LoadFromBytes(dataChB, ref offset);
			return true;
		}
	}
}
