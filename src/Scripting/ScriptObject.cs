using System;
using Fenestro.Entities;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;


namespace Fenestro.Scripting
{
    public class ScriptObject
    {
        protected Entity thisEntity;

        public void Init(Entity e)
        {
            thisEntity = e;
            try
            {
                Init();
            }
            catch (Exception exc)
            {
                Console.WriteLine("ERROR WITH SCRIPTING INIT");
                Console.WriteLine(exc.Message);
            }
        }
        public virtual void Init()
        {
        }
        public virtual void Update(float dt)
        {
        }
        public virtual void onTrigger()
        {
        }
        public virtual void onUnTrigger()
        {
        }
        public virtual void onLoad()
        { 
        }
        public virtual bool onCollide()
        {
            return true;
        }
        public virtual bool onCollide(Fixture f1, Fixture f2)
        {
            onCollide();
            return true;
        }
        public virtual void onSeparate()
        {
        }
        public virtual void onSeparate(Fixture f1, Fixture f2)
        {
            onSeparate();
        }

        public static string definitions = @"
                    #pragma warning disable 1633 // disable unrecognized pragma directive warning
                    #pragma reference ""System.Windows.Forms.dll""
                    #pragma reference ""Microsoft.Xna.Framework.dll""
                    #pragma reference ""FarseerPhysicsXNA.dll""
                    #pragma reference """ + System.Reflection.Assembly.GetExecutingAssembly().Location + @"""

                    using System.Windows.Forms;
                    using Fenestro.Entities;
                    using Fenestro.Scripting;
                    using FarseerPhysics.Dynamics;
                    using FarseerPhysics.Factories;
                    using Microsoft.Xna.Framework;
                    using Fenestro;
                    using Fenestro.Levels;
                    using Fenestro.Entities.Particle_System;
                    using Fenestro.ParallaxBackgrounds;
                    using System.Diagnostics;
                    using System;

                    public class MainEntry {
                        public static void Main(String[] args){
                        }
                    }
                    public class Script : ScriptObject
                    {
                ";
        public static string end = "}";
    }
}
