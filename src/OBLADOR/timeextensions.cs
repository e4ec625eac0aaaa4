/*
 * Adds DateTime extensions: age measures time elapsed up to now, while time ignores its receiver.
 */
using System;

namespace OBLADOR {
public static class timeextensions {

	public static TimeSpan age(this DateTime bog) {
		return DateTime.Now.Subtract(bog); 
	}
	
	public static int time(this DateTime bog) {
		return Lib.time();
	}
}
}
