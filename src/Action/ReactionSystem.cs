/*
 * Resolves spell collisions each fixed step and decides when the pause between turns is over.
 * Spells ignore their caster. Lethal spells remove any character they hit from the state and from
 * its team, and exploding spells are replaced by an Explosion. BetweenTurns is cleared only after
 * no spells have existed for several steps in a row.
 */
using System;
using Microsoft.Xna.Framework;

namespace thaums.Action
{
    using thaums.Entities;
    using thaums.Physics;

    internal class ReactionSystem : System<IReactive>
    {
        /// <summary>
        /// Counts empty steps: the first empty step sets it to 4, then 4, 3, 2, 1 lead to 0, which
        /// clears BetweenTurns on the fifth step; any spell resets it to 0.
        /// </summary>
        private int turnEndTimer;

        public ReactionSystem(GameState state) : base(state)
        {
        }

        public override void FixedUpdate()
        {
            if (Entities.Count != 0)
                turnEndTimer = 0;
            else if (State.BetweenTurns)
            {
                if (turnEndTimer > 0)
                {
                    if (--turnEndTimer == 0)
                        State.BetweenTurns = false;
                }
                else
                    turnEndTimer = 4;
            }

            for (var i = 0; i < Entities.Count; i++)
            {
                var spell = Entities[i];

                var isExploded = false;

                for (var j = 0; j < spell.Collisions.Count; j++)
                {
                    var collision = spell.Collisions[j];
                    // A spell never harms its own caster, and touching the caster does not make it
                    // explode.
                    if (collision.Target == spell.CastBy)
                        continue;

                    if (spell.KillsTheMan)
                    {
                        if (collision.Target is IActive)
                        {
                            var active = (IActive)collision.Target;

                            if (State.RemoveEntity(active))
                            {
                                if (State.Mode == GameMode.RunGame)
                                    Content.Sounds.Boom.Play();

                                active.Team.Characters.Remove(active);
                            }
                        }
                    }

                    if (spell.ExplodesViolently)
                        isExploded = true;
                }

                // The explosion keeps the caster, is placed 3.5 spell sizes up and left of the
                // spell's location, and gets a random orientation and spin.
                if (isExploded)
                {
                    State.RemoveEntity(spell);
                    State.AddEntity(new Explosion(spell.CastBy)
                    {
                        TTL = 0.4,
                        Location = spell.Location - spell.Size.ToVector2() * 3.5f,
                        Orientation = RNG.NextFloat() * MathHelper.Pi * 2,
                        Rotation = (RNG.NextFloat() - 0.5f) * 5
                    });
                }
            }
        }
    }
}
