/*
 * Renders the element it is attached to through a pixel shader. The element is sampled as Input
 * (sampler 0), and Saturation, default 1.0, is passed in constant register 0. One frozen
 * PixelShader, loaded from a component resource, is shared by all instances, and each constructor
 * attaches it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Jalvador.SharedLibrary
{
	public class DesaturateEffect : ShaderEffect
	{
		public static readonly DependencyProperty InputProperty =
			RegisterPixelShaderSamplerProperty("Input", typeof(DesaturateEffect), 0);
		public static readonly DependencyProperty SaturationProperty =
			DependencyProperty.Register("Saturation", typeof(double), typeof(DesaturateEffect),
				new UIPropertyMetadata(1.0, PixelShaderConstantCallback(0)));
		private static readonly PixelShader _pixelShader = new PixelShader() { UriSource = new Uri("/JalvadorSharedLibrary;component/ShaderEffects/DesaturateEffect.ps", UriKind.Relative) };

		static DesaturateEffect()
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

		public double Saturation
		{
			get
			{
				return (double)GetValue(SaturationProperty);
			}
			set
			{
				SetValue(SaturationProperty, value);
			}
		}

		public DesaturateEffect() : base()
		{
			PixelShader = _pixelShader;
			// Pushes the current values, including the 1.0 default, because the constant callback
			// runs only on later changes.
			UpdateShaderValue(InputProperty);
			UpdateShaderValue(SaturationProperty);
		}
	}
}
