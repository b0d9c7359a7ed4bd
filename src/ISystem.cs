/*
 * Contract for systems: add and remove notifications, a fixed-step update, and a per-frame update
 * with elapsed seconds.
 */
using Microsoft.Xna.Framework;
using thaums.Render;

namespace thaums
{
    internal interface ISystem
    {
        void NotifyAdded(IEntity entity);

        void NotifyRemoved(IEntity entity);

        void FixedUpdate();

        void SyncUpdate(double elapsedSeconds, float accumulatedFraction);
    }
}
