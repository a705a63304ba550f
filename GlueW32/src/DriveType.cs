namespace GlueW32
{
	/// <summary>
	/// Values returned by GetDriveType.
	/// </summary>
	public enum DriveType
	{
		RamDisk   = 6,
		CdRom     = 5,
		Remote    = 4,
		Fixed     = 3,
		Removable = 2,
		NoRootDir = 1,
		Unknown   = 0
	}
}
