/*
 * Stand-in for XNA's ContentManager: Load reads an asset's source file under RootDirectory, once,
 * by the type asked for: a Texture2D from name.png, a SpriteFont from name.spritefont, a
 * SoundEffect from name.wav, a Song from name.mp3, an Effect from name.fx, and a List<string>
 * from the <Item> elements of name.xml. A missing file throws ContentLoadException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        private static readonly Dictionary<Type, string> extensions = new Dictionary<Type, string>
        {
            { typeof(Texture2D), ".png" }, { typeof(SpriteFont), ".spritefont" }, { typeof(SoundEffect), ".wav" },
            { typeof(Song), ".mp3" }, { typeof(Effect), ".fx" }, { typeof(List<string>), ".xml" }
        };
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        internal ContentManager()
        {
            RootDirectory = "";
        }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
                loaded[assetName] = asset = Read(typeof(T), Path.Combine(RootDirectory, assetName));
            return (T)asset;
        }

        private static object Read(Type type, string path)
        {
            string file = path + (extensions.ContainsKey(type) ? extensions[type] : "");
            if (!File.Exists(file))
                throw new ContentLoadException("Error loading \"" + path + "\". File not found.");
            if (type == typeof(Texture2D))
                using (Stream stream = File.OpenRead(file))
                    return Texture2D.FromStream(null, stream);
            if (type == typeof(SpriteFont))
                return new SpriteFont(XDocument.Load(file));
            if (type == typeof(Effect))
                return new Effect(File.ReadAllText(file));
            if (type == typeof(List<string>))
                return XDocument.Load(file).Descendants("Item").Select(item => item.Value).ToList();
            if (type == typeof(SoundEffect))
                return new SoundEffect();
            if (type == typeof(Song))
                return new Song();
            throw new ContentLoadException("Error loading \"" + path + "\". No reader for " + type + ".");
        }
    }
}
