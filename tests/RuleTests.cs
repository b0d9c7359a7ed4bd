/*
 * Checks game rules by driving a live game through a shared fixture. Each test runs inside
 * fixture.Run, calls Begin, moves the game on by ticks, key presses or direct writes to its state,
 * and then asserts on wizards, spells, platforms, emitters or drawn pixels. The xUnit collection
 * attribute keeps these tests from running in parallel with other tests that share the same
 * GameFixture.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using thaums.Entities;
using thaums.Particles;
using thaums.Render;
using Xunit;

namespace thaums.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: turns, spells, motion, physics, particles and the sprite
    /// shader's effects.
    /// </summary>
    [Collection("game")]
    public class RuleTests
    {
        /// <summary>
        /// Shared by every test in the collection, so each test here calls Begin before it reads
        /// any state.
        /// </summary>
        private readonly GameFixture fixture;

        public RuleTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ATeamWhoseActiveWizardFellDuringItsTurnGoesOnWithItsFirstWizard()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var team = game.State.Teams[0];
                // Makes the third wizard active and then moves it to y 2000. After two ticks the
                // test expects that wizard gone, leaving two, with a live active wizard whose
                // title is the first text shown.
                team.CurrentTurn = 2;
                team.Characters[2].Location = new Vector2(100, 2000);
                game.Ticks(2);

                Assert.Equal(2, team.Characters.Count);
                Assert.True(team.ActiveCharacter.IsActive);
                Assert.Equal(team.ActiveCharacter.Title, game.Texts()[0]);
            });
        }

        [Fact]
        public void ASpellSparesItsCasterEndsAfterItsLifetimeAndItsTrailFollowsIt()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var caster = game.State.Teams[0].ActiveCharacter;
                game.Press(Keys.B);
                var bolt = game.All<LightningBolt>().Single();
                var trail = game.All<IEmitter>().Single(e => e.AttachedTo == bolt);
                // Cast from the caster's middle; the caster's platform has moved it on since.
                Assert.InRange(Vector2.Distance(caster.Location + (caster.Size - bolt.Size).ToVector2() / 2, bolt.Location), 0, 2);

                // After 121 ticks the bolt's lifetime is expected to be over, while its trail
                // still holds particles and the game waits between turns.
                game.Ticks(121);
                Assert.False(caster.IsTombstone);
                Assert.True(bolt.IsTombstone);
                Assert.NotEmpty(trail.Particles);
                Assert.True(game.State.BetweenTurns);

                // Thirty more ticks end the trail, and only then does the turn pass to 1, so the
                // pause between turns lasts until the trail is gone too.
                game.Ticks(30);
                Assert.True(trail.IsTombstone);
                Assert.False(game.State.BetweenTurns);
                Assert.Equal(1, game.State.CurrentTurn);
            });
        }

        [Fact]
        public void PlatformsShuttleAlongTheirTracks()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                // Single throws unless exactly one tracked platform starts at this point.
                var platform = game.All<Platform>().Single(p => p.Track != null && p.Track[0] == new Vector2(231, 535));
                var points = new System.Collections.Generic.List<int>();
                for (var i = 0; i < 600; i++)
                {
                    game.Ticks(1);
                    Assert.InRange(platform.Location.X, 231, 331);
                    // Records TrackPoint only when it changes, so two full trips back and forth
                    // give 0, 1, 0, 1.
                    if (points.Count == 0 || points.Last() != platform.TrackPoint)
                        points.Add(platform.TrackPoint);
                }
                Assert.Equal(new[] { 0, 1, 0, 1 }, points.Take(4));
            });
        }

        [Fact]
        public void WizardsRideMovingPlatformsAndAreStoppedByTheirSides()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                game.Begin(GameMode.BeginGame);
                var rider = game.State.Teams[0].Characters[0];
                // The cast throws if the rider's first terrain contact is not a Platform.
                var platform = (Platform)rider.Collisions.First(c => c.Target.IsTerrain).Target;
                var offset = rider.Location - platform.Location;
                game.Ticks(90);
                Assert.Equal(offset.X, (rider.Location - platform.Location).X, 0);
                // The rider's bottom edge sits one pixel into the platform: its Y is the
                // platform's top, minus the rider's height, plus one.
                Assert.Equal(platform.Location.Y - rider.Size.Y + 1, rider.Location.Y, 0);

                // The active wizard walks along the ground into a platform hanging too low to pass.
                platform.Track = null;
                var walker = game.State.Teams[0].ActiveCharacter;
                var ground = game.All<Platform>().Single(p => p.Track == null && p.Size.X > 1000);
                // Places the walker 30 pixels right of the platform's right edge, resting one
                // pixel into the wide ground.
                walker.Location = new Vector2(platform.Location.X + platform.Size.X + 30, ground.Location.Y - walker.Size.Y + 1);
                game.Ticks(60, Keys.Left);
                // Stopped within one tick's walk of the side.
                Assert.InRange(walker.Location.X, platform.Location.X + platform.Size.X - 1, platform.Location.X + platform.Size.X + 400f / 60);
                // Y must stay unchanged, so hitting the side stops the walker without lifting it.
                Assert.Equal(ground.Location.Y - walker.Size.Y + 1, walker.Location.Y);
            });
        }

        [Fact]
        public void TheSpriteShaderDrawsEachEffectThatTheDrawColourSelects()
        {
            fixture.Run(() =>
            {
                var device = fixture.Game.GraphicsDevice;
                var effects = new Color[]
                {
                    ShaderEffect.None, ShaderEffect.OpaqueTint(Color.Red), ShaderEffect.Pulse(), new Color(0, 0, 255, 255)
                };
                var drawn = new Color[effects.Length];
                using (var target = new RenderTarget2D(device, effects.Length, 1))
                using (var batch = new SpriteBatch(device))
                {
                    // With PulseValue at 0.5 the pulse pixel's alpha should come out at about
                    // half, 127 or 128.
                    Content.Shaders.Sprite.Parameters["PulseValue"].SetValue(0.5f);
                    device.SetRenderTarget(target);
                    device.Clear(Color.Transparent);
                    batch.Begin(effect: Content.Shaders.Sprite);
                    for (var i = 0; i < effects.Length; i++)
                        batch.Draw(Content.Textures.Data[Content.Textures.Pixel], new Rectangle(i, 0, 1, 1), effects[i]);
                    batch.End();
                    device.SetRenderTarget(null);
                    // The target is unbound before GetData reads its pixels back into drawn.
                    target.GetData(drawn);
                }

                // None leaves the pixel texture unchanged, giving white.
                Assert.Equal(Color.White, drawn[0]);
                Assert.Equal(Color.Red, drawn[1]);
                Assert.InRange(drawn[2].A, 127, 128);
                Assert.Equal(new Color(0, 0, 255, 255), drawn[3]);
            });
        }
    }
}
