/*
 * Maps a SelmetraKeyID to the matching SelmetraKeyID3 as an extension method. Most cases map to
 * the member of the same name, while a few map to differently named members and two source keys
 * share one target. Keys with no counterpart throw ArgumentException, and any value not listed
 * throws ArgumentOutOfRangeException.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
	public static class SelmetraKeyIdTranslator
	{
		public static SelmetraKeyID3 ToSeries3(this SelmetraKeyID keyId)
		{
			switch (keyId)
			{
				case SelmetraKeyID.CursorDown:
					return SelmetraKeyID3.CursorDown;
				case SelmetraKeyID.Replay:
					return SelmetraKeyID3.Replay;
				case SelmetraKeyID.AttenuatorV:
					return SelmetraKeyID3.AttenuatorV;
				case SelmetraKeyID.Meter:
					return SelmetraKeyID3.Meter;
				case SelmetraKeyID.MoveDown:
					return SelmetraKeyID3.MoveDown;
				case SelmetraKeyID.MoveLeft:
					return SelmetraKeyID3.MoveLeft;
				case SelmetraKeyID.MoveRight:
					return SelmetraKeyID3.MoveRight;
				case SelmetraKeyID.HoldRun:
					return SelmetraKeyID3.HoldRun;
				case SelmetraKeyID.User:
					return SelmetraKeyID3.User;
				case SelmetraKeyID.A:
					return SelmetraKeyID3.A;
				case SelmetraKeyID.MoveUp:
					return SelmetraKeyID3.MoveUp;
				case SelmetraKeyID.TimebaseS:
					return SelmetraKeyID3.TimebaseS;
				// Target names differ here and in several cases below: TimebaseNS becomes
				// TimebaseNs, AutoManual becomes Auto, Save becomes SavePrint, AttenuatorMV
				// becomes AttenuatorMv and C_Trigger becomes CTrigger.
				case SelmetraKeyID.TimebaseNS:
					return SelmetraKeyID3.TimebaseNs;
				case SelmetraKeyID.AutoManual:
					return SelmetraKeyID3.Auto;
				case SelmetraKeyID.Save:
					return SelmetraKeyID3.SavePrint;
				case SelmetraKeyID.AttenuatorMV:
					return SelmetraKeyID3.AttenuatorMv;
				case SelmetraKeyID.B:
					return SelmetraKeyID3.B;
				case SelmetraKeyID.C_Trigger:
					return SelmetraKeyID3.CTrigger;
				case SelmetraKeyID.D:
					return SelmetraKeyID3.D;
				case SelmetraKeyID.Trigger:
					return SelmetraKeyID3.Trigger;
				case SelmetraKeyID.Recorder:
					return SelmetraKeyID3.Recorder;
				case SelmetraKeyID.Enter:
					return SelmetraKeyID3.Enter;
				case SelmetraKeyID.CursorUp:
					return SelmetraKeyID3.CursorUp;
				case SelmetraKeyID.CursorRight:
					return SelmetraKeyID3.CursorRight;
				case SelmetraKeyID.Zoom:
					return SelmetraKeyID3.Zoom;
				case SelmetraKeyID.CursorLeft:
					return SelmetraKeyID3.CursorLeft;
				case SelmetraKeyID.Scope:
					return SelmetraKeyID3.Scope;
				case SelmetraKeyID.F2:
					return SelmetraKeyID3.F2;
				case SelmetraKeyID.F3:
					return SelmetraKeyID3.F3;
				case SelmetraKeyID.F4:
					return SelmetraKeyID3.F4;
				case SelmetraKeyID.Cursor:
					return SelmetraKeyID3.Cursor;
				// Clear and Back both become SelmetraKeyID3.Clear, so the two keys cannot be told
				// apart after translation.
				case SelmetraKeyID.Clear:
				case SelmetraKeyID.Back:
					return SelmetraKeyID3.Clear;
				case SelmetraKeyID.F1:
					return SelmetraKeyID3.F1;
				case SelmetraKeyID.WiFi:
					return SelmetraKeyID3.Wifi;
				// None and the twenty numbered user keys have no target; they throw
				// ArgumentException with the key in the message, unlike the default case.
				case SelmetraKeyID.None:
				case SelmetraKeyID.USER01:
				case SelmetraKeyID.USER02:
				case SelmetraKeyID.USER03:
				case SelmetraKeyID.USER04:
				case SelmetraKeyID.USER05:
				case SelmetraKeyID.USER06:
				case SelmetraKeyID.USER07:
				case SelmetraKeyID.USER08:
				case SelmetraKeyID.USER09:
				case SelmetraKeyID.USER10:
				case SelmetraKeyID.USER11:
				case SelmetraKeyID.USER12:
				case SelmetraKeyID.USER13:
				case SelmetraKeyID.USER14:
				case SelmetraKeyID.USER15:
				case SelmetraKeyID.USER16:
				case SelmetraKeyID.USER17:
				case SelmetraKeyID.USER18:
				case SelmetraKeyID.USER19:
				case SelmetraKeyID.USER20:
					throw new System.ArgumentException($"don't know how to translate {keyId}", "keyId");
				// Reached by any value not listed above, including integers cast to the enum that
				// match no member; the value itself is attached to the exception.
				default:
					throw new System.ArgumentOutOfRangeException("keyId", keyId, null);
			}
		}
	}
}
