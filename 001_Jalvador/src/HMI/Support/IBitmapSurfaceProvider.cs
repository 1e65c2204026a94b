namespace Jalvador.HMI.Support {
	/// <summary>
	/// Provides to a caller (i.e. a control) a bitmap to render to the screen
	/// if they need one. These are provided to avoid other problems with
	/// resource handling in the compact framework.
	/// </summary>
	public interface IBitmapSurfaceProvider {
		/// <summary>
		/// Helps the provider know how to responsibly manage memory,
		/// should render requests require different access at different times
		/// </summary>
		void SetPossibleMaxSize(int w, int h);

		/// <summary>
		/// Gets a bitmap surface to render to.
		/// </summary>
		/// <returns>
		/// May get null if the provider doesn't have enough memory
		/// </returns>
		GdiBitmap GetBitmap(int w, int h);

		/// <summary>
		/// Call back if you want to make sure something is cleaned up.
		/// </summary>
		void ReturnBitmap(GdiBitmap bmp);
	}
}
