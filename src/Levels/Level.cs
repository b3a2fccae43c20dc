/*
 * Holds one level's entities, parallax backgrounds, current world instance and music settings, and
 * is itself the root object that levels are saved to and loaded from as XML. Entities added or
 * deleted during a frame are queued in toAdd and toDelete and only applied at the end of update,
 * so the entity list never changes while it is being iterated. The current instance decides which
 * physics bodies are enabled, which entities update and draw, and which track the SoundManager
 * plays; a swap is requested through switchToInstance and applied at the start of the next update.
 * A static list of named boolean flags is shared by all levels and rewritten to gamestate.xml on
 * every change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Fenestro.Entities;
using FarseerPhysics.Dynamics;
using System.Xml.Serialization;
using FarseerPhysics.Factories;
using Fenestro.ParallaxBackgrounds;
using NAudio.Wave;
namespace Fenestro.Levels
{
    /// <summary>
    /// Each XmlInclude lets XmlSerializer recognise that Entity subclass when it reads or writes
    /// the entities list, which is typed only as List&lt;Entity&gt;.
    /// </summary>
    [XmlInclude(typeof(LeverEntity))]
    [XmlInclude(typeof(CameraControlEntity))]
    [XmlInclude(typeof(Fenestro.Entities.Particle_System.ParticleSystem))]
    [XmlInclude(typeof(PhysicsEntity))]
    [XmlInclude(typeof(DoorEntity))]
    [XmlInclude(typeof(PushButtonEntity))]
    [XmlInclude(typeof(LadderEntity))]
    [XmlInclude(typeof(EntitySpawner))]
    [XmlInclude(typeof(NarrativeEntity))]
    [XmlInclude(typeof(LeverEntity))]
    [XmlInclude(typeof(CarryEntity))]
    public class Level{
        /// <summary>
        /// Order here is both update order and draw order; newly added entities are inserted at the
        /// front.
        /// </summary>
        public List<Entity> entities{get;set;}
        public List<ParallaxBackground> backgrounds { get; set; }
        /// <summary>
        /// The pending queues are private, so XmlSerializer skips them and a saved level never
        /// holds half-applied additions or deletions.
        /// </summary>
        private List<Entity> toDelete;
        private List<Entity> toAdd;

        /// <summary>
        /// Static members are not written by XmlSerializer, so the flags live outside the level
        /// file and are saved separately to gamestate.xml.
        /// </summary>
        public static List<Global> globals = new List<Global>();
        private static readonly string gameStateFile = "gamestate.xml";

        /// <summary>
        /// drawBackground uses this value as an index into backgrounds, so it must stay within that
        /// list's range.
        /// </summary>
        public int currentInstance { get; set; }    //0 = past, 1 = present, 2 = transcendental
        /// <summary>
        /// -1 means no switch is pending; update applies the value and then resets it to -1.
        /// </summary>
        public int switchToInstance { get; set; }   //set != -1 for switch next frame
        public Vector2 startPosition{get;set;}
        public String presentMusic { get; set; }
        public String pastMusic { get; set; }
        public float presentMusicVolume { get; set; }
        public float pastMusicVolume { get; set; }
        public String ambientPresentLoop { get; set; }
        public String ambientPastLoop { get; set; }

        //XML Serialization variables
        public String filename;

        /// <summary>
        /// XmlSerializer uses this constructor, so these are the defaults that remain wherever the
        /// XML leaves a value out.
        /// </summary>
        public Level()
        {
            entities = new List<Entity>();
            toDelete = new List<Entity>();
            toAdd = new List<Entity>();
            switchToInstance = -1;
            backgrounds = new List<ParallaxBackground>();
            presentMusicVolume = 1.0f;
            pastMusicVolume = 1.0f;
        }

        /// <summary>
        /// Inserting at index 0 and later calling InsertRange(0, toAdd) puts the newest addition
        /// first: adding A and then B gives toAdd [B, A] and entities [B, A, ...existing]. The body
        /// is enabled or disabled at once, matched against the instance current at the time of the
        /// call.
        /// </summary>
        public void addEntity(Entity e){
            toAdd.Insert(0,e);
            if (e is PhysicsEntity)
            {
                if (e.worldInstance == currentInstance || e.transcedentalFlag)
                    ((PhysicsEntity)e).setEnabled(true);
                else
                    ((PhysicsEntity)e).setEnabled(false);
            }
        }


        //for scripting
        public Entity getEntity(String name)
        {

            // Returns the first entity whose objectName matches, or null if none does; entities
            // still waiting in toAdd are not searched, so an entity added this frame is found only
            // after the next update.
            foreach (Entity e in entities)
            {
                if (e.objectName != null && e.objectName.Equals(name))
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// onDestroy runs on every call, even for an entity that is already queued, but the entity
        /// is queued only once; removal from the physics world and from the list waits until
        /// update.
        /// </summary>
        public void deleteEntity(Entity e){
            if (e is PhysicsEntity)
                ((PhysicsEntity)e).onDestroy();
            if (!toDelete.Contains(e))
                toDelete.Add(e);
        }


        /// <summary>
        /// Any instance other than past (present or transcendental) swaps to past, and past swaps
        /// to present; the change takes effect on the next update.
        /// </summary>
        public void swapInstance()
        {
            switchToInstance = (currentInstance != 0) ? 0 : 1;
        }

        /// <summary>
        /// Takes effect immediately: every physics entity in the chosen instance, or marked
        /// transcendental, gets its body enabled and all others are disabled before the sound
        /// manager switches tracks.
        /// </summary>
        public void setInstance(int instance)
        {
            currentInstance = instance;
            foreach (Entity e in entities)
            {
                if (e is PhysicsEntity)
                {
                    if (e.worldInstance == currentInstance || e.transcedentalFlag)
                        ((PhysicsEntity)e).setEnabled(true);
                    else
                        ((PhysicsEntity)e).setEnabled(false);
                }
            }
            SoundManager.setInstance(currentInstance);
        }

        public int getInstance()
        {
            return currentInstance;
        }

        public void load()
        {

        }

        /// <summary>
        /// Entities load before backgrounds; music is started only when startMusic is set, after
        /// empty track paths have been filled with defaults.
        /// </summary>
        public void loadContent(Microsoft.Xna.Framework.Content.ContentManager content, GraphicsDevice g, bool startMusic)
        {
            
            foreach (Entity e in entities)
                e.loadContent(content, g);
            foreach (ParallaxBackground bg in backgrounds)
                bg.loadContent(content, g);

            if (startMusic)
            {
                //Presetting NaN to current level-set music for prior games
                if (presentMusic == null || presentMusic == "")
                {
                    // Levels saved without music paths get the default tracks here, and the
                    // default is written back into the level object.
                    presentMusic = "Music/1presentNew.mp3";
                }
                if (pastMusic == null || pastMusic == "")
                {
                    pastMusic = "Music/1pastNew.mp3";
                }
                if (presentMusic != null && pastMusic != null && presentMusic != "" && pastMusic != "")
                {
                    SoundManager.setAmbientTracks(this.ambientPresentLoop, this.ambientPastLoop);
                    SoundManager.setWorldTracks(presentMusic, pastMusic, true);
                    SoundManager.setInstance(currentInstance);
                    SoundManager.SetMusicVolume(1.0f);
                }
            }
        }


        /// <summary>
        /// Index 0 is the first background passed to setBackground and index 1 the second.
        /// </summary>
        public void drawBackground(SpriteBatch b)
        {
            //Setting the background to the current world
            backgrounds[currentInstance].draw(b);

        }

        /// <summary>
        /// Renders only glowing transcendental entities into renderTarget. Clearing to transparent
        /// leaves every other pixel empty, so the target can be composited over the scene. This
        /// uses the camera transform without the letterbox matrix, and restores the back buffer at
        /// the end.
        /// </summary>
        public void drawTranscendent(SpriteBatch b, RenderTarget2D renderTarget)
        {
            GraphicsDevice device = WorldControl.game.graphics.GraphicsDevice;
            device.SetRenderTarget(renderTarget);
            device.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Transparent, 1.0f, 0);

            //Allow us to draw entities/sprites
            b.Begin(SpriteSortMode.Immediate, null, null, null, null, null, WorldControl.game.camera.getTransformation(device));

                //Draw entity onto renderTarget
                foreach (Entity e in entities)
                {
                    if (e.transcedentalFlag && !e.noGlow)
                        e.draw(b);
                }
            b.End();

            device.SetRenderTarget(null);

        }

        /// <summary>
        /// Immediate sort mode draws in call order, so entities later in the list are painted over
        /// earlier ones, and newly added entities, which sit at the front, appear underneath.
        /// </summary>
        public void draw(SpriteBatch b)
        {
            GraphicsDevice device = WorldControl.game.graphics.GraphicsDevice;
            b.Begin(SpriteSortMode.Immediate, null, null, null, null, null, WorldControl.game.camera.getTransformation(device) * WorldControl.game.letterBoxMatrix);
            foreach (Entity e in entities)
            {
                if (e.worldInstance == currentInstance || e.transcedentalFlag)
                {
                    e.draw(b);
                }
            }
            b.End();

            b.Begin(SpriteSortMode.Immediate, null, null, null, null, null, WorldControl.game.letterBoxMatrix);

            b.End();

        }

        /// <summary>
        /// Draws without calling Begin or End, so the caller must already have begun the batch; the
        /// instance is chosen by the argument rather than by currentInstance.
        /// </summary>
        public void drawInstance(SpriteBatch b, int instance){
            foreach (Entity e in entities)
            {
                if (e.worldInstance == instance || e.transcedentalFlag)
                {
                    e.draw(b);
                }
            }
        }

        /// <summary>
        /// Replaces the whole list, so any backgrounds loaded before this call are dropped.
        /// </summary>
        public void setBackground(ParallaxBackground bg0, ParallaxBackground bg1)
        {
            backgrounds = new List<ParallaxBackground>();
            this.backgrounds.Add(bg0);
            this.backgrounds.Add(bg1);
        }

        /// <summary>
        /// The pending switch is applied first so the whole frame runs in the new instance.
        /// Entities in the other instance neither update nor run scripts. Additions are merged
        /// before deletions, so an entity added and deleted in the same frame is added and then
        /// removed at once.
        /// </summary>
        public void update(float dt){
            if(switchToInstance != -1){
                setInstance(switchToInstance); 
                switchToInstance = -1;
            }
            foreach (Entity e in entities){
                if (e.worldInstance == currentInstance || e.transcedentalFlag)
                {
                    e.update(dt);
                    e.scriptUpdate(dt);
                }
                // This check runs whatever the instance, so a finished one-time particle system is
                // removed even while its instance is not shown.
                if (e is Fenestro.Entities.Particle_System.ParticleSystem && ((Fenestro.Entities.Particle_System.ParticleSystem)e).canBeDestroyed())
                {
                        deleteEntity(e);
                }
            }
            entities.InsertRange(0, toAdd);
            toAdd.Clear();
            
            //safely delete entities
            foreach(Entity e in toDelete){
                // Removing the body from the physics world before dropping the entity keeps the
                // world free of bodies for entities that no longer exist.
                if(e is PhysicsEntity){
                        ((PhysicsEntity)e).removeFromWorld();
                }
                entities.Remove(e);
            }
            toDelete.Clear();
        }

        /// <summary>
        /// Only public members are written; the pending queues and the static flags are left out.
        /// </summary>
        public static void serializeToXML(Level level, String filename){
            XmlSerializer serializer = new XmlSerializer(typeof(Level));
            using (TextWriter textWriter = new StreamWriter(filename))
                serializer.Serialize(textWriter, level);
        }

        /// <summary>
        /// filename is set after deserializing, so it always holds the path actually read, whatever
        /// the file stored; entities still need deserializeAllEntities to rebuild their world
        /// state.
        /// </summary>
        public static Level deserializeFromXML(String filename){
            XmlSerializer serializer = new XmlSerializer(typeof(Level));
            using (TextReader textReader = new StreamReader(filename))
            {
                Level l = (Level) serializer.Deserialize(textReader);
                l.filename = filename;
                return l;
            }
        }

        /// <summary>
        /// Spawned entities are queued for deletion yet still deserialized in this pass, and are
        /// removed on the next update. Scripts are initialised in a second loop so every entity has
        /// been rebuilt before any Init runs, which lets a script find other entities through
        /// getEntity.
        /// </summary>
        public void deserializeAllEntities(World w){
            foreach(Entity e in entities){
                if (e.isSpawned)
                {
                    deleteEntity(e);
                }
                e.deSerialize(w);
                if (e is PhysicsEntity)
                {
                    if (e.worldInstance == currentInstance || e.transcedentalFlag)
                        ((PhysicsEntity)e).setEnabled(true);
                    else
                        ((PhysicsEntity)e).setEnabled(false);
                }
            }
            foreach (Entity e in entities){
                if(e.getScriptObject() != null)
                    e.getScriptObject().Init(e);
            }
        }

        /// <summary>
        /// The path is relative, so the file is written to the process's current directory.
        /// </summary>
        public static void serializeGameState()
        {
            serializeGlobalsToXML(gameStateFile);
            
        }

        /// <summary>
        /// If there is no state file it returns false and leaves globals as it is.
        /// </summary>
        public static bool deserializeGameState()
        {
            if (!File.Exists(gameStateFile))
            {
                return false;
            }
            deserializeGlobalsFromXML(gameStateFile);

            return true;
        }

        /// <summary>
        /// Replaces the whole static list with the file's contents rather than merging.
        /// </summary>
        private static void deserializeGlobalsFromXML(String filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<Global>));
            using (TextReader textReader = new StreamReader(filename))
                globals = (List<Global>) serializer.Deserialize(textReader);
        }

        /// <summary>
        /// Only IOException is swallowed; other exceptions from the serializer reach the caller.
        /// </summary>
        private static void serializeGlobalsToXML(String filename)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<Global>));
                using (TextWriter textWriter = new StreamWriter(filename))
                    serializer.Serialize(textWriter, globals);
            }
            catch(IOException){
                //Already serializing at time of shutdown
                ;
            }

        }

        /// <summary>
        /// The public fields and the empty constructor are what XmlSerializer needs to read and
        /// write each flag.
        /// </summary>
        public class Global
        {
            public String varName;
            public bool value;

            public Global(){
                ;
            }

            public Global(String varName, bool value)
            {
                this.varName = varName;
                this.value = value;
            }
        }


        /// <summary>
        /// A null or empty name does nothing; an unknown name is added as false, and every change
        /// is written to disk at once.
        /// </summary>
        public void untriggerGlobal(String globalTrigger)
        {
            if (globalTrigger != null && globalTrigger != "")
            {
                foreach (Global g in globals)
                {
                    if (g.varName == globalTrigger)
                    {
                        g.value = false;
                        serializeGameState();
                        return;
                    }
                }
                globals.Add(new Global(globalTrigger, false));
                serializeGameState();
            }
        }

        /// <summary>
        /// Mirrors untriggerGlobal with true: it updates the first matching flag, or adds a new
        /// one, and then saves.
        /// </summary>
        public void triggerGlobal(String globalTrigger)
        {
            if (globalTrigger != null && globalTrigger != "")
            {
                foreach (Global g in globals)
                {
                    if (g.varName == globalTrigger)
                    {
                        g.value = true;
                        serializeGameState();
                        return;
                    }
                }
                globals.Add(new Global(globalTrigger, true));
                serializeGameState();
            }
        }

        /// <summary>
        /// Looking up an unknown name records it as false and saves, so the state file ends up
        /// listing every flag ever queried; a null or empty name returns false without writing.
        /// </summary>
        public bool lookupGlobal(String global)
        {
            if (global != null && global != "")
            {
                foreach (Global g in globals)
                {
                    if (g.varName == global)
                        return g.value;
                }
                globals.Add(new Global(global, false));
                serializeGameState();
            }
            return false;
        }

        /// <summary>
        /// Writes an empty list to the file, so a later deserializeGameState loads no flags instead
        /// of returning false.
        /// </summary>
        public static void clearGlobals()
        {
            globals.Clear();
            serializeGameState();
        }

        //Starts any music tied to a level without a state change: used for prelevel
        public void startPlayingMusic()
        {
            //Presetting NaN to current level-set music for prior games
            if (presentMusic == null || presentMusic == "")
            {
                // Uses the same empty-path defaults as loadContent, but loads no content and
                // leaves the music volume as it is.
                presentMusic = "Music/1presentNew.mp3";
            }
            if (pastMusic == null || pastMusic == "")
            {
                pastMusic = "Music/1pastNew.mp3";
            }
            if (presentMusic != null && pastMusic != null && presentMusic != "" && pastMusic != "")
            {
                SoundManager.setAmbientTracks(this.ambientPresentLoop, this.ambientPastLoop);
                SoundManager.setWorldTracks(presentMusic, pastMusic, true);
                SoundManager.setInstance(currentInstance);
            }
        }

    }
}
