/*
 * A string dictionary of request parameters that reads missing keys as empty or zero and can
 * render itself as a query string or as a multipart form body.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;



namespace Mylib
{
public class Param : Dictionary<string, string> {
	public Param() {
	}
	
	/// <summary>
	/// Value and val behave the same way: a missing key gives the empty string instead of throwing.
	/// </summary>
	public string Value(string key) {
		return (Keys.Contains(key)?this[key]:"");
	}
	
	public string val(string key) {
		return (Keys.Contains(key)?this[key]:"");
	}
	
	/// <summary>
	/// A missing key gives 0; a present value is converted with atoi.
	/// </summary>
	public int ival(string key) {
		return (Keys.Contains(key)?(int)FenneRo.clib.atoi(this[key]):0);
	}
	
	/// <summary>
	/// Keys and values are joined as they are, in dictionary enumeration order, so {a=1, b=2}
	/// becomes "?a=1&amp;b=2". An empty dictionary gives "" with no "?".
	/// </summary>
	public string AsGet() {
		if (Keys.Count == 0) {
			return "";
		} else {
			List<string> parts = new List<string>();
			foreach (string key in Keys) {
				parts.Add(string.Format("{0}={1}", key, this[key]));
			}
			return "?" + string.Join("&", parts.ToArray());
		}
	}

	public string AsPost() {
		string boundary = "-----------------------------28947758029299";
		byte[] multiPartFormData = WebHelpers.GetMultipartFormData(this, boundary);
		return Encoding.UTF8.GetString(multiPartFormData);
	}

    /// <summary>
    /// Removing the key first lets Set overwrite an existing entry, since Dictionary.Add throws on
    /// a duplicate key.
    /// </summary>
    public void Set(string key, string val) {
        if (Keys.Contains(key)) {
            Remove(key);
        }
        Add(key, val);
    }
}
}
