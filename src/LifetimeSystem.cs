/*
 * Counts down every entity's optional TTL by one step length per simulation step and queues the
 * entity for removal once it reaches zero or below.
 */
namespace thaums {
    class LifetimeSystem : System<IEntity> {

        public LifetimeSystem(GameState state) :
            base(state) {
        }

        public override void FixedUpdate() {
            for (int idx = 0; idx < this.Entities.Count; idx++) {
                var entity = this.Entities[idx];
                if (entity.TTL.HasValue) {
                    entity.TTL = entity.TTL - Game.SIM_SPF;
                    if (entity.TTL.Value <= 0.0) {
                        this.State.RemoveEntity(entity);
                    }
                }
            }
        }
    }
}
