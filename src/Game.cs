/*
 * Runs the game: Program starts it, and Game builds a shared GameState, an Input and an ordered
 * list of systems, then each Update advances the simulation in fixed steps. Entities are never
 * added or removed directly. Systems queue them through GameState into two sets that Game also
 * holds, and ReconcileEntities applies that queue after each step and tells every system. The Mode
 * field drives resets between the start screen and a game, and Draw hands each system the leftover
 * part of a step.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace thaums {
    public static class Program {
        [STAThread]
        private static void Main() {
            using (var game = new Game()) {
                game.Run();
            }
        }
    }

    class Game : Microsoft.Xna.Framework.Game {
        public const double SIM_FPS = 60.0;
        /// <summary>
        /// Length of one simulation step in seconds, about 0.0167 at 60 steps per second.
        /// </summary>
        public static readonly double SIM_SPF = 1.0 / Game.SIM_FPS;

        readonly GraphicsDeviceManager gdm;
        readonly List<IEntity> entities;
        /// <summary>
        /// These same set instances are passed to GameState, so entities queued through
        /// state.AddEntity and state.RemoveEntity land here; a set ignores a repeated queue of the
        /// same entity.
        /// </summary>
        readonly HashSet<IEntity> pendingAdditions;
        readonly HashSet<IEntity> pendingRemovals;
        readonly List<ISystem> systems;
        /// <summary>
        /// Shared by DestructionSystem and RenderSystem; ResetSim disposes and empties it.
        /// </summary>
        readonly List<RenderTarget2D> maskBuffers;
        readonly GameState state;
        readonly Input input;

        /// <summary>
        /// Unsimulated time in seconds, carried between Update calls; it is below SIM_SPF after
        /// each step loop ends.
        /// </summary>
        double dT;

        public Game() {
            var dm_desktop = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;

            this.entities = new List<IEntity>();
            this.pendingAdditions = new HashSet<IEntity>();
            this.pendingRemovals = new HashSet<IEntity>();
            this.state = new GameState(this.pendingAdditions, this.pendingRemovals);
            this.input = new Input();
            this.systems = new List<ISystem>();
            this.maskBuffers = new List<RenderTarget2D>();

            // Uses the desktop resolution in borderless full screen, with HardwareModeSwitch off
            // and vsync on; Draw can toggle vsync later.
            this.gdm = new GraphicsDeviceManager(this) {
                PreferredBackBufferWidth = dm_desktop.Width,
                PreferredBackBufferHeight = dm_desktop.Height,
                SynchronizeWithVerticalRetrace = true,
                IsFullScreen = true,
                HardwareModeSwitch = false
            };

            // The framework's own fixed step is turned off because Update runs its own fixed-step
            // loop over dT.
            this.IsFixedTimeStep = false;
            this.IsMouseVisible = true;
            // Replaces the default content manager with PackedContentManager, keeping the service
            // provider, so assets load from the Content folder or from a packed archive beside it.
            this.Content = new PackedContentManager(this.Content.ServiceProvider) {
                RootDirectory = "Content"
            };
        }

        protected override void Initialize() {
            // base.Initialize calls LoadContent, so the textures read below are loaded by this
            // point.
            base.Initialize();

            // One list shared by UISystem and RenderSystem.
            var renderCommands = new List<Render.DisplayCommand>();
            // List order is the order in which FixedUpdate and SyncUpdate run each step, and the
            // order in which systems hear of added and removed entities.
            this.systems.Add(new Action.ActionSystem(this.state, this.input));
            this.systems.Add(new Physics.MotionSystem(this.state));
            this.systems.Add(new Physics.CollisionSystem(this.state));
            this.systems.Add(new Physics.PhysicsSystem(this.state));
            this.systems.Add(new Action.ReactionSystem(this.state));
            this.systems.Add(new Particles.ParticleSystem(this.state));
            this.systems.Add(new LifetimeSystem(this.state));
            this.systems.Add(new GUI.UISystem(this.state, this.input, renderCommands));
            this.systems.Add(new Render.DestructionSystem(this.state, this.GraphicsDevice, this.maskBuffers));
            this.systems.Add(new Render.RenderSystem(this.state, this.GraphicsDevice, this.maskBuffers, renderCommands));

            // ClientBounds is a struct field, so Offset and the size changes apply to it in place.
            // WorldTransform then scales world bounds onto it: a 1924-wide client over a 1600-wide
            // world gives an X scale of about 1.2.
            this.state.ClientBounds = this.Window.ClientBounds;
            this.state.ClientBounds.Offset(new Point(6, 26));
            this.state.ClientBounds.Width += 4;
            this.state.ClientBounds.Height += 27;
            this.state.WorldBounds = thaums.Content.Textures.Data[thaums.Content.Textures.Background].Bounds;
            this.state.WorldTransform = 
                Matrix.CreateScale(
                    (float)state.ClientBounds.Width / state.WorldBounds.Width, 
                    (float)state.ClientBounds.Height / state.WorldBounds.Height, 
                    1.0f);

            // The first Update turns this mode into a reset to the start screen.
            this.state.Mode = GameMode.BeginStartScreen;
        }

        protected override void LoadContent() {
            thaums.Content.Sounds.Load(this.Content);
            thaums.Content.Fonts.Load(this.Content);
            thaums.Content.Shaders.Load(this.Content);
            thaums.Content.Textures.Load(this.Content, this.GraphicsDevice);
        }

        protected override void UnloadContent() {
            this.Content.Unload();
        }

        /// <summary>
        /// Mode checks run in sequence, so a mode set by an earlier check is acted on in the same
        /// call. When the EndGame countdown runs out, the start screen is reset at once.
        /// </summary>
        protected override void Update(GameTime gameTime) {
            if (state.Mode == GameMode.EndGame) {
                this.state.WinCountdown -= gameTime.ElapsedGameTime.TotalSeconds;
                if (this.state.WinCountdown <= 0.0) {
                    this.state.Mode = GameMode.BeginStartScreen;
                }
            }

            // There is no return here, so the rest of this Update still runs.
            if (this.state.Mode == GameMode.ExitApplication) {
                this.Exit();
            }

            if (this.state.Mode == GameMode.BeginStartScreen) {
                // On the start screen both teams get null controllers; a game gives both
                // PlayerIndex.One.
                this.ResetSim(null, null);
                this.state.Mode = GameMode.RunStartScreen;
            }

            if (state.Mode == GameMode.BeginGame) {
                this.ResetSim(PlayerIndex.One, PlayerIndex.One);
                this.state.Mode = GameMode.RunGame;
            }

            // PauseFactor scales the time fed to the simulation, so 0 freezes it; slow time
            // divides it by a further ten.
            if (this.state.DebugSlowTime) {
                this.dT += gameTime.ElapsedGameTime.TotalSeconds * this.state.PauseFactor / 10.0;
            } else {
                this.dT += gameTime.ElapsedGameTime.TotalSeconds * this.state.PauseFactor;
            }

            // This is a fixed timestep step: we update the game to the same fixed rate each tick.
            // If there is remaining time left over from rendering, we simulate more frames and then draw.
            while (this.dT >= Game.SIM_SPF) {
                // Example: 0.04 s elapsed with PauseFactor 1 runs two steps and leaves about
                // 0.0067 s for the next call.
                this.dT -= Game.SIM_SPF;
                // Input is sampled once per step, so its press tracking and key counters count
                // simulation steps, not rendered frames.
                this.input.Update();

                foreach (var system in this.systems) {
                    system.FixedUpdate();
                }

                // Queued changes apply only between steps, so no system sees entity lists change
                // while it iterates them.
                this.ReconcileEntities();
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime) {
            foreach (var system in this.systems) {
                // Each system gets the real frame time and the fraction of a step still held in
                // dT; 0.0067 s left gives 0.4.
                system.SyncUpdate(gameTime.ElapsedGameTime.TotalSeconds, (float)(this.dT / Game.SIM_SPF));
            }

            // The vsync toggle is a one-shot request: the flag is cleared and the opposite setting
            // applied to the device.
            if (state.DebugToggleVsync) {
                state.DebugToggleVsync = false;
                this.gdm.SynchronizeWithVerticalRetrace = !this.gdm.SynchronizeWithVerticalRetrace;
                this.gdm.ApplyChanges();
            }
        }

        /// <summary>
        /// Tears down every entity and builds a new scene, leaving the simulation unpaused.
        /// </summary>
        private void ResetSim(PlayerIndex? p1, PlayerIndex? p2) {
            state.PauseFactor = 1.0f;
            state.BetweenTurns = false;

            // Changes queued by the old scene are dropped so they cannot apply to the new one.
            this.pendingRemovals.Clear();
            this.pendingAdditions.Clear();

            // Removal goes through the queue so each system is notified and EntityCount falls
            // back.
            foreach (var entity in this.entities) {
                this.state.RemoveEntity(entity);
            }

            this.ReconcileEntities();
            this.entities.Clear();

            // CreateSim sets state.Teams only after its last yield, so this loop must enumerate it
            // to the end.
            foreach (var entity in CreateSim(this.state, p1, p2)) {
                this.state.AddEntity(entity);
            }

            this.ReconcileEntities();

            // Mask buffers are rendertargets. They MUST be recreated when resizing/changing video.
            for (var idx = 0; idx < this.maskBuffers.Count; idx++) {
                // The index steps back after each RemoveAt, so every buffer is disposed and the
                // list ends empty.
                this.maskBuffers[idx].Dispose();
                this.maskBuffers.RemoveAt(idx--);
            }
        }

        private static IEnumerable<IEntity> CreateSim(GameState state, PlayerIndex? p1, PlayerIndex? p2) {
            yield return new Entities.ParticleEmitter(Particles.EmitterMode.Starfield, new[] { thaums.Content.Textures.ParticleStar }, 0.1);
            yield return new Entities.LevelBackground();
            yield return new Entities.Platform(thaums.Content.Textures.ForegroundBottom, state.WorldBounds) { Location = new Vector2(69, 652) };
            yield return new Entities.Platform(thaums.Content.Textures.ForegroundPlatform1, state.WorldBounds) { Location = new Vector2(281, 535), TrackSpeed = 40, Track = new List<Vector2>() { new Vector2(231, 535), new Vector2(331, 535) } };
            yield return new Entities.Platform(thaums.Content.Textures.ForegroundPlatform6, state.WorldBounds) { Location = new Vector2(832, 535), TrackSpeed = 40, Track = new List<Vector2>() { new Vector2(782, 535), new Vector2(882, 535) } };
            yield return new Entities.Platform(thaums.Content.Textures.ForegroundPlatform3, state.WorldBounds) { Location = new Vector2(1366, 531), TrackSpeed = 40, Track = new List<Vector2>() { new Vector2(1316, 531), new Vector2(1416, 531) } };
            yield return new Entities.Platform(thaums.Content.Textures.ForegroundPlatform2, state.WorldBounds) { Location = new Vector2(556, 386), TrackSpeed = 40, Track = new List<Vector2>() { new Vector2(556, 286), new Vector2(556, 486) } };
            yield return new Entities.Platform(thaums.Content.Textures.ForegroundPlatform4, state.WorldBounds) { Location = new Vector2(1107, 385), TrackSpeed = 40, Track = new List<Vector2>() { new Vector2(1107, 286), new Vector2(1107, 486) } };
            yield return new Entities.Platform(thaums.Content.Textures.ForegroundPlatform5, state.WorldBounds) { Location = new Vector2(829, 232), TrackSpeed = 40, Track = new List<Vector2>() { new Vector2(879, 232), new Vector2(779, 232) } };

            // Create teams randomly from templates.
            var templates = RNG.Shuffle(Team.Templates);
            // Both templates come from one shuffled copy of distinct entries, so the two teams
            // never share a template.
            var team1 = new Team(templates[0], thaums.Content.Textures.Wiz1, p1);
            team1.Characters[0].Location = new Vector2(380, 448);
            team1.Characters[1].Location = new Vector2(650, 298);
            team1.Characters[2].Location = new Vector2(930, 448);
            // Only team1's wizards are flipped; Team's constructor creates every character as a
            // Wizard.
            foreach (var character in team1.Characters) {
                (character as Entities.Wizard).Flipped = true;
            }

            var team2 = new Team(templates[1], thaums.Content.Textures.Wiz2, p2);
            team2.Characters[0].Location = new Vector2(1450, 448);
            team2.Characters[1].Location = new Vector2(920, 148);
            team2.Characters[2].Location = new Vector2(1200, 298);

            yield return team1.Characters[0];
            yield return team2.Characters[0];
            yield return team1.Characters[1];
            yield return team2.Characters[1];
            yield return team1.Characters[2];
            yield return team2.Characters[2];

            // Runs only once the caller has enumerated past the last character.
            state.Teams = new[] { team1, team2 };
        }

        /// <summary>
        /// Applies removals before additions. Removed entities are marked tombstones, dropped from
        /// the list and announced to every system, then added ones are listed and announced, with
        /// EntityCount tracking both. Each set is cleared after its pass so every change applies
        /// once.
        /// </summary>
        private void ReconcileEntities() {
            foreach (var entity in this.pendingRemovals) {
                entity.IsTombstone = true;
                this.entities.Remove(entity);

                foreach (var system in this.systems) {
                    system.NotifyRemoved(entity);
                }

                this.state.Stats.EntityCount--;
            }

            this.pendingRemovals.Clear();

            foreach (var entity in this.pendingAdditions) {
                this.entities.Add(entity);
                foreach (var system in this.systems) {
                    system.NotifyAdded(entity);
                }

                this.state.Stats.EntityCount++;
            }

            this.pendingAdditions.Clear();
        }
    }
}
