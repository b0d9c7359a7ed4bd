/*
 * Exercises the game end to end through one shared fixture. Each fact runs its body on the game's
 * own thread and starts a mode with Begin. It then drives ticks with held keys and checks state,
 * entities, interface texts and mask buffers read through the test game's reflection accessors.
 * All facts share the same game instance, so a test that leaves the mode at exit sets it back
 * before finishing.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using thaums.Action;
using thaums.Entities;
using thaums.GUI;
using thaums.Physics;
using thaums.Render;
using Xunit;

namespace thaums.Tests
{
    /// <summary>
    /// Each job of the game, run through the game's own loop.
    /// </summary>
    [Collection("game")]
    public class JobTests
    {
        private readonly GameFixture fixture;

        /// <summary>
        /// xUnit hands the collection's one fixture to every test class instance.
        /// </summary>
        public JobTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void StartLoadsEveryAssetAndShowsTheStartScreen()
        {
            // Run blocks until the body finishes on the game thread and rethrows its exception
            // here, so a failed assertion inside fails this test.
            fixture.Run(() =>
            {
                var game = fixture.Game;
                // Every texture and font slot must be filled once the fixture's first frame has
                // run.
                Assert.All(Content.Textures.Data, texture => Assert.NotNull(texture));
                Assert.All(Content.Fonts.Data, font => Assert.NotNull(font));
                Assert.NotNull(Content.Shaders.Sprite);
                Assert.NotNull(Content.Sounds.OhNo);
                // The world is 1920 by 1080 pixels, the area the particle system scatters
                // starfield particles over.
                Assert.Equal(new Rectangle(0, 0, 1920, 1080), game.State.WorldBounds);

                // Begin clears the menus, sets the starting mode and runs 60 ticks, by which the
                // game has switched to the matching running mode.
                game.Begin(GameMode.BeginStartScreen);
                Assert.Equal(GameMode.RunStartScreen, game.State.Mode);
                Assert.Contains("\nTHAUMATURGES", game.Texts());
                Assert.Equal(7, game.All<Platform>().Count());
            });
        }

        [Fact]
        public void BackdropPlaysAiTurnsAndRestartsWhenATeamIsWipedOut()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginStartScreen);
                var teams = game.State.Teams;
                // The backdrop holds exactly one emitter at this point; its particles are checked
                // after the run.
                var stars = game.All<ParticleEmitter>().Single();
                // Picks one tracked platform by its first track point and its starting x, to show
                // later that tracked platforms move in the backdrop.
                var platform = game.All<Platform>().Single(p => p.Track != null && p.Track[0].Y == 286 && p.Location.X == 556);
                var start = platform.Location;
                var sawSpell = false;
                var turns = 0;
                // Runs up to 600 ticks and stops early if the teams object is replaced, which
                // happens when the backdrop restarts.
                for (var i = 0; i < 600 && game.State.Teams == teams; i++)
                {
                    var turn = game.State.CurrentTurn;
                    game.Ticks(1);
                    sawSpell |= game.All<Projectile>().Any();
                    // Counts each tick in which the current turn index changed.
                    turns += game.State.CurrentTurn != turn ? 1 : 0;
                }

                Assert.True(sawSpell);
                // A restart also passes, since it can come before any turn changes.
                Assert.True(turns > 0 || game.State.Teams != teams);
                Assert.NotEmpty(stars.Particles);
                Assert.NotEqual(start, platform.Location);

                // Every wizard of one team falls out of the world: the backdrop starts again.
                teams = game.State.Teams;
                // A height of 2000 is far below the 1080-pixel world, so the game removes these
                // wizards and the team is wiped out.
                foreach (var wizard in teams[0].Characters)
                    wizard.Location = new Vector2(100, 2000);
                game.Ticks(2);
                Assert.Equal(GameMode.RunStartScreen, game.State.Mode);
                Assert.NotSame(teams, game.State.Teams);
            });
        }

        [Fact]
        public void MenusMoveFocusWithTheArrowsAndHostAGameOnEnter()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginStartScreen);
                game.Press(Keys.Up, Keys.Up, Keys.Down);
                // After up, up, down, focus rests on start-menu element 1, read from the
                // interface's non-public activeElement field.
                Assert.Equal(new ID((int)Menus.StartMenu, 1), TestGame.Private(typeof(UISystem), game.UI, "activeElement"));

                // The extra tick after Enter lets the begin mode turn into the running one.
                game.Press(Keys.Up, Keys.Enter);
                game.Ticks(1);
                Assert.Equal(GameMode.RunGame, game.State.Mode);
                // A hosted game puts every team on the first controller.
                Assert.All(game.State.Teams, team => Assert.Equal(PlayerIndex.One, team.Controller));
            });
        }

        [Fact]
        public void ATurnMovesTheWizardCastsAFireballAndPassesToTheOtherTeam()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var wizard = game.State.Teams[0].ActiveCharacter;
                Assert.True(wizard.IsActive);
                var x = wizard.Location.X;
                // Five ticks holding Right must carry the wizard right.
                game.Ticks(5, Keys.Right);
                Assert.True(wizard.Location.X > x);

                // Right held with A casts a fireball; the test expects a purely horizontal launch
                // of exactly 600 to the right.
                game.Ticks(1, Keys.Right, Keys.A);
                var fireball = game.All<Fireball>().Single();
                Assert.Equal(new Vector2(400 * 1.5f, 0), fireball.Velocity);
                // The fireball gets a trail emitter attached to it, which the motion system moves
                // with it and the particle system stops once the fireball is removed.
                Assert.Same(fireball, game.All<Particles.IEmitter>().Single(e => e.AttachedTo != null).AttachedTo);
                // Casting ends the active part of the turn at once.
                Assert.True(game.State.BetweenTurns);

                // After 200 ticks no spell remains and turn index 1, the second team's, is
                // running, with its wizard's title as the first interface text.
                game.Ticks(200);
                Assert.Empty(game.All<Projectile>());
                Assert.Equal(1, game.State.CurrentTurn);
                Assert.True(game.State.Teams[1].ActiveCharacter.IsActive);
                Assert.Equal(game.State.Teams[1].ActiveCharacter.Title, game.Texts()[0]);
            });
        }

        [Fact]
        public void AFireballExplodesOnTerrainBurningARimmedHoleAndKillingWizardsNearby()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var caster = game.State.Teams[0].Characters[0];
                var victim = game.State.Teams[1].Characters[0];
                // The ground is the only platform without a track, so it does not move.
                var ground = game.All<Platform>().Single(p => p.Track == null);
                // Stands the victim at x 666 with its bottom row one pixel into the ground's top,
                // where the physics system rests characters.
                victim.Location = new Vector2(666, ground.Location.Y - victim.Size.Y + 1);
                // Drops a fireball straight down from (660, 600) at 300 pixels per second onto the
                // ground beside the victim.
                game.State.AddEntity(new Fireball(caster) { Location = new Vector2(660, 600), Velocity = new Vector2(0, 300) });
                game.Ticks(20);

                Assert.True(victim.IsTombstone);
                Assert.DoesNotContain(victim, game.State.Teams[1].Characters);
                // Index of the pixel two rows below the ground's top at world x 661, counted as
                // row times width plus column, both relative to the platform.
                var row = 2 * ground.Size.X;
                var hole = row + 661 - (int)ground.Location.X;
                Assert.Equal(0, ground.CollisionBits[hole]);

                // The drawn platform has the hole, with the fringe colour on its rim.
                var drawn = new Color[ground.Size.X * ground.Size.Y];
                // The mask buffer at the platform's Index holds what is drawn; the burnt pixel
                // must be fully transparent there.
                game.MaskBuffers[ground.Index].GetData(drawn);
                Assert.Equal(0, drawn[hole].A);
                // Somewhere within 16 pixels either side of the hole on that row, a pixel must be
                // opaque with red 255 and green 204.
                Assert.Contains(drawn.Skip(hole - 16).Take(32), c => c.R == 255 && c.G == 204 && c.A == 255);

                // One flying up and to the left burns the path it flew, before its explosion does.
                var path = (700 - (int)ground.Location.Y) * ground.Size.X + 900 - (int)ground.Location.X;
                game.State.AddEntity(new Fireball(caster) { Location = new Vector2(900, 700), Velocity = new Vector2(-300, -300) });
                game.Ticks(2);
                // After only two ticks the starting pixel is already clear of collision.
                Assert.Equal(0, ground.CollisionBits[path]);

                // A slow frame runs all the explosion's ticks before it draws, and shows what they burnt.
                Update(game, 60 * Game.SIM_SPF);
                // This tick's draw refreshes the mask buffer read back next.
                game.Ticks(1);
                game.MaskBuffers[ground.Index].GetData(drawn);
                // World pixel (891, 696), up and to the left of the start along the flight, must
                // be transparent in the drawn buffer.
                Assert.Equal(0, drawn[(696 - (int)ground.Location.Y) * ground.Size.X + 891 - (int)ground.Location.X].A);
            });
        }

        [Fact]
        public void ALightningBoltKillsTheWizardsItTouchesAndPassesThroughTerrain()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var caster = game.State.Teams[0].Characters[0];
                var victim = game.State.Teams[1].Characters[0];
                var ground = game.All<Platform>().Single(p => p.Track == null);
                // A copy of the ground's mask taken before the bolt, to compare against
                // afterwards.
                var bits = (byte[])ground.CollisionBits.Clone();
                // Starts the bolt 40 pixels below the victim's top-left corner and sends it down
                // at 600 pixels per second into the ground.
                game.State.AddEntity(new LightningBolt(caster) { Location = victim.Location + new Vector2(0, 40), Velocity = new Vector2(0, 600) });
                game.Ticks(60);

                Assert.True(victim.IsTombstone);
                // The second team starts with three wizards, as the win test also relies on, so
                // two remain.
                Assert.Equal(2, game.State.Teams[1].Characters.Count);
                // A bolt does not explode, so no explosion entity appears and the ground's mask
                // stays byte for byte the same.
                Assert.Empty(game.All<Explosion>());
                Assert.Equal(bits, ground.CollisionBits);
            });
        }

        [Fact]
        public void AWizardFallsThroughABurntHoleAndIsRemovedBelowTheWorld()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var wizard = game.State.Teams[1].Characters[0];
                var standing = wizard.Location;
                // Thirty more ticks leave the settled wizard's height unchanged, so it rests on
                // the ground without sinking or bouncing.
                game.Ticks(30);
                Assert.Equal(standing.Y, wizard.Location.Y);

                // Burns every platform away under the wizard, the ground too.
                foreach (var platform in game.All<Platform>())
                    for (var x = 0; x < platform.Size.X; x++)
                        if (Math.Abs(platform.Location.X + x - wizard.Location.X - wizard.Size.X / 2) < wizard.Size.X)
                            for (var y = 0; y < platform.Size.Y; y++)
                                platform.CollisionBits[y * platform.Size.X + x] = 0;
                // 120 ticks let it fall below the world, where the game removes it from its team.
                game.Ticks(120);

                Assert.True(wizard.IsTombstone);
                Assert.DoesNotContain(wizard, game.State.Teams[1].Characters);
            });
        }

        [Fact]
        public void KillingTheLastWizardOfATeamWithASpellShowsTheWinThenTheStartScreen()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var losers = game.State.Teams[1];
                // Dropping two of the three wizards below the world leaves one, which the next
                // tick keeps as the team's only member.
                losers.Characters[1].Location = new Vector2(100, 2000);
                losers.Characters[2].Location = new Vector2(100, 2000);
                game.Ticks(1);
                var last = losers.Characters.Single();
                // A bolt with no velocity placed 10 pixels inside the last wizard's corner
                // overlaps it at once.
                game.State.AddEntity(new LightningBolt(game.State.Teams[0].Characters[0]) { Location = last.Location + new Vector2(10, 10) });
                game.Ticks(3);

                Assert.Equal(GameMode.EndGame, game.State.Mode);
                // The win screen shows a single text, the winning team's name followed by " Win!".
                Assert.Equal(new[] { game.State.Teams[0].Name + " Win!" }, game.Texts());
                // Eighty ordinary ticks do not end the win screen; one 1.5-second update below
                // does.
                game.Ticks(80);
                Assert.Equal(GameMode.EndGame, game.State.Mode);
                Update(game, 1.5);
                Assert.Equal(GameMode.RunStartScreen, game.State.Mode);
            });
        }

        /// <summary>
        /// The win screen counts down in real time, whatever the simulation does.
        /// </summary>
        private static void Update(TestGame game, double seconds)
        {
            // Invokes the base Game's non-public Update by reflection with the whole span as one
            // elapsed time and no draw, which Ticks cannot do since it always passes one tick's
            // length.
            typeof(Game).GetMethod("Update", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(game, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)) });
        }

        [Fact]
        public void ThePauseMenuResumesRestartsAndExits()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var teams = game.State.Teams;
                // Escape opens the in-game menu over the running game.
                game.Press(Keys.Escape);
                Assert.Equal(Menus.InGameMenu, game.State.MenuStack.Peek());
                Assert.Contains("Resume Game", game.Texts());

                // Enter on the first entry resumes: the menu stack empties and the same teams
                // carry on.
                game.Press(Keys.Enter);
                Assert.Empty(game.State.MenuStack);
                Assert.Same(teams, game.State.Teams);

                // Down and Enter pick the second entry, which starts over with new teams; the
                // extra tick finishes the begin mode.
                game.Press(Keys.Escape, Keys.Down, Keys.Enter);
                game.Ticks(1);
                Assert.Equal(GameMode.RunGame, game.State.Mode);
                Assert.NotSame(teams, game.State.Teams);

                game.Press(Keys.Escape, Keys.Down, Keys.Down);
                // Enter is held for a single tick and the mode checked at once; the mode is then
                // set back so later tests in the shared game can begin normally.
                game.Ticks(1, Keys.Enter);
                Assert.Equal(GameMode.ExitApplication, game.State.Mode);
                game.State.Mode = GameMode.BeginStartScreen;
            });
        }

        [Fact]
        public void TheJoinMenuEditsTheHostAndCancelGoesBack()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginStartScreen);
                game.Press(Keys.Up, Keys.Up, Keys.Down, Keys.Enter);
                Assert.Equal(Menus.JoinMenu, game.State.MenuStack.Peek());
                Assert.Equal("127.0.0.1", game.State.JoinHost);

                // Backspace removes the last character, then the three keys append '2', '.' and
                // 'x' in that order.
                game.Press(Keys.Back, Keys.D2, Keys.OemPeriod, Keys.X);
                Assert.Equal("127.0.0.2.x", game.State.JoinHost);

                // Down reaches cancel, and Enter pops back to the start menu.
                game.Press(Keys.Down, Keys.Enter);
                Assert.Equal(Menus.StartMenu, game.State.MenuStack.Peek());
                game.Press(Keys.Down, Keys.Down);
                game.Ticks(1, Keys.Enter);
                Assert.Equal(GameMode.ExitApplication, game.State.Mode);
                // Two downs reached the exit entry; the mode is set back for the shared game.
                game.State.Mode = GameMode.BeginStartScreen;
            });
        }

        [Fact]
        public void DebugKeysShowTheOverlayAndSlowTime()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                // F1 toggles the debug overlay, whose text includes an entity count; the second
                // press turns it off.
                game.Press(Keys.F1);
                Assert.Contains(game.Texts(), text => text.StartsWith("Simulation entities: "));
                game.Press(Keys.F1);

                // F2 slows time, so the ten calls below advance the first tracked platform by the
                // 40/60 of a pixel the test expects, to three decimal places.
                game.Press(Keys.F2);
                var platform = game.All<Platform>().First(p => p.Track != null);
                var before = platform.Location;
                game.Ticks(10);
                Assert.Equal(40f * 1 / 60, Vector2.Distance(before, platform.Location), 3);
                // Keys are read once a tick, and a tick now takes ten updates.
                game.Ticks(10, Keys.F2);
                game.Ticks(10);
                // The held F2 was read once, so slow time is off again.
                Assert.False(game.State.DebugSlowTime);
            });
        }

        [Fact]
        public void ContentLoadsFromThePackedArchiveWhenTheFolderIsAbsent()
        {
            fixture.Run(() =>
            {
                // A fresh temporary folder holds only a zip of the Content folder, so the
                // manager's root folder is absent and it must read the archive named after it with
                // a .xnbz extension.
                var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(folder);
                ZipFile.CreateFromDirectory("Content", Path.Combine(folder, "Content.xnbz"));
                var content = new PackedContentManager(fixture.Game.Services) { RootDirectory = Path.Combine(folder, "Content") };

                Assert.NotNull(content.Load<SpriteFont>("fonts/choco-12"));
                // A shader loaded from the archive must still expose its FringeColour parameter.
                Assert.NotNull(content.Load<Effect>("shaders/platform-fringe").Parameters["FringeColour"]);
                content.Unload();
                // Unloaded content loads again from the archive.
                Assert.NotNull(content.Load<SpriteFont>("fonts/choco-12"));
                content.Unload();
                // Removes the temporary folder and its archive once the content is unloaded.
                Directory.Delete(folder, true);
            });
        }
    }
}
