using Microsoft.Xna.Framework;

namespace thaums.Physics
{
    /// <summary>
    /// Moves every mobile once a tick: along its track, with the mobile it is attached to, or by
    /// its velocity, and turns it by its rotation.
    /// </summary>
    internal class MotionSystem : System<IMobile>
    {
        public MotionSystem(GameState state) : base(state) {}

        public override void FixedUpdate()
        {
            var dt = (float)Game.SIM_SPF;
            for (var i = 0; i < Entities.Count; i++)
            {
                var mobile = Entities[i];
                mobile.PreviousLocation = mobile.Location;
                mobile.PreviousOrientation = mobile.Orientation;
                mobile.Orientation += mobile.Rotation * dt;

                if (mobile.Track != null && mobile.Track.Count > 0)
                {
                    var target = mobile.Track[mobile.TrackPoint];
                    var toTarget = target - mobile.Location;
                    var step = mobile.TrackSpeed * dt;
                    if (toTarget.Length() <= step)
                    {
                        mobile.Location = target;
                        mobile.TrackPoint = (mobile.TrackPoint + 1) % mobile.Track.Count;
                    }
                    else
                        mobile.Location += Vector2.Normalize(toTarget) * step;
                }
                else if (mobile.AttachedTo != null)
                {
                    // The mobile attached to comes first in the list, so it has already moved
                    // this tick; a removed one no longer moves.
                    if (!mobile.AttachedTo.IsTombstone)
                        mobile.Location += mobile.AttachedTo.Location - mobile.AttachedTo.PreviousLocation;
                }
                else
                    mobile.Location += mobile.Velocity * dt;
            }
        }
    }
}
