/*
 * WPF effect that draws its input through the compiled pixel shader at "Effect/ColorKeyAlpha.ps".
 * The static constructor loads the shader once, and every instance shares it.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Effects;

namespace ZalnoNia
{
    public class ColorKeyAlphaEffect : ShaderEffect
    {
        /// <summary>
        /// Bound to sampler register 0, so the shader's first sampler receives the Input brush.
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(ColorKeyAlphaEffect), 0);
        static PixelShader pixelShader = new PixelShader();

        static ColorKeyAlphaEffect()
        {
            pixelShader.UriSource = new System.Uri(@"Effect/ColorKeyAlpha.ps", System.UriKind.Relative);
        }
        public ColorKeyAlphaEffect()
        {
            this.PixelShader = pixelShader;
            // Pushes the current Input value to the shader so it starts in sync.
            this.UpdateShaderValue(InputProperty);
        }
        public Brush Input
        {
            get { return (Brush)this.GetValue(InputProperty); }
            set { this.SetValue(InputProperty, value); }
        }
    }
}
