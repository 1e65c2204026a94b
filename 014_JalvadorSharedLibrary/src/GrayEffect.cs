/*
 * Renders the attached element through a second pixel shader. The element is sampled as Input
 * (sampler 0), and Opacity, default 1.0, is passed in constant register 0. The shader resource is
 * loaded once, frozen in the static constructor and shared by every instance.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Jalvador.SharedLibrary
{
	public class GrayEffect : ShaderEffect
	{
		public static readonly DependencyProperty InputProperty =
			RegisterPixelShaderSamplerProperty("Input", typeof(GrayEffect), 0);
		public static readonly DependencyProperty OpacityProperty =
	DependencyProperty.Register("Opacity", typeof(double), typeof(GrayEffect),
		new UIPropertyMetadata(1.0, PixelShaderConstantCallback(0)));

		private static readonly PixelShader _pixelShader = new PixelShader() { UriSource = new Uri("/JalvadorSharedLibrary;component/ShaderEffects/GrayEffect.ps", UriKind.Relative) };

		static GrayEffect()
		{
			_pixelShader.Freeze();
		}

		public Brush Input
		{
			get
			{
				return (Brush)GetValue(InputProperty);
			}
			set
			{
				SetValue(InputProperty, value);
			}
		}
		public double Opacity
		{
			get
			{
				return (double)GetValue(OpacityProperty);
			}
			set
			{
				SetValue(OpacityProperty, value);
			}
		}
		public GrayEffect() : base()
		{
			PixelShader = _pixelShader;
			// Sends the initial values to the shader, since the registered callbacks run only when
			// a value changes.
			UpdateShaderValue(InputProperty);
            UpdateShaderValue(OpacityProperty);
		}
	}
}
