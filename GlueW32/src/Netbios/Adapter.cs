/*
 * Holds per-adapter fields, with LanaNumber exposed read-only, and a comparer that orders adapters
 * by that number in ascending order.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace GlueW32.Netbios
{
	
	
public partial class Adapter
{
        	protected byte _LanaNumber;
        	protected byte _Type;
        	protected PhysicalAddress _PhysicalAddress;

            public int LanaNumber { get {return _LanaNumber;} }
};



public class CompareByLanaNumber : IComparer
{
    public virtual int Compare(Object x, Object y)
    {
    	Adapter ax = x as Adapter;
    	Adapter ay = y as Adapter;
        // Both values come from bytes (0 to 255), so the difference cannot overflow; a null or
        // non-Adapter argument becomes null and throws.
        return ax.LanaNumber - ay.LanaNumber;
    }
}

} // /Netbios
