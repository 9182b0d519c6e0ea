/*
 * Mail goes out in a fixed order: Logon keeps the window handle and the MAPI session, AddRecip and
 * Attach collect entries, Send builds the message, and Logoff ends the session. The recipients and
 * attachments stay between mails until Reset clears them. Send copies both lists into unmanaged
 * memory blocks for the native call and frees those blocks when it returns, whether it succeeded
 * or threw. A missing mapi32.dll shows up only as a false result from Logon or Send.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Sends mail through the system's Simple MAPI client (mapi32.dll): log on, collect
	/// recipients and attachments, send, log off. Without a MAPI client Logon and Send answer
	/// false, as Windows' mapi32 does when no mail client is set up.
	/// </summary>
	internal class Mapi
	{
		/// <summary>
		/// MAPI_LOGON_UI lets MAPI show its own logon dialog when it needs one.
		/// </summary>
		private const int MAPI_LOGON_UI = 0x00000001;
		private const int MAPI_DIALOG = 0x00000008;
		private const int MAPI_TO = 1;
		private const int SUCCESS_SUCCESS = 0;

		/// <summary>
		/// The Sequential, Ansi layout matches the native Simple MAPI structures, so the order and
		/// types of the fields in these classes must not change.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiMessage
		{
			public int reserved;
			public string subject;
			public string noteText;
			public string messageType;
			public string dateReceived;
			public string conversationID;
			public int flags;
			public IntPtr originator;
			public int recipCount;
			public IntPtr recips;
			public int fileCount;
			public IntPtr files;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiRecipDesc
		{
			public int reserved;
			public int recipClass;
			public string name;
			public string address;
			public int eIDSize;
			public IntPtr entryID;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiFileDesc
		{
			public int reserved;
			public int flags;
			public int position;
			public string path;
			public string name;
			public IntPtr type;
		}

		[DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
		private static extern int MAPILogon(IntPtr hwnd, string profileName, string password, int flags, int reserved, ref IntPtr session);

		[DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
		private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

		[DllImport("mapi32.dll", CharSet = CharSet.Ansi)]
		private static extern int MAPILogoff(IntPtr session, IntPtr hwnd, int flags, int reserved);

		/// <summary>
		/// The session stays zero until Logon succeeds, and Logoff sets it back to zero. Send
		/// passes whatever value is here.
		/// </summary>
		private IntPtr _session = IntPtr.Zero;
		private IntPtr _window = IntPtr.Zero;
		private readonly List<MapiRecipDesc> _recipients = new List<MapiRecipDesc>();
		private readonly List<string> _attachments = new List<string>();

		public bool Logon(IntPtr hwnd)
		{
			_window = hwnd;
			try
			{
				return MAPILogon(hwnd, null, null, MAPI_LOGON_UI, 0, ref _session) == SUCCESS_SUCCESS;
			}
			catch (DllNotFoundException)
			{
				return false;
			}
		}

		/// <summary>
		/// Forgets the recipients and attachments of the previous mail.
		/// </summary>
		public void Reset()
		{
			_recipients.Clear();
			_attachments.Clear();
		}

		public void AddRecip(string address, string name, bool cc)
		{
			MapiRecipDesc recipient = new MapiRecipDesc();
			// In Simple MAPI the recipient class after MAPI_TO is the carbon copy, so cc gives
			// class 2 and a plain recipient gives 1.
			recipient.recipClass = cc ? MAPI_TO + 1 : MAPI_TO;
			recipient.name = name != null ? name : address;
			// The prefix gives MAPI the address type along with the address. With a null name, the
			// bare address is shown as the name.
			recipient.address = "SMTP:" + address;
			_recipients.Add(recipient);
		}

		public void Attach(string filePath)
		{
			_attachments.Add(filePath);
		}

		/// <summary>
		/// Sends the mail; unless sent automatically, the mail client's dialog shows it first.
		/// True when the mail was sent.
		/// </summary>
		public bool Send(string subject, string text, bool sendAutomatically)
		{
			MapiMessage message = new MapiMessage();
			message.subject = subject;
			message.noteText = text;
			List<IntPtr> blocks = new List<IntPtr>();
			try
			{
				message.recipCount = _recipients.Count;
				message.recips = AllocArray(_recipients, blocks);
				List<MapiFileDesc> files = new List<MapiFileDesc>();
				foreach (string path in _attachments)
				{
					MapiFileDesc file = new MapiFileDesc();
					// A position of -1 tells MAPI not to place the attachment inside the body
					// text.
					file.position = -1;
					file.path = path;
					file.name = System.IO.Path.GetFileName(path);
					files.Add(file);
				}
				message.fileCount = files.Count;
				message.files = AllocArray(files, blocks);
				// Flags of 0 send without any UI. Otherwise MAPI shows the compose dialog and may
				// also ask for a logon.
				return MAPISendMail(_session, _window, message, sendAutomatically ? 0 : MAPI_DIALOG | MAPI_LOGON_UI, 0) == SUCCESS_SUCCESS;
			}
			catch (DllNotFoundException)
			{
				return false;
			}
			finally
			{
				// Every block that AllocArray recorded is freed here, including when marshalling
				// or the native call throws partway through.
				foreach (IntPtr block in blocks)
					Marshal.FreeHGlobal(block);
			}
		}

		public void Logoff()
		{
			if (_session != IntPtr.Zero)
			{
				MAPILogoff(_session, _window, 0, 0);
				_session = IntPtr.Zero;
			}
		}

		/// <summary>
		/// AllocArray copies the items into one contiguous block and returns zero for an empty
		/// list. For example, three recipients of size s take 3*s bytes, with item i at offset i*s.
		/// The block is added to blocks before it is filled, so the caller's finally frees it even
		/// if a copy fails.
		/// </summary>
		private static IntPtr AllocArray<T>(List<T> items, List<IntPtr> blocks)
		{
			if (items.Count == 0)
				return IntPtr.Zero;
			int size = Marshal.SizeOf(typeof(T));
			IntPtr block = Marshal.AllocHGlobal(size * items.Count);
			blocks.Add(block);
			for (int i = 0; i < items.Count; i++)
				Marshal.StructureToPtr(items[i], new IntPtr(block.ToInt64() + i * size), false);
			return block;
		}
	}
}
