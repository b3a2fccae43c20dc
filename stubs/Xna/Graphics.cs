/*
 * Stand-in for XNA's graphics: GraphicsDevice, textures, render targets, SpriteBatch, SpriteFont
 * and Effect, drawn with GDI+ (System.Drawing). A render target is a bitmap; the back buffer is
 * one too and is painted on the device window at Present. No shader is run: an Effect only keeps
 * the parameters its .fx file declares, and a batch begun with one draws textures as they are.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Gdi = System.Drawing;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SpriteEffects { None = 0, FlipHorizontally = 1 }
    public enum SurfaceFormat { Color }
    public enum DepthFormat { None, Depth24 }
    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2 }

    public class SamplerState
    {
        public static readonly SamplerState LinearWrap = new SamplerState();
        public static readonly SamplerState LinearClamp = new SamplerState();
    }

    public class BlendState
    {
        public static readonly BlendState Opaque = new BlendState();
    }

    public class DepthStencilState { }
    public class RasterizerState { }

    /// <summary>The device's numbered sampler and texture slots; shaders would read them.</summary>
    public class DeviceSlots<T>
    {
        private readonly T[] slots = new T[16];

        public T this[int index]
        {
            get { return slots[index]; }
            set { slots[index] = value; }
        }
    }

    public class PresentationParameters
    {
        public IntPtr DeviceWindowHandle { get; set; }
        public int BackBufferWidth { get; internal set; }
        public int BackBufferHeight { get; internal set; }
        public SurfaceFormat BackBufferFormat { get { return SurfaceFormat.Color; } }
    }

    public struct DisplayMode
    {
        public int Width { get { return Screen.PrimaryScreen.Bounds.Width; } }
        public int Height { get { return Screen.PrimaryScreen.Bounds.Height; } }
        public SurfaceFormat Format { get { return SurfaceFormat.Color; } }
    }

    public struct Viewport
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public class GraphicsDevice
    {
        private RenderTarget2D backBuffer;
        private RenderTarget2D renderTarget;

        internal GraphicsDevice(PresentationParameters parameters)
        {
            PresentationParameters = parameters;
            SamplerStates = new DeviceSlots<SamplerState>();
            Textures = new DeviceSlots<Texture2D>();
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public DisplayMode DisplayMode { get { return new DisplayMode(); } }
        public DeviceSlots<SamplerState> SamplerStates { get; private set; }
        public DeviceSlots<Texture2D> Textures { get; private set; }

        public Viewport Viewport
        {
            get { return new Viewport { Width = Target.Width, Height = Target.Height }; }
        }

        /// <summary>The render target, or the back buffer when none is set.</summary>
        internal RenderTarget2D Target { get { return renderTarget ?? backBuffer; } }

        internal void ResetBackBuffer(int width, int height)
        {
            backBuffer = new RenderTarget2D(this, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
        }

        public void SetRenderTarget(RenderTarget2D target)
        {
            renderTarget = target;
        }

        public void Clear(Color color)
        {
            Target.Canvas.CompositingMode = CompositingMode.SourceCopy;
            Target.Canvas.ResetTransform();
            Target.Canvas.Clear(SpriteBatch.ToGdi(color, Gdi.Color.White));
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
            // Only the colour target is cleared here, whatever the options say, and depth and
            // stencil are ignored; in XNA the options choose which buffers are cleared, so the
            // colour changes only when ClearOptions.Target is set.
            Clear(color);
        }

        internal void Present()
        {
            Control window = Control.FromHandle(PresentationParameters.DeviceWindowHandle);
            if (window == null || !window.Visible)
                return;
            using (Gdi.Graphics g = window.CreateGraphics())
                g.DrawImageUnscaled(backBuffer.bitmap, 0, 0);
        }
    }

    public class Texture2D : IDisposable
    {
        internal Gdi.Bitmap bitmap;
        private Gdi.Graphics canvas;
        /// <summary>The one colour of a texture whose pixels are all alike; it is drawn as a fill.</summary>
        internal Gdi.Color? solid;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            bitmap = new Gdi.Bitmap(width, height, PixelFormat.Format32bppArgb);
        }

        /// <summary>
        /// mipMap and format are ignored: the texture is always a single 32-bit ARGB bitmap with no
        /// mip levels, where XNA builds a mip chain when mipMap is true.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
            : this(graphicsDevice, width, height)
        {
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int Width { get { return bitmap.Width; } }
        public int Height { get { return bitmap.Height; } }

        internal Gdi.Graphics Canvas
        {
            get
            {
                if (canvas == null)
                {
                    canvas = Gdi.Graphics.FromImage(bitmap);
                    canvas.InterpolationMode = InterpolationMode.NearestNeighbor;
                    canvas.PixelOffsetMode = PixelOffsetMode.Half;
                }
                return canvas;
            }
        }

        public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
        {
            Texture2D texture = new Texture2D(graphicsDevice, 1, 1);
            using (Gdi.Image image = Gdi.Image.FromStream(stream))
                texture.bitmap = new Gdi.Bitmap(image);
            texture.FindSolidColor();
            return texture;
        }

        public void SetData<T>(T[] data) where T : struct
        {
            // Only Color arrays are accepted, and any other element type fails this cast with
            // InvalidCastException. The length is not checked either: XNA throws when the data
            // does not match the texture's size, while here a short array leaves the remaining
            // pixels as they were and a long one fails at SetPixel once it passes the last row.
            Color[] colors = (Color[])(object)data;
            for (int i = 0; i < colors.Length; i++)
                bitmap.SetPixel(i % Width, i / Width, SpriteBatch.ToGdi(colors[i], Gdi.Color.White));
            FindSolidColor();
        }

        private void FindSolidColor()
        {
            BitmapData data = bitmap.LockBits(new Gdi.Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[Width * Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            bitmap.UnlockBits(data);
            solid = Array.TrueForAll(pixels, p => p == pixels[0]) ? Gdi.Color.FromArgb(pixels[0]) : (Gdi.Color?)null;
        }

        public void Dispose()
        {
            if (canvas != null)
                canvas.Dispose();
            bitmap.Dispose();
        }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format, DepthFormat depthFormat)
            : base(graphicsDevice, width, height)
        {
        }
    }

    public class SpriteBatch : IDisposable
    {
        private readonly GraphicsDevice device;
        private Matrix transform;
        private bool opaque;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        public void Begin()
        {
            Begin(SpriteSortMode.Deferred, null, null, null, null, null, Matrix.Identity);
        }

        public void Begin(SpriteSortMode sortMode, BlendState blendState)
        {
            Begin(sortMode, blendState, null, null, null, null, Matrix.Identity);
        }

        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect)
        {
            Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, effect, Matrix.Identity);
        }

        /// <summary>
        /// Sprites are drawn at once, in call order, which is what both sort modes give here.
        /// </summary>
        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect, Matrix transformMatrix)
        {
            transform = transformMatrix;
            opaque = blendState == BlendState.Opaque;
        }

        /// <summary>
        /// No Begin/End pairing is tracked. XNA throws when Draw or End comes without Begin, or
        /// when Begin comes twice; here Draw works at any time with the settings of the last Begin.
        /// Before the first Begin, transform is the default all-zero matrix, so Prepare finds no
        /// area and nothing is drawn.
        /// </summary>
        public void End() { }

        /// <summary>A batch holds nothing of its own to release.</summary>
        public void Dispose() { }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            Draw(texture, position, null, color, 0, Vector2.Zero, new Vector2(1), SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Rectangle destination, Color color)
        {
            Draw(texture, new Vector2(destination.X, destination.Y), null, color, 0, Vector2.Zero,
                new Vector2((float)destination.Width / texture.Width, (float)destination.Height / texture.Height), SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, position, source, color, rotation, origin, new Vector2(scale), effects, layerDepth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Rectangle src = source ?? new Rectangle(0, 0, texture.Width, texture.Height);
            bool flipX = effects == SpriteEffects.FlipHorizontally;
            Matrix flip = Matrix.CreateScale(flipX ? -1 : 1, 1, 1) * Matrix.CreateTranslation(flipX ? src.Width : 0, 0, 0);
            Gdi.Graphics g = Prepare(flip * Matrix.CreateTranslation(-origin.X, -origin.Y, 0) * Matrix.CreateScale(scale.X, scale.Y, 1) *
                Matrix.CreateRotationZ(rotation) * Matrix.CreateTranslation(position.X, position.Y, 0));
            if (g == null)
                return;
            if (texture.solid.HasValue)
            {
                using (Gdi.Brush brush = new Gdi.SolidBrush(ToGdi(color, texture.solid.Value)))
                    g.FillRectangle(brush, 0, 0, src.Width, src.Height);
                return;
            }
            using (ImageAttributes tint = new ImageAttributes())
            {
                Gdi.Color c = ToGdi(color, Gdi.Color.White);
                tint.SetColorMatrix(new ColorMatrix { Matrix00 = c.R / 255f, Matrix11 = c.G / 255f, Matrix22 = c.B / 255f, Matrix33 = c.A / 255f });
                g.DrawImage(texture.bitmap, new Gdi.Rectangle(0, 0, src.Width, src.Height), src.X, src.Y, src.Width, src.Height, Gdi.GraphicsUnit.Pixel,
                    color == Color.White ? null : tint);
            }
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            Gdi.Graphics g = Prepare(Matrix.CreateTranslation(position.X, position.Y, 0));
            if (g == null)
                return;
            using (Gdi.Brush brush = new Gdi.SolidBrush(ToGdi(color, Gdi.Color.White)))
                g.DrawString(text, font.font, brush, 0, 0, Gdi.StringFormat.GenericTypographic);
        }

        /// <summary>
        /// Sets the canvas up for one sprite, or gives null where the sprite has no area.
        /// </summary>
        private Gdi.Graphics Prepare(Matrix local)
        {
            Matrix m = local * transform;
            if (m.M11 * m.M22 - m.M12 * m.M21 == 0)
                return null;
            Gdi.Graphics g = device.Target.Canvas;
            g.Transform = new System.Drawing.Drawing2D.Matrix(m.M11, m.M12, m.M21, m.M22, m.M41, m.M42);
            g.CompositingMode = opaque ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
            return g;
        }

        /// <summary>
        /// Tints a GDI colour by an XNA colour. XNA colours are premultiplied by their alpha, GDI's
        /// are not, so the tint's colour channels are divided by its alpha.
        /// </summary>
        internal static Gdi.Color ToGdi(Color tint, Gdi.Color c)
        {
            if (tint.A == 0)
                return Gdi.Color.Transparent;
            Func<int, int, int> channel = (value, t) => Math.Min(255, value * t / tint.A);
            return Gdi.Color.FromArgb(c.A * tint.A / 255, channel(c.R, tint.R), channel(c.G, tint.G), channel(c.B, tint.B));
        }
    }

    /// <summary>A font read from XNA's .spritefont description (FontName, Size, Spacing).</summary>
    public class SpriteFont
    {
        private static readonly Gdi.Graphics measure = Gdi.Graphics.FromImage(new Gdi.Bitmap(1, 1));
        internal readonly Gdi.Font font;

        internal SpriteFont(XDocument description)
        {
            XElement root = description.Root.Element("Asset") ?? description.Root;
            font = new Gdi.Font((string)root.Element("FontName"), (float)root.Element("Size"), Gdi.GraphicsUnit.Point);
            Spacing = (float?)root.Element("Spacing") ?? 0;
        }

        public float Spacing { get; set; }

        /// <summary>
        /// Spacing is not applied here, neither in this measure nor in DrawString, while XNA adds
        /// it between characters.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            Gdi.SizeF size = measure.MeasureString(text, font, Gdi.PointF.Empty, Gdi.StringFormat.GenericTypographic);
            return new Vector2(size.Width, size.Height);
        }
    }

    /// <summary>An effect's parameters, as its .fx file declares them at the top level.</summary>
    public class Effect
    {
        internal Effect(string source)
        {
            Parameters = new EffectParameterCollection();
            foreach (Match m in Regex.Matches(source, @"^(?:float\d?|int|bool)\s+(\w+)\s*(?:\[(\d+)\])?\s*;", RegexOptions.Multiline))
                Parameters.Add(m.Groups[1].Value, new EffectParameter(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0));
        }

        public EffectParameterCollection Parameters { get; private set; }
    }

    public class EffectParameterCollection : Dictionary<string, EffectParameter>
    {
        public new EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                TryGetValue(name, out parameter);
                return parameter;
            }
        }
    }

    public class EffectParameter
    {
        internal EffectParameter(int elements)
        {
            // Each element slot starts null, unlike XNA, where every element of an array parameter
            // is itself a parameter that can be read and set.
            Elements = new EffectParameter[elements];
        }

        /// <summary>The elements of an array parameter; empty for a single value.</summary>
        public IList<EffectParameter> Elements { get; private set; }
        public object Value { get; private set; }

        /// <summary>
        /// Any object is stored, with no check against the parameter's declared type or size, where
        /// XNA's typed SetValue overloads throw on a mismatch.
        /// </summary>
        public void SetValue(object value)
        {
            Value = value;
        }
    }
}
