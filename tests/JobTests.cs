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

        public JobTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void StartLoadsEveryAssetAndShowsTheStartScreen()
        {
            fixture.Run(() =>
            {
                var game = fixture.Game;
                Assert.All(Content.Textures.Data, texture => Assert.NotNull(texture));
                Assert.All(Content.Fonts.Data, font => Assert.NotNull(font));
                Assert.NotNull(Content.Shaders.Sprite);
                Assert.NotNull(Content.Sounds.OhNo);
                Assert.Equal(new Rectangle(0, 0, 1920, 1080), game.State.WorldBounds);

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
                var stars = game.All<ParticleEmitter>().Single();
                var platform = game.All<Platform>().Single(p => p.Track != null && p.Track[0].Y == 286 && p.Location.X == 556);
                var start = platform.Location;
                var sawSpell = false;
                var turns = 0;
                for (var i = 0; i < 600 && game.State.Teams == teams; i++)
                {
                    var turn = game.State.CurrentTurn;
                    game.Ticks(1);
                    sawSpell |= game.All<Projectile>().Any();
                    turns += game.State.CurrentTurn != turn ? 1 : 0;
                }

                Assert.True(sawSpell);
                Assert.True(turns > 0 || game.State.Teams != teams);
                Assert.NotEmpty(stars.Particles);
                Assert.NotEqual(start, platform.Location);

                // Every wizard of one team falls out of the world: the backdrop starts again.
                teams = game.State.Teams;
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
                game.Press(Keys.Down);
                Assert.Equal(new ID((int)Menus.StartMenu, 1), TestGame.Private(typeof(UISystem), game.UI, "activeElement"));

                game.Press(Keys.Up, Keys.Enter);
                game.Ticks(1);
                Assert.Equal(GameMode.RunGame, game.State.Mode);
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
                game.Ticks(5, Keys.Right);
                Assert.True(wizard.Location.X > x);

                game.Ticks(1, Keys.Right, Keys.A);
                var fireball = game.All<Fireball>().Single();
                Assert.Equal(new Vector2(400 * 1.5f, 0), fireball.Velocity);
                Assert.Same(fireball, game.All<Particles.IEmitter>().Single(e => e.AttachedTo != null).AttachedTo);
                Assert.True(game.State.BetweenTurns);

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
                var ground = game.All<Platform>().Single(p => p.Track == null);
                victim.Location = new Vector2(666, ground.Location.Y - victim.Size.Y + 1);
                game.State.AddEntity(new Fireball(caster) { Location = new Vector2(660, 600), Velocity = new Vector2(0, 300) });
                game.Ticks(20);

                Assert.True(victim.IsTombstone);
                Assert.DoesNotContain(victim, game.State.Teams[1].Characters);
                var row = 2 * ground.Size.X;
                var hole = row + 661 - (int)ground.Location.X;
                Assert.Equal(0, ground.CollisionBits[hole]);

                // The drawn platform has the hole, with the fringe colour on its rim.
                var drawn = new Color[ground.Size.X * ground.Size.Y];
                game.MaskBuffers[ground.Index].GetData(drawn);
                Assert.Equal(0, drawn[hole].A);
                Assert.Contains(drawn.Skip(hole - 16).Take(32), c => c.R == 255 && c.G == 204 && c.A == 255);
            });
        }
    }
}
