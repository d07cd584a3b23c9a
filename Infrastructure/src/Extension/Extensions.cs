/*
 * Extension helpers that read a boolean flag from an eKey-keyed string dictionary and copy a
 * SecureString into a plain string, falling back to false or an empty string on failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Infrastructure.Enums;

namespace Infrastructure.Extension
{
    public static class Extensions
    {
        static public bool GetValue(this System.Collections.Generic.Dictionary<eKey, string> dict, eKey key)
        {
            try
            {
                string val;
                dict.TryGetValue(key, out val);
                // A missing key or empty text gives false; text that Convert.ToBoolean cannot
                // parse, such as "yes", throws, and the catch also returns false.
                if( string.IsNullOrEmpty(val) )
                    return false;
                return Convert.ToBoolean(val);
            }
            catch 
            {
                return false;
            }             
        }

	static public string ToUnsecureString(this SecureString source)
	{
		if (source != null)
		{
			IntPtr value = IntPtr.Zero;
			try
			{
				value = Marshal.SecureStringToGlobalAllocUnicode(source);
				return Marshal.PtrToStringUni(value);
			}
			catch (Exception)
			{
				//Ignore Exception
				return string.Empty;
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(value);
			}
		}

		return string.Empty;
	}
    }
}
