using System;

namespace GlueW32.Internet
{
	public
	partial class Autodial
	{
		const uint INTERNET_CONNECTION_CONFIGURED = 0x40;

		public
		unsafe bool IsConnected
		{
			get
				{
					uint flags;
					return( Module.InternetGetConnectedState(&flags, 0) != 0 );
				}
		}

		public
		unsafe bool IsConfigured
		{
			get
				{
					uint flags = 0;
					Module.InternetGetConnectedState(&flags, 0);
					return( (flags & INTERNET_CONNECTION_CONFIGURED) != 0 );
				}
		}
	};

	public
	class InternetException
	:
		Exception
	{
		public
		InternetException(string message)
		:
			base(message)
		{
		}
	};
}
