/*
 * Copies a StringBuilder's current contents into a new char array, returning null for a null
 * builder instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Ganss.Xss;
using Newtonsoft.Json;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Utilities
{
	public static class StringBuilderExtensions
	{
		public static char[] ToArray(this StringBuilder sb)
		{
			if (sb == null)
				return null;
			var chars = new char[sb.Length];
			sb.CopyTo(0, chars, 0, sb.Length);
			return chars;
		}
	}
}
