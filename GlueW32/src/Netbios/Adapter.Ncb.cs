using System;
using System.Collections;

namespace GlueW32.Netbios
{

/// <summary>Physical (MAC) address of an adapter.</summary>
public unsafe struct PhysicalAddress
{
	public fixed byte Address[6];

	public override string ToString()
	{
		string s = "";
		for (int i = 0; i < 6; i++)
			s += Address[i].ToString("X2");
		return s;
	}
};

public partial class Adapter
{
	const byte NCBRESET = 0x32;
	const byte NCBASTAT = 0x33;
	const byte NCBENUM = 0x37;
	const byte NRC_GOODRET = 0;

	protected Adapter(byte lana, byte type, PhysicalAddress address)
	{
		_LanaNumber = lana;
		_Type = type;
		_PhysicalAddress = address;
	}

	public PhysicalAddress PhysicalAddress { get {return _PhysicalAddress;} }

	public string PhysicalAddressString { get {return _PhysicalAddress.ToString();} }

	/// <summary>The adapters of the LANAs of this machine, by LANA number.</summary>
	public static unsafe Adapter[] GetAdapters()
	{
		ArrayList result = new ArrayList();
		byte* lanas = stackalloc byte[256];		// LANA_ENUM
		byte* status = stackalloc byte[60 + 30 * 18];	// ADAPTER_STATUS + NAME_BUFFER[30]
		_NCB ncb = new _NCB();
		ncb.ncb_command = NCBENUM;
		ncb.ncb_buffer = lanas;
		ncb.ncb_length = 256;
		if (Module.Netbios(&ncb) != NRC_GOODRET)
			throw new ApplicationException("Netbios NCBENUM: " + ncb.ncb_retcode);
		for (int i = 0; i < lanas[0]; i++)
		{
			ncb = new _NCB();
			ncb.ncb_command = NCBRESET;
			ncb.ncb_lana_num = lanas[1 + i];
			if (Module.Netbios(&ncb) != NRC_GOODRET)
				continue;
			ncb = new _NCB();
			ncb.ncb_command = NCBASTAT;
			ncb.ncb_lana_num = lanas[1 + i];
			ncb.ncb_callname[0] = (byte)'*';
			for (int j = 1; j < 16; j++)
				ncb.ncb_callname[j] = (byte)' ';
			ncb.ncb_buffer = status;
			ncb.ncb_length = 60 + 30 * 18;
			if (Module.Netbios(&ncb) != NRC_GOODRET)
				continue;
			PhysicalAddress address = new PhysicalAddress();
			for (int j = 0; j < 6; j++)
				address.Address[j] = status[j];
			result.Add(new Adapter(lanas[1 + i], status[8], address));
		}
		result.Sort(new CompareByLanaNumber());
		return (Adapter[])result.ToArray(typeof(Adapter));
	}
};

} // /Netbios
