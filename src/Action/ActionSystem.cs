/*
 * Runs the turn loop for characters. Each fixed step it removes characters that fell below the
 * world and ends play when any team is empty. It then drives the active character of the team
 * whose turn it is, either from gamepad and keyboard or from timers and random choices. Casting a
 * spell calls EndTurn, which sets State.BetweenTurns. The next turn starts only after
 * ReactionSystem clears that flag; BeginTurn then deactivates the last character and moves on.
 * Each spell is added to the state with a particle emitter attached to it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace thaums.Action
{
    using Microsoft.Xna.Framework.Input;
    using thaums.Entities;
    using thaums.Particles;

    internal class ActionSystem : System<IActive>
    {
        /// <summary>
        /// Scales each input source, from -1 to 1, into a velocity; a full stick and an arrow key
        /// on one axis add up to 2 × 400 = 800.
        /// </summary>
        private const float MOVE_SPEED = 400;

        private readonly Input input;

        /// <summary>
        /// Set by EndTurn and cleared by BeginTurn; while it is true, the step waits for
        /// State.BetweenTurns to fall before advancing.
        /// </summary>
        private bool endedTurn;
        /// <summary>
        /// The character that cast, kept so BeginTurn can clear its IsActive flag; it is set just
        /// before endedTurn becomes true.
        /// </summary>
        private IActive lastActiveCharacter;
        /// <summary>
        /// State.CurrentTurn indexes State.Teams, and FixedUpdate wraps it to 0 before this
        /// property is used.
        /// </summary>
        private Team activeTeam => State.Teams[State.CurrentTurn];

        /// <summary>
        /// AI countdowns: a new direction every 25 ms, and a spell after 2 s at first, then after a
        /// random wait; neither is reset when turns change.
        /// </summary>
        private TimeSpan aiMove = TimeSpan.FromMilliseconds(25);
        private TimeSpan aiCast = TimeSpan.FromSeconds(2);

        public ActionSystem(GameState state, Input input) : base(state)
        {
            this.input = input;
        }

        protected override void OnAdded(IActive entity)
        {
            // Any character that joins restarts the team rotation at the first team.
            State.CurrentTurn = 0;
        }

        public override void FixedUpdate()
        {
            for (var i = 0; i < Entities.Count; i++)
            {
                var character = Entities[i];

                // A character whose Y passes the world height has fallen off; it leaves its team
                // only if State.RemoveEntity reports it removed.
                if (character.Location.Y > State.WorldBounds.Height)
                    if (State.RemoveEntity(character))
                    {
                        if (State.Mode == GameMode.RunGame)
                            Content.Sounds.OhNo.Play();

                        character.Team.Characters.Remove(character);
                    }
            }

            // An empty team ends play: on the start screen the start screen is begun again, and in
            // a game the end phase starts with a 1.5 countdown.
            for (var i = 0; i < State.Teams.Count; i++)
                if (State.Teams[i].Characters.Count == 0)
                {
                    if (State.Mode == GameMode.RunStartScreen)
                    {
                        State.Mode = GameMode.BeginStartScreen;
                    }
                    else if (State.Mode == GameMode.RunGame)
                    {
                        State.Mode = GameMode.EndGame;
                        State.WinCountdown = 1.5;
                    }
                }

            // BeginTurn waits for the spell aftermath to end, that is, for ReactionSystem to clear
            // BetweenTurns.
            if (endedTurn && !State.BetweenTurns)
                BeginTurn();

            // BeginTurn may step State.CurrentTurn past the last team; it is wrapped here, e.g.
            // with 2 teams 1 → 2 → 0.
            if (State.CurrentTurn >= State.Teams.Count)
                State.CurrentTurn = 0;

            // A team that lost characters since its last turn, its active one too, can hold an
            // index past its last character.
            if (activeTeam.CurrentTurn >= activeTeam.Characters.Count)
                activeTeam.CurrentTurn = 0;

            if (Entities.Count > 0 && !State.BetweenTurns && activeTeam.Characters.Count > 0)
            {
                activeTeam.ActiveCharacter.IsActive = true;

                // A human team with a menu open gets no control, and while BetweenTurns is set
                // neither branch runs.
                if (activeTeam.Controller != null && State.MenuStack.Count == 0)
                    ControlPlayer(activeTeam.ActiveCharacter);
                else
                    if (activeTeam.Controller == null)
                    ControlAI(activeTeam.ActiveCharacter);
            }
        }

        private void BeginTurn()
        {
            lastActiveCharacter.IsActive = false;
            lastActiveCharacter = null;
            // activeTeam still refers to the team that just played, so its own character rotation
            // advances before the team index moves on.
            activeTeam.CurrentTurn++;
            if (activeTeam.CurrentTurn >= activeTeam.Characters.Count)
                activeTeam.CurrentTurn = 0;
            State.CurrentTurn++;
            endedTurn = false;
        }

        private void EndTurn()
        {
            State.BetweenTurns = true;
            lastActiveCharacter = activeTeam.ActiveCharacter;
            endedTurn = true;
        }

        private void ControlPlayer(IActive activeCharacter)
        {
            var gamePadState = GamePad.GetState(activeCharacter.Team.Controller.Value);

            // Stick up gives positive Y but world Y grows downward, so Y is negated.
            var velocity = new Vector2(gamePadState.ThumbSticks.Left.X, -gamePadState.ThumbSticks.Left.Y);
            // Arrow keys add to the stick, so with both the value can reach ±2 per axis before
            // scaling.
            velocity.X += (Keyboard.GetState().IsKeyDown(Keys.Right) ? 1 : 0) + (Keyboard.GetState().IsKeyDown(Keys.Left) ? -1 : 0);
            velocity.Y += (Keyboard.GetState().IsKeyDown(Keys.Down) ? 1 : 0) + (Keyboard.GetState().IsKeyDown(Keys.Up) ? -1 : 0);
            velocity *= MOVE_SPEED;

            // Without input the velocity is left as it was rather than zeroed.
            if (velocity != Vector2.Zero)
                activeCharacter.Velocity = velocity;

            // A spell can be cast only while its own sound is not playing, which acts as a
            // cooldown in RunGame, where the sound is played.
            if (Content.Sounds.Fireball.State == SoundState.Stopped)
            {
                if (input.PadPressed(activeCharacter.Team.Controller.Value, Buttons.X) || input.KeyPressed(Keys.A))
                {
                    CastFireball(activeCharacter);
                    EndTurn();
                }
            }

            // One spell a turn: a fireball cast in this same step ends the turn first.
            if (!endedTurn && Content.Sounds.LightningBolt.State == SoundState.Stopped)
            {
                if (input.PadPressed(activeCharacter.Team.Controller.Value, Buttons.Y) || input.KeyPressed(Keys.B))
                {
                    CastLightningBolt(activeCharacter);
                    EndTurn();
                }
            }
        }

        private void ControlAI(IActive activeCharacter)
        {
            // One fixed step of simulated time, Game.SIM_SPF seconds, is taken off each countdown.
            var elapsedTime = TimeSpan.FromSeconds(Game.SIM_SPF);

            aiMove -= elapsedTime;
            if (aiMove <= TimeSpan.Zero)
            {
                aiMove = TimeSpan.FromMilliseconds(25);
                // Each axis gets RNG.NextInt(3) - 1, scaled by MOVE_SPEED.
                activeCharacter.Velocity = new Vector2(RNG.NextInt(3) - 1, RNG.NextInt(3) - 1) * MOVE_SPEED;
            }

            aiCast -= elapsedTime;
            if (aiCast <= TimeSpan.Zero)
            {
                // The next cast comes after RNG.NextDouble() * 2.5 + 0.5 seconds, e.g. 0.4 gives
                // 1.5 s.
                aiCast = TimeSpan.FromSeconds(RNG.NextDouble() * 2.5 + 0.5);

                // RNG.NextInt(2) picks the spell: 0 is a fireball, 1 a lightning bolt, and any
                // other value throws.
                var v = RNG.NextInt(2);
                if (v == 0)
                    CastFireball(activeCharacter);
                else if (v == 1)
                    CastLightningBolt(activeCharacter);
                else
                    throw new Exception();

                EndTurn();
            }
        }

        private void CastFireball(IActive active)
        {
            if (State.Mode == GameMode.RunGame)
                Content.Sounds.Fireball.Play();

            // The fireball moves at 1.5 times the caster's current velocity, so a caster standing
            // still launches a fireball that stands still.
            var fireball = new Fireball(active) { Velocity = active.Velocity * 1.5f };
            State.AddEntity(fireball);
            // The emitter starts at the spell's centre and follows it through AttachedTo.
            State.AddEntity(new ParticleEmitter(EmitterMode.Trail, new[] { Content.Textures.ParticleCircle, Content.Textures.ParticleStar }, 0.02) { AttachedTo = fireball, Location = fireball.Location + fireball.Size.ToVector2() / 2 });
        }

        private void CastLightningBolt(IActive active)
        {
            if (State.Mode == GameMode.RunGame)
                Content.Sounds.LightningBolt.Play();

            // The lightning bolt takes twice the caster's velocity and spins at 0.02.
            var lightningBolt = new LightningBolt(active) { Velocity = active.Velocity * 2.0f, Rotation = 0.02f };
            State.AddEntity(lightningBolt);
            State.AddEntity(new ParticleEmitter(EmitterMode.Trail, new[] { Content.Textures.ParticleDiamond, Content.Textures.ParticleStar }, 0.015) { AttachedTo = lightningBolt, Location = lightningBolt.Location + lightningBolt.Size.ToVector2() / 2 });
        }
    }
}
