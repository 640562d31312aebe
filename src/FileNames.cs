/*
 * Splits a name at its last dot into a stem and a dot-led extension, throwing ApplicationException
 * when the name has no dot.
 */
using System;

namespace CDRipping
{
	class FileNames
	{
		public static string RemoveExtension(string name)
		{
			if (-1 == name.LastIndexOf('.'))
			{
				throw new ApplicationException("Invalid file name");	
			}
			return name.Substring(0,name.LastIndexOf('.'));
		}
		public static string GetExtension(string name)
		{
			if (-1 == name.LastIndexOf('.'))
			{
				throw new ApplicationException("Invalid file name");	
			}
			// For "a.b.wav" this returns ".wav", while RemoveExtension returns "a.b".
			return name.Substring(name.LastIndexOf('.'));
		}
	}
}
