/*
 * Represents a placeable game object that owns a sprite, a transform, editor-visible properties
 * and an optional script compiled at runtime. loadContent builds the sprite and fills in a missing
 * size. update advances spin, scripted movement and sprite animation, and draw skips off-screen
 * objects before drawing the sprite stretched or tiled. After XML loading, deSerialize resolves
 * the target by name and compiles scriptString in memory; scriptUpdate, onTrigger and onUnTrigger
 * then forward to the script object and log any exception it throws. Triggers also raise the
 * entity's named global trigger on the current level, reached through the shared WorldControl.game
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using Fenestro.Scripting;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace Fenestro.Entities
{
    public class Entity : Updateable
    {
        /// <summary>
        /// Not serialized; loadContent replaces it with a sprite loaded from path.
        /// </summary>
        [XmlIgnore]
        public Sprite2D sprite = new Sprite2D();

        protected GraphicsDevice graphics;

        /// <summary>
        /// Built by compileScript and null while there is no script; every script hook checks for
        /// null before calling it.
        /// </summary>
        protected ScriptObject scriptObject;

        [Category("EntityTargeting"), Description("String name for this entity for reference by scripting and triggers.")]
        public string objectName { get; set; }
        [Category("Path"), Description("Path of the 2D sprite.")]
        public string path { get; set; }
        [Category("Position"), Description("Position of the entity.")]
		public virtual Vector2 pos { get; set; }
        [Category("Rotation"), Description("Rotation angle of the entity.")]
		public virtual float rotation { get; set; }
        [Category("World Instance"), Description("World instance of the entity.")]
        public int worldInstance { get; set; }
        [Category("Transcendental Flag"), Description("Boolean flag: Whether this entity transcends to both worlds.")]
        public bool transcedentalFlag { get; set; }
        [Category("Transcendental Flag"), Description("Boolean flag: Whether this entity should draw the transcendant glow.")]
        public bool noGlow { get; set; }
        [Category("Dimensions"), Description("Width of the entity in pixels.")]
        public float width { get; set; }
        [Category("Dimensions"), Description("Height of the entity in pixels.")]
        public float height { get; set; }
        [Category("Layer Depth"), Description("Depth of the XNA sprite drawing layer.")]
        public float layerDepth { get; set; }
        [Category("Color"), Description("Color.")]
        public Color color { get; set; }

        /// <summary>
        /// Target point, speed and mode stored by animateTo and read by animateUpdate for as long
        /// as animating stays true.
        /// </summary>
        private Vector2 animatePosition;
        private float animateScalar;
        private bool animateIsForce;
        private bool animating = false;

        /// <summary>
        /// An enumeration for the different tiling modes.
        /// </summary>
        public enum TilingMode { None, Vertical, Horizontal, Both };
        [Category("Sprite Properties"), Description("Tiling mode used for drawing this entity's sprite.")]
        public TilingMode tilingMode { get; set; }

        [Category("Sprite Properties"), Description("Flipping mode for drawing this entity's sprite.")]
        public SpriteEffects spriteEffects { get; set; }

        [Category("Sprite Properties"), Description("Rate of sprite rotation.")]
        public float spriteRotationRate { get; set; }

        [Category("Sprite Properties"), Description("Sprite rotation in radians.")]
        public float spriteRotation { get; set; }

        [Category("Global Trigger"), Description("Global variable that gets triggered.")]
        public string globalTrigger { get; set; }



        // for animations
        [Category("Sprite Animation"), Description("Width of one frame in this animated sprite (<= 0 means no animations).")]
        public int frameWidth { get; set; }
        [Category("Sprite Animation"), Description("Height of one frame in this animated sprite (<= 0 means no animations).")]
        public int frameHeight { get; set; }
        [Category("Sprite Animation"), Description("Index of animation to play (0 means first animation -- or 'the only one').")]
        public int animation { get; set; }
        [Category("Sprite Animation"), Description("Time for one frame in the animation (in seconds).")]
        public float frameRate { get; set; }
        [Category("Sprite Animation"), Description("Number of animated frames in this animation (< 0 means all of them).")]
        public int numAnimatedFrames { get; set; }

        // for entity targeting
        /// <summary>
        /// Entities can be targeted by objectName. The target entity can be animated to by scripts.
        /// </summary>
        [XmlIgnore]
        public Entity target;
        /// <summary>
        /// Backing field for targetName; deSerialize reads targetName again to resolve target.
        /// </summary>
        protected string p_targetName;
        [Category("EntityTargeting"), Description("The name of the entity to target.")]
        public string targetName { 
            get 
            {
                return p_targetName;
            } 
            set 
            {
                p_targetName = value;
                // The lookup runs at assignment, so the result depends on whether the current
                // level already holds an entity with that name; deSerialize repeats it.
                target = WorldControl.game.CurrentLevel.getEntity(value);
            } 
        }

        public string scriptString { get; set; }

        /// <summary>
        /// Records the type of script so we know which constructor to use
        /// </summary>
        protected Type scriptType;

        public bool isSpawned = false;
        public Vector2 deserializedPos;

        /// <summary>
        /// Not serialized; when set, draw outlines the entity's rectangle after drawing an
        /// on-screen sprite.
        /// </summary>
        [XmlIgnore]
        public bool drawBoundingBoxFlag;

        /// <summary>
        /// Parameterless constructor, as XmlSerializer requires one; it sets an empty name and
        /// script and a white tint, and leaves every other property at its default until
        /// deserialized values are applied.
        /// </summary>
        public Entity()
        {
            objectName = "";
            color = Color.White;
            scriptString = "";
        }

        /// <summary>
        /// Creates an entity in code at a position, with the content path its sprite will load
        /// from; width and height stay 0, so loadContent fills them in from the texture.
        /// </summary>
        public Entity(Vector2 position, String p)
        {
            spriteRotationRate = 0;
            objectName = "";
            color = Color.White;
            this.pos = position;
            this.path = p;
        }

        /// <summary>
        /// Must run before draw, because draw reads the sprite's texture and frame size.
        /// </summary>
        public virtual void loadContent(ContentManager content, GraphicsDevice g)
        {
            graphics = g;
			sprite = new Sprite2D(path, content, g);
            // A width and height of 0 together mean unset, so a 64x48 texture gives a 64x48
            // entity; if only one of them is 0, both are kept as they are.
            if (width == 0 && height == 0)
            {
                width = sprite.getTexture().Width;
                height = sprite.getTexture().Height;
            }
        }

        /// <summary>
        /// Called with dt in seconds. Spin scales with dt (a rate of 2 and a dt of 0.5 add 1
        /// radian), but animateUpdate moves a fixed step per call. Frame size and animation
        /// settings are pushed into the sprite on every call, so edits to frameWidth, animation or
        /// frameRate take effect on the next update, and the sprite is set playing again each time.
        /// </summary>
        public virtual void update(float dt)
        {
            spriteRotation += spriteRotationRate * dt;
            if(animating)
                animateUpdate();
            sprite.setFrameDimensions(frameWidth, frameHeight);
            sprite.playAnimation(animation, frameRate, numAnimatedFrames);
            sprite.update(dt);
        }

        /// <summary>
        /// Runs the script's Update apart from update. Any exception is written to the console and
        /// swallowed, so a failing script does not propagate out to the caller.
        /// </summary>
        public void scriptUpdate(float dt)
        {
            if(scriptObject != null)
            {
                try
                {
                    scriptObject.Update(dt);
                }
                catch(Exception e)
                {
                    Console.WriteLine("Error with " + objectName + " update script");
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Does nothing here; subclasses may override it.
        /// </summary>
        public virtual void destroy()
        {
        }

        /// <summary>
        /// Tests a circle of radius max(width, height)·√2/2. That circle holds the rectangle at any
        /// rotation, so the entity counts as off-screen only once the circle lies wholly past one
        /// screen edge. Example: a 100x60 entity gets a radius of about 70.7 and is off-screen once
        /// its center is more than 70.7 beyond any edge of the GAME_WIDTH by GAME_HEIGHT view
        /// centered on the camera.
        /// </summary>
        public bool spriteOffScreen()
        {
            double sqrt2 = Math.Sqrt(2);
            return (pos.X + Math.Max(width,height)*sqrt2 / 2 < WorldControl.game.camera.pos.X - WorldControl.game.GAME_WIDTH / 2 || 
                    pos.X - Math.Max(width, height) * sqrt2 / 2 > WorldControl.game.camera.pos.X + WorldControl.game.GAME_WIDTH / 2 ||
                    pos.Y + Math.Max(width,height)*sqrt2 / 2 < WorldControl.game.camera.pos.Y - WorldControl.game.GAME_HEIGHT / 2 ||
                    pos.Y - Math.Max(width, height) * sqrt2 / 2 > WorldControl.game.camera.pos.Y + WorldControl.game.GAME_HEIGHT / 2);
        }

		/// <summary>
		/// Same test for any position and size; the parameters hide the entity's own width and
		/// height.
		/// </summary>
		public bool spriteOffScreen(Vector2 position, float width, float height )
		{
			double sqrt2 = Math.Sqrt (2);
			return (position.X + Math.Max (width, height) * sqrt2 / 2 < WorldControl.game.camera.pos.X - WorldControl.game.GAME_WIDTH / 2 || 
				position.X - Math.Max (width, height) * sqrt2 / 2 > WorldControl.game.camera.pos.X + WorldControl.game.GAME_WIDTH / 2 ||
				position.Y + Math.Max (width, height) * sqrt2 / 2 < WorldControl.game.camera.pos.Y - WorldControl.game.GAME_HEIGHT / 2 ||
				position.Y - Math.Max (width, height) * sqrt2 / 2 > WorldControl.game.camera.pos.Y + WorldControl.game.GAME_HEIGHT / 2);
		}

		public virtual void draw(SpriteBatch b)
		{
			if (spriteOffScreen ())
				return;

			// The frame center is the draw origin, so pos is the drawn center and rotation turns
			// the sprite about it; scale stretches one frame to the entity's width and height.
			Vector2 midPoint = new Vector2((float)sprite.width/2, (float)sprite.height/2);
			Vector2 scale = new Vector2 (width / sprite.width, height / sprite.height);

			// Vertical tiling keeps the frame's own height, stretches only its width, and stacks
			// copies along the rotated Y axis.
			if (tilingMode == TilingMode.Vertical)
			{
				int imageDrawn = (int)this.height;
				int tilingDisp = 0;

				Matrix rotMat = Matrix.CreateRotationZ(rotation + spriteRotation);
				Vector2 toMove = Vector2.Transform(new Vector2(0, 1), rotMat);
				toMove.Normalize();

				// Each pass takes one frame height off imageDrawn, so the tile count is the entity
				// height over the frame height, rounded up: 80 over 32 draws 3 tiles, and the last
				// tile reaches past the entity edge.
				while (imageDrawn > 0)
				{
					// Offsets are centered on pos. With a frame height of 32 and an entity height
					// of 96, the subtracted term is (int)(-16 + 48) = 32, so the tiles land at
					// -32, 0 and +32 along the axis.
					Vector2 addPos = toMove*(tilingDisp - ((int)(-sprite.height / 2 + .5f * sprite.height * (height / sprite.height)))); 
					b.Draw(sprite.getTexture(), new Vector2(pos.X + addPos.X, pos.Y + addPos.Y), sprite.getCurrentFrameRectangle(),
						color, rotation + spriteRotation, midPoint, new Vector2(scale.X, 1), spriteEffects, layerDepth);
					imageDrawn -= sprite.height;
					tilingDisp += sprite.height;
				}

			}
			else if (tilingMode == TilingMode.Horizontal)
			{
				// Same scheme along the rotated X axis: the frame width stays unscaled and the
				// height is stretched to the entity's height.
				int imageDrawn = (int)this.width;
				int tilingDisp = 0;

				Matrix rotMat = Matrix.CreateRotationZ(rotation + spriteRotation);
				Vector2 toMove = Vector2.Transform(new Vector2(1, 0), rotMat);
				toMove.Normalize();

				while (imageDrawn > 0)
				{
					Vector2 addPos = toMove * (tilingDisp - ((int)(-sprite.width / 2 + .5f * sprite.width * (width / sprite.width))));
					b.Draw(sprite.getTexture(), new Vector2(pos.X + addPos.X, pos.Y + addPos.Y), sprite.getCurrentFrameRectangle(),
						color, rotation + spriteRotation, midPoint, new Vector2(1, scale.Y), spriteEffects, layerDepth);
					imageDrawn -= sprite.width;
					tilingDisp += sprite.width;
				}
			}
			else if (tilingMode == TilingMode.Both)
			{
				// Both directions tile a grid of unscaled frames. Each outer pass is one row,
				// offset along the rotated Y axis, and the inner loop lays that row's tiles along
				// the rotated X axis; a 96x64 entity with 32x32 frames draws 3 columns by 2 rows.
				int imageDrawnV = (int)this.height;
				int tilingDispV = 0;

				Matrix rotMat = Matrix.CreateRotationZ(rotation + spriteRotation);
				Vector2 toMoveV = Vector2.Transform(new Vector2(0, 1), rotMat);
				toMoveV.Normalize();

				while (imageDrawnV > 0)
				{
					int imageDrawnH = (int)this.width;
					int tilingDispH = 0;

					Matrix rotMat2 = Matrix.CreateRotationZ(rotation + spriteRotation);
					Vector2 toMoveH = Vector2.Transform(new Vector2(1, 0), rotMat2);
					toMoveH.Normalize();

					while (imageDrawnH > 0)
					{
						Vector2 addPosV = toMoveV*(tilingDispV - ((int)(-sprite.height / 2 + .5f * sprite.height * (height / sprite.height))));
						Vector2 addPosH = toMoveH * (tilingDispH - ((int)(-sprite.width / 2 + .5f * sprite.width * (width / sprite.width))));
						b.Draw(sprite.getTexture(), new Vector2(pos.X + addPosV.X + addPosH.X, pos.Y + addPosV.Y + addPosH.Y), sprite.getCurrentFrameRectangle(),
							color, rotation + spriteRotation, midPoint, new Vector2(1, 1), spriteEffects, layerDepth);
						imageDrawnH -= sprite.width;
						tilingDispH += sprite.width;
					}
					imageDrawnV -= sprite.height;
					tilingDispV += sprite.height;
				}

			}
			else 
				b.Draw(sprite.getTexture(), this.pos, sprite.getCurrentFrameRectangle(), color, rotation + spriteRotation, midPoint,
				    scale, spriteEffects, layerDepth);

			// Reached only when the sprite was on screen; an off-screen entity returns early and
			// gets no outline either.
			if (drawBoundingBoxFlag)
				drawBoundingBox (b);
		}

		/// <summary>
		/// Draws the four edges of the width-by-height rectangle centered on pos, with corners
		/// turned by rotation alone, so spriteRotation spin does not turn the outline.
		/// </summary>
		public virtual void drawBoundingBox(SpriteBatch b){
			Matrix rotMat = Matrix.CreateRotationZ(rotation);
			LineBatch.DrawLine(b, Color.Red, pos + Vector2.Transform(new Vector2(-width/2, -height/2), rotMat), pos + Vector2.Transform(new Vector2(-width/2, height/2), rotMat));
			LineBatch.DrawLine(b, Color.Red, pos + Vector2.Transform(new Vector2(width/2, -height/2), rotMat), pos + Vector2.Transform(new Vector2(width/2, height/2), rotMat));
			LineBatch.DrawLine(b, Color.Red, pos + Vector2.Transform(new Vector2(width/2, -height/2), rotMat), pos + Vector2.Transform(new Vector2(-width/2, -height/2), rotMat));
			LineBatch.DrawLine(b, Color.Red, pos + Vector2.Transform(new Vector2(width/2, height/2), rotMat), pos + Vector2.Transform(new Vector2(-width/2, height/2), rotMat));
		}

        /// <summary>
        /// Rebuilds what serialization skips. target is looked up again from targetName, and the
        /// script is compiled only when scriptString is non-empty; the World argument is not read
        /// here.
        /// </summary>
        public virtual void deSerialize(World w)
        {
            target = WorldControl.game.CurrentLevel.getEntity(targetName);
            if (!scriptString.Equals(""))
            {
                compileScript();
            }
        }

        /// <summary>
        /// Only shows a message box and reloads no content, unlike Sprite2D.updateContent.
        /// </summary>
        public void updateContent()
        {
            System.Windows.Forms.MessageBox.Show("Remove updating");
        }

        /// <summary>
        /// Compiles ScriptObject.definitions, scriptString and ScriptObject.end as one source in
        /// memory, creates the class named Script from it and calls Init with this entity. Compile
        /// errors are only printed and leave scriptObject as it was.
        /// </summary>
        public void compileScript()
        {
                  
            string source = ScriptObject.definitions + scriptString + ScriptObject.end;

            CompilerParameters cp = new CompilerParameters();
            cp.GenerateExecutable = true;
            cp.GenerateInMemory = true;
            cp.TreatWarningsAsErrors = false;
            cp.CompilerOptions = "/nowarn:1633";

            StringReader reader = new StringReader(source);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string pattern = "\\s*#pragma\\s+reference\\s+\"(?<path>[^\"]*)\"\\s*";
                Match m = Regex.Match(line, pattern);
                if (m.Success)
                {                   
                    cp.ReferencedAssemblies.Add(m.Groups["path"].Value);
                }
            }
            // Invoke compiler
            Dictionary<string, string> providerOptions = new Dictionary<string, string>
                                                        {
                                                            {"CompilerVersion", "v3.5"}
                                                        };
            CSharpCodeProvider provider = new CSharpCodeProvider(providerOptions);
            CompilerResults cr = provider.CompileAssemblyFromSource(cp, new string[] { source });
            
            
            Console.WriteLine(".... Compiling script .... ");

            // hasErrors ends true when the assembly is to be loaded. It starts true and becomes
            // false when any reported entry is not a warning; every entry is printed along the
            // way.
            bool hasErrors = true;
            if (cr.Errors.HasErrors)
            {
                bool hasWarnings = true;
                foreach (var cv in cr.Errors)
                {
                    if (!((CompilerError)cv).IsWarning)
                        hasWarnings = false;

                    Console.WriteLine(cv);
                }
                if (!hasWarnings)
                {
                    Console.WriteLine("-- Errors Building " + path + " --");
                    hasErrors = false;
                }
                else
                {
                    Console.WriteLine("-- Compiled without errors :: Some Warnings -- ");
                    hasErrors = true;
                }
            }

            if (hasErrors)
            {
                Console.WriteLine("-- Compiled without errors --");

                Assembly compiledAssembly = cr.CompiledAssembly;
                // scriptType ends holding the last type GetTypes returns.
                foreach (Type type in compiledAssembly.GetTypes())
                {
                    scriptType = type;
                }

                // CreateInstance returns null when the assembly has no type named Script; then
                // Init is not called and scriptObject becomes null.
                scriptObject = (ScriptObject) compiledAssembly.CreateInstance("Script");
                if (scriptObject != null)
                {
                    scriptObject.Init(this);
                }
            }
        }

        /// <summary>
        /// Writes the script to a library file for the Xbox build instead of loading it. It returns
        /// false after a message box when objectName is empty or compilation reports anything, and
        /// returns true otherwise.
        /// </summary>
        public bool compileScriptForXbox()
        {
            if (objectName == null || objectName == "")
            {
                MessageBox.Show("Name this object: " + this);
                return false;
            }

            IDictionary<string, string> providerOptions = new Dictionary<string, string>()
            {
                {"CompilerVersion", "v2.0"}
            };
            CSharpCodeProvider pro = new CSharpCodeProvider(providerOptions);

            // Joins the level file name without its extension and objectName, so level
            // "forest.xml" with object "door" gives "forest.door.dll"; the name check above keeps
            // the second part from being blank.
            string fileName = Path.GetFileNameWithoutExtension(WorldControl.game.CurrentLevel.filename) + "." + objectName;
            CompilerParameters parameters = new CompilerParameters();
            parameters.OutputAssembly = "..\\..\\..\\FenestraXboxContent\\Scripts\\" + fileName + ".dll";
            parameters.ReferencedAssemblies.Add(@"C:\Program Files (x86)\Microsoft XNA\XNA Game Studio\v4.0\References\Xbox360\Microsoft.Xna.Framework.dll");
            parameters.ReferencedAssemblies.Add(@"C:\Program Files (x86)\Microsoft XNA\XNA Game Studio\v4.0\References\Xbox360\Microsoft.Xna.Framework.Game.dll");
            parameters.ReferencedAssemblies.Add(@"C:\Program Files (x86)\Microsoft XNA\XNA Game Studio\v4.0\References\Xbox360\System.xml.dll");
            parameters.ReferencedAssemblies.Add(@"..\..\..\Fenestro\Fenestro\bin\Xbox 360\Release\Fenestra.exe");
            parameters.ReferencedAssemblies.Add(@"FarseerPhysicsXNA.dll");
            parameters.WarningLevel = 3;
            // /nostdlib stops the compiler from adding its default mscorlib, so only the listed
            // references are used.
            parameters.CompilerOptions = "/target:library /nostdlib /optimize";
            parameters.GenerateExecutable = false;
            parameters.GenerateInMemory = false;
            parameters.TreatWarningsAsErrors = false;
            // Appended rather than assigned, so the earlier options stay in force.
            parameters.CompilerOptions += " /nowarn:1633";
            
            // Prepends the using directives, an empty MainEntry.Main and the opening of class
            // Script : ScriptObject; scriptString and ScriptObject.end follow that opening brace.
            String beginningDir = "using Fenestro.Scripting;\n"; 
            beginningDir += "using FarseerPhysics.Dynamics;\n"; 
            beginningDir += "using FarseerPhysics.Factories;\n"; 
            beginningDir += "using Microsoft.Xna.Framework;\n"; 
            beginningDir += "using Fenestro.Levels;\n"; 
            beginningDir += "using Fenestro.Entities;\n"; 
            beginningDir += "using Fenestro.Entities.Particle_System;\n"; 
            beginningDir += "using Fenestro.ParallaxBackgrounds;\n"; 
            beginningDir += "using System.Diagnostics;\n"; 
            beginningDir += "using System;\n"; 
            beginningDir += "\n"; 
            beginningDir += "public class MainEntry {\n"; 
            beginningDir += "	public static void Main(String[] args){\n"; 
            beginningDir += "}\n";
            beginningDir += "}\n";	
            beginningDir += "\n"; 
            beginningDir += "public class Script : ScriptObject\n"; 
            beginningDir += "{\n"; 
            CompilerResults results = pro.CompileAssemblyFromSource(parameters, beginningDir + scriptString + ScriptObject.end);

            StringCollection output = results.Output;
            foreach (String str in output)
                Console.WriteLine(str);

            // Errors includes warnings, so any warning also fails this build.
            if (results.Errors.Count > 0)
            {
                foreach (CompilerError e in results.Errors)
                {
                    Console.WriteLine(e.ErrorNumber + ": " + e.ErrorText);
                }
                MessageBox.Show("Error compiling assembly.");
                return false;
            }

            MessageBox.Show("Script compiled successfully to: " + fileName + ".dll for " +  this);
            return true;
        }

        /// <summary>
        /// Path of a .cs file named after objectName in the Scripts folder under the content root.
        /// </summary>
        public string getPath()
        {
            return LiveUpdater.getRootContentPath() + "\\Scripts\\" + objectName + ".cs";
        }

        /// <summary>
        /// Starts a move toward finalPoint that animateUpdate advances on each update until it
        /// arrives; a later call replaces the current target.
        /// </summary>
        public void animateTo(Vector2 finalPoint, float speed, bool isForce)
        {
            animatePosition = finalPoint;
            animateScalar = speed;
            animateIsForce = isForce;
            animating = true;
        }

        /// <summary>
        /// In force mode on a PhysicsEntity, the body's velocity is driven toward the target in
        /// simulation units, and the move stops with zero velocity within 0.1 units. Otherwise,
        /// including isForce on any other entity, pos steps by speed per call and snaps once closer
        /// than one step: from (0,0) to (10,0) at speed 4 it visits 4, 8, then 10.
        /// </summary>
        public void animateUpdate()
        {
            if (animateIsForce && this is PhysicsEntity)
            {
                Body b = ((PhysicsEntity)this).body;
                Vector2 diff = ConvertUnits.ToSimUnits(animatePosition) - b.Position;
                Vector2 direction = diff/diff.Length();
                if (diff.Length() < .1)
                {
                    animating = false;
                    b.LinearVelocity = Vector2.Zero;
                }
                else
                    b.LinearVelocity = direction * animateScalar;
            }
            else
            {
                Vector2 diff = animatePosition - pos;
                Vector2 direction = diff / diff.Length();
                if (diff.Length() < animateScalar)
                {
                    pos = animatePosition;
                    animating = false;
                }
                else pos = pos + direction*animateScalar;
            }
        }

        /// <summary>
        /// Raises the global untrigger first, then the script's handler; a throwing script is
        /// logged and does not end the call.
        /// </summary>
        public virtual void onUnTrigger()
        {
            onGlobalUnTrigger();
            if (scriptObject != null)
            {
                try
                {
                    scriptObject.onUnTrigger();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error with " + objectName + " Untrigger script \n" + e.Message);
                }
            }

        }

        /// <summary>
        /// Raises the global trigger first, then the script's handler; a throwing script is logged
        /// and does not end the call.
        /// </summary>
        public virtual void onTrigger()
        {
            onGlobalTrigger();
            if (scriptObject != null)
            {
                try
                {
                    scriptObject.onTrigger();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error with " + objectName + " trigger script \n" + e.Message);
                }
            }
        }

        public virtual void onGlobalUnTrigger()
        {
            // Passes globalTrigger to the current level whether or not it was set.
            WorldControl.game.CurrentLevel.untriggerGlobal(globalTrigger);
        }

        public virtual void onGlobalTrigger()
        {
            // Passes globalTrigger to the current level whether or not it was set.
            WorldControl.game.CurrentLevel.triggerGlobal(globalTrigger);
        }

        public ScriptObject getScriptObject()
        {
            return scriptObject;
        }
    }
}
