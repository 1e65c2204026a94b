/*
 * Builds, once per type, a palette of brushes from every Color property of the WPF Colors class,
 * grouped by hue family and sorted dark to light within each group. Each color is reduced to its
 * RGB direction (components divided by the vector length) and placed in the first matching group:
 * one channel above both others by more than 0.25, else one channel below both others by more than
 * 0.25, else gray. Groups are appended as blue, no-green, red, no-red, green, no-blue, then gray.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace Jalvador.SharedLibrary
{
	public class StaticColors
	{
		private static readonly List<SolidColorBrush> _colors = new List<SolidColorBrush>();

		private struct Clr
		{
			public Color _c;
			public float _br;

			public double _rN;
			public double _gN;
			public double _bN;

			public Clr(Color src)
			{
				_c = src;

				var clr = System.Drawing.Color.FromArgb(src.A, src.R, src.G, src.B);
				_br = clr.GetBrightness();

				// Example: (255,0,0) has length 255 and direction (1,0,0); (128,128,128) gives
				// about 0.577 on each channel, so no difference passes 0.25 and it lands in gray.
				// Black has length zero and gets all zeros, also gray.
				var l = Math.Sqrt(_c.R * _c.R + _c.G * _c.G + _c.B * _c.B);
				if (l == 0)
				{
					_rN = _bN = _gN = 0;
				}
				else
				{
					_rN = _c.R / l;
					_gN = _c.G / l;
					_bN = _c.B / l;
				}
			}
		}

		public static List<SolidColorBrush> Colors
		{
			get { return _colors; }
		}

		static StaticColors()
		{
			var r = new List<Clr>();
			var g = new List<Clr>();
			var b = new List<Clr>();
			var gray = new List<Clr>();

			var rn = new List<Clr>();
			var gn = new List<Clr>();
			var bn = new List<Clr>();

			foreach (var pi in typeof(System.Windows.Media.Colors).GetProperties())
			{
				var val = pi.GetValue(null, null);
				if (val is Color)
				{
					var c = (Color)val;
					var clr = new Clr(c);

					if (clr._rN - clr._bN > 0.25 && clr._rN - clr._gN > 0.25)
						r.Add(clr);
					else if (clr._gN - clr._rN > 0.25 && clr._gN - clr._bN > 0.25)
						g.Add(clr);
					else if (clr._bN - clr._rN > 0.25 && clr._bN - clr._gN > 0.25)
						b.Add(clr);
					else if (clr._rN - clr._bN < -0.25 && clr._rN - clr._gN < -0.25)
						rn.Add(clr);
					else if (clr._gN - clr._rN < -0.25 && clr._gN - clr._bN < -0.25)
						gn.Add(clr);
					else if (clr._bN - clr._rN < -0.25 && clr._bN - clr._gN < -0.25)
						bn.Add(clr);
					else
						gray.Add(clr);
				}
			}

			SortByBrightness(r);
			SortByBrightness(g);
			SortByBrightness(b);
			SortByBrightness(gray);

			SortByBrightness(rn);
			SortByBrightness(gn);
			SortByBrightness(bn);

			foreach (var c in b)
				_colors.Add(new SolidColorBrush(c._c));
			foreach (var c in gn)
				_colors.Add(new SolidColorBrush(c._c));

			foreach (var c in r)
				_colors.Add(new SolidColorBrush(c._c));
			foreach (var c in rn)
				_colors.Add(new SolidColorBrush(c._c));

			foreach (var c in g)
				_colors.Add(new SolidColorBrush(c._c));
			foreach (var c in bn)
				_colors.Add(new SolidColorBrush(c._c));
			foreach (var c in gray)
				_colors.Add(new SolidColorBrush(c._c));
		}

		private static void SortByBrightness(List<Clr> sorted)
		{
			// Ascending brightness; List.Sort is unstable, so colors of equal brightness keep no
			// set order.
			sorted.Sort((a, b) => a._br == b._br ? 0 : a._br > b._br ? 1 : -1);
		}
	}
}
