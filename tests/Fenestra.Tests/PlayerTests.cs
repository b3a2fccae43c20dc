/*
 * Plays the player's walking, jumping, deaths, ladders, levers, push buttons, carried keys and
 * poison, doors and credits through the real engine. Entity positions are in pixels, while Farseer
 * bodies use sim units, so bare bodies are placed and checked through ConvertUnits.
 * currentInstance shows which world instance is active, 0 or 1 in these tests, and dying or
 * drinking poison switches it. Globals live in the static Level.globals and are written to
 * gamestate.xml. Tests read or delete that file to see when the state is saved.
 */
using System.IO;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Fenestro;
using Fenestro.Entities;
using Fenestro.Levels;
using Microsoft.Xna.Framework;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Fenestra.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void WalksJumpsOnlyFromTheGroundAndLandsWithTheCameraFollowing()
        {
            using (Engine game = Play.Level())
            {
                // Taken after the 100 warm-up frames, when the player is resting on main.xml's
                // ground.
                float groundY = game.player.pos.Y;
                game.Hold(Keys.Right, 30);
                Assert.InRange(game.player.pos.X, 340, 420);
                Assert.InRange(game.camera.pos.X, game.player.pos.X - 5, game.player.pos.X); // set before the physics step
                // A one-frame Space starts a jump. Because Y grows downwards, the loop keeps the
                // smallest Y as the top of the arc.
                game.Hold(Keys.Space, 1);
                float top = groundY;
                for (int i = 0; i < 60; i++)
                {
                    if (i == 20)
                        game.Hold(Keys.Space, 1); // in mid-air: no second jump
                    game.Frames(1);
                    top = System.Math.Min(top, game.player.pos.Y);
                }
                // The arc must be 100 to 140 px high, and after 60 frames the player must be back
                // at groundY when rounded to whole pixels.
                Assert.InRange(groundY - top, 100, 140);
                Assert.Equal(groundY, game.player.pos.Y, 0);

                // A player taller than it is wide reaches 44 px below its centre.
                game.player = new Player(game.world, Vector2.Zero, 70, 100, 2f, "youngspritesheet", "oldmanspritesheet");
                game.loadLevel("Content/main.xml", true);
                game.Frames(60);
                // This body reaches 44 px below its centre and the default one 29 px, so its
                // centre rests 44 - 29 = 15 px higher. That gives the range groundY - 16 to
                // groundY - 14.
                Assert.InRange(game.player.pos.Y, groundY - 16, groundY - 14);
            }
        }

        [Fact]
        public void DyingOnSpikesSwapsTheWorldInstance()
        {
            using (Engine game = Play.Level("level1.xml"))
            {
                // Walking right from x 880 runs onto the spikes. The death switches both the level
                // and the sound to instance 1, where spikes_0's body is disabled and platform_1's
                // is enabled.
                game.player.pos = new Vector2(880, 600);
                game.Hold(Keys.Right, 30);
                Assert.Equal(1, game.CurrentLevel.currentInstance);
                Assert.Equal(1, SoundManager.currentInstance);
                Assert.False(((PhysicsEntity)game.Entity("spikes_0")).body.Enabled);
                Assert.True(((PhysicsEntity)game.Entity("platform_1")).body.Enabled);
                Assert.True(game.player.pos.X > 950); // walked on through the spikes that are gone
            }
        }

        [Fact]
        public void ClimbsUpAndDownALadderAndDropsOffItsSide()
        {
            using (Engine game = Play.Level("level1.xml"))
            {
                game.player.pos = new Vector2(1400, 600);
                game.Frames(10);
                game.Hold(Keys.Up, 120);
                Assert.InRange(game.player.pos.Y, 330, 345); // the top of the ladder is at 300
                // 30 frames of Down bring the player to 420 to 450. Stepping Right then takes it
                // off the side and past x 1420, and it falls back to ground level.
                game.Hold(Keys.Down, 30);
                Assert.InRange(game.player.pos.Y, 420, 450);
                game.Hold(Keys.Right, 30);
                game.Frames(60);
                Assert.True(game.player.pos.X > 1420);
                Assert.InRange(game.player.pos.Y, 605, 612); // fell back to the ground
            }
        }

        [Fact]
        public void LeverTogglesItsGlobalOpensTheDoorAndTheStateIsSaved()
        {
            using (Engine game = Play.Level("level1.xml"))
            {
                // Up at x 1790 flips level1Lever within a single Tap.
                game.player.pos = new Vector2(1790, 600);
                game.Frames(10);
                game.Tap(Keys.Up);
                Assert.True(game.CurrentLevel.lookupGlobal("level1Lever"));
                game.Tap(Keys.Up); // again during its cooldown: nothing happens
                Assert.True(game.CurrentLevel.lookupGlobal("level1Lever"));
                // One frame later the door reads the global as unlocked, and gamestate.xml already
                // holds the global's name.
                game.Frames(1);
                Assert.False(((DoorEntity)game.Entity("exit_lever")).locked);
                Assert.Contains("level1Lever", File.ReadAllText("gamestate.xml"));
                // After 50 frames the cooldown is over. Up turns the global back to false, and one
                // more Up 50 frames later leaves it true, which is the value the new engine must
                // read back.
                game.Frames(50);
                game.Tap(Keys.Up);
                Assert.False(game.CurrentLevel.lookupGlobal("level1Lever"));
                game.Frames(50);
                game.Tap(Keys.Up);
            }
            // Globals are static, so they are cleared first to prove that the value comes from the
            // file. A bare Engine is used because Play.Start deletes gamestate.xml.
            Level.globals.Clear();
            using (Engine game = new Engine(false))
            {
                game.RunOneFrame(); // reads gamestate.xml back
                Assert.True(game.CurrentLevel.lookupGlobal("level1Lever"));
            }
        }

        [Fact]
        public void CrateOnAPushButtonTriggersItsGlobalUntilItIsTakenOff()
        {
            using (Engine game = Play.Level("level1.xml"))
            {
                PhysicsEntity crate = (PhysicsEntity)game.Entity("crate_0");
                // Above button_0, the crate presses it within 90 frames and sets level1Button.
                // Moving the crate away clears the global again.
                crate.pos = new Vector2(450, 540);
                game.Frames(90);
                Assert.True(((PushButtonEntity)game.Entity("button_0")).pressed);
                Assert.True(game.CurrentLevel.lookupGlobal("level1Button"));
                crate.pos = new Vector2(300, 600);
                game.Frames(90);
                Assert.False(game.CurrentLevel.lookupGlobal("level1Button"));

                // A body that belongs to no entity falls through the plunger.
                Body bare = BodyFactory.CreateRectangle(game.world, 0.3f, 0.3f, 1f, ConvertUnits.ToSimUnits(new Vector2(450, 560)));
                bare.BodyType = BodyType.Dynamic;
                game.Frames(30);
                // 640 px is converted to sim units. The bare body, starting at 560, must pass
                // below it within 30 frames.
                Assert.True(bare.Position.Y > ConvertUnits.ToSimUnits(640));

                // A button made in code keeps its plunger awake: moved after resting, the plunger follows.
                PushButtonEntity made = new PushButtonEntity(game.world, new Vector2(1250, 630), 100, 20, 1, "button");
                made.isStatic = true;
                made.loadContent(game.Content, game.GraphicsDevice);
                game.CurrentLevel.addEntity(made);
                game.Frames(90);
                made.pos = new Vector2(1250, 430);
                game.Frames(30);
                // The button is moved up 200 px, from 630 to 430. The plunger, read in display
                // units from the private buttonBody, must follow to between 405 and 415.
                Assert.InRange(ConvertUnits.ToDisplayUnits(Play.Field<Body>(made, "buttonBody").Position.Y), 405, 415);
            }
        }

        [Fact]
        public void CarriedKeyUnlocksADoorAndPoisonKills()
        {
            using (Engine game = Play.Level("level2.xml"))
            {
                // 80 frames of Right reach key_0, which then keeps within 5 px of the player. 90
                // more frames reach door_0, which unlocks and removes the key from the level.
                game.Hold(Keys.Right, 80);
                Entity key = game.Entity("key_0");
                Assert.InRange(Vector2.Distance(game.player.pos, key.pos), 0, 5); // it follows the player
                game.Hold(Keys.Right, 90);
                Assert.False(((DoorEntity)game.Entity("door_0")).locked);
                Assert.Null(game.Entity("key_0"));

                // Walking next to poison_0 and pressing P drinks it and switches the level to
                // instance 1.
                game.player.pos = new Vector2(1060, 600);
                game.Hold(Keys.Right, 20);
                Assert.InRange(Vector2.Distance(game.player.pos, game.Entity("poison_0").pos), 0, 5);
                game.Tap(Keys.P);
                game.Frames(1);
                Assert.Equal(1, game.CurrentLevel.currentInstance);

                game.Frames(60);
                game.player.pos = new Vector2(300, 600); // away from poison_1
                game.Frames(10);
                // A poison made in code in instance 1, under the player, must switch the level
                // back to 0, so drinking poison works in both directions.
                CarryEntity poison = new CarryEntity(game.world, game.player.pos, 30, 30, 1, CarryEntity.CarryItemType.Poison);
                poison.worldInstance = 1;
                poison.loadContent(game.Content, game.GraphicsDevice);
                game.CurrentLevel.addEntity(poison);
                game.Frames(10);
                game.Tap(Keys.P);
                game.Frames(1);
                Assert.Equal(0, game.CurrentLevel.currentInstance);
            }
        }

        [Fact]
        public void DoorsLoadTheirLevelAndMainPutsThePlayerAtTheFarthestOpenDoor()
        {
            using (Engine game = Play.Level())
            {
                game.player.pos = new Vector2(1100, 600); // door_2 is locked: Up does nothing
                game.Frames(10);
                game.Tap(Keys.Up);
                // After 90 frames the file name is still main.xml, so the locked door loaded
                // nothing.
                game.Frames(90);
                Assert.Equal("Content/main.xml", game.CurrentLevel.filename);

                // The door at x 700 is open, so Up loads level1.xml.
                game.player.pos = new Vector2(700, 600);
                game.Frames(10);
                game.Tap(Keys.Up);
                game.Frames(90);
                Assert.Equal("Content/level1.xml", game.CurrentLevel.filename);

                // With level1Done set, reloading main must place the player at x 1100, the door
                // that is now the farthest open one.
                game.CurrentLevel.triggerGlobal("level1Done");
                game.loadLevel("Content/main.xml", true);
                Assert.Equal(1100, game.player.pos.X);

                // A separate world with gravity 10 checks that recreateBody builds the body in the
                // world it is given: a 0.5 s step must move the player below 300.
                World world = new World(new Vector2(0, 10));
                game.player.recreateBody(world, new Vector2(1100, 300));
                world.Step(0.5f);
                Assert.True(game.player.pos.Y > 300); // it falls in the world it was given
            }
        }

        [Fact]
        public void CreditsDoorShowsTheScrollingCreditsAndEnterReturnsToMain()
        {
            using (Engine game = Play.Level())
            {
                // level3Done opens the credits door at x 1900. 70 frames after Up the credits are
                // showing, and 60 frames later they have scrolled below -30.
                game.CurrentLevel.triggerGlobal("level3Done");
                game.player.pos = new Vector2(1900, 600);
                game.Frames(10);
                game.Tap(Keys.Up);
                game.Frames(70);
                Assert.True(game.isDrawingCreditsScreen);
                game.Frames(60);
                Assert.True(Play.Field<float>(Play.Field<object>(game, "creditsScreen"), "scrollPos") < -30);
                // Enter closes the credits at once and returns to main.xml.
                game.Tap(Keys.Enter);
                Assert.False(game.isDrawingCreditsScreen);
                Assert.Equal("Content/main.xml", game.CurrentLevel.filename);

                // triggerCredits opens the credits directly, without the door.
                game.triggerCredits();
                game.Frames(70);
                File.Delete("gamestate.xml");
                game.Tap(Keys.Escape); // saves the state and ends the game
                Assert.True(File.Exists("gamestate.xml"));
                Assert.True(MenuAndSoundTests.Exiting(game));
            }
        }
    }
}
