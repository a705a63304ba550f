/*
 * Passes value and mask to Module._controlfp71, retrying with _controlfp70 when its DLL cannot be
 * loaded.
 */
using System;

namespace GlueW32
{
public class FpControl {
	public static uint Set(uint value, uint mask) {
		uint e;
		try {
			e = Module._controlfp71(value, mask);
		} catch(DllNotFoundException) {
			e = Module._controlfp70(value, mask);
		}
		return e;
	}

	public static uint Reset() {
		// Goes through Set, so the same DLL fallback applies.
		return Set(0x0009001F, 0x000FFFFF);
	}
};
}//namespace
