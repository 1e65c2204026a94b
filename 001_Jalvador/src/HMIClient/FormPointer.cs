using System;

// Strongly typed delegate signatures to call into the UI thread

namespace Jalvador.HMIClient {
	/// <summary>
	/// Each delegate fixes a signature so calls can be marshalled onto the UI thread.
	/// </summary>
	public delegate void FormDelegate();
	public delegate void FormStringDelegate(String z_Input);
	/// <summary>
	/// The uint and int variants differ in the sign of the second argument, so pick the one
	/// matching the target.
	/// </summary>
	public delegate void FormStringUIntDelegate(String z_Input,uint z_Input2);
	public delegate void FormIntDelegate(uint z_Input2);
	public delegate void FormStringIntDelegate(String z_Input,int z_Input2);
}
